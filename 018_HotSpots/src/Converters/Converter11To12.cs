/*
 * Upgrades a HotSpots config.xml from the 1.1 layout to 1.2. Deserialize reads the root's audio
 * attribute, the Instructions text and the questions element into fields. Serialize then builds a
 * new TableApplication document from those fields and saves it over the same file. The fields
 * carry the state between the two calls, so Deserialize must succeed before Serialize runs. In the
 * new layout the audio moves from the root onto the Instructions element as audioMode and
 * audioContent attributes.
 */
using System;
using System.Xml.Linq;
using mivaVel.ContentConverter;

namespace Converters
{
    /// <summary>
    /// Apply 1.1 to 1.2
    /// </summary>
    class Converter11To12 : IConverter
    {
        // Constants
        private const string CONFIG_XML = "config.xml";
        private const string TABLE_APPLICATION = "TableApplication";
        private const string APPLICATION_NAME = "HotSpots";
        private const string NAME = "name";
        private const string VERSION = "version";
        private const string OLD_VERSION = "1.1";
        private const string NEW_VERSION = "1.2";
        private const string INSTRUCTIONS = "Instructions";
        private const string AUDIO = "audio";
        private const string AUDIO_MODE = "audioMode";
        private const string AUDIO_MODE_FILE = "file";
        private const string AUDIO_CONTENT = "audioContent";
        private const string QUESTIONS = "questions";

        private string m_Audio;
        private string m_Instructions;
        private XElement m_Questions;

        internal Converter11To12()
        {
        }

        /// <summary>
        /// Matches only the exact string "1.1"; dir is not used.
        /// </summary>
        public bool CheckVersion(string dir, string ver)
        {
            if (ver == null || ver != OLD_VERSION)
            {
                return false;
            }
            return true;
        }

        public bool Deserialize(string dir)
        {
            XDocument doc;

            try
            {
                // The path is built by plain concatenation, so dir must already end with a
                // separator. Any load or parse failure is reported as false.
                doc = XDocument.Load(dir + CONFIG_XML);
            }
            catch (Exception)
            {
                return false;
            }

            XElement table = doc.Element(TABLE_APPLICATION);
            if (table == null)
            {
                return false;
            }

            // Load audio
            XAttribute attri_audio = table.Attribute(AUDIO);
            // An empty audio attribute counts as missing, which leaves m_Audio null so Serialize
            // writes no audio attributes.
            if (attri_audio != null && attri_audio.Value.Length > 0)
            {
                this.m_Audio = attri_audio.Value;
            }

            // Load instructions
            XElement element_instructions = table.Element(INSTRUCTIONS);
            if (element_instructions != null && element_instructions.Value.Length > 0)
            {
                this.m_Instructions = element_instructions.Value;
            }

            // Load questions
            this.m_Questions = table.Element(QUESTIONS);
            // questions is the only required child; a file without it is rejected.
            if (this.m_Questions == null)
            {
                return false;
            }

            return true;
        }

        public bool Serialize(string dir)
        {
            XDocument doc = new XDocument();
            XElement app = new XElement(TABLE_APPLICATION);
            doc.Add(app);

            XAttribute attri_name = new XAttribute(NAME, APPLICATION_NAME);
            app.Add(attri_name);
            XAttribute attri_version = new XAttribute(VERSION, NEW_VERSION);
            app.Add(attri_version);

            // Save instructions
            XElement element_instructions;
            // Instructions is always written, and is left empty when the source had no text.
            if (this.m_Instructions != null)
            {
                element_instructions = new XElement(INSTRUCTIONS, this.m_Instructions);
            }
            else
            {
                element_instructions = new XElement(INSTRUCTIONS);
            }
            app.Add(element_instructions);

            // Save audio
            if (this.m_Audio != null)
            {
                // Audio from 1.1 is always written as file mode, with the old attribute value as
                // its content.
                XAttribute attri_audioMode = new XAttribute(AUDIO_MODE, AUDIO_MODE_FILE);
                element_instructions.Add(attri_audioMode);
                XAttribute attri_audioContent = new XAttribute(AUDIO_CONTENT, this.m_Audio);
                element_instructions.Add(attri_audioContent);
            }

            // Save questions
            app.Add(this.m_Questions);

            try
            {
                // Overwrites the source file in place.
                doc.Save(dir + CONFIG_XML);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }
    }
}
