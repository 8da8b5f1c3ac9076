/*
 * Builds one activity from an XML element: an optional title and background, the draggable labels
 * under Blocks, and the shaped regions under Regions. Deserialize reads all labels first, then
 * creates each region by element name and attaches to it every label whose end-region list holds
 * that region's ID. A false return from any label or region stops loading at once, and the lists
 * keep whatever was added before it. The manager reads the finished lists to build its controls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace HotSpaces
{
    public class ActivityModel
    {
        private const string SHOW_HINTS = "showHints";
        private const string TITLE = "Title";
        private const string BACKGROUND = "backgroundImage";
        private const string BLOCKS = "Blocks";
        private const string REGIONS = "Regions";
        private const string RECTANGLE = "Rectangle";
        private const string ELLIPSE = "Ellipse";
        private const string POLYGON = "Polygon";

        private string m_Name;
        private string m_Background;
        private List<LabelModel> m_LabelModels;
        private List<IRegionModel> m_RegionModels;
        private bool m_ShowHints;

        public string Name
        {
            get { return m_Name; }
        }

        public string Background
        {
            get { return m_Background; }
        }

        public List<LabelModel> LabelModels
        {
            get { return m_LabelModels; }
        }

        public List<IRegionModel> RegionModels
        {
            get { return m_RegionModels; }
        }

        public bool ShowHints
        {
            get { return m_ShowHints; }
        }

        public ActivityModel()
        {
            m_LabelModels = new List<LabelModel>();
            m_RegionModels = new List<IRegionModel>();
            // Hints stay on unless the root has a showHints attribute; bool.Parse accepts only
            // true or false in any letter case and throws on anything else.
            m_ShowHints = true;
        }

        public bool Deserialize(XElement root)
        {
            if (root.Attribute(SHOW_HINTS) != null)
            {
                m_ShowHints = bool.Parse(root.Attribute(SHOW_HINTS).Value);
            }

            // TITLE is optional
            if (root.Element(TITLE) != null)
            {
                m_Name = root.Element(TITLE).Value;
            }

            // BACKGROUND is optional
            if (root.Element(BACKGROUND) != null && root.Element(BACKGROUND).Value.Length > 0)
            {
                // An empty Background element leaves m_Background null, which the manager treats
                // as having no background image.
                m_Background = root.Element(BACKGROUND).Value;
            }           

            // LABELS
            XElement labels = root.Element(BLOCKS);
            foreach (XElement labelElement in labels.Elements())
            {
                LabelModel model = new LabelModel();
                // A label with neither text nor image, or without X or Y, makes the whole activity
                // fail.
                if (!model.Deserialize(labelElement))
                {
                    return false;
                }
                m_LabelModels.Add(model);
            }

            // REGIONS
            XElement regions = root.Element(REGIONS);
            foreach (XElement regionElement in regions.Elements())
            {
                // Create appropriate model depending on region element name
                IRegionModel model = null;
                // The string converts to an XName with no namespace, so only unqualified
                // Rectangle, Ellipse or Polygon elements match; any other element name leaves
                // model null and is skipped below.
                if (regionElement.Name == RECTANGLE)
                {
                    model = new RectangleRegionModel();     
                }
                else if (regionElement.Name == ELLIPSE)
                {
                    model = new EllipseRegionModel();               
                }
                else if (regionElement.Name == POLYGON)
                {
                    model = new PolygonRegionModel();
                }

                if (model != null && !model.Deserialize(regionElement))
                {
                    return false;
                }

                if (model == null)
                {
                    continue;
                }

                // Assign labels to this region
                foreach (LabelModel label in m_LabelModels)
                {
                    // Matching is by exact ID string, so one label can join several regions, and a
                    // region no label names keeps an empty list. Example: a label listing r1 and
                    // r2 is added to both.
                    if (label.Regions.Contains(model.ID))
                    {
                        model.LabelModels.Add(label);
                    }
                }
                m_RegionModels.Add(model);
            }

            return true;
        }
    }
}
