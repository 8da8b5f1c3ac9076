/*
 * Reads a media item's settings from an XML element: the lowercased FileName child, and, when the
 * audioMode attribute is present, its case-insensitively parsed AudioMode plus the optional
 * audioContent attribute. A missing FileName child makes Deserialize return false.
 */
using System;
using mivaVel.Overlay;
using System.Xml.Linq;

namespace Media
{
    public class MediaModel
    {
        /*
         * XML:
         * <... audioMode="AudioMode" audioContent="File Name or URL">
         *   <FileName>file name</FileName>
         * </...>
         */
        private const string FILE_NAME = "FileName";
        private const string AUDIO_MODE = "audioMode";
        private const string AUDIO_CONTENT = "audioContent";

        private string m_FileName;
        private AudioMode m_AudioMode;
        private string m_AudioContent;
        public string FileName { get { return m_FileName; } }
        public AudioMode AudioMode { get { return m_AudioMode; } }
        public string AudioContent { get { return m_AudioContent; } }

        public MediaModel()
        {
            // This is the AudioMode value 0, kept when the XML has no audioMode attribute.
            m_AudioMode = default(AudioMode);
        }

        public bool Deserialize(XElement root)
        {
            XElement e = root.Element(FILE_NAME);
            // Returning here leaves every field as it was before the call.
            if (e == null)
                return false;
            m_FileName = e.Value.ToLower();
            XAttribute audioMode = root.Attribute(AUDIO_MODE);
            if (audioMode != null)
            {
                // Enum.Parse throws an ArgumentException for a name that is not an AudioMode
                // member, so bad input ends in an exception rather than false.
                m_AudioMode = (AudioMode)Enum.Parse(typeof(AudioMode), audioMode.Value, true);
                // audioContent is read only when audioMode exists; alone it is ignored.
                XAttribute audioContent = root.Attribute(AUDIO_CONTENT);
                if (audioContent != null)
                    m_AudioContent = audioContent.Value;
            }
            return true;
        }
    }
}
