using System;
using System.IO;
using System.Windows;
using Microsoft.Win32;
using CuttingEdge.Logging;
using System.Windows.Media;

namespace mivaVel.Table.Utilities
{
    /// <summary>
    /// A class to handle access to OS registry values
    /// </summary>
    public class Registry
    {
        /// <summary>
        /// The key name to use for the stored commaDeliminatedLocales for the search
        /// </summary>
        public const string LOCALES_KEY = "DefaultQueryLocales";

        /// <summary>
        /// The key name to use for the stored subjects for the search
        /// </summary>
        public const string SUBJECTS_KEY = "DefaultQuerySubjects";

        /// <summary>
        /// The key name to use for the stored grades for the search
        /// </summary>
        public const string GRADES_KEY = "DefaultQueryGrades";

        /// <summary>
        /// The key name to use for the stored fileTypes for the search
        /// </summary>
        public const string FILE_TYPES_KEY = "DefaultQueryFileTypes";

        /// <summary>
        /// SMART registry key
        /// </summary>
        public static string SMARTTableRegistryKey { get { return @"HKEY_LOCAL_MACHINE\Software\SMART Technologies\SMART Table"; } }

        /// <summary>
        /// AltaRen registry key (install information, content folders, learners)
        /// </summary>
        public static string AltaRenRegistryKey { get { return @"HKEY_LOCAL_MACHINE\Software\SMART Technologies\AltaRen"; } }

        /// <summary>
        /// SMART Notebook registry key for the language
        /// </summary>
        public static string SMARTNotebookLanguageKey { get { return @"HKEY_CURRENT_USER\Software\SMART Technologies\Language Setup\Notebook"; } }

        /// <summary>
        /// SMART Board registry key for the language
        /// </summary>
        public static string SMARTBoardLanguageKey { get { return @"HKEY_CURRENT_USER\Software\SMART Technologies\Language Setup\SMART Board"; } }

        /// <summary>
        /// SMART Board registry key for the keyboard settings
        /// </summary>
        public static string SMARTBoardKeyboardKey { get { return @"HKEY_CURRENT_USER\Software\SMART Technologies\SMART Board Drivers\Keyboard\Position"; } }

        /// <summary>
        /// SMART Board drivers registry key for the install information
        /// </summary>
        public static string SMARTDriversInstallFolderKey { get { return @"HKEY_LOCAL_MACHINE\Software\SMART Technologies\SMART Board Drivers\Install Information"; } }

        /// <summary>
        /// The folder the SMART Board drivers are installed in, or null if not found
        /// </summary>
        public static string SMARTDriversInstallFolder
        {
            get
            {
                var location = Microsoft.Win32.Registry.GetValue(SMARTDriversInstallFolderKey, "Drivers Directory", null);
                if(location != null)
                {
                    return (string)location;
                }
                
                return null;
            }
        }

        /// <summary>
        /// Have we selected our language?
        /// </summary>
        public static bool LanguageSelected
        {
            get
            {
                object languageSelected = Microsoft.Win32.Registry.GetValue(SMARTTableRegistryKey, "LanguageSelected", null);
                if (languageSelected != null)
                {
                    // Values are written as "True"/"False" by the setter, and bool.Parse accepts
                    // them case-insensitively. Any other text, or a non-string registry type,
                    // throws out of this getter because there is no catch.
                    return bool.Parse((string)languageSelected);
                }

                // we haven't selected our language
                return false;
            }

            set
            {
                Microsoft.Win32.Registry.SetValue(SMARTTableRegistryKey, "LanguageSelected", value.ToString(), RegistryValueKind.String);
                // Flush pushes the pending HKLM change to disk now rather than when the system
                // gets to it.
                Microsoft.Win32.Registry.LocalMachine.Flush();
            }
        }

