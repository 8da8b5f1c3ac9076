/*
 * Holds one target slot read from an end block element: its position, angle and required piece
 * type, plus a Filled flag that can change later. It follows the same rules as TangramModel: every
 * attribute is optional, and a missing one keeps the default.
 */
using System;
using System.Globalization;
using System.Xml.Linq;

namespace Puzzle
{
	public class TargetModel
	{
        private double m_X;
        public double X { get { return m_X; } }

        private double m_Y;
        public double Y { get { return m_Y; } }

        private double m_Angle;
        public double Angle { get { return m_Angle; } }

        private TangramType m_TangramType;
        public TangramType TangramType { get { return m_TangramType; } }

        private bool m_Filled;
        /// <summary>
        /// The only settable member, so a slot can be marked filled after it loads.
        /// </summary>
        public bool Filled { get { return m_Filled; } set { m_Filled = value; } }
        
		public TargetModel (XElement root)
		{
            // Defaults for missing attributes: origin, no rotation, a large triangle, not filled.
            m_X = 0;
            m_Y = 0;
            m_Angle = 0;
            m_TangramType = TangramType.LargeTriangle;
            m_Filled = false;

            XAttribute attribute = root.Attribute("X");
            if (attribute != null)
            {
                // Parsed with the invariant culture, so "12.5" reads the same on every machine;
                // malformed text throws FormatException.
                m_X = double.Parse(attribute.Value, CultureInfo.InvariantCulture);
            }
            attribute = root.Attribute("Y");
            if (attribute != null)
            {
                m_Y = double.Parse(attribute.Value, CultureInfo.InvariantCulture);
            }
            attribute = root.Attribute("Angle");
            if (attribute != null)
            {
                m_Angle = double.Parse(attribute.Value, CultureInfo.InvariantCulture);
            }
            attribute = root.Attribute("Type");
            if (attribute != null)
            {
                // Cast without a range check, so an unknown number is still stored as a
                // TangramType.
                m_TangramType = (TangramType)int.Parse(attribute.Value);
            }
            attribute = root.Attribute("Filled");
            if (attribute != null)
            {
                // Only 1 marks the slot as filled; any other integer leaves it empty.
                m_Filled = int.Parse(attribute.Value) == 1;
            }
		}
	}
}
