using System;
using System.Linq;
using System.IO;
using System.Xml.Linq;
using mivaVel.ContentConverter;

namespace Converters
{
    /// <summary>
    /// This converter changes the version of software that made the lesson from the given old version to the given new version.
    /// </summary>
    class SimpleConverter : IConverter
    {
        private const string CONFIG_XML   = "config.xml";
        private const string TABLE_APPLICATION = "TableApplication";
        private const string VERSION = "version";
       
        private string m_OldVersion = null;
        private string m_NewVersion = null;
        private XDocument m_Document = null;

        public SimpleConverter(string oldVersion, string newVersion)
        {
            m_OldVersion = oldVersion;
            m_NewVersion = newVersion;
        }

        /// <summary>
        /// dir is not used. Only an exact, case-sensitive match with the old version passes; null
        /// never does.
        /// </summary>
        public bool CheckVersion(string dir, string ver)
        {
            if (ver == null || ver != m_OldVersion)
                return false;

            return true;
        }
   
        /// <summary>
        /// This must succeed before Serialize is called, since Serialize works on the document
        /// loaded here.
        /// </summary>
        public bool Deserialize(string dir)
        {
            try
            {
                m_Document = XDocument.Load(Path.Combine(dir, CONFIG_XML));
            }
            catch (Exception)
            {
                // There was an error loading the XML document.
                return false;
            }
            // Everything went fine.
            return true;
        }

        public bool Serialize(string dir)
        {
            XElement rootNode = m_Document.Element(TABLE_APPLICATION);

            // The element we are looking for was not found.
            if (rootNode == null)
                return false;

            // Get the version attribute, and set the value.
            XAttribute attVersion = rootNode.Attribute(VERSION);
     
            // A missing version attribute is not added. The file is still saved unchanged and true
            // is returned.
            if (attVersion != null)
                attVersion.Value = m_NewVersion;

            try
            {
                m_Document.Save(Path.Combine(dir, CONFIG_XML));
            }
            catch (Exception)
            {
                // There was an error saving the XML document.
                return false;
            }
            // We successfully upgraded config file.
            return true;
        }
    }
}
