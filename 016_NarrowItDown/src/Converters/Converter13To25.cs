/*
 * Upgrades a stored config.xml from format 1.3 to 2.5 through the IConverter steps. CheckVersion
 * accepts only the old version string, Deserialize loads the XML into the shared doc field, and
 * Serialize rewrites the root's version attribute and saves to the same path. Deserialize must
 * therefore succeed before Serialize runs.
 */
using System;
using mivaVel.ContentConverter;
using System.Xml.Linq;

namespace Converters
{
    class Converter13To25 : IConverter
    {
        #region constants

        private const string CONFIG_XML = "config.xml";
        
        // xml element/attribute names
        private const string TABLE_APPLICATION = "TableApplication";
        private const string VERSION = "version";

        // version numbers
        private const string OLD_VERSION = "1.3";
        private const string NEW_VERSION = "2.5";

        #endregion

        #region fields

        private XDocument doc;

        #endregion

        #region IConverter Members

        public bool CheckVersion(string dir, string ver)
        {
            // Only the exact string "1.3" passes; null or any other value, such as "1.30", is
            // rejected.
            if (ver == null || ver != OLD_VERSION)
                return false;
            return true;
        }

        public bool Deserialize(string dir)
        {
            try
            {
                // The directory is joined by plain concatenation, so dir must already end with a
                // path separator; any load failure is reported as false rather than thrown.
                this.doc = XDocument.Load(dir + CONFIG_XML);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        public bool Serialize(string dir)
        {
            XElement el = this.doc.Element(TABLE_APPLICATION);
            if (el == null)
                return false;
            // A missing version attribute is not added; the document is then saved with the rest
            // of its content unchanged.
            XAttribute attrVersion = el.Attribute(VERSION);
            if (attrVersion != null)
                attrVersion.Value = NEW_VERSION;
            try
            {
                this.doc.Save(dir+CONFIG_XML);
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
