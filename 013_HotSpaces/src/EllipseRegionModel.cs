/*
 * Holds an ellipse region's ID, top-left position and size read from XML attributes, plus the
 * labels the activity assigns to it.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Globalization;
using System.Windows;

namespace HotSpaces
{
    public class EllipseRegionModel : IRegionModel
    {
        private const string REGION_ID = "regionID";
        private const string X = "X";
        private const string Y = "Y";
        private const string WIDTH = "width";
        private const string HEIGHT = "height";

        private string m_ID;
        /// <summary>
        /// Filled by ActivityModel after Deserialize with every label whose end regions name this
        /// ID.
        /// </summary>
        private List<LabelModel> m_LabelModels;

        /// <summary>
        /// Top-left corner of the bounding box; EllipseRegionControl adds half the size to get the
        /// center.
        /// </summary>
        private Point m_Position;
        private Size m_Size;

        public String ID
        {
            get {return m_ID;} 
        }

        public List<LabelModel> LabelModels
        {
            get { return m_LabelModels; }
        }

        public System.Windows.Point Position
        {
            get { return m_Position; }
        }

        public System.Windows.Size Size
        {
            get { return m_Size; }
        }

        public EllipseRegionModel() 
        {
            m_LabelModels = new List<LabelModel>();
        }

        public bool Deserialize(XElement root)
        {
            // regionID, X, Y, width and height are all required; the ID is stored before the
            // coordinate check, so a false return can still leave it set.
            if (root.Attribute(REGION_ID) == null)
            {
                return false;
            }
            m_ID = root.Attribute(REGION_ID).Value;

            if (root.Attribute(X) == null ||
                root.Attribute(Y) == null ||
                root.Attribute(WIDTH) == null ||
                root.Attribute(HEIGHT) == null)
            {
                return false;
            }
            // double.Parse uses the invariant culture, so decimal separators in the XML must be
            // points; a bad value throws instead of returning false.
            m_Position = new Point(double.Parse(root.Attribute(X).Value, CultureInfo.InvariantCulture), double.Parse(root.Attribute(Y).Value, CultureInfo.InvariantCulture));
            // Width and height are the full axes; the control halves them for the ellipse test.
            m_Size = new Size(double.Parse(root.Attribute(WIDTH).Value, CultureInfo.InvariantCulture), double.Parse(root.Attribute(HEIGHT).Value, CultureInfo.InvariantCulture));

            return true;
        }
    }
}
