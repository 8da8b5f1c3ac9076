using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Controls;
using System.Text.RegularExpressions;

using mivaVel.Input;
using mivaVel.Resources;
using mivaVel.Table.Utilities;
using mivaVel.Extensions;

namespace mivaVel.Table
{
    /// <summary>
    /// This object helps an application interface the third party Table SDK and the core Multi Touch software.
    /// It is initialized once, upon loading the Multi Touch Manager application and its methods and properties
    /// may subsequently be called from within the third-party application.
    /// It is a bridge between a third-party Table application and the Multi Touch library.
    /// It provides a framework such that a third-party Table application can conduct high-overhead
    /// actions that generally cannot be conducted from inside the third-party Table application.
    /// </summary>
    public abstract class TableFrameworkBase
    {
        /// <summary>
        /// These are the fallback tap radii used when no radius is configured. The 10.0 value is
        /// used for 4:3 screens, and the 15.0 value for 16:9 and any other ratio.
        /// </summary>
        protected const double DEFAULT_230_TAP_RADIUS = 10.0;
        protected const double DEFAULT_442_TAP_RADIUS = 15.0;

        /// <summary>
        /// This stays null until BuildLocalizedStringsDictionary runs. While it is null,
        /// GetLocalizedString returns its input unchanged.
        /// </summary>
        private Dictionary<string, string> localizedStrings;

        protected string StringsFilename
        {
            get { return "application.strings"; }
        }

        protected string FullLocalePath;
        /// <summary>
        /// These three paths are tried in order: full locale, then the two-letter language, then
        /// English.
        /// </summary>
        protected string ShortLocalePath;
        protected string DefaultLocalePath;
        
        /// <summary>
        /// This maps a file name to the localized path already found for it. Only successful
        /// lookups are added, so a missing file is searched for again on every request.
        /// </summary>
        protected Dictionary<String, String> m_LocalizedFilesHints;

        public TableFrameworkBase()
        {
            m_LocalizedFilesHints = new Dictionary<string, string>();
        }

        /// <summary>
        /// Gets the directory where Multi Touch content is loaded.
        /// </summary>
        /// <returns>The directory where Multi Touch content is loaded.</returns>
        public abstract string ContentDirectory
        {
            get;
        }

        /// <summary>
        /// Gets or sets the total number of learners.
        /// </summary>
        /// <value>The total number of learners.</value>
        public abstract int TotalLearners
        {
            get;
            set;
        }

        public abstract double TapRadius
        {
            get;
        }

        /// <summary>
        /// Gets or sets the stretch-or-scale preference will
        /// </summary>
        /// <value>The display type.</value>
        public abstract TableManager.DisplayType StretchOrScale
        {
            get;
            set;
        }

        public abstract string TableLocale
        {
            get;
            set;
        }

        public abstract bool IsFullScreen
        {
            get;
            set;
        }
        
        public abstract void Close();

        public virtual event EventHandler FullScreenChanged { add { } remove { } }

        /// <summary>
        /// Gets or sets a value indicating whether Touch events are enabled.
        /// <para>
        /// Prior to version 2.0, any display panel responding to both mouse and touch events could result in
        /// frustrating and unintended behavior.  You can enable both touch-based and mouse-based interaction for your
        /// content but maintain a positive user experience by disabling the display panel's touch events when your
        /// content is in mouse-event mode, and vice versa.
        /// </para>
        /// <para>
        /// All display panels are enabled to accept both mouse and touch events when the first touch event occurs.
        /// </para>
        /// <para>
        /// All display panels are disabled to accept touch events (and by extension, disable mouse events) when
        /// <see cref="IsMouseTouchEmulationEnabled"/> or <see cref="IsMultiMouseEnabled"/> is set to <c>true</c>.
        /// </para>
        /// </summary>
        public virtual bool IsTouchEnabled
        {
            get
            {
                return TouchInputManager.IsTouchEnabled;
            }
            set
            {
                TouchInputManager.IsTouchEnabled = value;
            }
        }
        
