using System;
using System.Linq;
using System.Xml.Linq;
using mivaVel.ContentConverter;

namespace Converters
{
    // Content version 2.5 is a refactoring only version.
    // It is functionally equivalent to version 1.2.
    // Below is an empty converter (non-op).
    class CurrentVersion : IConverter
    {
        /// <summary>
        /// Version string that content must already carry for this no-op converter to claim it.
        /// </summary>
        private const string VERSION = "2.5";

        /// <summary>
        /// Given the content version that this converter converts to, check whether conversion is needed.
        /// </summary>
        public bool CheckVersion(String dir, String ver)
        {
            // Matches only the exact current version, so content at 2.5 passes through untouched.
            if (ver != VERSION)
                return false;

            return true;
        }

        /// <summary>
        /// Deserializes the content using the current content code and produces an in-memory version of the content.
        /// </summary>
        public bool Deserialize(String dir)
        {
            // Do nothing.
            return true;
        }

        /// <summary>
        /// Serializes the content to the content directory under the current content version.
        /// </summary>
        public bool Serialize(String dir)
        {
            // Do nothing.
            return true;
        }
    }


    // Content version 2.5 is a refactoring only version.
    // It is functionally equivalent to version 1.2.
    // Below is a converter that converts version 1.2 to version 2.5.
    class Converter12To25 : IConverter
    {
        /// <summary>
        /// Appended directly to the directory string, so callers must pass a directory ending in a
        /// path separator.
        /// </summary>
        private const string CONFIG_XML = "config.xml";
        private const string TABLE_APPLICATION = "TableApplication";
        private const string VERSION = "version";
        private const string OLD_VERSION = "1.2";
        private const string NEW_VERSION = "2.5";

        /// <summary>
        /// Filled by Deserialize and read by Serialize, so Serialize must only run after a
        /// successful Deserialize.
        /// </summary>
        XDocument doc;

        /// <summary>
        /// Given the content version that this converter converts from, check whether conversion is needed.
        /// </summary>
        public bool CheckVersion(String dir, String ver)
        {
            // A null version can never equal "1.2", so the null test only makes the rejection
            // explicit.
            if (ver == null || ver != OLD_VERSION)
                return false;

            return true;
        }

        /// <summary>
        /// Deserializes the content using the content code from old (1.2) content and produces an in-memory version of the content.
        /// </summary>
        public bool Deserialize(String dir)
        {
            // Since this content version is not affected by refactoring,
            // we don't need the an extact copy of the content code of version 1.2, to load the content.
            //
            // In this case we just directly load the xml with the XDocument class to emulate deserialization.
            try
            {
                // Any load or parse failure reports false instead of throwing, leaving doc unset.
                doc = XDocument.Load(dir + CONFIG_XML);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Serializes the content to the content directory under the current content version.
        /// </summary>
        /// For old versions where the change is not affected by refactoring, this method may be left as is.
        /// e.g. In this case the code just changes the version attribue of the xml file.
        /// For old versions where the changes are caused by refactoring, this method 
        /// must use the old content code to serialize to 1.0 xml.
        public bool Serialize(String dir)
        {
            // Find the TableApplication tag and update the version attribute to the new value.
            XElement e = doc.Element(TABLE_APPLICATION);
            // Without a TableApplication root element there is nothing to re-stamp, so the
            // conversion fails.
            if (e == null)
                return false;

            // A root with no version attribute is saved unchanged rather than given one.
            XAttribute attr = e.Attribute(VERSION);
            if (attr != null)
                attr.Value = NEW_VERSION;

            // Save the config.xml file with the updated version attribute.
            try
            {
                // Overwrites the config.xml that was loaded; a write failure is reported as false.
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
