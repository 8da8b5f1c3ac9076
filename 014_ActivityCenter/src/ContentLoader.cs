/*
 * Reads the Home folder's config.xml for an optional background image and instruction text and
 * audio, after first running the content converters over that folder. All the work happens in the
 * constructor. The properties then expose what was read, or the empty and None defaults when the
 * upgrade fails or the file does not match.
 */
using System;
using System.Xml.Linq;
using mivaVel.ContentConverter;
using mivaVel.Overlay;
using mivaVel.Table;
using Converters;

namespace ActivityCenter
{
    public class ContentLoader
    {
        public const string CONFIG_FILENAME = "config.xml";
        public const string CONFIG_FOLDER = "Home";
        const string TABLE_APPLICATION = "TableApplication";
        const string NAME = "name";
        const string HOME = "Home";
        const string VERSION = "version";
        const string VERSION_NUMBER = "2.5";
        const string INSTRUCTIONS = "Instructions";
        const string AUDIO_MODE = "audioMode";
        const string AUDIO_CONTENT = "audioContent";
        const string AUDIO = "audio";
        const string BACKGROUND = "background";

        string m_instructionsText;
        AudioMode m_instructionsAudioMode;
        string m_instructionsAudioContent;
        string m_background;

        public string InstructionsText { get { return m_instructionsText; } }
        public AudioMode InstructionsAudioMode { get { return m_instructionsAudioMode; } }
        public string InstructionsAudioContent { get { return m_instructionsAudioContent; } }
        public string Background { get { return m_background; } }

        /// <summary>
        /// The defaults are set first so that every early return below leaves the loader in a
        /// usable, empty state.
        /// </summary>
        public ContentLoader()
        {
            m_instructionsText = "";
            m_instructionsAudioMode = AudioMode.None;
            m_instructionsAudioContent = "";
            m_background = "";

            string directory = TableManager.ContentDirectory + CONFIG_FOLDER + "\\";

            // When the converters report failure, config.xml is never read.
            if (!UpgradeContent(directory))
                return;

            // A missing or malformed config.xml makes XDocument.Load throw, and that exception
            // leaves this constructor.
            XDocument tableDoc = XDocument.Load(directory + CONFIG_FILENAME);
            XElement tableApp = tableDoc.Element(TABLE_APPLICATION);
            if (tableApp == null) return;

            XAttribute name = tableApp.Attribute(NAME);
            // An absent name attribute is accepted; only a name that is present and not "Home"
            // rejects the file.
            if (name != null && name.Value != HOME) return;

            XAttribute version = tableApp.Attribute(VERSION);
            // The version must equal the text "2.5" exactly, so "2.50" is rejected.
            if (version == null || version.Value != VERSION_NUMBER) return;

            XAttribute background = tableApp.Attribute(BACKGROUND);
            if (background != null)
                m_background = directory + background.Value;

            XElement instructions = tableApp.Element(INSTRUCTIONS);
            if (instructions != null)
            {
                if (instructions.Value.Length > 0)
                    m_instructionsText = instructions.Value;

                XAttribute audioMode = instructions.Attribute(AUDIO_MODE);
                if (audioMode != null)
                {
                    // Parsing ignores case, so "file" and "File" give the same mode. A value that
                    // is not a member makes Enum.Parse throw after the background has already been
                    // stored.
                    m_instructionsAudioMode = (AudioMode)Enum.Parse(typeof(AudioMode), audioMode.Value, true);
                    XAttribute audioContent = instructions.Attribute(AUDIO_CONTENT);
                    if (audioContent != null)
                    {
                        // Only File mode turns the content into a path, so "a.wav" becomes
                        // directory + "a.wav". Any other mode keeps the attribute text as written.
                        if (m_instructionsAudioMode == AudioMode.File)
                            m_instructionsAudioContent = directory + audioContent.Value;
                        else
                            m_instructionsAudioContent = audioContent.Value;
                    }
                }
            }
        }

        private bool UpgradeContent(string path)
        {
            if (!ContentConverter.Convert(ConverterFactory.CreateConverters(), path))
                return false;
            
            return true;
        }
    }
}