        /// <summary>
        /// Gets or sets a value indicating whether Mouse/Touch emulation is gets enabled. With emulation enabled,
        /// the mouse can be used to access touch functions and drag elements.
        /// </summary>
        /// <remarks>
        /// IsTouchEnabled will be set to false when setting IsMouseTouchEmulationEnabled to true;
        /// </remarks>
        public virtual bool IsMouseTouchEmulationEnabled
        {
            get
            {
                return TouchInputManager.IsMouseTouchEmulationEnabled;
            }
            set
            {
                TouchInputManager.IsMouseTouchEmulationEnabled = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether multimouse is enabled.
        /// </summary>
        /// <value><c>true</c> if multimouse is supported; otherwise, <c>false</c>.</value>
        public virtual bool IsMultiMouseEnabled
        {
            get
            {
                return TouchInputManager.IsMultiMouseEnabled;
            }
            set
            {
                TouchInputManager.IsMultiMouseEnabled = value;
            }
        }

        /// <summary>
        /// Initializes computer for use with Multi Touch.
        /// This captures mouse input and initializes our touch devices.
        /// </summary>
        /// <param name="rootControl">The root control of your application.</param>
        /// <param name="layoutRoot">The layoutRoot of your application.</param>
        public virtual void Initialize(Control rootControl, Panel layoutRoot)
        {
            // Capturing the mouse on the layout root routes all mouse input to it, even when the
            // pointer is over other elements.
            layoutRoot.CaptureMouse(); // capture all mouse input
            ResourceHelper.InitializeResources(layoutRoot);
            TouchInputManager.InitializeTouchDevices(rootControl);
        }

        /// <summary>
        /// Initializes core .NET resources.  This is important if you're programmatically
        /// loading any Source objects.
        /// </summary>
        /// <param name="layoutRoot">The main panel for your application.</param>
        public virtual void InitializeResources(Panel layoutRoot)
        {
            ResourceHelper.InitializeResources(layoutRoot);
        }

        /// <summary>
        /// Initializes touch devices used in the application.
        /// </summary>
        /// <param name="rootControl">The application's root control (aka top-level control).</param>
        public virtual void InitializeTouchDevices(Control rootControl)
        {
            TouchInputManager.InitializeTouchDevices(rootControl);
        }

        protected abstract string GetExecutableFolder();

        /// <summary>
        /// This runs at most once, because it returns early once FullLocalePath is set. A later
        /// change to TableLocale does not rebuild these paths.
        /// </summary>
        protected void BuildLocalePaths()
        {
            // don't build if we have already built
            if (FullLocalePath != null)
            {
                return;
            }

            string exeFolder = GetExecutableFolder();
            // When no folder is available, the paths stay null and the next call tries again.
            if (string.IsNullOrEmpty(exeFolder))
            {
                return;
            }

            string fLocale = TableLocale;
            string sLocale = fLocale;
            // Only a hyphen at index 2 is treated as a separator. "fr-FR" becomes "fr", while a
            // value such as "zh" or "haw-US" is kept whole.
            if (sLocale.Length > 2 && sLocale[2] == '-')
            {
                sLocale = sLocale.Substring(0, 2);
            }

            FullLocalePath = exeFolder + "/" + fLocale + "/";
            ShortLocalePath = exeFolder + "/" + sLocale + "/";
            DefaultLocalePath = exeFolder + "/en/";
        }

        public abstract void BuildLocalizedStrings();

        /// <summary>
        /// Method to access localized strings property from xaml.
        /// </summary>
        /// <param name="str"> the string to localize</param>
        /// <returns> the localized string</returns>
        public string GetLocalizedString(string str)
        {
            // An unknown key falls back to the key itself, so untranslated text still shows the
            // original string.
            if (this.localizedStrings == null)
            {
                return str;
            }

            string val;
            if (this.localizedStrings.TryGetValue(str, out val))
            {
                return val;
            }
            return str;
        }

        /// <summary>
        /// Play a sound file using localized content, if available.
        /// </summary>
        /// <param name="mediaElement">The sound source element.</param>
        /// <param name="filename">The name of the file to be played.</param>
        public abstract void PlayLocalizedAudio(MediaElement mediaElement, string filename);

        // This abstract method should implement playing back a resource, which could be an embedded image or an
        // embedded WAV file.  This mirrors a method in SourceImage.cs
        public abstract void PlayResourceAudio(MediaElement soundPlayer, Uri uri, string fileSuffix);

        protected void BuildLocalizedStringsDictionary(Stream sourceStream)
        {
            using (StreamReader sr = new StreamReader(sourceStream))
            {
                // The dictionary is replaced before any line is read. If parsing throws partway
                // through, the entries read so far remain in use.
                localizedStrings = new Dictionary<string, string>();
                // Use regex to grab strings.
                Regex re = new Regex("([^\"\\\\]*(\\\\.[^\"\\\\]*)*)");
                String line = sr.ReadLine();
                while (line != null)
                {
                    MatchCollection mc = re.Matches(line);
                    // A line is only used when the regex yields exactly eight matches. Match 1 is
                    // taken as the key and match 5 as the value, and every other line is skipped.
                    if (mc.Count == 8)
                    {
                        string origVal = mc[1].Value.Replace("\\\"", "\"");  // retrieve the first quoted string, without the escape chars
                        string localVal = mc[5].Value.Replace("\\\"", "\"");  // retrieve the third quoted string, without the escape chars

                        // A duplicate key replaces the value stored for it earlier.
                        this.localizedStrings[origVal] = localVal;  // save the matched key/value
                    }
                    line = sr.ReadLine();
                }
            }
        }

    }
}
