/*
 * Keeps one process-wide set of hardware configuration items, discovered from XML files next to
 * the assembly, and loads, queries and saves the value chosen for each. The private constructor
 * runs once through the static Instance field. It sets m_path and scans the Configs folder: each
 * top-level XML file becomes a Yes/No item, and each subdirectory becomes an item whose allowed
 * values are the names of its XML files. The static methods then find items by name in m_Items and
 * read or change their values. LoadModel resets every item and then applies the Name/Value pairs
 * from a Configuration document; a failed load blocks SaveModel until a later load succeeds.
 * LoadPC selects the Computer item's value by matching the machine's WMI model against ProductID
 * elements.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using System.Management;

namespace libHardwareConfiguration
{
    /// <summary>
    /// One named setting with a fixed list of allowed values and a current value, which is null
    /// when unset.
    /// </summary>
    internal class ConfigurationItem
    {
        private const String YES = "Yes";
        private const String NO = "No";

        private String m_Name;
        private String m_Value;
        /// <summary>
        /// Allowed values; their order matters because ResetModel takes index 0 as the default.
        /// </summary>
        private List<String> m_Values;
        
        internal String Name { get { return m_Name; } }
        
        internal String Value 
        { 
            get { return m_Value; }
            // Values outside m_Values are ignored, and the comparison is case-sensitive, so
            // setting "yes" on a No/Yes item keeps the old value; null is always accepted and
            // clears the setting.
            set { if (value == null || m_Values.Contains(value)) m_Value = value; }
        }

        internal List<String> Values { get { return m_Values; } }
    
        internal String Path {
            get
            {
                // Maps the value to a path relative to Configs without extension: null or No gives
                // null, Yes gives the item name, and any other value gives name plus separator
                // plus value, e.g. GPU and Model1 give GPU\Model1 on Windows.
                if (m_Value == null || m_Value == NO)
                    return null;
                else if (m_Value == YES)
                    return m_Name;
                else
                    return m_Name + System.IO.Path.DirectorySeparatorChar + m_Value; 
            }
        }

        internal ConfigurationItem(String name)
        {
            m_Name = name;
            m_Values = new List<String>();
            // No is added first so a reset Yes/No item defaults to No.
            m_Values.Add(NO);
            m_Values.Add(YES);
        }

        internal ConfigurationItem(String name, List<String> values)
        {
            m_Name = name;
            // Keeps the given list itself rather than a copy, so Values and this list are the same
            // object.
            m_Values = values;
        }
    }

    /// <summary>
    /// Pairs an allowed value name with its loaded XML document, as returned by GetItemOptions.
    /// </summary>
    public class ConfigurationOption
    {
        private String m_Name;
        private XDocument m_Document;
        
        public String Name { get { return m_Name; } }
        public XDocument Document { get { return m_Document; } set { m_Document = value; } }
        
        public ConfigurationOption(String name, XDocument doc)
        {
            m_Name = name;
            m_Document = doc;
        }
    }

    public class ConfigurationManager
    {
        /// <summary>
        /// Relative file name, so the dump lands in the current working directory and each dump
        /// replaces the previous one.
        /// </summary>
        private const String DIAGNOSTIC_WARNING_DUMP_FILE = "ERROR_HardwareConfig_dump.txt";
        private const String DIAGNOSTIC_WARNING_MSGBOX = "Please notify Alex M or Sam T about this error!";
        private const String CONFIGS_PATH = "Configs";
        private const String PRESETS_PATH = "Presets";
        private const String COMPUTER_PATH = "Computer";
        private const String CONFIG_EXTENSION = ".xml";
        private const String FILE_FILTER = "XML File (*.xml)|*.xml";
        
        private const String CONFIGURATION = "Configuration";
        private const String CONFIGURATION_ITEM = "ConfigurationItem";
        private const String NAME = "Name";
        private const String VALUE = "Value";
        
        /// <summary>
        /// Creating the instance here runs the constructor during static initialization, which
        /// fills m_Items and sets m_path before any static method runs.
        /// </summary>
        private static ConfigurationManager Instance = new ConfigurationManager();
        /// <summary>
        /// Has no initializer, so the value set by the constructor during Instance's initialization
        /// is not overwritten; it always ends with a directory separator.
        /// </summary>
        private static String m_path;

        /// <summary>
        /// Set by LoadModel and read by SaveModel and IsLoadSuccess.
        /// </summary>
        private static bool m_loadFailure = false;

        public static bool LoadPC()
        {
            try
            {
                String model = null;

                ManagementObjectSearcher searcher = new ManagementObjectSearcher(
                    @"root\CIMV2", "SELECT * FROM Win32_ComputerSystem");

                // Only the first Win32_ComputerSystem result is used.
                foreach (ManagementObject obj in searcher.Get())
                {
                    model = obj["Model"].ToString();
                    break;
                }

                if (model != null)
                {
                    //Have to loop through all of the configuration files to see which one applies
                    //because we are searching for a substring in the WMI model
                    List<String> configFiles = new List<String>(Directory.GetFiles(Path.Combine(m_path, CONFIGS_PATH, COMPUTER_PATH), "*.xml"));

                    foreach (String config in configFiles)
                    {
                        XDocument doc = XDocument.Load(config);
                        if (doc != null)
                        {
                            XElement productIDElem = doc.Descendants("ProductID").FirstOrDefault();

                            // Case-insensitive substring test, e.g. model "ABC 500 Pro" matches
                            // ProductID "abc 500"; an empty ProductID is skipped because an empty
                            // substring would match every model.
                            if (productIDElem != null && productIDElem.Value != String.Empty &&
                                model.ToUpper().Contains(productIDElem.Value.ToUpper()))
                            {
                                //match found, possibly multiple - take first
                                SetModelValue(COMPUTER_PATH, Path.GetFileNameWithoutExtension(config));
                                return true;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                
            }

            // Reached when WMI gives no model, no file matches, or any step throws, such as a
            // missing Computer directory or malformed XML.
            return false;
        }

        public static String GetModelValue(String name)
        {
            // Name lookups here and in the next methods are case-insensitive and stop at the first
            // match.
            foreach (ConfigurationItem item in Instance.m_Items)
            {
                if (item.Name.ToUpper() == name.ToUpper())
                    return item.Value;
            }

            return null;
        }

        /// <summary>
        /// Does nothing when no item matches; otherwise the value still passes the item's
        /// allowed-value check.
        /// </summary>
        public static void SetModelValue(String name, String value)
        {
            foreach (ConfigurationItem item in Instance.m_Items)
            {
                if (item.Name.ToUpper() == name.ToUpper())
                {
                    item.Value = value;
                    return;
                }
            }
        }

        /// <summary>
        /// Order is top-level files first, then subdirectories, each in file-system enumeration
        /// order.
        /// </summary>
        public static List<String> GetAllItemNames()
        {
            List<String> configNames = new List<String>();

            foreach (ConfigurationItem item in Instance.m_Items)
                configNames.Add(item.Name);

            return configNames;
        }

        /// <summary>
        /// Returns the item's own list, so changes made by the caller change what the item accepts.
        /// </summary>
        public static List<String> GetItemValues(String name)
        {
            foreach (ConfigurationItem item in Instance.m_Items)
            {
                if (item.Name.ToUpper() == name.ToUpper())
                    return item.Values;
            }

            return null;
        }

        public static XDocument GetItemXML(String name)
        {
            foreach (ConfigurationItem item in Instance.m_Items)
            {
                if (item.Name.ToUpper() == name.ToUpper())
                {
                    try
                    {
                        String path = item.Path;
                        if (path == null)
                            return null;

                        // E.g. item GPU with value Model1 loads m_path\Configs\GPU\Model1.xml,
                        // while a Yes/No item set to Yes loads Configs\<Name>.xml.
                        return XDocument.Load(Path.Combine(m_path, CONFIGS_PATH, path + CONFIG_EXTENSION));
                    }
                    catch (Exception e) { return null; }
                }
            }

            return null;
        }

        /// <summary>
        /// Loads one document per allowed value from Configs\&lt;Name&gt;\; values whose file is
        /// missing or unreadable are skipped, so the result can be shorter than Values. The item's
        /// subdirectory must exist, because the GetFiles call is outside the try.
        /// </summary>
        public static List<ConfigurationOption> GetItemOptions(String name)
        {
            List<ConfigurationOption> itemOptions = new List<ConfigurationOption>();
            itemOptions.Clear();
            
            foreach (ConfigurationItem item in Instance.m_Items)
            {
                if (item.Name.ToUpper() == name.ToUpper())
                {
                    List<String> files = new List<String>(Directory.GetFiles(Path.Combine(m_path, CONFIGS_PATH, item.Name), "*.xml"));
                    
                    foreach (String value in item.Values)
                    {
                        try
                        {
                            String path = Path.Combine(m_path, CONFIGS_PATH, item.Name, value + CONFIG_EXTENSION);

                            itemOptions.Add(new ConfigurationOption(value, XDocument.Load(path)));
                        }
                        catch (Exception e) { }
                    }
                }
            }

            return itemOptions;
        }

        public static List<String> GetPresetNames()
        {
            try
            {
                // m_path already ends with a separator, so plain concatenation gives the Presets
                // folder.
                List<String> files = new List<String>(Directory.GetFiles(m_path + PRESETS_PATH, "*.xml"));

                //trim extension and path
                for (int i = 0; i < files.Count; i++)
                {
                    // Trims, e.g., C:\app\Presets\Fast.xml to Fast.xml and then to Fast, the form
                    // LoadModelPreset expects.
                    int slashIndex = files[i].LastIndexOf(Path.DirectorySeparatorChar);
                    if (slashIndex != -1)
                        files[i] = files[i].Substring(slashIndex + 1);

                    int dotXMLIndex = files[i].LastIndexOf(CONFIG_EXTENSION);
                    if (dotXMLIndex != -1)
                        files[i] = files[i].Substring(0, dotXMLIndex);
                }

                return files;
            }
            catch (Exception e)
            {
                // A missing Presets folder or any other error yields an empty list.
                return new List<String>();
            }
        }


        //SECONDARY

        public static String GetFileFilter()
        {
            return FILE_FILTER;
        }

        public static void ResetModel()
        {
            // Directory items default to their first file name; an item with an empty list becomes
            // null.
            foreach (ConfigurationItem item in Instance.m_Items)
            {
                if (item.Values.Count > 0)
                    item.Value = item.Values[0];
                else
                    item.Value = null;
            }
        }

        /* Loads a file that is relative to the assembly directory path */
        public static bool LoadRelativeModel(String path)
        {
            // m_path ends with a separator, so path should be given without a leading one, e.g.
            // Saved.xml.
            return LoadModel(m_path + path);
        }

        public static bool LoadModel(String path)
        {
            // Resetting first means items absent from the file keep their defaults rather than
            // earlier values.
            ResetModel();

            try
            {
                XDocument doc;
                using (XmlReader reader = XmlReader.Create(path))
                    doc = XDocument.Load(reader);

                List<XElement> configItemElems = new List<XElement>(doc.Descendants(CONFIGURATION_ITEM));
                foreach (XElement configItemElem in configItemElems)
                {
                    String name = configItemElem.Element(NAME).Value;

                    foreach (ConfigurationItem item in Instance.m_Items)
                    {
                        // Unlike the lookup methods, this match is case-sensitive; unknown names
                        // are ignored.
                        if (item.Name == name)
                        {
                            // A missing Name or Value child throws here, and the load fails with
                            // the items read so far already applied.
                            item.Value = configItemElem.Element(VALUE).Value;
                            break;
                        }
                    }
                }

                // Clears a failure left by an earlier load, which lets SaveModel write again.
                m_loadFailure = false;
                return true;
            }
            catch (Exception e)
            {
                // Makes SaveModel refuse until a later load succeeds, so a partly applied model is
                // not written.
                m_loadFailure = true;

                // The dump is written to the current directory; where that can't be written, the
                // load is still reported as failed.
                try
                {
                    LogDiagnosticException(e);
                }
                catch (Exception)
                {
                }
                return false;
            }
        }

        public static void LogDiagnosticException(Exception e)
        {
            // CreateText truncates, so only the latest exception is kept.
            StreamWriter writer = File.CreateText(DIAGNOSTIC_WARNING_DUMP_FILE);

            writer.WriteLine("----------------------------");
            writer.WriteLine("HardwareConfiguration Exception:");
            writer.WriteLine("Date:       " + System.DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss"));
            writer.WriteLine("Type:       " + e.GetType().ToString());
            writer.WriteLine("Source:     " + e.Source);
            writer.WriteLine("TargetSite: " + e.TargetSite.ToString());
            writer.WriteLine("Message:    " + e.Message);
            writer.WriteLine("Stack:      " + e.StackTrace);

            writer.Flush();
            writer.Close();
        }

        public static bool IsLoadSuccess()
        {
            return !m_loadFailure;
        }

        public static bool LoadModelPreset(String name)
        {
            // name is a preset name without extension, as returned by GetPresetNames.
            return LoadModel(Path.Combine(m_path, PRESETS_PATH, name + CONFIG_EXTENSION));
        }

        public static bool SaveRelativeModel(String path)
        {
            return SaveModel(m_path + path);
        }

        public static bool SaveModel(String path)
        {
            // Returns false without writing while the last load failed.
            if (m_loadFailure)
                return false;

            try
            {
                XDocument doc = new XDocument();
                XElement configElem = new XElement(CONFIGURATION);
                doc.Add(configElem);

                foreach (ConfigurationItem item in Instance.m_Items)
                {
                    //setup config item

                    XElement configItemElem = new XElement(CONFIGURATION_ITEM);
                    configElem.Add(configItemElem);

                    XElement nameElem = new XElement(NAME);
                    nameElem.Value = item.Name;
                    configItemElem.Add(nameElem);

                    XElement valueElem = new XElement(VALUE);
                    // A null value is written as an empty Value element; reloading it gives an
                    // empty string, which the setter ignores unless it is an allowed value, so the
                    // item keeps its default.
                    if (item.Value != null)
                        valueElem.Value = item.Value;

                    configItemElem.Add(valueElem);
                }

                // Writes the same Configuration/ConfigurationItem/Name/Value layout that LoadModel
                // reads; any I/O error makes the method return false.
                configElem.Save(path);
                return true;
            }
            catch (Exception e) { return false; }
        }

        /// <summary>
        /// Field initializers run before the constructor body, so this list exists when the
        /// constructor adds items.
        /// </summary>
        private List<ConfigurationItem> m_Items = new List<ConfigurationItem>();

        private ConfigurationManager()
        {
            // Location is the assembly file, so Parent is the folder containing it.
            DirectoryInfo dirInfo = new DirectoryInfo(Assembly.GetExecutingAssembly().Location);
            m_path = dirInfo.Parent.FullName + Path.DirectorySeparatorChar;

            try
            {
                List<String> files = new List<String>(Directory.GetFiles(m_path + CONFIGS_PATH, "*.xml"));

                foreach (String file in files)
                {
                    // E.g. C:\app\Configs\GPU.xml gives from just after the last separator and to
                    // at the last dot, so the name is GPU.
                    int from = file.LastIndexOf(Path.DirectorySeparatorChar) + 1;
                    int to = file.LastIndexOf(".");
                    String fileNoExt = file.Substring(from, to - from);
                    m_Items.Add(new ConfigurationItem(fileNoExt));
                }

                // Each subdirectory becomes an item named after the folder. If a top-level file
                // has the same name, both items exist, and lookups return the Yes/No one because
                // it was added first.
                List<String> configDirs = new List<String>(Directory.GetDirectories(m_path + CONFIGS_PATH));
                
                foreach (String configDir in configDirs)
                {
                    List<String> configFiles = new List<String>(Directory.GetFiles(configDir, "*.xml"));

                    String name = configDir.Substring(configDir.LastIndexOf(Path.DirectorySeparatorChar) + 1);

                    for (int i = 0; i < configFiles.Count; i++)
                    {
                        int from = configFiles[i].LastIndexOf(Path.DirectorySeparatorChar) + 1;
                        int to = configFiles[i].LastIndexOf(".");
                        configFiles[i] = configFiles[i].Substring(from, to - from);
                    }

                    m_Items.Add(new ConfigurationItem(name, configFiles));
                }
            }
            catch (Exception e) { }
        }
    }
}
