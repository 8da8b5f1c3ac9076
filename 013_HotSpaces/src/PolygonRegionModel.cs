using System;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Globalization;
using System.Windows;

namespace HotSpaces
{
    /// <summary>
    /// Handles the loading of the XML for the polygon region
    /// </summary>
    public class PolygonRegionModel : IRegionModel
    {
        private const string REGION_ID = "regionID";
        private const string POINTS = "Points";
        private const char DELIMITER = ',';
        /// <summary>
        /// Six coordinates make three x,y pairs, the least for a triangle.
        /// </summary>
        private const int MIN_NUMBER_OF_COORDINATES = 6;
        private string m_ID;
        private List<LabelModel> m_LabelModels;
        private Point m_Position;
        private List<Point> m_Points;
        public string ID { get { return m_ID; } }
        public List<LabelModel> LabelModels { get { return m_LabelModels; } }
        public Point Position { get { return m_Position; } }
        public List<Point> Points { get { return m_Points; } }

        public PolygonRegionModel()
        {
            m_LabelModels = new List<LabelModel>();
            m_Points = new List<Point>();
        }

        /// <summary>
        /// Parses the XML and loads up the coordinates for the polygon
        /// region activity.  In order for this system to work, the region
        /// must be at least a triangle.
        /// </summary>
        /// <param name="root">An XML element containing the info for an 
        /// polygon region activity.</param>
        public bool Deserialize(XElement root)
        {
            XAttribute idAttribute = root.Attribute(REGION_ID);
            if (idAttribute == null)
                return false;
            m_ID = idAttribute.Value;

            XAttribute attribute = root.Attribute(POINTS);
            if (attribute == null)
                return false;
            string[] pointsString = attribute.Value.Split(DELIMITER);
            // An odd count would leave an x without a y. Whitespace is not trimmed, but
            // double.Parse accepts surrounding spaces.
            if (pointsString.Length % 2 != 0 || pointsString.Length < MIN_NUMBER_OF_COORDINATES)
                return false;
            // Starts at MaxValue so the first point always lowers both values; afterwards Position
            // is the top-left of the bounding box.
            m_Position = new Point(double.MaxValue, double.MaxValue);
            for (int i = 0; i < pointsString.Length / 2; i++)
            {
                // Points are added while parsing, so a parse exception partway leaves m_Points
                // partially filled.
                Point p = new Point(double.Parse(pointsString[2 * i], CultureInfo.InvariantCulture), double.Parse(pointsString[2 * i + 1], CultureInfo.InvariantCulture));
                if (p.X < m_Position.X)
                    m_Position.X = p.X;
                if (p.Y < m_Position.Y)
                    m_Position.Y = p.Y;
                m_Points.Add(p);
            }

            // Shifting by Position places the polygon's bounding box at 0,0, so the Path draws at
            // the control's origin and RegionControl translates it into place.
            for (int i = 0; i < m_Points.Count; i++)
                m_Points[i] = new Point(m_Points[i].X - m_Position.X, m_Points[i].Y - m_Position.Y);

            return true;
        }
    }
}
