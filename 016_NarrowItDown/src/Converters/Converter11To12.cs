/*
 * Upgrades a table application's config.xml from version 1.1 to 1.2 by rewriting the version
 * attribute on its root TableApplication element. CheckVersion accepts only the exact old version
 * string. Deserialize loads the file and keeps the root element in a field. Serialize stamps the
 * new version on that element and saves it back to the same path, so it must follow a successful
 * Deserialize.
 */
using System;
using System.Xml.Linq;

using mivaVel.ContentConverter;
using mivaVel.Table;

namespace Converters
{
    class Converter11To12 : IConverter
    {
        private const string CONFIG_XML = "config.xml";
        private const string TABLE_APPLICATION = "TableApplication";
        private const string APPLICATION_NAME = "NarrowItDown";
        private const string NAME = "name";
        private const string VERSION = "version";

        private const string OLD_VERSION = "1.1";
        private const string NEW_VERSION = "1.2";

        // Private variables.
        XElement m_TableApplication = null;

        #region IConverter Members

        public bool CheckVersion(string dir, string ver)
        {
            // Only "1.1" passes, so a null version or any later one makes this converter decline
            // the file.
            if (ver == null || ver != OLD_VERSION)
                return false;

            return true;
        }

        public bool Deserialize(string dir)
        {
            XDocument doc;
            try
            {
                // The directory is joined to the file name with no separator, so callers must pass
                // a directory ending in a path separator.
                doc = XDocument.Load(dir + CONFIG_XML);
            }
            catch (Exception)
            {
                return false;
            }
            // Element returns the root only if it is named TableApplication; any other root name
            // makes loading fail.
            m_TableApplication = doc.Element(TABLE_APPLICATION);
            if (m_TableApplication == null)
                return false;
            return true;
        }

        public bool Serialize(string dir)
        {
            XDocument doc = new XDocument();
            // The element loaded by Deserialize is reused as the new root, so only the version
            // attribute changes and everything else is written back as read.
            m_TableApplication.SetAttributeValue(VERSION, NEW_VERSION);
            doc.Add(m_TableApplication);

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
