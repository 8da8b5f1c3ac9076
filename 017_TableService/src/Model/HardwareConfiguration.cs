/*
 * Builds a lookup tree of hardware settings from the model held by ConfigurationManager, and keeps
 * the camera choice in that model in step with the USB devices that are actually attached. The
 * singleton is created when the class is first used. Its constructor loads config.xml from the
 * current directory if that file exists. Otherwise it loads a preset chosen from a registry
 * hardware version, or from the 442i check in SBSDKHelper, and then writes that preset out as
 * config.xml. Each item's XML is then turned into a tree of ConfigurationElement nodes. Callers
 * query the tree with '::'-separated tags that match case-insensitively, one level at a time.
 * VerifyConfiguration may change the model, save it and rebuild the tree.
 */
using System;
using System.IO;
using System.Xml.Linq;
using System.Collections.Generic;
using Microsoft.Win32;
using Table_Service.Utilities;

using libHardwareConfiguration;

namespace Table_Service.Model
{
    public class HardwareConfiguration
    {
        /// <summary>
        /// Created by the static initializer, so the file or registry load runs the first time any
        /// member of this class is touched. The 442i checks made during that load read
        /// SBSDKHelper's table type as it stands at that moment.
        /// </summary>
        private static HardwareConfiguration Instance = new HardwareConfiguration();

        private const string CONFIG = "config.xml";
        private const string DELIM = "::";
        private const string CAMERA_IDENTIFIER = "CAMERA";
        private const string USB_IDENTIFIER = "USB";
        private const string COMPUTER_IDENTIFIER = "COMPUTER";

        /// <summary>
        /// These are paths relative to the CAMERA item. Prefixed with CAMERA_IDENTIFIER and DELIM
        /// they become full tags such as CAMERA::USB::PID.
        /// </summary>
        private const string CAMERA_PID = "USB::PID";
        private const string CAMERA_VID = "USB::VID";
        private const string CAMERA_USB_PGR = "Point Grey USB";
        private const string CAMERA_USB_COBALT = "Cobalt USB";


        private const string SMART_REGISTRY_KEY = "HKEY_LOCAL_MACHINE\\Software\\SMART Technologies\\SMART Table";
        private const string HARDWARE_VERSION = "HardwareVersion";
        /// <summary>
        /// Values expected in the HardwareVersion registry value; for example, 15 selects
        /// PRESET_1_5.
        /// </summary>
        private const int VERSION_1_0 = 10;
        private const int VERSION_1_5 = 15;
        private const int VERSION_1_6 = 16;
        private const int VERSION_2_0 = 20;

        private const string PRESET_1_0 = "Hardware Version 1.0";
        private const string PRESET_1_5 = "Hardware Version 1.5";
        private const string PRESET_1_6 = "Hardware Version 1.6";
        private const string PRESET_2_0 = "Hardware Version 2.0";
        private const string PRESET_442I = "Hardware Version 442i";

