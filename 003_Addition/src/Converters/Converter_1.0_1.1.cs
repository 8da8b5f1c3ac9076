/*
 * Upgrades a version-1.0 content folder's config.xml, whose root element is Count, into the 1.1
 * layout rooted at TableApplication. CheckVersion accepts the folder only when no version is given
 * and that root exists. Deserialize then reads the instructions text, keeps the old root, and
 * looks for intro audio and background image files beside the config. Serialize writes a new
 * config.xml over the old one from that state, so it depends on a successful Deserialize on the
 * same instance first.
 */
using mivaVel.ContentConverter;
using System.Xml.Linq;
using System.IO;
using System;

namespace Converters
{
    // Converts 1.0 to 1.1 by adding Table Application name to TableApplication element
    class Converter10To11 : IConverter
    {
        /// <summary>
        /// Paths are built as dir plus file name, so dir must end with a separator.
        /// </summary>
        private const string CONFIG_XML = "config.xml";
        private const string TABLE_APPLICATION = "TableApplication";
        private const string COUNT = "Count";
        private const string APPLICATION_NAME = "Addition";
        private const string NAME = "name";
        private const string VERSION = "version";
        private const string NEW_VERSION = "1.1";
        private const string INSTRUCTIONS = "Instructions";
        private const string AUDIO = "audio";
        private const string INTRO_WAV = "intro.wav";
        private const string INTRO_MP3 = "intro.mp3";
        private const string BACKGROUND = "background";
        private const string BACKGROUND_BMP = "background.bmp";
        private const string BACKGROUND_JPG = "background.jpg";
        private const string BACKGROUND_PNG = "background.png";
        private const string BACKGROUND_GIF = "background.gif";


        /// <summary>
        /// Filled by Deserialize and read by Serialize; audio and background hold bare file names,
        /// or null when no file was found.
        /// </summary>
        private string m_Instructions;
        private string m_Audio;
        private string m_Background;

        /// <summary>
        /// The old root, kept so Serialize can copy its attributes.
        /// </summary>
        private XElement m_App;

        #region IConverter Members

        public bool CheckVersion(string dir, string ver)
        {
            // Only an unversioned folder qualifies; any version string means it is not 1.0.
            if(ver != null)
            {
                return false;
            }

            XDocument document;
            try
            {
                document = XDocument.Load(dir + CONFIG_XML);
            }
            catch(Exception)
            {
                return false;
            }

            // Element returns the root only if it is named Count, so any other root rejects the
            // folder.
            XElement root = document.Element(COUNT);
            if(root == null)
            {
                return false;
            }

            return true;
        }

        public bool Deserialize(string dir)
        {
            XDocument document;
            try
            {
                document = XDocument.Load(dir + CONFIG_XML);
            }
            catch(Exception)
            {
                return false;
            }

            XElement root = document.Element(COUNT);
            if(root == null)
            {
                return false;
            }

            // The WAV file wins over the MP3 when both exist.
            if(File.Exists(dir + INTRO_WAV))
            {
                m_Audio = INTRO_WAV;
            }
            else if(File.Exists(dir + INTRO_MP3))
            {
                m_Audio = INTRO_MP3;
            }

            // The first image found in the order bmp, jpg, png, gif is used.
            if (File.Exists(dir + BACKGROUND_BMP))
            {
                m_Background = BACKGROUND_BMP;
            }
            else if (File.Exists(dir + BACKGROUND_JPG))
            {
                m_Background = BACKGROUND_JPG;
            }
            else if (File.Exists(dir + BACKGROUND_PNG))
            {
                m_Background = BACKGROUND_PNG;
            }
            else if (File.Exists(dir + BACKGROUND_GIF))
            {
                m_Background = BACKGROUND_GIF;
            }

            XElement instructions = root.Element(INSTRUCTIONS);
            // Without an Instructions element, m_Instructions stays null and Serialize writes an
            // empty element.
            if(instructions != null)
            {
                m_Instructions = instructions.Value;
            }

            m_App = root;

            return true;
        }

        public bool Serialize(string dir)
        {
            XDocument document = new XDocument();

            // The new root gets name and version first, then audio and background when found, then
            // the old root's attributes.
            XElement root = new XElement(TABLE_APPLICATION);
            document.Add(root);

            XAttribute name = new XAttribute(NAME, APPLICATION_NAME);
            root.Add(name);
            XAttribute version = new XAttribute(VERSION, NEW_VERSION);
            root.Add(version);
            if (m_Audio != null)
            {
                XAttribute audio = new XAttribute(AUDIO, m_Audio);
                root.Add(audio);
            }
            if (m_Background != null)
            {
                XAttribute background = new XAttribute(BACKGROUND, m_Background);
                root.Add(background);
            }
            // Needs m_App from Deserialize. An old attribute with the same name as one already
            // added makes Add throw InvalidOperationException instead of returning false.
            root.Add(m_App.Attributes());

            // Only the instructions are carried over; other children of the old root are not
            // copied.
            XElement instructions = new XElement(INSTRUCTIONS, m_Instructions);
            root.Add(instructions);

            try
            {
                // Overwrites the config.xml that Deserialize read; a failed save returns false.
                document.Save(dir + CONFIG_XML);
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