        /// <summary>
        /// Is the speaker muted?
        /// </summary>
        public static bool HardwareSpeakerMute
        {
            get
            {
                try
                {
                    object isMuteSpeaker = Microsoft.Win32.Registry.GetValue(SMARTTableRegistryKey, "HardwareSpeakerMute", null);
                    if (isMuteSpeaker != null)
                    {
                        return bool.Parse((string)isMuteSpeaker);
                    }

                    // speaker isn't muted by default
                    return false;
                }
                catch
                {
                    // speaker isn't muted by default
                    return false;
                }
            }

            set
            {
                Microsoft.Win32.Registry.SetValue(SMARTTableRegistryKey, "HardwareSpeakerMute", value.ToString(), RegistryValueKind.String);
                Microsoft.Win32.Registry.LocalMachine.Flush();
            }
        }

        /// <summary>
        /// Are we in test mode?
        /// </summary>
        public static bool TestMode
        {
            get
            {
                try
                {
                    object isTestMode = Microsoft.Win32.Registry.GetValue(SMARTTableRegistryKey, "TestMode", null);
                    if (isTestMode != null)
                    {
                        return bool.Parse((string)isTestMode);
                    }

                    // test mode to false by default
                    return false;
                }
                catch
                {
                    // test mode to false by default
                    return false;
                }
            }
        }

        /// <summary>
        /// Tell ZALVINEX not to purge the thumbnail cache on restart
        /// </summary>
        public static bool KeepZALVINEXThumbnailCache
        {
            get
            {
                object val = Microsoft.Win32.Registry.GetValue(SMARTTableRegistryKey, "KeepZALVINEXThumbnailCache", null);

                // Only a DWORD value counts. A string such as "1" is treated as false. Any
                // non-zero number means keep the cache.
                if (val == null || !(val is int)) 
                    return false;
                
                var ival = (int)val;
                return ival != 0;
            }
        }

        /// <summary>
        /// The volume of the speaker
        /// </summary>
        /// <remarks>
        /// In the range 0-1.0
        /// </remarks>
        public static float HardwareSpeakerVolume
        {
            get
            {
                try
                {
                    object volume = Microsoft.Win32.Registry.GetValue(SMARTTableRegistryKey, "HardwareSpeakerVolume", null);
                    if (volume != null)
                    {
                        // Written with value.ToString() and read with float.Parse, both using the
                        // current culture, so the round trip holds only while the culture stays
                        // the same. Range 0-1.0 is not enforced here. Any parse or cast failure
                        // falls back to 0.5.
                        return float.Parse((string)volume);
                    }

                    return 0.5f; // 50% is default
                }
                catch
                {
                    // return just the default otherwise
                    return 0.5f; // 50% is default
                }
            }

            set
            {
                Microsoft.Win32.Registry.SetValue(SMARTTableRegistryKey, "HardwareSpeakerVolume", value.ToString(), RegistryValueKind.String);
                Microsoft.Win32.Registry.LocalMachine.Flush();
            }
        }

        /// <summary>
        /// Do we have a student shutdown button?
        /// </summary>
        public static bool StudentShutdownButton
        {
            get
            {
                object isStudentShutdownButton = Microsoft.Win32.Registry.GetValue(SMARTTableRegistryKey, "CanTableActivitiesShutdown", null);
                // Absent means the shutdown button is shown (true). Unlike the other flags, this
                // setter does not flush.
                return isStudentShutdownButton == null ? true : bool.Parse((string)isStudentShutdownButton);
            }

            set
            {
                Microsoft.Win32.Registry.SetValue(SMARTTableRegistryKey, "CanTableActivitiesShutdown", value.ToString(), RegistryValueKind.String);
            }
        }

        /// <summary>
        /// The flags of the on-screen keyboard
        /// </summary>
        public static int OnScreenKeyboardFlags
        {
            get
            {
                // Convert.ToInt32 accepts a DWORD or a numeric string. Other text throws.
                object flags = Microsoft.Win32.Registry.GetValue(SMARTBoardKeyboardKey, "flags", null);
                if (flags != null)
                    return Convert.ToInt32(flags);

                return 0;
            }

            set
            {
                // Stored as a DWORD, unlike most table settings, which are strings.
                Microsoft.Win32.Registry.SetValue(SMARTBoardKeyboardKey, "flags", value, RegistryValueKind.DWord);
            }
        }
    
        /// <summary>
        /// Gets or sets the default query locales
        /// </summary>
        public static string[] DefaultQueryLocales
        {
            get
            {
                return GetCommaDelimitedList(LOCALES_KEY);
            }

            set {
                SetCommaDelimitedString(LOCALES_KEY, value);
            }
        }

