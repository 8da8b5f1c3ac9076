/*
 * Upgrades config.xml from 1.2 to 2.5 by loading the file, changing only the version attribute on
 * the TableApplication root, and saving it back to the same path. Deserialize keeps the loaded
 * document in a field that Serialize relies on, so Deserialize must run first.
 */
using System;
using System.Xml.Linq;
using mivaVel.ContentConverter;

namespace Converters
{
    class Converter12To25 : IConverter
    {
        // Constants
        private const string CONFIG_XML = "config.xml";
        private const string TABLE_APPLICATION = "TableApplication";
        private const string VERSION = "version";
        private const string OLD_VERSION = "1.2";
        private const string NEW_VERSION = "2.5";

        // Local members
        private XDocument doc;

        public bool CheckVersion(string dir, string ver)
        {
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
                // dir is concatenated directly with the file name, so it needs a trailing
                // separator.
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
            XElement table = this.doc.Element(TABLE_APPLICATION);
            if (table == null)
            {
                return false;
            }
            XAttribute attri_version = table.Attribute(VERSION);
            // If there is no version attribute, the file is saved unchanged and still carries no
            // version.
            if (attri_version != null)
            {
                attri_version.Value = NEW_VERSION;
            }

            try
            {
                this.doc.Save(dir + CONFIG_XML);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }
    }
}
