/*
 * Upgrades a Media content folder's config.xml from its unversioned layout to version 1.1.
 * Deserialize loads the old file and requires a TableApplication root that holds ArrayOfFileXML.
 * It records which intro audio and background image files sit beside config.xml, and keeps the
 * Instructions text and the ArrayOfFileXML, Presentation, MaxScale and MinScale elements in
 * fields. Serialize builds a new TableApplication from those fields and overwrites config.xml, so
 * it depends on Deserialize having returned true on the same instance. Both methods join dir and
 * file names by plain concatenation, so dir must end with a path separator.
 */
using System;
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
        private const string APPLICATION_NAME = "Media";
        private const string NAME = "name";
        private const string VERSION = "version";
        private const string NEW_VERSION = "1.1";
        private const string INSTRUCTIONS = "Instructions";
        private const string AUDIO = "audio";
        private const string INTRO_WAV = "intro.wav";
        private const string INTRO_MP3 = "intro.mp3";
        private const string BACKGROUND = "background";
        private const string BACKGROUND_BMP = "background.bmp";
        private const string BACKGROUND_PNG = "background.png";
        private const string BACKGROUND_JPG = "background.jpg";
        private const string BACKGROUND_GIF = "background.gif";
        private const string ARRAY_OF_FILE_XML = "ArrayOfFileXML";
        private const string PRESENTATION = "Presentation";
        private const string MAX_SCALE = "MaxScale";
        private const string MIN_SCALE = "MinScale";

        private string m_Audio;
        private string m_Background;
        private string m_Instructions;
        private XElement m_ArrayOfFileXML;
        private XElement m_Presenation;
        private XElement m_MaxScale;
        private XElement m_MinScale;

        internal Converter10To11()
        {
        }

        #region IConverter Members

        /// <summary>
        /// Accepts only content that has no version at all. dir is not consulted, so any non-null
        /// version is refused, including one already at 1.1.
        /// </summary>
        public bool CheckVersion(string dir, string ver)
        {
            if (ver == null)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns false before any field is set when config.xml is missing or not well-formed XML,
        /// or when its root is not TableApplication. A false caused by a missing ArrayOfFileXML
        /// comes after the audio, background and instructions fields have already been stored.
        /// </summary>
        public bool Deserialize(string dir)
        {
            XDocument config;
            try
            {
                config = XDocument.Load(dir + CONFIG_XML);
            }
            catch (Exception)
            {
                return false;
            }

            XElement table = config.Element(TABLE_APPLICATION);
            if (table == null)
            {
                return false;
            }

            // The first existing candidate wins: when both intro.wav and intro.mp3 are present,
            // intro.wav is recorded. When neither exists, m_Audio stays null and Serialize writes
            // no audio attribute.
            if (File.Exists(dir + INTRO_WAV))
            {
                this.m_Audio = INTRO_WAV;
            }
            else if (File.Exists(dir + INTRO_MP3))
            {
                this.m_Audio = INTRO_MP3;
            }

            // Backgrounds are tried in the fixed order bmp, png, jpg, gif, and only the bare file
            // name is kept, not the full path.
            if (File.Exists(dir + BACKGROUND_BMP))
            {
                this.m_Background = BACKGROUND_BMP;
            }
            else if (File.Exists(dir + BACKGROUND_PNG))
            {
                this.m_Background = BACKGROUND_PNG;
            }
            else if (File.Exists(dir + BACKGROUND_JPG))
            {
                this.m_Background = BACKGROUND_JPG;
            }
            else if (File.Exists(dir + BACKGROUND_GIF))
            {
                this.m_Background = BACKGROUND_GIF;
            }

            XElement instructions = table.Element(INSTRUCTIONS);
            if (instructions != null)
            {
                // Value joins all descendant text, so any markup nested inside Instructions is
                // flattened to plain text.
                m_Instructions = instructions.Value;
            }

            m_ArrayOfFileXML = table.Element(ARRAY_OF_FILE_XML);
            if (m_ArrayOfFileXML == null)
            {
                return false;
            }

            m_Presenation = table.Element(PRESENTATION);
            m_MaxScale = table.Element(MAX_SCALE);
            m_MinScale = table.Element(MIN_SCALE);

            return true;
        }

        /// <summary>
        /// Writes the attributes first: name Media, version 1.1, then audio and background when
        /// they are set. Then it writes the elements Instructions, ArrayOfFileXML and whichever of
        /// Presentation, MaxScale and MinScale were found, in that order. A failed save, such as to
        /// a read-only file, returns false.
        /// </summary>
        public bool Serialize(string dir)
        {
            XDocument doc = new XDocument();

            XElement table = new XElement(TABLE_APPLICATION);
            doc.Add(table);
            XAttribute name = new XAttribute(NAME, APPLICATION_NAME);
            table.Add(name);
            XAttribute version = new XAttribute(VERSION, NEW_VERSION);
            table.Add(version);

            if (m_Audio != null)
            {
                XAttribute audio = new XAttribute(AUDIO, m_Audio);
                table.Add(audio);
            }

            if (m_Background != null)
            {
                XAttribute background = new XAttribute(BACKGROUND, m_Background);
                table.Add(background);
            }

            // When no Instructions element was read, m_Instructions is null and LINQ to XML writes
            // an empty Instructions element.
            XElement instructions = new XElement(INSTRUCTIONS, m_Instructions);
            table.Add(instructions);

            // The element read by Deserialize is carried over with its FileXML children unchanged.
            table.Add(m_ArrayOfFileXML);

            if (m_Presenation != null)
            {
                table.Add(m_Presenation);
            }

            if (m_MaxScale != null)
            {
                table.Add(m_MaxScale);
            }

            if (m_MinScale != null)
            {
                table.Add(m_MinScale);
            }

            try
            {
                doc.Save(dir + CONFIG_XML);
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        #endregion
    }
}