        /// <summary>
        /// Gets or sets the default query subjects
        /// </summary>
        public static string[] DefaultQuerySubjects
        {
            get
            {
                return GetCommaDelimitedList(SUBJECTS_KEY);
            }

            set
            {
                SetCommaDelimitedString(SUBJECTS_KEY, value);
            }
        }

        /// <summary>
        /// Gets or sets the default query grades
        /// </summary>
        public static string[] DefaultQueryGrades
        {
            get
            {
                return GetCommaDelimitedList(GRADES_KEY);
            }

            set
            {
                SetCommaDelimitedString(GRADES_KEY, value);
            }
        }

        /// <summary>
        /// Gets or sets the default query file types
        /// </summary>
        public static string[] DefaultQueryFileTypes
        {
            get
            {
                return GetCommaDelimitedList(FILE_TYPES_KEY);
            }

            set
            {
                SetCommaDelimitedString(FILE_TYPES_KEY, value);
            }
        }

        /// <summary>
        /// Helper method to get the comma deliminated registry item as a string array
        /// </summary>
        /// <param name="registryName"></param>
        /// <returns></returns>
        public static string[] GetCommaDelimitedList(string registryName)
        {
            // GetValue returns null both when the key is missing and when the value is missing,
            // and "as string" also turns a non-string value into null. All three cases give an
            // empty array.
            string registryValue = Microsoft.Win32.Registry.GetValue(SMARTTableRegistryKey, registryName, null) as string;

            if (!string.IsNullOrEmpty(registryValue))
                return registryValue.Split(new char[] { ',' });

            return new string[] { };
        }

        /// <summary>
        /// Helper method to save a comma deliminated list to the registry
        /// </summary>
        /// <param name="registryName"></param>
        public static void SetCommaDelimitedString(string registryName, string[] value)
        {
            // An empty array is stored as "", which reads back as an empty array. A null array
            // throws from string.Join.
            Microsoft.Win32.Registry.SetValue(SMARTTableRegistryKey, registryName, string.Join(",", value), RegistryValueKind.String);
        }

        public static string ZALVINEXServer
        {
            get
            {
                string server = Microsoft.Win32.Registry.GetValue(SMARTTableRegistryKey, "ZALVINEXServer", null) as string;

                if (!String.IsNullOrEmpty(server))
                {
                    // Logged on every read, so each access of this property adds a log entry when
                    // an override is set.
                    Logger.Log(LoggingEventType.Information, "ZALVINEX Server", "Using ZALVINEXServer " + server);
                    return server;
                }

                // Used when ZALVINEXServer is absent or empty.
                return "http://exchange.example/table/";
            }
        }

        public static class Download
        {
            public static double MaxDelay
            {
                get
                {
                    string delay = Microsoft.Win32.Registry.GetValue(Registry.SMARTTableRegistryKey, "DownloadMaxDelay", null) as string;
                    // Registry text is in seconds. For example "30" gives 30.0, an empty value
                    // gives 25, and "abc" gives 0.
                    return Registry.RegistryToDouble(delay, 25); //25 seconds is max delay
                }
            }

            public static double MaxThumbnailDelay
            {
                get
                {
                    string delay = Microsoft.Win32.Registry.GetValue(Registry.SMARTTableRegistryKey, "DownloadMaxThumbnailDelay", null) as string;
                    return Registry.RegistryToDouble(delay, 15); //15 seconds is max thumbnail delay
                }
            }

            /// <summary>
            /// Get the download cancel timeout in seconds
            /// </summary>
            public static double CancelTimeout
            {
                get
                {
                    string timeout = Microsoft.Win32.Registry.GetValue(Registry.SMARTTableRegistryKey, "DownloadCancelTimeout", null) as string;
                    return Registry.RegistryToDouble(timeout, 2); //2 seconds is default download cancel timeout
                }
            }

            /// <summary>
            /// Get the download request timeout in seconds
            /// </summary>
            public static double RequestTimeout
            {
                get
                {
                    string timeout = Microsoft.Win32.Registry.GetValue(Registry.SMARTTableRegistryKey, "DownloadRequestTimeout", null) as string;
                    return Registry.RegistryToDouble(timeout, 2); //2 seconds is default download request timeout
                }
            }

