using System;
using System.Collections.Generic;
using mivaVel.ContentConverter;
using System.Xml.Linq;
using System.IO;

namespace Converters
{
    /// <summary>
    /// Upgrades the unversioned layout, where each question set lives in its own XML file beside
    /// config.xml, into one config.xml listing them all under activities.
    /// </summary>
    class Converter00To10 : IConverter
    {

        #region Constants

        private const string CONFIG_XML = "config.xml";
        private const string DOT_XML = ".xml";
        private const string STAR_DOT_XML = "*.xml";
        private const string TABLE_APPLICATION = "TableApplication";
        private const string INSTRUCTIONS = "Instructions";
        private const string ACTIVITIES = "activities";
        private const string QUESTIONS = "questions";
        private const string NAME = "name";

        #endregion

        #region Variables

        private string m_Instructions;
        private List<XElement> m_Questions;

        #endregion

        #region Constructors

        internal Converter00To10()
            : base()
        {
            m_Questions = new List<XElement>();
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// The version argument is ignored because this layout carries no version; only the file
        /// count is checked.
        /// </summary>
        public bool CheckVersion(string dir, string ver)
        {
            string[] configFiles = Directory.GetFiles(dir, STAR_DOT_XML);
            // config.xml plus at least one question file means two or more XML files.
            if (configFiles.Length < 2) // At least 1 other question config.xml to be valid.
                return false;

            // Legacy doesn't have a version, we can't guarantee that this object knows about it though.
            return true;
        }

        public bool Deserialize(string dir)
        {
            // config.xml
            XDocument doc = null;
            try
            { doc = XDocument.Load(dir + CONFIG_XML); }
            catch (Exception)
            { return false; }
            // Takes the first node as root; if the document starts with a comment or other
            // non-element node this fails and the conversion stops.
            XElement root = doc.FirstNode as XElement;
            if (root == null)
                return false;

            // Get the instructions.
            XElement tmpElem = root.Element(INSTRUCTIONS);
            if (tmpElem != null)
                m_Instructions = tmpElem.Value;

            // Deserialize all the other questions.
            foreach (string questionDir in Directory.GetFiles(dir, STAR_DOT_XML))
            {
                // Every question file must load and contain a questions root, otherwise the whole
                // conversion fails before any file is deleted.
                FileInfo info = new FileInfo(questionDir);

                // Skip config.xml
                if (info.Name == CONFIG_XML)
                    continue;

                // Load config.xml for this question.
                try
                { doc = XDocument.Load(info.FullName); }
                catch (Exception)
                { return false; }

                // Find the questions element.
                XElement questions = doc.Element(QUESTIONS);
                if (questions == null)
                    return false;

                // XAttribute for the name.
                XAttribute attrib = new XAttribute(NAME, info.Name.Substring(0, info.Name.LastIndexOf(DOT_XML)));
                questions.Add(attrib);

                // Add it to the list of all questions in the activity.
                m_Questions.Add(questions);
            }

            return true;
        }

        /// <summary>
        /// Writes config.xml with instructions and all question sets, then deletes the question
        /// files; a failed save keeps them.
        /// </summary>
        public bool Serialize(string dir)
        {
            // Doc.
            XDocument doc = new XDocument();

            // Table Application.
            XElement root = new XElement(TABLE_APPLICATION);
            doc.Add(root);

            // Instructions.
            XElement instructions = new XElement(INSTRUCTIONS, m_Instructions);
            root.Add(instructions);

            // Activities.
            XElement activities = new XElement(ACTIVITIES);
            root.Add(activities);
            foreach (XElement question in m_Questions)
                activities.Add(question);

            // Attempt to save.
            try
            { doc.Save(dir + CONFIG_XML); }
            catch (Exception)
            { return false; }

            // Delete all files named *.xml in this directory. These should all be questions now.
            foreach (string questionDir in Directory.GetFiles(dir, STAR_DOT_XML))
            {
                FileInfo info = new FileInfo(questionDir);

                // Don't delete the root config.
                if (info.Name == CONFIG_XML)
                    continue;

                // Delete this question.
                File.Delete(info.FullName);
            }

            return true;
        }

        #endregion

    }
}
