/*
 * WPF implementation of the table framework. The stretch-or-scale choice and the locale are stored
 * as string values under the table registry key. Tap radius comes from the registry, with a
 * default based on aspect ratio. Full-screen changes restyle the root window, suspend or restore
 * multi-mouse and raise an event. Localized files are found by trying the full locale folder, then
 * the two-letter language folder, then the English folder beside the executable. Successful
 * lookups are cached, and the strings file found this way is handed to the base class parser.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using System.Xml.Serialization;
using mivaVel.Input;
using mivaVel.Resources;
using mivaVel.Table.Utilities;
using mivaVel.Extensions;
using System.Threading;
using System.Globalization;
using Registry = mivaVel.Table.Utilities.Registry;

namespace mivaVel.Table
{
    /// <summary>
    /// Framework for Multi Touch when used with WPF
    /// </summary>
    internal class TableFrameworkWPF : TableFrameworkBase
    {
        /// <summary>
        /// Registry value names read and written under the table registry key.
        /// </summary>
        private const string m_StretchOrScaleTag = "StretchOrScale";
        private const string m_TableLocaleTag = "TableLocale";

        private bool m_bIsFullScreen;
        /// <summary>
        /// Set when leaving full screen turns multi-mouse off, so that entering full screen again
        /// turns it back on.
        /// </summary>
        private bool m_bRestoreMultiMouse;

        /// <summary>
        /// Handlers are kept here because the base event's accessors are empty and discard anything
        /// added.
        /// </summary>
        private EventHandler m_fullScreenChanged;

        public override event EventHandler FullScreenChanged
        {
            add { m_fullScreenChanged += value; }
            remove { m_fullScreenChanged -= value; }
        }

        /// <summary>
        /// This method returns the folder containing the content.
        /// </summary>
        public override string ContentDirectory
        {
            get 
            {
                return FileSystem.ContentRootPath;
            }
        }

        /// <summary>
        /// Gets the tap radius.
        /// </summary>
        /// <value>The tap radius.</value>
        public override double TapRadius
        {
            get
            {
                // A stored value of zero means no radius is configured. Standard screens then get
                // 10, and widescreen or any other ratio gets 15.
                double tapRadius = Registry.TapRadius;
                if (tapRadius == 0.0)
                {
                    switch (Display.ScreenAspectRatio)
                    {
                        case Display.AspectRatio.Standard:
                            tapRadius = DEFAULT_230_TAP_RADIUS;
                            break;
                        case Display.AspectRatio.Widescreen:
                        default:
                            tapRadius = DEFAULT_442_TAP_RADIUS;
                            break;
                    }
                }
                return tapRadius;
            }
        }


        public override TableManager.DisplayType StretchOrScale
        {
            get
            {
                // When the value is absent the default is Scale. A stored name that is not a
                // DisplayType member makes Enum.Parse throw.
                object displayType = Microsoft.Win32.Registry.GetValue(Registry.SMARTTableRegistryKey, m_StretchOrScaleTag, null);
                if (displayType != null)
                {
                    return (TableManager.DisplayType)Enum.Parse(typeof(TableManager.DisplayType), displayType.ToString());
                }
                return TableManager.DisplayType.Scale;

            }
            set
            {
                Microsoft.Win32.Registry.SetValue(Registry.SMARTTableRegistryKey, m_StretchOrScaleTag, value.ToString(), RegistryValueKind.String);
                Microsoft.Win32.Registry.LocalMachine.Flush();
            }
        }

        public override int TotalLearners
        {
            get
            {
                return Utilities.Utilities.TotalLearners;
            }

            set
            {
                Utilities.Utilities.TotalLearners = value;
            }
        }

        /// <summary>
        /// Gets the table locale.
        /// </summary>
        /// <value>The table locale.</value>
        public override string TableLocale
        {
            get
            {
                // When the value is absent the locale is "en-US". A non-string value stored under
                // this name would make the cast throw.
                object tableLocale = Microsoft.Win32.Registry.GetValue(Registry.SMARTTableRegistryKey, m_TableLocaleTag, null);
                if (tableLocale != null)
                {
                    return (string)tableLocale;
                }
                return "en-US";

            }
            set
            {
                // An empty string leaves every setting untouched; a null value would throw on
                // Length.
                if (value.Length > 0)
                {
                    // End the On-Screen Keyboard process in case it is being displayed and not
                    // already hidden.
                    if (mivaVel.Input.OnScreenKeyboard.Exists == true)
                    {
                        OnScreenKeyboard.Instance.EndProcess();
                    }

                    Microsoft.Win32.Registry.SetValue(Registry.SMARTTableRegistryKey, m_TableLocaleTag, value, RegistryValueKind.String);
                    Microsoft.Win32.Registry.LocalMachine.Flush();

                    // Set keyboard layout and culture
                    CultureInfo setTo = new CultureInfo(value);
                    // Only the calling thread's UI culture changes; other threads keep their own.
                    Thread.CurrentThread.CurrentUICulture = setTo;

                    // The setter only finishes for these thirteen locales. Any other value throws
                    // KeyNotFoundException at the first lookup below, after the locale is already
                    // saved to the registry and the culture already changed.
                    Dictionary<string, int> codes = new Dictionary<string, int>();
                    codes["en-US"] = 0x409;
                    codes["en-GB"] = 0x809;
                    codes["ar-SA"] = 0x401;
                    codes["fr-FR"] = 0x40C;
                    codes["de-DE"] = 0x407;
                    codes["ru-RU"] = 0x419;
                    codes["zh-CN"] = 0x804;
                    codes["es-ES"] = 0xc0a;
                    codes["da-DK"] = 0x406;
                    codes["nl-NL"] = 0x413;
                    codes["it-IT"] = 0x410;
                    codes["pt-BR"] = 0x416;
                    codes["zh-TW"] = 0x404;

                    // For core application
                    Microsoft.Win32.Registry.SetValue(Registry.SMARTNotebookLanguageKey, "LanguageId", codes[value], RegistryValueKind.DWord);
                    // The same code is written as both language and handwriting id under both
                    // language keys.
                    Microsoft.Win32.Registry.SetValue(Registry.SMARTNotebookLanguageKey, "HandwritingId", codes[value], RegistryValueKind.DWord);
                    Microsoft.Win32.Registry.SetValue(Registry.SMARTBoardLanguageKey, "LanguageId", codes[value], RegistryValueKind.DWord);
                    Microsoft.Win32.Registry.SetValue(Registry.SMARTBoardLanguageKey, "HandwritingId", codes[value], RegistryValueKind.DWord);

                    // These three locales use the "en-US" code for spell checking; every other
                    // locale uses its own code.
                    String codesKey = (value == "zh-CN" || value == "ru-RU" || value == "ar-SA") ? "en-US" : value;
                    Microsoft.Win32.Registry.SetValue(Registry.SMARTNotebookLanguageKey, "SpellCheckId", codes[codesKey], RegistryValueKind.DWord);

                    // Global
                    System.Windows.Forms.InputLanguage.CurrentInputLanguage = System.Windows.Forms.InputLanguage.FromCulture(setTo);


                    // This re-reads the locale just written to the registry. For "ar-SA",
                    // IsRightToLeft is true, so touch coordinates are flipped horizontally.
                    CultureInfo cultInfo = new CultureInfo(this.TableLocale);
                    TouchInputManager.IsFlipHorizontalCoords = cultInfo.TextInfo.IsRightToLeft;
                    Microsoft.Win32.Registry.CurrentUser.Flush(); 
                }
            }
        }

        public override bool IsFullScreen
        {
            get
            {
                return m_bIsFullScreen;
            }
            set
            {
                // The window is only restyled when the state actually changes and the root control
                // is a Window. Otherwise only the flag and the event below are updated.
                if (m_bIsFullScreen != value)
                {
                    // gain access to the parent
                    Window parentWindow = TouchInputManager.RootControl as Window;
                    if (parentWindow != null)
                    {
                        if (value)
                        {
                            parentWindow.WindowStyle = System.Windows.WindowStyle.None;
                            parentWindow.WindowState = System.Windows.WindowState.Maximized;
                            
                            // Turns multi-mouse back on if it was suspended on leaving full
                            // screen, then clears the flag. If it is already on, setting it true
                            // again changes nothing.
                            if (m_bRestoreMultiMouse || TouchInputManager.IsMultiMouseEnabled)
                            {
                                TouchInputManager.IsMultiMouseEnabled = true;
                                m_bRestoreMultiMouse = false;
                            }
                            
                        }
                        else
                        {
                            // Leaving full screen turns multi-mouse off and remembers that it was
                            // on.
                            parentWindow.WindowStyle = System.Windows.WindowStyle.SingleBorderWindow;
                            parentWindow.WindowState = System.Windows.WindowState.Normal;
                            if (TouchInputManager.IsMultiMouseEnabled)
                            {
                                m_bRestoreMultiMouse = true;
                                TouchInputManager.IsMultiMouseEnabled = false;
                            }
                        }
                    }
                }
                // The change is computed before assigning, so the event fires once per real change
                // and not when the same value is set again.
                bool changed = m_bIsFullScreen != value;
                m_bIsFullScreen = value;
                if (changed && m_fullScreenChanged != null)
                {
                    m_fullScreenChanged(this, EventArgs.Empty);
                }
            }
        }

        public override void Initialize(Control rootControl, Panel layoutRoot)
        {
            base.Initialize(rootControl, layoutRoot);
        }

        public override void Close()
        {
            // Shuts down the whole WPF application, not just this framework.
            Application.Current.Shutdown();
        }

        protected override string GetExecutableFolder()
        {
            // The folder of the running executable is where the locale subfolders are looked up.
            string exeFolder = System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName;
            exeFolder = System.IO.Path.GetDirectoryName(exeFolder);
            return exeFolder;
        }

        /// <summary>
        /// When no localized copy exists in any of the three folders, nothing is played and no
        /// error is raised.
        /// </summary>
        public override void PlayLocalizedAudio(MediaElement mediaElement, string filename)
        {
            // compute the path for the localization of this file
            string path = this.GetLocalizedFilePath(filename);

            // play the localized audio file
            if (!string.IsNullOrEmpty(path))
            {
                mediaElement.Source = new Uri(path);
                mediaElement.Play();
            }
        }

        /// <summary>
        /// Build the full path for a localized asset.
        /// </summary>
        /// <param name="filename">The name of the file.</param>
        private string GetLocalizedFilePath(String filename)
        {
            String localized;
            // Only found files are cached, so a missing file is searched for on the disk again at
            // every call.
            if (m_LocalizedFilesHints.TryGetValue(filename, out localized))
            {
                return localized;
            }

            return this.LocateLocalizedFile(filename);
        }

        private string LocateLocalizedFile(String filename)
        {
            // Paths are built once. If the executable folder is empty they stay null, and each
            // candidate below is then just the bare filename.
            BuildLocalePaths();

            // For locale "fr-FR" the order tried is exe/fr-FR/file, then exe/fr/file, then
            // exe/en/file; null is returned if none can be opened.
            string path = this.FullLocalePath + filename;
            if (!FileSystem.CanOpenFile(path))
            {
                path = this.ShortLocalePath + filename;
                if (!FileSystem.CanOpenFile(path))
                {
                    path = this.DefaultLocalePath + filename;
                    if (!FileSystem.CanOpenFile(path))
                    {
                        return null;
                    }
                }
            }

            // The key cannot already exist here because this method only runs after a cache miss.
            this.m_LocalizedFilesHints.Add(filename, path);

            return path;
        }

        public override void BuildLocalizedStrings()
        {
            // "application.strings" is resolved with the same three-folder fallback and cache.
            string stringFile = this.GetLocalizedFilePath(this.StringsFilename);
            if (string.IsNullOrEmpty(stringFile))
            {
                return;
            }

            // Any failure while opening or reading the file is swallowed. GetLocalizedString still
            // returns the key itself for any string with no entry.
            try
            {
                using (FileStream fs = new FileStream(stringFile, FileMode.Open, FileAccess.Read))
                {
                    this.BuildLocalizedStringsDictionary(fs);
                }
            }
            catch (System.Exception)
            {
                // even if an error occurred, we should still be able to use the application with the original strings
            }
        }

        /// <summary>
        /// Plays back either an embedded image or embedded WAV file.
        /// </summary>
        /// <param name="soundPlayer">The MediaElement sound source.</param>
        /// <param name="uri">The resource file uri.</param>
        /// <param name="fileSuffix">The file suffix. Used to determine if file is wav.</param>
        public override void PlayResourceAudio(MediaElement soundPlayer, Uri uri, string fileSuffix)
        {
            // Stopping first means the new source starts from its beginning instead of continuing
            // the previous playback state.
            soundPlayer.Stop();
            soundPlayer.SetSource(uri, fileSuffix);
            soundPlayer.Play();

        }
    }
}