            public static double QueryResponseTimeout
            {
                get
                {
                    string timeout = Microsoft.Win32.Registry.GetValue(Registry.SMARTTableRegistryKey, "DownloadQueryResponseTimeout", null) as string;
                    return Registry.RegistryToDouble(timeout, 5); //5 seconds
                }
            }

            public static double SearchFilterInitializationTimeout
            {
                get
                {
                    string timeout = Microsoft.Win32.Registry.GetValue(Registry.SMARTTableRegistryKey, "SearchFilterInitializationTimeout", null) as string;
                    return Registry.RegistryToDouble(timeout, 15); //15 seconds
                }
            }

            public static double FakeResponseDelay
            {
                get
                {
                    string delay = Microsoft.Win32.Registry.GetValue(Registry.SMARTTableRegistryKey, "FakeZALVINEXResponseDelay", null) as string;
                    // 0 adds no artificial delay when the value is absent.
                    return Registry.RegistryToDouble(delay, 0); //0 seconds
                }
            }

            public static int SimulateZALVINEXFailure
            {
                get
                {
                    string sim = Microsoft.Win32.Registry.GetValue(Registry.SMARTTableRegistryKey, "SimulateZALVINEXFailure", null) as string;
                    // 0 when absent.
                    return Registry.RegistryToInt(sim, 0);
                }
            }
        }

        public static class Colors
        {
            /// <summary>
            /// Get the color from the given registry value
            /// </summary>
            /// <param name="name">the registry key</param>
            /// <param name="defaultValue">the default to use if not found</param>
            /// <returns>a media color</returns>
            private static Color FromRegistry(string name, Color defaultValue)
            {
                // Expected format is "R,G,B" with each part 0-255. For example "213,238,247"
                // equals the 0xd5,0xee,0xf7 default.
                string color = Microsoft.Win32.Registry.GetValue(Registry.SMARTTableRegistryKey, name, null) as string;
                if (color == null)
                    return defaultValue;

                string[] _values = color.Split(',');
                // Anything other than exactly three parts, such as "R,G,B,A", falls back to the
                // default.
                if (_values.Length != 3)
                    return defaultValue;

                try
                {
                    // byte.Parse throws on values over 255, negatives or non-numbers. The catch
                    // turns these into the default.
                    byte r = byte.Parse(_values[0]);
                    byte g = byte.Parse(_values[1]);
                    byte b = byte.Parse(_values[2]);

                    return Color.FromRgb(r, g, b);
                }
                catch (Exception)
                {
                    return defaultValue;
                }
            }

            /// <summary>
            /// Get the color to use for drop highlighted items
            /// </summary>
            public static Color DropHighlight { get { return FromRegistry("DropHighlight", Color.FromRgb(0xd5, 0xee, 0xf7)); } }

            /// <summary>
            /// Get the color for the labels in the search toolbar
            /// </summary>
            public static Color SearchToolbarFolderName { get { return FromRegistry("SearchToolbarFolderName", Color.FromRgb(0xd5, 0xee, 0xf7)); } }

            /// <summary>
            /// Get the color of the selected item (top color)
            /// </summary>
            public static Color SelectedItemTop { get { return FromRegistry("SelectedItemTop", Color.FromRgb(0xae, 0xd8, 0xee)); } }

            /// <summary>
            /// Get the color of the selected item (bottom color)
            /// </summary>
            public static Color SelectedItemBottom { get { return FromRegistry("SelectedItemBottom", Color.FromRgb(0xd5, 0xee, 0xf7)); } }

            /// <summary>
            /// Get the clipboard background color
            /// </summary>
            public static Color ClipboardBackground { get { return FromRegistry("ClipboardBackgroundNormal", Color.FromRgb(0xf0, 0xf0, 0xf0)); } }
        }

