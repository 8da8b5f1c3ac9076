/*
 * Holds app-wide state as one lazily created instance: main window, current view, table model,
 * test and debug flags, and an application launcher. The setters for view, locale and display mode
 * store the value (locale and display mode in TableManager) and raise their change event only when
 * the value differs. Setting Window raises WindowLoaded once the window has loaded, at once if it
 * already has, and first creates a UPS monitor on one table type. The model also handles its own
 * ViewChanged, so entering teacher view suspends the running activity.
 */
using System;
using System.Linq;
using System.Windows;
using ActivityCenter.Resources;
using System.Globalization;
using System.Threading;
using System.Diagnostics;
using Table = mivaVel.Table;
using Input = mivaVel.Input;
using OverlayTcpServer;
using mivaVel.Table.Utilities;
using mivaVel.Resources;

namespace ActivityCenter
{
    /// <summary>
    /// Singleton gateway to additional attributes for Activity Center.
    /// 
    /// </summary>
    public class ActivityCenterModel
    {
        private bool m_testMode = false;
        private mivaVel.Table.TableType m_tableType;
        /// <summary>
        /// Static and false unless InitializeDebugState runs; calls to it are compiled only in
        /// DEBUG builds, and DebugMode reads this field.
        /// </summary>
        private static bool m_debug = false;
        
        /// <summary>
        /// This method will only be called by the compiler in debug mode.
        /// </summary>
        [Conditional("DEBUG")]
        private void InitializeDebugState()
        {
            ActivityCenterModel.m_debug = true;
        }
        
        // Held as object (and cast on read) so the model loads where WPF is absent.
        private object m_window;
    	
        public event EventHandler WindowLoaded;

    
    	
        private ActivityCenterViewType m_view;	
        /// <summary>
        /// Handled by the model itself (see constructor) as well as by outside subscribers.
        /// </summary>
        public event EventHandler<DataEventArgs<ActivityCenterViewType>> ViewChanged;

        public event EventHandler<DataEventArgs<string>> LocaleChanged;

        public event EventHandler<DataEventArgs<Table.TableManager.DisplayType>> DisplayModeChanged;

    	ApplicationLauncher m_activity = new ApplicationLauncher();
        private UpsMonitor m_upsMonitor;

        /// <summary>
        /// Created on first read of Instance and kept for the life of the process.
        /// </summary>
        private static volatile ActivityCenterModel m_instance;

        private ActivityCenterModel() {
            ViewChanged += this.OnViewChanged;
        }

        public ApplicationSwitcherWindow Window{ 
            get { return (ApplicationSwitcherWindow)m_window;}
            set {
                m_window = value;

                // Covers both orders: a window that is already loaded gets the handler called at
                // once, otherwise the handler runs on Loaded.
                if (value.IsLoaded) {
                    OnWindowLoaded(this, new RoutedEventArgs());
                } else {
                    // Not loaded yet, so wait for it to be loaded.
                    value.Loaded += OnWindowLoaded;
                }            
            
            }
        }

        private void OnWindowLoaded(object sender, RoutedEventArgs e) {
            // Reads TableModel at load time, so it must be set before the window loads for the
            // monitor to be created.
            if (TableModel == mivaVel.Table.TableType.Table230i) {
                m_upsMonitor = new UpsMonitor();
            }

            if (WindowLoaded != null) {
                WindowLoaded(this, new EventArgs());
            }
        }

        public ActivityCenterViewType ViewMode {
            get { return m_view; }
            set {
                // Assigning the current view again raises no event.
                if (m_view != value) {
                    // Set
                    m_view = value;

                    if (ViewChanged != null) {
                        ViewChanged(this, new DataEventArgs<ActivityCenterViewType>(m_view));
                    }
                }
            }
        }

        public static ActivityCenterModel Instance {
            get {
                if (m_instance == null) {
                    m_instance = new ActivityCenterModel();
                }
                return m_instance;
            }
        }

        public string TableLocale {
            get { return Table.TableManager.TableLocale; }
            set {
                // The culture change that follows affects only the calling thread, so other
                // threads keep their UI culture.
                if (value != Table.TableManager.TableLocale) {
                    // Set
                    Table.TableManager.TableLocale = value;

                    // Change for this whole thread
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo(value);

                    if (LocaleChanged != null) {
                        LocaleChanged(this, new DataEventArgs<string>(Table.TableManager.TableLocale));
                    }
                }
            }
        }

        public bool IsTableLocaleRightToLeft {
            get {
                // Check for cultures that are written right to left.
                CultureInfo localeInfo = new CultureInfo(this.TableLocale);
                // Built fresh on each read from the current TableLocale.
                return localeInfo.TextInfo.IsRightToLeft;
            }
        }

        public Table.TableManager.DisplayType TableDisplayMode
        {
            get { return Table.TableManager.StretchOrScale; }
            set
            {
                if (value != Table.TableManager.StretchOrScale)
                {
                    // Set
                    Table.TableManager.StretchOrScale = value;

                    if (DisplayModeChanged != null)
                    {
                        DisplayModeChanged(this, new DataEventArgs<Table.TableManager.DisplayType>(Table.TableManager.StretchOrScale));
                    }
                }
            }
        }

        private void OnViewChanged(object sender, DataEventArgs<ActivityCenterViewType> e) {

            // Teacher view suspends the running activity through the controller.
            if (e.Data == ActivityCenterViewType.TeacherView)
            {
                // suspend any running activity as soon as possible when teacher view comes up
                ActivityCenterController.Instance.SuspendActivity();
            }
        }

        public ApplicationLauncher Activity {
            get { return m_activity; }
        }


        public bool IsTableLocaleEnglish {
            get {
                // Lowercase substring test, so en-US and EN-gb count, but a bare en does not.
                return Table.TableManager.TableLocale.ToLower().Contains("en-");
            }
        }

        public bool IsTTSSupported {
            get {
                // Text-to-speech follows the English check exactly.
                return this.IsTableLocaleEnglish;
            }
        }

        public mivaVel.Table.TableType TableModel
        {
            get {return m_tableType; }
            set { m_tableType = value; }
        }

        public bool TestMode
        {
            get { return m_testMode; }
            set { m_testMode = value; }
        }

        public bool DebugMode
        {
            get { return m_debug; }
        }

        public void HandleExceptionInDebug(Exception e)
        {
            // Outside DebugMode this returns without doing anything; in debug it prints the
            // exception chain and throws the exception again.
            if (DebugMode)
            {
                DumpException(e);
                throw e;
            }
        }

        public void DumpException(Exception e)
        {
            // Walks the InnerException chain, printing source, message and stack trace for each
            // level.
            while (e != null)
            {
                Console.WriteLine(e.Source + "\n" + e.Message);
                Console.WriteLine(e.StackTrace);
                e = e.InnerException;
            }
        }
    }
}
