/*
 * Converts multiple-choice content from the 1.0 layout to 1.1 by reading config.xml in a content
 * folder and writing a new config.xml in its place. Deserialize stores three things in the
 * instance fields: the Instructions text, the activities element and the name of an intro audio
 * file. Serialize then builds a fresh TableApplication document from those fields, so the two must
 * run in that order on the same instance. The activities element is carried over as read; only the
 * root attributes and the Instructions element are rebuilt.
 */
using System;
using System.Xml.Linq;

namespace Converters
{
    class Converter10To11 : mivaVel.ContentConverter.IConverter
    {      
        #region Constants
        private const string CONFIG_XML = "config.xml";
        private const string DOT_XML = "*.xml";
        private const string INTRO_WAV = "intro.wav";
        private const string INTRO_MP3 = "intro.mp3";
        private const string TABLE_APPLICATION = "TableApplication";
        private const string APPLICATION_NAME = "MultipleChoice";
        private const string NAME = "name";
        private const string VERSION = "version";
        private const string NEW_VERSION = "1.1";
        private const string INSTRUCTIONS = "Instructions";
        private const string AUDIO = "audio";
        private const string ACTIVITIES = "activities";
        #endregion

        #region Fields
        /// <summary>
        /// Instructions text, left null when config.xml has no Instructions element.
        /// </summary>
        private string m_Instructions;
        /// <summary>
        /// File name of the intro audio, not a full path; null when neither intro file exists.
        /// </summary>
        private string m_Audio;
        private XElement m_ActivityModels;
        #endregion

        #region Initialization
        /// <summary>
        /// Accepts the folder when it holds zero or one .xml file, whatever ver says; for example a
        /// folder with config.xml and one other .xml file is rejected.
        /// </summary>
        public bool CheckVersion(string dir, string ver)
        {
            // first check whether there were other xml files
            if (System.IO.Directory.GetFiles(dir, DOT_XML).Length > 1)
            {
                return false;
            }

            return true;
        }
        #endregion

        #region API
        public bool Deserialize(string dir)
        {
            XDocument doc;
            try
            {
                // dir is joined to the file name with no separator, so it must already end with
                // one.
                doc = XDocument.Load(dir + CONFIG_XML);
            }
            catch (System.Exception)
            {
                return false;
            }
            XElement root = doc.Element(TABLE_APPLICATION);
            if (root == null)
            {
                return false;
            }
            XElement instructions = root.Element(INSTRUCTIONS);
            if (instructions != null)
            {
                m_Instructions = instructions.Value;
            }
            // The wav file wins when both exist.
            if (System.IO.File.Exists(dir + INTRO_WAV))
            {
                m_Audio = INTRO_WAV;
            }
            else if (System.IO.File.Exists(dir + INTRO_MP3))
            {
                m_Audio = INTRO_MP3;
            }
            XElement activities = root.Element(ACTIVITIES);
            if (activities == null)
            {
                // Without an activities element there is nothing to carry over, so the whole
                // conversion fails here.
                return false;
            }
            m_ActivityModels = activities;

            return true;
        }

        public bool Serialize(string dir)
        {
            XDocument doc = new XDocument();
            XElement root = new XElement(TABLE_APPLICATION);
            doc.Add(root);
            XAttribute name = new XAttribute(NAME, APPLICATION_NAME);
            root.Add(name);
            XAttribute version = new XAttribute(VERSION, NEW_VERSION);
            root.Add(version);
            // The audio attribute is only written when an intro file was found during Deserialize.
            if (m_Audio != null)
            {
                XAttribute audio = new XAttribute(AUDIO, m_Audio);
                root.Add(audio);
            }          
            // A null m_Instructions yields an empty Instructions element rather than no element.
            XElement instructions = new XElement(INSTRUCTIONS, m_Instructions);
            root.Add(instructions);
            root.Add(m_ActivityModels);

            try
            {
                doc.Save(dir + CONFIG_XML);
            }
            catch ( System.Exception )
            {
                return false;
            }

            return true;
        }
        #endregion

    }
}
