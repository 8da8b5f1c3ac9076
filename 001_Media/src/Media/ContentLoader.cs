/*
 * Reads a version 2.5 Media config document into read-only settings and a list of MediaModel
 * entries. The constructor first sets defaults: both scale limits 1.0, presentation off and an
 * empty list. It then checks the TableApplication root, its optional name and its required
 * version; a wrong root, name or version ends the constructor early with only those defaults.
 * Otherwise it reads the background, the instructions with their audio settings, the scale limits
 * and the presentation flag. Finally it hands each FileXML child to MediaModel.Deserialize.
 * Malformed enum, number or boolean text throws out of the constructor.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using mivaVel.Overlay;

namespace Media
{
    public class ContentLoader
    {
        private const string TABLE_APPLICATION = "TableApplication";
        private const string NAME = "name";
        private const string MEDIA = "Media";
        private const string VERSION = "version";
        private const string VERSION_NUMBER = "2.5";
        private const string INSTRUCTIONS = "Instructions";
        private const string AUDIO_MODE = "audioMode";
        private const string AUDIO_CONTENT = "audioContent";
        private const string AUDIO = "audio";
        private const string INTRO_MP3 = "intro.mp3";
        private const string INTRO_WAV = "intro.wav";
        private const string BACKGROUND = "background";
        private const string MAX_SCALE = "MaxScale";
        private const string MIN_SCALE = "MinScale";
        private const string PRESENTATION = "Presentation";
        private const string ARRAY_OF_FILE_XML = "ArrayOfFileXML";
        private const string FILE_XML = "FileXML";
        private const string FILE_NAME = "FileName";

        #region Member Variables

        /// <summary>
        /// Stays null when Instructions is absent or its text is empty, so callers can test for
        /// null rather than for an empty string.
        /// </summary>
        private string m_InstructionsText;
        private AudioMode m_InstructionsAudioMode;
        private string m_InstructionsAudioContent;
        private string m_Background;
        private bool m_Presentation;
        private double m_MinScale;
        private double m_MaxScale;
        /// <summary>
        /// Created before any check, so MediaModels is never null, only empty, even for a rejected
        /// document.
        /// </summary>
        private List<MediaModel> m_MediaModels;

        #endregion

        #region Properties

        public string InstructionsText
        {
            get
            {
                return this.m_InstructionsText;
            }
        }

        public AudioMode InstructionsAudioMode
        {
            get
            {
                return this.m_InstructionsAudioMode;
            }
        }

        public string InstructionsAudioContent
        {
            get
            {
                return this.m_InstructionsAudioContent;
            }
        }

        public string Background
        {
            get
            {
                return this.m_Background;
            }
        }

        public bool Presentation
        {
            get
            {
                return this.m_Presentation;
            }
        }

        public double MinScale
        {
            get
            {
                return this.m_MinScale;
            }
        }

        public double MaxScale
        {
            get
            {
                return this.m_MaxScale;
            }
        }

        public List<MediaModel> MediaModels
        {
            get
            {
                return this.m_MediaModels;
            }
        }

        #endregion

        #region Constructor

        public ContentLoader(XDocument root)
        {
            this.m_InstructionsAudioMode = default(AudioMode);
            this.m_MaxScale = 1.0;
            this.m_MinScale = 1.0;
            this.m_Presentation = false;
            this.m_MediaModels = new List<MediaModel>();

            XElement table = root.Element(TABLE_APPLICATION);
            if (table == null)
            {
                return;
            }

            XAttribute name = table.Attribute(NAME);
            // A missing name attribute is tolerated; only a name that is present with a value
            // other than Media rejects the document. Version, in contrast, must be present and
            // exactly the text 2.5, so 2.50 or 1.1 are refused.
            if (name != null && name.Value != MEDIA)
            {
                return;
            }

            XAttribute version = table.Attribute(VERSION);
            if (version == null || version.Value != VERSION_NUMBER)
            {
                return;
            }

            XAttribute background = table.Attribute(BACKGROUND);
            if (background != null)
            {
                this.m_Background = background.Value;
            }

            XElement instructions = table.Element(INSTRUCTIONS);
            if (instructions != null)
            {
                if (instructions.Value.Length > 0)
                {
                    this.m_InstructionsText = instructions.Value;
                }

                XAttribute audioMode = instructions.Attribute(AUDIO_MODE);
                if (audioMode != null)
                {
                    // The match is case-insensitive, so the casing in the file need not match the
                    // AudioMode member. Text that names no member makes Enum.Parse throw.
                    this.m_InstructionsAudioMode = (AudioMode)Enum.Parse(typeof(AudioMode), audioMode.Value, true);

                    // audioContent is read only when audioMode is present; on its own it is
                    // ignored.
                    XAttribute audioContent = instructions.Attribute(AUDIO_CONTENT);
                    if (audioContent != null)
                    {
                        this.m_InstructionsAudioContent = audioContent.Value;
                    }
                }
            }

            XElement maxScale = table.Element(MAX_SCALE);
            if (maxScale != null)
            {
                // double.Parse uses the current culture and throws on malformed text.
                this.m_MaxScale = double.Parse(maxScale.Value);
            }

            XElement minScale = table.Element(MIN_SCALE);
            if (minScale != null)
            {
                this.m_MinScale = double.Parse(minScale.Value);
            }

            XElement presentation = table.Element(PRESENTATION);
            if (presentation != null)
            {
                // bool.Parse accepts True or False in any casing, with surrounding whitespace, and
                // throws on anything else, such as 1 or yes.
                this.m_Presentation = bool.Parse(presentation.Value);
            }

            XElement arrayOfFileXML = table.Element(ARRAY_OF_FILE_XML);
            if (arrayOfFileXML == null)
            {
                return;
            }

            List<XElement> fileXMLs = new List<XElement>(arrayOfFileXML.Elements(FILE_XML));
            // Stops at the first FileXML that MediaModel fails to deserialize and keeps the models
            // already added. For example, with three entries where the second fails, MediaModels
            // ends with one model.
            foreach (XElement fileXML in fileXMLs)
            {
                MediaModel mediaModel = new MediaModel();
                if (!mediaModel.Deserialize(fileXML))
                {
                    return;
                }

                m_MediaModels.Add(mediaModel);
            }
        }
        #endregion
    }
}