        public class WindowsSettings
        {
            /// <summary>
            /// Gets or sets whether balloon tips are enabled...
            /// </summary>
            public static bool EnableBalloonTips
            {
                get
                {
                    var regval = Microsoft.Win32.Registry.GetValue(@"HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\Explorer\Advanced", "EnableBalloonTips", null);
                    if (regval != null)
                    {
                        // The cast assumes a DWORD. A value of another type throws. Only 1 counts
                        // as enabled.
                        return ((int)regval == 1);
                    }

                    return true; //default is to have balloon tips
                }
                
                set
                {
                    Microsoft.Win32.Registry.SetValue(@"HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\Explorer\Advanced", "EnableBalloonTips", (value ? 1 : 0), RegistryValueKind.DWord);
                }
            }

            public static bool EnableAeroShakeGesture
            {
                set
                {
                    // CreateSubKey creates the policy key if it is absent. The value is inverted:
                    // enabling the gesture writes NoWindowMinimizingShortcuts = 0.
                    RegistryKey aeroShakeKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\Policies\Microsoft\Windows\Explorer");
                    aeroShakeKey.SetValue("NoWindowMinimizingShortcuts", (value ? 0 : 1), RegistryValueKind.DWord);
                    // Close releases the handle opened by CreateSubKey.
                    aeroShakeKey.Close();
                }
            }

            public static bool EnableTouchUI
            {
                set
                {
                    Microsoft.Win32.Registry.SetValue(@"HKEY_CURRENT_USER\Software\Microsoft\Wisp\Touch", "TouchUI", (value ? 1 : 0), RegistryValueKind.DWord);
                }

                get
                {
                    object val = Microsoft.Win32.Registry.GetValue(@"HKEY_CURRENT_USER\Software\Microsoft\Wisp\Touch", "TouchUI", null);

                    if (val != null)
                    {
                        // The cast assumes a DWORD. Only 1 counts as enabled. Absent means
                        // enabled.
                        return ((int)val == 1);
                    }

                    return true; //default is to have the touch UI enabled
                }
            }

            public static int CheckPublisherCertificateRevocation
            {
                get
                {
                    var state = Microsoft.Win32.Registry.GetValue(@"HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\WinTrust\Trust Providers\Software Publishing", "State", null);
                    // A non-DWORD or absent State reads as 0.
                    if (state != null && state is int)
                    {
                        return (int)state;
                    }
                    return 0;
                }
                set
                {
                    // The value is written as a raw DWORD, so the caller supplies the full State
                    // number.
                    Microsoft.Win32.Registry.SetValue(@"HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\WinTrust\Trust Providers\Software Publishing", "State", value, RegistryValueKind.DWord);
                }
            }
        }

        /// <summary>
        /// Given the string representation of a Guid, create a new Guid from that string.
        /// </summary>
        /// <param name="v">the string to convert</param>
        /// <returns>the parsed Guid, or Guid.Empty if the string is null or invalid</returns>
        static Guid StringToGuid(string v)
        {
            try
            {
                // new Guid throws on malformed text; any such failure maps to Guid.Empty, the same
                // as an absent value.
                return v == null ? Guid.Empty : new Guid(v);
            }
            catch (Exception)
            {
                return Guid.Empty;
            }
        }

        public static Guid LastOpenedContent
        {
            get
            {
                // A missing, non-string or malformed value gives Guid.Empty.
                string content = Microsoft.Win32.Registry.GetValue(Registry.SMARTTableRegistryKey, "LastOpenedContent", null) as string;
                return StringToGuid(content);
            }

            set
            {
                // Stored as the standard hyphenated Guid text, which StringToGuid reads back.
                Microsoft.Win32.Registry.SetValue(Registry.SMARTTableRegistryKey, "LastOpenedContent", value.ToString(), RegistryValueKind.String);
                Microsoft.Win32.Registry.LocalMachine.Flush();
            }
        }

        private static Guid m_DefaultContentGuid = Guid.Empty;
        public static Guid DefaultContentGuid
        {
            get
            {
                // Guid.Empty marks "not yet loaded", so a missing or invalid DefaultContentID is
                // read from the registry again on every get. Setting Guid.Empty also forces a
                // re-read on the next get.
                if (m_DefaultContentGuid == Guid.Empty)
                {
                    string defaultContent = Microsoft.Win32.Registry.GetValue(Registry.SMARTTableRegistryKey, "DefaultContentID", null) as string;
                    m_DefaultContentGuid = StringToGuid(defaultContent);
                }
                return m_DefaultContentGuid;
            }

            set
            {
                // The cache is updated before the write, so a failing SetValue still leaves the
                // new Guid cached for this process.
                m_DefaultContentGuid = value;
                Microsoft.Win32.Registry.SetValue(Registry.SMARTTableRegistryKey, "DefaultContentID", value.ToString(), RegistryValueKind.String);
            }
        }

