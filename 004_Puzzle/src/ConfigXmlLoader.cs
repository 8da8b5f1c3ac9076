/*
 * Reads an application config XML document once, in the constructor, and exposes the instructions
 * text, instructions audio mode and content, background and read-out flag as read-only properties.
 * Later sources override earlier ones for the audio settings: an intro.mp3 or intro.wav found in
 * the app's content folder comes first, then an audio attribute on the root, then an audioMode
 * attribute on the Instructions element. If the root element is missing or names another
 * application, the constructor stops early and the defaults stay.
 */
using System;
using mivaVel;
using mivaVel.Overlay;
using mivaVel.Content;
using System.Xml.Linq;
using System.IO;

namespace Puzzle
{
    public class ConfigXmlLoader
    {
        private const string TABLE_APPLICATION = "TableApplication";
        private const string NAME = "name";
        private const string PUZZLE = "Puzzle";
        private const string VERSION = "version";
        private const string VERSION_NUMBER = "2.5";

        private const string INSTRUCTIONS = "Instructions";
        private const string AUDIO_MODE = "audioMode";
        private const string AUDIO_CONTENT = "audioContent";

        private const string AUDIO = "audio";
        private const string BACKGROUND = "background";

        private const string INTROMP3 = "intro.mp3";
        private const string INTROWAV = "intro.wav";

        private const string READ_OUT_QUESTION = "readOutQuestion";


        private string m_InstructionsText;
        public string InstructionsText { get { return m_InstructionsText; } }

        private AudioMode m_InstructionsAudioMode;
        public AudioMode InstructionsAudioMode { get { return m_InstructionsAudioMode; } }

        private string m_InstructionsAudioContent;
        public string InstructionsAudioContent { get { return m_InstructionsAudioContent; } }

        private string m_Background;
        public string Background { get { return m_Background; } }

        private bool m_ReadOutQuestion;
        public bool ReadOutQuestion { get { return m_ReadOutQuestion; } }

        public ConfigXmlLoader(XDocument root)
        {
            // Defaults that hold whenever the document is missing parts or parsing stops early.
            m_InstructionsAudioMode = AudioMode.None;
            m_ReadOutQuestion = false;

            XElement itemRoot = root.Element(TABLE_APPLICATION);
            if (itemRoot == null)
                return;

            //Make sure this is a Puzzle Config file
            XAttribute attribute = itemRoot.Attribute(NAME);
            // A root with no name attribute is still accepted; only a name other than Puzzle stops
            // loading.
            if (attribute != null &&
                attribute.Value != PUZZLE)
                return;

            attribute = itemRoot.Attribute(BACKGROUND);
            if (attribute != null)
            {
                m_Background = attribute.Value;
            }

            //Check to see if the files exists in the folder
            ContentManager cm = new ContentManager();
            string folder = cm.GetContentFolderForApp();
            // The folder string is joined directly to the file name, so the returned path must
            // already end with a separator. mp3 wins when both files exist.
            if (File.Exists(folder + INTROMP3))
            {
                m_InstructionsAudioContent = INTROMP3;
                m_InstructionsAudioMode = AudioMode.File;
            }
            else if (File.Exists(folder + INTROWAV))
            {
                m_InstructionsAudioContent = INTROWAV;
                m_InstructionsAudioMode = AudioMode.File;
            }

            //Voice Instructions            
            attribute = itemRoot.Attribute("audio");
            // A root audio attribute replaces any intro file found above, and always sets the mode
            // to File.
            if (attribute != null)
            {
                m_InstructionsAudioMode = AudioMode.File;
                m_InstructionsAudioContent = attribute.Value;
            }

            // From here itemRoot points at the Instructions element, not the root.
            itemRoot = itemRoot.Element(INSTRUCTIONS);
            if (itemRoot != null)
            {
                // Empty instructions text leaves InstructionsText null rather than empty.
                if (itemRoot.Value.Length > 0)
                {
                    m_InstructionsText = itemRoot.Value;
                }

                attribute = itemRoot.Attribute(AUDIO_MODE);
                if (attribute != null)
                {
                    // Parsing ignores case, so "file" and "File" both match; a value that is not
                    // an AudioMode name throws ArgumentException out of the constructor.
                    m_InstructionsAudioMode = (AudioMode)Enum.Parse(typeof(AudioMode), attribute.Value, true);

                    // If audioContent is absent, the content chosen above is kept under the new
                    // mode.
                    attribute = itemRoot.Attribute(AUDIO_CONTENT);
                    if (attribute != null)
                    {
                        m_InstructionsAudioContent = attribute.Value;
                    }
                }
            }
        }
    }
}