        /// <summary>
        /// Finds the top-level node whose name equals the first part of the tag and hands it the
        /// rest of the path. Returns null when no top-level name matches. After a match, a path
        /// that goes wrong further down returns the Value of the deepest node that did match, and
        /// that Value is null unless the node is a leaf.
        /// </summary>
        public static string GetInfo(string tag)
        {
            List<string> tags = SplitTag(tag);

            if (tags.Count > 0)
            {
                foreach (ConfigurationElement configElem in Instance.m_Elements)
                {
                    // Both sides are upper case, so 'camera::usb::vid' and 'CAMERA::USB::VID'
                    // reach the same node.
                    if (configElem.Name.ToUpper() == tags[0])
                    {
                        // The list is consumed in place: each level removes its own part before
                        // passing the remainder down.
                        tags.RemoveAt(0);
                        return configElem.GetInfo(tags);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Unlike GetInfo, returns true only if every part of the path matches a node. A bare item
        /// name such as 'CAMERA' is true as soon as that item exists.
        /// </summary>
        public static bool TagExists(string tag)
        {
            List<string> tags = SplitTag(tag);
            if (tags.Count > 0)
            {
                foreach (ConfigurationElement configElem in Instance.m_Elements)
                {
                    if (configElem.Name.ToUpper() == tags[0])
                    {
                        tags.RemoveAt(0);
                        return configElem.TagExists(tags);
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Reads the CAMERA value straight from ConfigurationManager rather than from the parsed
        /// tree, and compares it to CAMERA_USB_COBALT ignoring case.
        /// </summary>
        public static bool IsCobaltCamera()
        {
            string cameraValue = ConfigurationManager.GetModelValue(CAMERA_IDENTIFIER);
            return (cameraValue.ToUpper() == CAMERA_USB_COBALT.ToUpper());
        }

        public static bool IsPointGreyCamera()
        {
            string cameraValue = ConfigurationManager.GetModelValue(CAMERA_IDENTIFIER);
            return (cameraValue.ToUpper() == CAMERA_USB_PGR.ToUpper());
        }

        /// <summary>
        /// True when the COMPUTER value starts with the fixed two-letter prefix, in any case.
        /// </summary>
        public static bool Is230iPCModel()
        {
            string pcValue = ConfigurationManager.GetModelValue(COMPUTER_IDENTIFIER);
            return pcValue.ToUpper().StartsWith("HP");
        }

        /// <summary>
        /// Cuts the tag at each '::' and upper-cases every piece; for example, 'Camera::USB::VID'
        /// gives [CAMERA, USB, VID]. A tag without the delimiter gives one piece, and an empty tag
        /// gives one empty string. The result therefore always has at least one entry.
        /// </summary>
        private static List<string> SplitTag(string tag)
        {
            List<string> splitTag = new List<string>();

            int pointer = tag.IndexOf(DELIM);
            while (pointer != -1)
            {
                splitTag.Add(tag.Substring(0, pointer).ToUpper());
                tag = tag.Substring(pointer + DELIM.Length);
                pointer = tag.IndexOf(DELIM);
            }
            splitTag.Add(tag.ToUpper());

            return splitTag;
        }

        /// <summary>
        /// The model must be loaded first, because ParseConfig reads item names from whatever
        /// ConfigurationManager currently holds. If the preset fails to load, nothing is saved and
        /// ParseConfig still runs against that state.
        /// </summary>
        private HardwareConfiguration()
        {
            if (File.Exists(CONFIG))
                LoadModel();
            else
                LoadDefaultModel();

            ParseConfig();
        }

        /// <summary>
        /// Although it is declared after the constructor, this is an instance field initializer, so
        /// it runs before the constructor body fills the list.
        /// </summary>
        private List<ConfigurationElement> m_Elements = new List<ConfigurationElement>();

        private void ParseConfig()
        {
            List<string> names = ConfigurationManager.GetAllItemNames();

            // Clearing first lets VerifyConfiguration re-run this after a save without duplicating
            // items. Items whose XML comes back null are skipped.
            m_Elements.Clear();
            foreach (string name in names)
            {
                XDocument itemXML = ConfigurationManager.GetItemXML(name);
                if (itemXML != null)
                    m_Elements.Add(new ConfigurationElement(itemXML.Root));
            }
        }

        private void LoadModel()
        {
            ConfigurationManager.LoadRelativeModel(CONFIG);
        }

        private void LoadDefaultModel()
        {
            bool presetLoaded = false;
            // A missing key or value gives null, which maps to version 0. Version 0 falls through
            // to the 442i check and then to the 1.0 preset. A present value is unboxed as int.
            object registryValue = Registry.GetValue(SMART_REGISTRY_KEY, HARDWARE_VERSION, null);

            int hardwareVersion = 0;
            if (registryValue == null)
                hardwareVersion = 0;
            else
                hardwareVersion = (int)registryValue;

            // A known registry version takes priority over the 442i check; for example, a value of
            // 20 loads the 2.0 preset even on a 442i table. An unknown value on any other table
            // falls back to 1.0.
            if (hardwareVersion == VERSION_1_0)
                presetLoaded = ConfigurationManager.LoadModelPreset(PRESET_1_0);
            else if (hardwareVersion == VERSION_1_5)
                presetLoaded = ConfigurationManager.LoadModelPreset(PRESET_1_5);
            else if (hardwareVersion == VERSION_1_6)
                presetLoaded = ConfigurationManager.LoadModelPreset(PRESET_1_6);
            else if (hardwareVersion == VERSION_2_0)
                presetLoaded = ConfigurationManager.LoadModelPreset(PRESET_2_0);
            else if (SBSDKHelper.Instance.Is442iTable)
                presetLoaded = ConfigurationManager.LoadModelPreset(PRESET_442I);
            else
                presetLoaded = ConfigurationManager.LoadModelPreset(PRESET_1_0);

            // Only a preset that loaded is written to config.xml, so later starts take the
            // LoadModel branch. The PC section is added before saving on every table except a
            // 442i.
            if (presetLoaded)
            {
                if (!SBSDKHelper.Instance.Is442iTable)
                {
                    ConfigurationManager.LoadPC();
                }

                ConfigurationManager.SaveRelativeModel(CONFIG);
            }
        }

        /// <summary>
        /// Does nothing if the model failed to load or the table is a 442i. A true result from
        /// LoadPC counts as a change, so a new PC model on its own also causes a save.
        /// </summary>
        public static void VerifyConfiguration()
        {
            if (!ConfigurationManager.IsLoadSuccess())
                return;

            bool newModelDetected = false;
            if (SBSDKHelper.Instance.Is442iTable)
                return;

            newModelDetected = ConfigurationManager.LoadPC();

            // Reads the configured camera's ids through the parsed tree; either may be null if the
            // tree lacks that path.
            string vid = GetInfo(CAMERA_IDENTIFIER + DELIM + CAMERA_VID);
            string pid = GetInfo(CAMERA_IDENTIFIER + DELIM + CAMERA_PID);

            USBDetection usbDetection = new USBDetection();
            if (!usbDetection.IfUSBDevicesContain(vid, pid))
            {
                // Runs only when the configured camera is not attached. Each top-level element of
                // every camera option is wrapped as a node and queried with the relative USB::VID
                // and USB::PID paths. Every option whose two ids are both found and attached is
                // written as the CAMERA value without breaking out of the loop, so when several
                // options match, the last one in list order wins.
                List<ConfigurationOption> cameraOptions = ConfigurationManager.GetItemOptions(CAMERA_IDENTIFIER);
                foreach (ConfigurationOption option in cameraOptions)
                {
                    IEnumerable<XElement> optionElements = option.Document.Elements();
                    foreach (XElement optionElement in optionElements)
                    {
                        ConfigurationElement elem = new ConfigurationElement(optionElement);

                        string auxVID = elem.GetInfo(SplitTag(CAMERA_VID));
                        string auxPID = elem.GetInfo(SplitTag(CAMERA_PID));

                        if ((auxVID != null) && (auxPID != null) && usbDetection.IfUSBDevicesContain(auxVID, auxPID))
                        {
                            ConfigurationManager.SetModelValue(CAMERA_IDENTIFIER, option.Name);
                            newModelDetected = true;
                        }
                    }
                }
            }

            // The && short-circuits, so a save is attempted only when something changed, and the
            // tree is rebuilt only when the save reports success.
            if (newModelDetected && ConfigurationManager.SaveRelativeModel(CONFIG))
                Instance.ParseConfig();
        }
    }

    /// <summary>
    /// Tree node holding an upper-cased element name, its child nodes, and text for leaf elements
    /// only.
    /// </summary>
    class ConfigurationElement
    {
        private List<ConfigurationElement> m_Elements = new List<ConfigurationElement>();

        private string m_Name;

        public string Name
        {
            get { return m_Name; }
        }

        private string m_Value;

        public string Value
        {
            get { return m_Value; }
        }

        /// <summary>
        /// Descendants() returns nested elements at every depth, not only direct children, and each
        /// of them builds its own subtree as well. For example,
        /// &lt;A&gt;&lt;B&gt;&lt;C/&gt;&lt;/B&gt;&lt;/A&gt; gives A the children B and C, and gives
        /// B the child C. Lookups take the first child whose name matches, in document order.
        /// </summary>
        public ConfigurationElement(XElement root)
        {
            m_Name = root.Name.LocalName.ToUpper();

            foreach (XElement desc in root.Descendants())
                m_Elements.Add(new ConfigurationElement(desc));

            if (m_Elements.Count == 0)
                m_Value = root.Value;
        }

        /// <summary>
        /// Removes one tag per level. When the list runs out, or no child matches the next tag, it
        /// returns this node's Value. It upper-cases the tag itself, so it also works on lists that
        /// were not built by SplitTag.
        /// </summary>
        internal string GetInfo(List<string> tags)
        {
            if (tags.Count > 0)
            {
                foreach (ConfigurationElement config in m_Elements)
                {
                    if (config.Name == tags[0].ToUpper())
                    {
                        tags.RemoveAt(0);
                        return config.GetInfo(tags);
                    }
                }
            }

            return Value;
        }

        /// <summary>
        /// Compares names without upper-casing, so it relies on SplitTag having already upper-cased
        /// the tags.
        /// </summary>
        internal bool TagExists(List<string> tags)
        {

            if (tags.Count == 0)
            {
                return true;
            }

            foreach (ConfigurationElement config in m_Elements)
            {
                if (config.Name == tags[0])
                {
                    tags.RemoveAt(0);
                    return config.TagExists(tags);
                }
            }

            return false;
        }
    }
}
