/*
 * Parses one mapping element into a name, an optional background and a list of LabelModel items.
 * Each item is built by pairing the i-th block under start with the i-th block under end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace HotSpots
{
    public class ActivityModel
    {
        private string m_Name;
        private string m_Background;
        private List<LabelModel> m_LabelModels;

        // Constants
        private const string NAME = "name";
        private const string START = "start";
        private const string BACKGROUND = "Background";
        private const string END = "end";
        private const string BLOCK = "block";

        // Properties
        public string Name { get { return this.m_Name; } }
        public string Background { get { return this.m_Background; } }
        public List<LabelModel> LabelModels { get { return this.m_LabelModels; } }

        public ActivityModel()
        {
            this.m_LabelModels = new List<LabelModel>();
        }

        /// <summary>
        /// Returns false on any structural error. LabelModels added before a failing pair stay in
        /// the list.
        /// </summary>
        public bool Deserialize(XElement root)
        {
            XAttribute attri_name = root.Attribute(NAME);
            if (attri_name != null)
            {
                this.m_Name = attri_name.Value;
            }

            XElement element_start = root.Element(START);
            XElement element_end = root.Element(END);
            // Both start and end are required, even when they hold no blocks.
            if (element_start == null || element_end == null)
            {
                return false;
            }
            List<XElement> blocks_start = new List<XElement>(element_start.Elements(BLOCK));
            List<XElement> blocks_end = new List<XElement>(element_end.Elements(BLOCK));
            // Blocks are paired by position, so the counts must match. For example, 3 start blocks
            // and 2 end blocks reject the mapping before any label is built.
            if (blocks_start.Count() != blocks_end.Count())
            {
                return false;
            }

            // The background is read only from start; an empty value leaves it null.
            XAttribute attri_background = element_start.Attribute(BACKGROUND);
            if (attri_background != null && attri_background.Value.Length > 0)
            {
                this.m_Background = attri_background.Value;
            }

            for (int i = 0; i < blocks_start.Count(); i++)
            {
                XElement block_start = blocks_start[i];
                XElement block_end = blocks_end[i];
                LabelModel model = new LabelModel();
                // One failing pair stops the whole mapping, and that pair is not added.
                if (!model.Deserialize(block_start, block_end))
                {
                    return false;
                }
                this.m_LabelModels.Add(model);
            }

            return true;
        }
    }
}
