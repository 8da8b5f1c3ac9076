/*
 * Upgrades a config.xml from version 1.2 to 2.5. CheckVersion accepts only the string 1.2,
 * Deserialize loads the file into the shared document, and Serialize stamps the new version on the
 * TableApplication root and saves it to the same path, so Deserialize must succeed first.
 */
using System;
using mivaVel.ContentConverter;
using System.Xml.Linq;

namespace Converters
{
    class Converter12To25 : IConverter
    {
        private const string CONFIG_XML = "config.xml";
        private const string TABLE_APPLICATION = "TableApplication";
        private const string VERSION = "version";
        private const string OLD_VERSION = "1.2";
        private const string NEW_VERSION = "2.5";

        private XDocument doc;

        /// <summary>
        /// The dir argument is ignored; a null or any other version string returns false.
        /// </summary>
        public bool CheckVersion(string dir, string ver)
        {
            if (ver == null || ver != OLD_VERSION)
                return false;
            return true;
        }

        public bool Deserialize(string dir)
        {
            try
            {
                // The path is plain concatenation, so dir must end with a separator.
                doc = XDocument.Load(dir + CONFIG_XML); 
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        public bool Serialize(string dir)
        {
            // Null when the root element is not named TableApplication; then nothing is saved.
            XElement root = doc.Element(TABLE_APPLICATION);
            if (root == null)
                return false;
            XAttribute attr = root.Attribute(VERSION);
            // A root without a version attribute is saved unchanged.
            if (attr != null)
                attr.Value = NEW_VERSION;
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
    }
}
