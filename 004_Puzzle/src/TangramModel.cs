/*
 * Holds one tangram piece's data read from a block element: the start pose from the file, the
 * current pose kept by the running puzzle, the piece type and the locked flag. Every attribute is
 * optional; a missing one keeps the default set at the top of the constructor. A present but
 * malformed value throws out of the constructor.
 */
using System;
using System.Xml.Linq;
using System.Globalization;

namespace Puzzle
{
	public class TangramModel
	{
        private double m_StartX;
        public double StartX { get { return m_StartX; } }

        private double m_StartY;
        public double StartY { get { return m_StartY; } }

        private double m_StartAngle;
        public double StartAngle { get { return m_StartAngle; } }

        /// <summary>
        /// The current pose has setters and is updated while the piece is in play; the start pose
        /// is read-only.
        /// </summary>
        private double m_CurrentX;
        public double CurrentX { get { return m_CurrentX; } set { m_CurrentX = value; } }

        private double m_CurrentY;
        public double CurrentY { get { return m_CurrentY; } set { m_CurrentY = value; } }

        private double m_CurrentAngle;
        public double CurrentAngle { get { return m_CurrentAngle; } set { m_CurrentAngle = value; } }

        private TangramType m_TangramType;
        public TangramType TangramType { get { return m_TangramType; } }

        private bool m_Locked;
        public bool Locked { get { return m_Locked; } set { m_Locked = value; } }

		public TangramModel (XElement root)
		{            
            // Defaults for missing attributes: origin, no rotation, a large triangle, unlocked.
            m_StartX = 0;
            m_StartY = 0;
            m_StartAngle = 0;
            m_CurrentX = 0;
            m_CurrentY = 0;
            m_CurrentAngle = 0;
            m_TangramType = TangramType.LargeTriangle;
            m_Locked = false;

            XAttribute attribute = root.Attribute("X");
            if (attribute != null)
            {
                // The number is parsed with the invariant culture, so the file uses a dot as the
                // decimal separator on every machine. A malformed value throws FormatException.
                m_StartX = double.Parse(attribute.Value, CultureInfo.InvariantCulture);
            }
            attribute = root.Attribute("Y");
            if (attribute != null)
            {
                m_StartY = double.Parse(attribute.Value, CultureInfo.InvariantCulture);
            }
            attribute = root.Attribute("Angle");
            if (attribute != null)
            {
                m_StartAngle = double.Parse(attribute.Value, CultureInfo.InvariantCulture);
            }
            attribute = root.Attribute("Type");
            if (attribute != null)
            {
                // The integer is cast without a range check, so a number with no matching
                // TangramType is still stored. int.Parse here uses the current culture.
                m_TangramType = (TangramType)int.Parse(attribute.Value);
            }
            attribute = root.Attribute("Locked");
            if (attribute != null)
            {
                // Only the value 1 locks; 0 or any other integer leaves the piece unlocked, and
                // non-numeric text throws FormatException.
                m_Locked = int.Parse(attribute.Value) == 1;
            }
		}
	}
}
