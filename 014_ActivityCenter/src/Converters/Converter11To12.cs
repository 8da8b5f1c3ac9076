/*
 * Converts a version 1.1 config.xml into the version 1.2 layout. Deserialize reads the audio,
 * background and instructions values from the old file into instance fields. Serialize then builds
 * a fresh document from those fields and writes it. Deserialize must run first on the same
 * instance, or Serialize writes only the name, the version and an empty Instructions element. In
 * 1.2 the audio moves from a root attribute onto the Instructions element.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using mivaVel.ContentConverter;

namespace Converters
{
    /// <summary>
    /// converter from version 1.1 to version 1.2.
    /// </summary>
    class Converter11To12 : IConverter
    {
        #region Constants
        /// <summary>
        /// The file name is appended to dir with no separator, so dir must end with one: "C:\data\"
        /// becomes "C:\data\config.xml".
        /// </summary>
        private const string CONFIG_XML = "config.xml";

        private const string TABLE_APPLICATION = "TableApplication";
        private const string APPLICATION_NAME = "Home";
        private const string NAME = "name";
        private const string VERSION = "version";

        private const string OLD_VERSION = "1.1";
        private const string NEW_VERSION = "1.2";

        private const string INSTRUCTIONS = "Instructions";
        private const string AUDIO = "audio";
        private const string AUDIO_MODE = "audioMode";
        private const string AUDIO_MODE_FILE = "file";
        private const string AUDIO_CONTENT = "audioContent";

        private const string BACKGROUND = "background";
        #endregion

        #region Private Members
        /// <summary>
        /// Each stays null until Deserialize finds a non-empty value, and null means Serialize
        /// leaves that item out. A later Deserialize on a file without a value keeps the earlier
        /// one.
        /// </summary>
        private string m_Audio;
        private string m_Background;
        private string m_Instructions;
        #endregion

        #region Constructors
        internal Converter11To12()
        {
        }
        #endregion

        #region Public Methods

        #region IConverter methods
        public bool CheckVersion(string dir, string ver)
        {
            // Only the exact string "1.1" passes, so "1.10" or "1.1 " is rejected.
            if (ver == null || ver != OLD_VERSION)
            {
                return false;
            }

            return true;
        }

        public bool Deserialize(string dir)
        {
            #region Load configuration document
            XDocument xdoc;
            try
            {
                // A missing file or malformed XML gives false instead of an exception.
                xdoc = XDocument.Load(dir + CONFIG_XML);
            }
            catch (Exception)
            {
                return false;
            }
            #endregion

            #region Deserialize...
            // Element on the document returns the root only if its name matches, so a root with
            // any other name fails the load.
            XElement tableApplication = xdoc.Element(TABLE_APPLICATION);
            if (tableApplication == null)
            {
                return false;
            }

            XAttribute audioAttribute = tableApplication.Attribute(AUDIO);
            // An empty attribute is treated the same as a missing one.
            if (audioAttribute != null && audioAttribute.Value.Length > 0)
            {
                m_Audio = audioAttribute.Value;
            }

            XAttribute backgroundAttribute = tableApplication.Attribute(BACKGROUND);
            if (backgroundAttribute != null && backgroundAttribute.Value.Length > 0)
            {
                m_Background = backgroundAttribute.Value;
            }

            // Value joins the text of all descendant nodes, so nested markup is flattened to plain
            // text.
            XElement instructions = tableApplication.Element(INSTRUCTIONS);
            if (instructions != null && instructions.Value.Length > 0)
            {
                m_Instructions = instructions.Value;
            }
            #endregion

            return true;
        }

        public bool Serialize(string dir)
        {
            #region Write document
            XDocument xdoc = new XDocument();

            XElement tableApplication = new XElement(TABLE_APPLICATION);
            xdoc.Add(tableApplication);

            // The name is always written as "Home", whatever the old file held.
            XAttribute nameAttribute = new XAttribute(NAME, APPLICATION_NAME);
            tableApplication.Add(nameAttribute);

            XAttribute versionAttribute = new XAttribute(VERSION, NEW_VERSION);
            tableApplication.Add(versionAttribute);

            if (m_Background != null)
            {
                XAttribute backgroundAttribute = new XAttribute(BACKGROUND, m_Background);
                tableApplication.Add(backgroundAttribute);
            }

            // The Instructions element is written even when empty, so the audio attributes always
            // have an element to attach to.
            XElement instructionsElement;
            if (m_Instructions != null)
            {
                instructionsElement = new XElement(INSTRUCTIONS, m_Instructions);
            }
            else
            {
                instructionsElement = new XElement(INSTRUCTIONS);
            }
            tableApplication.Add(instructionsElement);
            if (m_Audio != null)
            {
                // The audio value that sat on the root in 1.1 is written here as a mode and
                // content pair.
                XAttribute modeAttribute = new XAttribute(AUDIO_MODE, AUDIO_MODE_FILE);
                instructionsElement.Add(modeAttribute);

                XAttribute audioAttribute = new XAttribute(AUDIO_CONTENT, m_Audio);
                instructionsElement.Add(audioAttribute);
            }

            // SAVE: save the document
            try
            {
                // If dir is the source directory, the old file is overwritten in place, and a
                // failed save returns false.
                xdoc.Save(dir + CONFIG_XML);
            }
            catch (Exception)
            {
                return false;
            }
            #endregion

            return true;
        }
        #endregion
        #endregion
    }
}
