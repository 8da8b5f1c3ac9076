/*
 * Reads one label from XML: text and/or image, a start position, optional audio settings and the
 * IDs of the regions it belongs in. Deserialize returns false when both text and image are absent
 * or when X or Y is missing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Linq;
using System.Windows;
using mivaVel.Overlay;

namespace HotSpaces
{
    public class LabelModel
    {
        private const string TEXT = "text";
        private const string IMAGE = "Image";
        private const string X = "X";
        private const string Y = "Y";
        private const string END_REGIONS = "EndRegions";
        private const string END_REGION = "endRegion";

        private const string AUDIOMODE = "audioMode";
        private const string AUDIOCONTENT = "audioContent";

        private string m_Text;
        private string m_Image;
        /// <summary>
        /// Region IDs that ActivityModel compares against each region's ID to attach this label.
        /// </summary>
        private List<string> m_Regions;

        private Point m_Position;

        /// <summary>
        /// Left at the enum's default value when no audioMode attribute is present.
        /// </summary>
        private AudioMode m_AudioMode;
        private string m_AudioContent;

        public string Text
        {
            get { return m_Text; }
        }

        public string Image
        {
            get { return m_Image; }
        }

        public List<string> Regions
        {
            get { return m_Regions; }
        }

        public Point Position
        {
            get { return m_Position; }
        }

        public AudioMode AudioMode
        {
            get { return m_AudioMode;}
        }
        
        public string AudioContent
        {
            get { return m_AudioContent; }
        }

        public LabelModel()
        {
            m_Regions = new List<string>();
        }

        public bool Deserialize(XElement root)
        {
            if (root.Attribute(TEXT) != null)
            {
                m_Text = root.Attribute(TEXT).Value;
            }

            if (root.Attribute(IMAGE)!= null)
            {
                m_Image = root.Attribute(IMAGE).Value;
            }

            // Either one is enough; a label may carry both.
            if (m_Text == null && m_Image == null)
            {
                return false;
            }


            if (root.Attribute(X) == null ||
                root.Attribute(Y) == null)
            {
                return false;
            }
            // Invariant culture, so coordinates must use a point as decimal separator; a malformed
            // number throws rather than returning false.
            m_Position = new Point(double.Parse(root.Attribute(X).Value, CultureInfo.InvariantCulture), double.Parse(root.Attribute(Y).Value, CultureInfo.InvariantCulture));

            //Audio
            if (root.Attribute(AUDIOMODE) != null)
            {
                // Parsed ignoring case; a name not in AudioMode throws. audioContent is read only
                // when audioMode is present.
                m_AudioMode = (AudioMode)Enum.Parse(typeof(AudioMode), root.Attribute(AUDIOMODE).Value, true);
                if (root.Attribute(AUDIOCONTENT) != null)
                {
                    m_AudioContent = root.Attribute(AUDIOCONTENT).Value;
                }
            }

            // An EndRegions element wins over an endRegion attribute: all its child values are
            // taken and the attribute is ignored. With neither, the label belongs to no region.
            if (root.Element(END_REGIONS) != null)
            {
                foreach (XElement regionElement in root.Element(END_REGIONS).Elements())
                {
                    m_Regions.Add(regionElement.Value);
                }
            }
            else if (root.Attribute(END_REGION) != null)
            {
                m_Regions.Add(root.Attribute(END_REGION).Value);
            }

            return true;
        }
    }
}