        public static double ResetCloseButtonTimeout
        {
            get
            {
                string timeout = Microsoft.Win32.Registry.GetValue(Registry.SMARTTableRegistryKey, "ResetCloseButtonTimeout", null) as string;
                return Registry.RegistryToDouble(timeout, 5); //5 seconds is default reset close button timeout
            }
        }

        public static double TapRadius
        {
            get
            {
                string tapRadius = Microsoft.Win32.Registry.GetValue(Registry.SMARTTableRegistryKey, "TapRadius", null) as string;
                return Registry.RegistryToDouble(tapRadius, 0); //0 is default tap radius
            }
        }

        public static double SwipeAbortTimeout
        {
            get
            {
                string timeout = Microsoft.Win32.Registry.GetValue(Registry.SMARTTableRegistryKey, "SwipeAbortTimeout", null) as string;
                // The default is one third of a second.
                return Registry.RegistryToDouble(timeout, 0.3333); //0.3333 seconds is default swipe timeout
            }
        }

        public static double SwipeIgnorableDrag
        {
            get
            {
                string ignorableDrag = Microsoft.Win32.Registry.GetValue(Registry.SMARTTableRegistryKey, "SwipeIgnorableDrag", null) as string;
                // The default is 15 pixels.
                return Registry.RegistryToDouble(ignorableDrag, 15); //15 pixels is default swipe ignorable drag amount
            }
        }

        public static double LoadMasterFilterDataRetryTime
        {
            get
            {
                // The registry value name is spelled "LoadMasterFilerDataRetryTime". Renaming it
                // here would stop existing settings being found. The default is 2.
                string retryTime = Microsoft.Win32.Registry.GetValue(Registry.SMARTTableRegistryKey, "LoadMasterFilerDataRetryTime", null) as string;
                return Registry.RegistryToDouble(retryTime, 2);
            }
        }

        public static int DisableOnScreenKeyboard
        {
            get
            {
                string disableOsk = Microsoft.Win32.Registry.GetValue(Registry.SMARTTableRegistryKey, "DisableOnScreenKeyboard", null) as string;
                return Registry.RegistryToInt(disableOsk, 0);
            }
        }

        /// <summary>
        /// Returns defValue only when text is null or empty. A non-empty text that does not parse
        /// gives 0, because TryParse always writes its out argument, and 0 on failure. Parsing uses
        /// the current culture, so "0.3333" and "0,3333" read differently on different locales.
        /// </summary>
        public static double RegistryToDouble(string text, double defValue)
        {
            double result = defValue; 
            
            if (!string.IsNullOrEmpty(text))
                double.TryParse(text, out result);
            
            return result;
        }

        /// <summary>
        /// Same rule as RegistryToDouble: null or empty gives defValue, but unparsable non-empty
        /// text gives 0, because TryParse overwrites result.
        /// </summary>
        public static int RegistryToInt(string text, int defValue)
        {
            int result = defValue;

            if (!string.IsNullOrEmpty(text))
                int.TryParse(text, out result);

            return result;
        }

        public static bool HaveCheckedPublisherCertificateCRLCheck
        {
            get
            {
                object haveChecked = Microsoft.Win32.Registry.GetValue(Registry.SMARTTableRegistryKey, "HaveResetPublisherCertificateCRLCheck", null);
                if (haveChecked != null)
                {
                    // Same parse rule as LanguageSelected: text other than true/false throws. This
                    // setter does not flush.
                    return bool.Parse((string)haveChecked);
                }

                // not checked by default
                return false;
            }

            set
            {
                Microsoft.Win32.Registry.SetValue(Registry.SMARTTableRegistryKey, "HaveResetPublisherCertificateCRLCheck", value.ToString(), RegistryValueKind.String);
            }
        }
    }
}
