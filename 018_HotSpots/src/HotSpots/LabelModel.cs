/*
 * Reads one label from a pair of XML elements. The start element supplies the start point, text,
 * image and audio settings, and the end element supplies the anchor point. Deserialize fills the
 * fields behind the read-only properties. It then moves the start point if it lies too close to
 * the anchor, so the label never begins inside the answer distance.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Xml.Linq;
using mivaVel.Extensions;
using mivaVel.Overlay;

namespace HotSpots
{
    // Holds a label's text or image, its start position and its anchor position
    public class LabelModel
    {
        private const string TYPE = "Type";
        private const string X = "X";
        private const string Y = "Y";
        private const string ANGLE = "Angle";
        private const string TEXT = "Text";
        private const string IMAGE = "Image";
        private const string AUDIOMODE = "audioMode";
        private const string AUDIOCONTENT = "audioContent";

        private string m_Text;
        private string m_Image;
        private Point m_Start;
        private Point m_End;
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

        public Point Start
        {
            get { return m_Start; }
        }

        public Point End
        {
            get { return m_End; }
        }

        public AudioMode AudioMode
        {
            get { return m_AudioMode; }
        }

        public string AudioContent
        {
            get { return m_AudioContent; }
        }

        public LabelModel()
        {
            // Both points stay at the origin when an element lacks its X or Y attribute.
            m_Start = new Point(0, 0);
            m_End = new Point(0, 0);
            m_AudioMode = AudioMode.None;
        }

        public bool Deserialize(XElement startBlock, XElement endBlock)
        {
            var xAttr = startBlock.Attribute(X);
            var yAttr = startBlock.Attribute(Y);
            // A point is read only when both attributes are present. A non-numeric value makes
            // Double.Parse throw instead of making Deserialize return false.
            if (xAttr != null && yAttr != null)
            {
                // Coordinates are parsed with the invariant culture, so a dot is always the
                // decimal separator.
                m_Start = new Point(Double.Parse(xAttr.Value, CultureInfo.InvariantCulture), Double.Parse(yAttr.Value, CultureInfo.InvariantCulture));
            }

            xAttr = endBlock.Attribute(X);
            yAttr = endBlock.Attribute(Y);
            if (xAttr != null && yAttr != null)
            {
                m_End = new Point(Double.Parse(xAttr.Value, CultureInfo.InvariantCulture), Double.Parse(yAttr.Value, CultureInfo.InvariantCulture));
            }

            var textAttr = startBlock.Attribute(TEXT);
            if (textAttr != null)
            {
                m_Text = textAttr.Value;
            }

            var imageAttr = startBlock.Attribute(IMAGE);
            if (imageAttr != null)
            {
                m_Image = imageAttr.Value;
            }

            // A false return still leaves in place the coordinates already read.
            if (m_Text == null && m_Image == null)
            {
                // must have either text or image
                return false;
            }
            
            var audioModeAttr = startBlock.Attribute(AUDIOMODE);
            if (audioModeAttr != null)
            {
                // The mode name is matched ignoring case, and an unknown name makes Enum.Parse
                // throw. audioContent is read only when audioMode is present.
                m_AudioMode = (AudioMode)Enum.Parse(typeof(AudioMode),
                    audioModeAttr.Value, true);

                var audioContentAttr = startBlock.Attribute(AUDIOCONTENT);
                if (audioContentAttr != null)
                {
                    m_AudioContent = audioContentAttr.Value;
                }
            }

            var distance = m_Start.Distance(m_End);
            // A start point within 60 units of End is pushed out along the same direction to 61
            // units away. For start (30, 40) and end (0, 0) the distance is 50 and the scale is
            // 61/50 = 1.22, giving a new start of (36.6, 48.8).
            if (distance <= HotSpots.HotSpotsManager.ANSWER_DISTANCE_THRESHOLD)
            {
                double dX = m_Start.X - m_End.X;
                double dY = m_Start.Y - m_End.Y;
                double scale = (HotSpots.HotSpotsManager.ANSWER_DISTANCE_THRESHOLD + 1) / distance;
                dX *= scale;
                dY *= scale;
                m_Start = new Point(m_End.X + dX, m_End.Y + dY);
            }

            return true;
        }
    }
}
