using System;
using System.Linq;
using mivaVel.ContentConverter;
using System.Xml.Linq;
using System.IO;


namespace Converters
{
    /// <summary>
    /// Upgrades content from 1.0 to 1.1
    /// </summary>
    /// <remarks>
    /// May not be needed
    /// </remarks>
    class Converter10To11 : IConverter
    {
        /// <summary>
        /// Config File Name Constant
        /// </summary>
        private const string CONFIG_XML = "config.xml";
        /// <summary>
        /// Dot Config Constant
        /// </summary>
        private const string DOT_CONFIG = ".config";
        /// <summary>
        /// Star.Config Constant
        /// </summary>
        private const string STAR_DOT_CONFIG = "*.config";
        /// <summary>
        /// CollaborativeLearning Const
        /// </summary>        
        private const string COLLABORATIVELEARNING = "CollaborativeLearning";
        /// <summary>
        /// Table Application Const
        /// </summary>
        private const string TABLE_APPLICATION = "TableApplication";
        /// <summary>
        /// Application Name Const
        /// </summary>
        private const string APPLICATION_NAME = "Home";
        /// <summary>
        /// Name Const
        /// </summary>
        private const string NAME = "name";
        /// <summary>
        /// Version Const
        /// </summary>
        private const string VERSION = "version";
        /// <summary>
        /// 1.0 Const
        /// </summary>
        private const string OLD_VERSION = "1.0";
        /// <summary>
        /// 1.1 Const
        /// </summary>
        private const string NEW_VERSION = "1.1";
        /// <summary>
        /// Instructions Const
        /// </summary>
        private const string INSTRUCTIONS = "Instructions";
        /// <summary>
        /// Audio Attrib
        /// </summary>
        private const string AUDIO = "audio";
        /// <summary>
        /// Intro.wav
        /// </summary>
        private const string INTRO_WAV = "intro.wav";
        /// <summary>
        /// Intro.mp3
        /// </summary>
        private const string INTRO_MP3 = "intro.mp3";
        /// <summary>
        /// Background Attribute
        /// </summary>
        private const string BACKGROUND = "background";
        /// <summary>
        /// Background.bmp
        /// </summary>
        private const string BACKGROUND_BMP = "background.bmp";
        /// <summary>
        /// background.png
        /// </summary>
        private const string BACKGROUND_PNG = "background.png";
        /// <summary>
        /// Background.jpg
        /// </summary>
        private const string BACKGROUND_JPG = "background.jpg";
        /// <summary>
        /// Background.gif
        /// </summary>
        private const string BACKGROUND_GIF = "background.gif";

        /// <summary>
        /// Audio Name
        /// </summary>
        string m_Audio;
        /// <summary>
        /// Background
        /// </summary>
        string m_Background;
        /// <summary>
        /// Instructions
        /// </summary>
        string m_Instructions;
        /// <summary>
        /// Internal Ctor
        /// </summary>
        internal Converter10To11()
        {
        }

        /// <summary>
        /// Check for 1.0 version. if the version is null that means it has no version and
        /// therefore version 1.0.
        /// </summary>
        /// <param name="dir"></param>
        /// <param name="ver"></param>
        /// <returns></returns>
        public bool CheckVersion(string dir, string ver)
        {
            // A missing version means 1.0, so content with any version string is never converted
            // by this class. The dir argument is not used.
            if (ver != null)
                return false;
         
            return true;
        }

        /// <summary>
        /// Deserializes the current 1.0 format
        /// </summary>
        /// <returns></returns>
        public bool Deserialize(string dir)
        {
            //read old config
            //very simple at the moment
            XDocument xdoc;
            try
            {
                // dir must end with a path separator, because file names are joined by plain
                // concatenation. A missing or malformed file makes the method return false.
                xdoc = XDocument.Load(dir + CONFIG_XML);
            }
            catch (Exception)
            {
                return false;
            }

            // Only 1.0 files with a CollaborativeLearning root are accepted.
            XElement root = xdoc.Element(COLLABORATIVELEARNING);
            if (root == null)
                return false;

            //intro can be wav or mp3
            if (File.Exists(dir + INTRO_WAV))
            {
                m_Audio = INTRO_WAV;
            }
            else if (File.Exists(dir + INTRO_MP3))
            {
                m_Audio = INTRO_MP3;
            }

            //in 1.0 the background image can be bmp, jpg, png or gif
            if (File.Exists(dir + BACKGROUND_BMP))
            {
                m_Background = BACKGROUND_BMP;
            }
            else if (File.Exists(dir + BACKGROUND_PNG))
            {
                m_Background = BACKGROUND_PNG;
            }
            else if (File.Exists(dir + BACKGROUND_JPG))
            {
                m_Background = BACKGROUND_JPG;
            }
            else if (File.Exists(dir + BACKGROUND_GIF))
            {
                m_Background = BACKGROUND_GIF;
            }

            //instructions can be any length
            XElement instrElem = root.Element(INSTRUCTIONS);
            if (instrElem != null)
            {
                // Value joins all descendant text, so any markup inside Instructions is flattened
                // to text.
                m_Instructions = instrElem.Value;
            }

            return true;
        }

        /// <summary>
        /// Serializes the new 1.1 format
        /// </summary>
        /// <returns></returns>
        public bool Serialize(string dir)
        {
            // Fields set by an earlier Deserialize call on the same instance persist, so call
            // Deserialize once per directory before Serialize.
            XDocument xdoc = new XDocument();
            XElement tableApplication = new XElement(TABLE_APPLICATION);
            xdoc.Add(tableApplication);

            XAttribute name = new XAttribute(NAME, APPLICATION_NAME);
            tableApplication.Add(name);

            XAttribute version = new XAttribute(VERSION, NEW_VERSION);
            tableApplication.Add(version);

            if (m_Audio != null)
            {
                XAttribute introAudio = new XAttribute(AUDIO, m_Audio);
                tableApplication.Add(introAudio);
            }
            if (m_Background != null)
            {
                XAttribute background = new XAttribute(BACKGROUND, m_Background);
                tableApplication.Add(background);
            }
            // An Instructions element is always written. A null value produces an empty element.
            XElement instructions = new XElement(INSTRUCTIONS, m_Instructions);
            tableApplication.Add(instructions);

            try
            {
                // This overwrites config.xml in place, and the 1.0 contents are not kept.
                xdoc.Save(dir + CONFIG_XML);
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }
    }
}
