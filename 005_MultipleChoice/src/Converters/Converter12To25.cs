/*
 * Moves content from version 1.2 to 2.5 by loading config.xml, changing only the version attribute
 * on the TableApplication root and saving the document back under the same file name. Deserialize
 * must run first because it fills the shared document that Serialize edits.
 */
using System;
using System.Linq;
using System.Xml.Linq;

namespace Converters
{
    class Converter12To25 : mivaVel.ContentConverter.IConverter
    {
        #region Constants
        private const string CONFIG_XML = "config.xml";
        private const string TABLE_APPLICATION = "TableApplication";
        private const string VERSION = "version";
        private const string OLD_VERSION = "1.2";
        private const string NEW_VERSION = "2.5";
        #endregion

        #region Fields
        // XML document to store the content after it is loaded from the file.
        private XDocument doc;
        #endregion

        #region Initialization
        public bool CheckVersion(string dir, string ver)
        {
            // Only the exact string "1.2" passes; null or any other version, such as "1.1", is
            // rejected.
            if (ver == null || ver != OLD_VERSION)
            {
                return false;
            }
            return true;
        }
        #endregion

        #region API
        public bool Deserialize(string dir)
        {
            try
            {
                doc = XDocument.Load(dir + CONFIG_XML);
            }
            catch (System.Exception)
            {
                return false;
            }
            return true;
        }

        public bool Serialize(string dir)
        {
            XElement root = doc.Element(TABLE_APPLICATION);
            if (root == null)
            {
                return false;
            }

            XAttribute ver = root.Attribute(VERSION);
            // A root with no version attribute is saved unchanged.
            if (ver != null)
            {
                ver.Value = NEW_VERSION;
            }
            try
            {
                doc.Save(dir + CONFIG_XML);
            }
            catch (System.Exception)
            {
                return false;
            }
            return true;
        }
        #endregion
    }
}
