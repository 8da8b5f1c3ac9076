using System;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Globalization;
using System.Windows;

namespace HotSpaces
{
    /// <summary>
    /// Handles the loading of the XML for the rectangle region
    /// </summary>
    public class RectangleRegionModel : IRegionModel
    {
        /// <summary>
        /// Attribute names are matched case-sensitively against the content file, so "regionID",
        /// "X" and "Y" must be spelled exactly this way.
        /// </summary>
        private const string REGION_ID = "regionID";
        private const string X = "X";
        private const string Y = "Y";
        private const string WIDTH = "width";
        private const string HEIGHT = "height";
        private string m_ID;
        private List<LabelModel> m_LabelModels;
        private Point m_Position;
        private Size m_Size;
        public string ID { get { return m_ID; } }
        public List<LabelModel> LabelModels { get { return m_LabelModels; } }
        public Point Position { get { return m_Position; } }
        public Size Size { get { return m_Size; } }

        public RectangleRegionModel()
        {
            m_LabelModels = new List<LabelModel>();
        }

        /// <summary>
        /// Parses the XML
        /// </summary>
        /// <param name="root">An XML element containing the info for a rectangle
        /// region activity.</param>
        public bool Deserialize(XElement root)
        {
            XAttribute idAttribute = root.Attribute(REGION_ID);
            if (idAttribute == null)
                return false;
            // The ID is stored before the geometry is checked, so a false return can still leave
            // m_ID set.
            m_ID = idAttribute.Value;

            XAttribute xAttribute = root.Attribute(X);
            XAttribute yAttribute = root.Attribute(Y);
            XAttribute widthAttribute = root.Attribute(WIDTH);
            XAttribute heightAttribute = root.Attribute(HEIGHT);
            if (xAttribute == null || yAttribute == null || widthAttribute == null || heightAttribute == null)
                return false;
            // double.Parse uses the invariant culture and throws on text it cannot read, so a
            // malformed number raises an exception rather than returning false.
            m_Position = new Point(double.Parse(xAttribute.Value, CultureInfo.InvariantCulture), double.Parse(yAttribute.Value, CultureInfo.InvariantCulture));
            m_Size = new Size(double.Parse(widthAttribute.Value, CultureInfo.InvariantCulture), double.Parse(heightAttribute.Value, CultureInfo.InvariantCulture));

            return true;
        }
    }
}
