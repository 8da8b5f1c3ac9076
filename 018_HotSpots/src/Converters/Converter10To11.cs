/*
 * Upgrades a HotSpots content directory from the layout with no version marker, where each
 * question sits in its own *.config mapping file, to version 1.1, where a single config.xml holds
 * everything. CheckVersion decides whether the directory qualifies. Deserialize reads config.xml,
 * any intro audio file and every mapping file into the three fields. Serialize writes the merged
 * config.xml and then deletes the mapping files. Serialize writes only what the fields hold, so
 * Deserialize must run first on the same converter.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using mivaVel.ContentConverter;

namespace Converters
{
    internal class Converter10To11 : IConverter
    {
        private const string CONFIG_XML = "config.xml";
        private const string DOT_CONFIG = ".config";
        private const string STAR_DOT_CONFIG = "*.config";
        private const string TABLE_APPLICATION = "TableApplication";
        private const string APPLICATION_NAME = "HotSpots";
        private const string NAME = "name";
        private const string VERSION = "version";
        private const string NEW_VERSION = "1.1";
        private const string INSTRUCTIONS = "Instructions";
        private const string AUDIO = "audio";
        private const string INTRO_WAV = "intro.wav";
        private const string INTRO_MP3 = "intro.mp3";
        private const string QUESTIONS = "questions";
        private const string MAPPING = "mapping";

        private string m_Instructions;
        private string m_Audio;
        /// <summary>
        /// Holds the root element of each mapping file read by Deserialize, already tagged with a
        /// name attribute, in the order the files were enumerated.
        /// </summary>
        private List<XElement> m_Mappings;

        internal Converter10To11()
        {
            m_Mappings = new List<XElement>();
        }

        public bool CheckVersion(string dir, string ver)
        {
            // A non-null version means the content already carries a version marker, so this
            // converter does not apply.
            if (ver != null)
            {
                return false;
            }

            // With no mapping files there is nothing to merge, so a directory that Serialize has
            // already converted also fails this check.
            if (Directory.GetFiles(dir, STAR_DOT_CONFIG).Length == 0)
            {
                return false;
            }

            return true;
        }

        public bool Deserialize(String dir)
        {
            XDocument document;
            try
            {
                // The path is built by plain concatenation, so dir must end with a path separator.
                document = XDocument.Load(dir + CONFIG_XML);
            }
            catch (Exception)
            {
                return false;
            }

            var tableApplication = document.Element(TABLE_APPLICATION);
            if (tableApplication == null)
            {
                // invalid document
                return false;
            }

            // The WAV file wins when both intro files exist. When neither exists, m_Audio stays
            // null and Serialize omits the audio attribute.
            if (File.Exists(dir + INTRO_WAV))
            {
                m_Audio = INTRO_WAV;
            }
            else if (File.Exists(dir + INTRO_MP3))
            {
                m_Audio = INTRO_MP3;
            }

            var instructions = tableApplication.Element(INSTRUCTIONS);
            if (instructions != null)
            {
                m_Instructions = instructions.Value;
            }

            // Get the legacy mapping files
            foreach (string file in Directory.GetFiles(dir, STAR_DOT_CONFIG))
            {
                var info = new FileInfo(file);
                try
                {
                    // One unreadable or wrongly rooted mapping file fails the whole conversion,
                    // but the fields filled so far keep their values.
                    document = XDocument.Load(info.FullName);
                }
                catch (Exception)
                {
                    return false;
                }

                var mapping = document.Element(MAPPING);
                if (mapping == null)
                {
                    // invalid
                    return false;
                }

                // The name is the file name cut at its last ".config", so "q1.config" gives
                // name="q1".
                var attr = new XAttribute(NAME, info.Name.Substring(0,
                    info.Name.LastIndexOf(DOT_CONFIG)));
                mapping.Add(attr);
                m_Mappings.Add(mapping);
            }

            return true;
        }

        public bool Serialize(String dir)
        {
            var document = new XDocument();
            var tableApplication = new XElement(TABLE_APPLICATION);
            document.Add(tableApplication);

            var name = new XAttribute(NAME, APPLICATION_NAME);
            tableApplication.Add(name);

            var version = new XAttribute(VERSION, NEW_VERSION);
            tableApplication.Add(version);

            if (m_Audio != null)
            {
                var audio = new XAttribute(AUDIO, m_Audio);
                tableApplication.Add(audio);
            }

            // When no Instructions element was read, m_Instructions is null and this writes an
            // empty Instructions element.
            var instructions = new XElement(INSTRUCTIONS, m_Instructions);
            tableApplication.Add(instructions);

            var questions = new XElement(QUESTIONS);

            foreach (var x in m_Mappings)
            {
                questions.Add(x);
            }

            tableApplication.Add(questions);

            try
            {
                document.Save(dir + CONFIG_XML);
            }
            catch (Exception)
            {
                return false;
            }

            // Remove the legacy mapping files
            foreach (string file in Directory.GetFiles(dir, STAR_DOT_CONFIG))
            {
                var info = new FileInfo(file);
                File.Delete(info.FullName);
            }

            return true;
        }
    }
}
