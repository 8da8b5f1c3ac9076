/*
 * Holds one denomination read from XML: its value, how many are available, and optional audio
 * settings. Deserialize fills the read-only fields from an element whose text is the value and
 * whose attributes give count, audioMode and audioContent. Deserialize must be called before the
 * properties mean anything, since the constructor leaves every field at its default.
 * MathEquation.GetRandomEquation builds questions from a list of these models.
 */
using System;
using mivaVel.Denominations;
using mivaVel.Overlay;
using System.Xml.Linq;

namespace Addition
{
    public class DenominationModel
    {
        private int m_Value;
        private int m_Count;
        private AudioMode m_AudioMode;
        private string m_AudioContent;

        public int Value
        {
            get { return m_Value; }
        }

        public int Count
        {
            get { return m_Count; }
        }

        public AudioMode AudioMode
        {
            get { return m_AudioMode; }
        }

        public string AudioContent
        {
            get { return m_AudioContent; }
        }

        private const string COUNT = "count";
        private const string AUDIO_MODE = "audioMode";
        private const string AUDIO_CONTENT = "audioContent";

        public DenominationModel()
        {
        }

        /// <summary>
        /// Returns false when the count attribute is absent. int.Parse and Enum.Parse throw, rather
        /// than return false, on text they cannot parse.
        /// </summary>
        public bool Deserialize(XElement root)
        {
            if(root.Value == null)
            {
                return false;
            }
            // The element's text is the value, so <d count="3">25</d> gives Value 25 and Count 3.
            m_Value = int.Parse(root.Value);

            XAttribute count = root.Attribute(COUNT);
            if (count == null)
            {
                return false;
            }
            m_Count = int.Parse(count.Value);

            XAttribute audioMode = root.Attribute(AUDIO_MODE);
            if (audioMode != null)
            {
                // Parsing ignores case, so "speech" and "Speech" give the same AudioMode;
                // audioContent is read only when audioMode is present.
                m_AudioMode = (AudioMode)Enum.Parse(typeof(AudioMode), audioMode.Value, true);
                XAttribute audioContent = root.Attribute(AUDIO_CONTENT);
                if (audioContent != null)
                {
                    m_AudioContent = audioContent.Value;
                }
            }
            return true;
        }
    }
}
