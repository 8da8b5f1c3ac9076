/*
 * Upgrades config.xml from version 1.2 to 2.5 by rewriting the version attribute. Deserialize
 * loads the file into the doc field and Serialize edits and saves it, so Serialize needs a
 * successful Deserialize first.
 */
using System;
using mivaVel.ContentConverter;
using mivaVel;
using System.Windows;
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

        #region IConverter Members

        public bool CheckVersion(string dir, string ver)
        {
            // Only the exact string "1.2" qualifies; null or any other version is refused.
            if (ver == null || ver != OLD_VERSION)
            {
                return false;
            }
            return true;
        }

        public bool Deserialize(string dir)
        {
            try
            {
                // The directory is joined with the file name by plain concatenation, so it must
                // end in a path separator.
                doc = XDocument.Load(dir + CONFIG_XML);
            }
            catch (Exception)
            {
                // Any load failure becomes false.
                return false;
            }
            return true;
        }

        public bool Serialize(string dir)
        {
            XElement tableApplication = doc.Element(TABLE_APPLICATION);
            if (tableApplication == null)
            {
                return false;
            }

            XAttribute version = tableApplication.Attribute(VERSION);
            // If the version attribute is missing, the document is saved back unchanged.
            if (version != null)
            {
                version.Value = NEW_VERSION;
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
