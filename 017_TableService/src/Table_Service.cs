/*
 * Runs as a hidden window that starts and stops the table's hardware monitors and holds off
 * Windows shutdown long enough for them to close. Main picks one of three modes from the command
 * line: turn the projector off and exit, report through the exit code whether a reboot is needed,
 * or run as the single resident instance. The resident instance builds the form, whose constructor
 * starts the monitors and a WCF service host, and then pumps messages. When an end-session message
 * arrives, WndProc unloads the monitors, starts a cooling timer, and exits on a later message once
 * the timer has fired. A second launch finds the existing TableServiceEvent and, given -q, signals
 * it so the running instance exits.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using Table_Service.Model;
using System.Linq;
using System.ServiceModel;
using System.Threading;

namespace Table_Service
{
    public class Table_Service : Form
    {
		#region Constants

        /// <summary>
        /// Window class of the touch service's tray window, which TurnOffTouchService looks up with
        /// FindWindow.
        /// </summary>
        private const string TOUCH_SERVICE_CLASSNAME = "{F0614C9E-7328-4863-8325-40F831DBF958}";
        /// <summary>
        /// Menu command id sent in a WM_COMMAND message to ask the touch service to exit.
        /// </summary>
        private const int ID_OPTIONS_EXIT = 40003;
        private const int WM_COMMAND = 0x0111;
        private const int WM_QUERYENDSESSION = 0x0011;
        private const int WM_ENDSESSION = 0x0016;
        
        private const string LOG_FILE = @"TelvaLinLog.txt";
        private const string TOUCH_SERVICE_LOG_FILE = @"JalraTecLog.csv";
        private const string TARGET_PROCESS = @"TableActivities";
        /// <summary>
        /// The seconds stated in these two messages must match COOLING_TIME_MS_LONG and
        /// COOLING_TIME_MS_SHORT.
        /// </summary>
        private const string BLOCKED_MESSAGE_LONG = @"Shutdown will begin in 30 seconds";
        private const string BLOCKED_MESSAGE_SHORT = @"Shutdown will begin in 2 seconds";
        private const int COOLING_TIME_MS_LONG = 30000;
        private const int COOLING_TIME_MS_SHORT = 2000;
        #endregion Constants

		#region Member Variables
        private static TableServiceEvent evnt;
        public EventSignalledHandler eventSignalled;
        private System.Timers.Timer m_CoolingTimer;
        /// <summary>
        /// Set on the first end-session message, so later ones neither rerun UnloadTasks nor start
        /// another timer.
        /// </summary>
        private bool m_isShutdown = false;
        private bool m_isRunning = false;
        /// <summary>
        /// Records whether the shutdown block reason was registered.
        /// </summary>
        private bool m_isBlocked = false;
        /// <summary>
        /// Set on the UI thread once the cooling timer fires; the next window message after that
        /// makes WndProc exit the process.
        /// </summary>
        private bool m_isTimerFinished = false;
        private System.ServiceModel.ServiceHost m_serviceHost;
        private static bool m_isRestartRequired = false;
        #endregion Member Variables

        #region Win32 Methods
        /// <summary>
        /// Registers or removes the text Windows shows while this window is holding up shutdown.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern bool ShutdownBlockReasonCreate(IntPtr hWnd, [MarshalAs(UnmanagedType.LPWStr)] string
          pwszReason);
        [DllImport("user32.dll")]
        public static extern bool ShutdownBlockReasonDestroy(IntPtr hWnd);

        [DllImport("user32.dll", SetLastError = true)]
        static extern IntPtr FindWindow(string lpClassName, string lpWindowName);
        [DllImport("user32.dll", SetLastError = true)]
        static extern bool PostMessage(IntPtr hWnd, uint Msg, int wParam, int lParam);
        #endregion Win32 Methods

        #region Windows Code

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // Table_Service
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(184, 33);
            this.Name = "Table_Service";
            this.ShowIcon = false;
            this.Text = "Table Service";
            this.ResumeLayout(false);

        }
        #endregion
		#region Methods

        #endregion

        #region Accessors/Mutators
        /// <summary>
        /// Get/Set the IsRunning property
        /// </summary>
        public bool IsRunning
        {
            get { return m_isRunning; }
            set { m_isRunning = value; }
        }
        public static bool IsRestartRequired()
        {
            return (m_isRestartRequired);
        }
        #endregion Accessors/Mutators

        #region Constructor
        [STAThread]
        static void Main()
        {
            // The log is opened first so the argument listing and every later step are recorded.
            LogModel.Instance.TurnOnLog(System.IO.Path.Combine(Application.StartupPath, LOG_FILE));
            LogModel.Instance.Entry("Command Line", "Listing arguments", "starting");
            string[] cmdLineArgs = Environment.GetCommandLineArgs();
            foreach (string cmdLineArg in cmdLineArgs)
            {
                LogModel.Instance.Entry("Command Line", "Argument", cmdLineArg);
            }
            LogModel.Instance.Entry("Command Line", "Listing arguments", "done");

            HardwareConfiguration.VerifyConfiguration();

            // This mode sends the command, waits 1 second and exits with code 0, even if the
            // projector call throws.
            if (CheckIfProjectorOffArg() == true)
            {
                LogModel.Instance.Entry("Command Line", "Got projectoroff argument", "checking table model");
                try
                {
                    LogModel.Instance.Entry("Command Line", "Got projectoroff argument", "about to try and turn projector off");
                    ProjectorModel.Instance.TurnOffProjector();
                    LogModel.Instance.Entry("Command Line", "Got projectoroff argument", "called TurnOffProjector");
                    Thread.Sleep(1000);
                }
                catch (Exception)
                {
                }
                Environment.Exit(0);
            }
            else if (CheckIfRebootRequiredArg() == true)
            {
                // The answer is given only through the exit code: 0 when IsCobaltCamera reports
                // true, 1 otherwise.
                if (HardwareConfiguration.IsCobaltCamera() == true)
                {
                    Environment.Exit(0);
                }
                else
                {
                    Environment.Exit(1);
                }
			}
			else
			{
				SBSDKHelper.Instance.CheckTableModel();

				evnt = new TableServiceEvent();
				// An existing event means another instance is already resident. This launch then
				// only signals it when -q is given, and Main returns.
				if (evnt.EventAlreadyExists() == true)
                {
					if (CheckIfQuitArg() == true)
						evnt.SignalEvent();
				}
				else
                {
					Table_Service table_Service = new Table_Service();
					// Reading Handle forces the window to be created, so WndProc receives messages
					// even though the form is never shown.
					IntPtr handle = table_Service.Handle;
					table_Service.eventSignalled = new EventSignalledHandler(table_Service.evnt_EventSignalled);
					evnt.SetObject(table_Service);
					// Runs the message loop with no main form, so the process ends only through
					// the Environment.Exit calls in evnt_EventSignalled or WndProc.
					Application.Run();
				}
			}
        }
        /// <summary>
        /// Check if the command line arguments contain a quit request "-q"
        /// </summary>
        /// <returns>Returns true if the -q [quit] flag is present, false otherwise.</returns>
        public static bool CheckIfQuitArg()
        {
            // Matches whole arguments exactly, so "-Q" or "/q" are not recognised.
            return (Environment.GetCommandLineArgs().Contains("-q"));
        }
        public static bool CheckIfRebootRequiredArg()
        {
            return (Environment.GetCommandLineArgs().Contains("-reboot_required"));
        }
        public static bool CheckIfProjectorOffArg()
        {
            return (Environment.GetCommandLineArgs().Contains("-projector_off"));
        }
        /// <summary>
        /// Notified when a quit event has been fired.
        /// When a quit event is notified shut down the Service
        /// </summary>
        public void evnt_EventSignalled()
        {
            LogModel.Instance.Entry(@"Table Service", @"(Quit -q) EventSignalled", @"Begin quit sequence...");
            // Exits at once; UnloadTasks is not run on this path.
            Environment.Exit(0);
        }
        public Table_Service()
        {
            // A -q launch that reaches this point exits before any monitor starts.
            if (CheckIfQuitArg() == true)
            {
                Environment.Exit(0);
            }
            this.m_isRunning = false;
            // Called directly rather than from the form's Load event, since the form is never
            // shown.
            OnLoad();
        }
        #endregion
        
        #region Construction Methods
        /// <summary>
        /// LoadTasks()
        /// Creates all the table components and turns monitoring on
        /// </summary>
        private void LoadTasks()
        {
            // The projector, UPS, touch-service and power-state monitors start only on 230i
            // tables; the taskbar and input-panel monitors start on every table.
            if (SBSDKHelper.Instance.Is230iTable)
            {
                TouchServiceLogModel.Instance.TurnOnLog(System.IO.Path.Combine(Application.StartupPath, TOUCH_SERVICE_LOG_FILE));
                ProjectorModel.Instance.TurnOnProjector();
                UPSModel.Instance.TurnOnMonitor();
                // The touch-service monitor is given this window's handle, and WndProc forwards
                // every message to it.
                TouchServiceMonitorModel.Instance.TurnOnMonitor(this.Handle.ToInt32());
                PowerStateMonitorModel.Instance.TurnOnMonitor();
                LogHardware();
            }
            TaskbarModel.Instance.TurnOnMonitor(TARGET_PROCESS);
            TabletInputPanelModel.Instance.TurnOnMonitor(TARGET_PROCESS);

            // Only new OS should display shutdown message
            if (System.Environment.OSVersion.Version.Major > 5)
            {
                // NeedSlowShutdown picks the reason text, so the message announces the same delay
                // that WndProc will later wait.
                if (ShutdownBlockReasonCreate(this.Handle, (NeedSlowShutdown()) ? BLOCKED_MESSAGE_LONG : BLOCKED_MESSAGE_SHORT) == true)
                {
                    this.m_isBlocked = true;
                }
                else
                {
                    this.m_isBlocked = false;
                }
            }
            // On OS major version 5 or below no block is attempted, so this logs false.
            LogModel.Instance.Entry(@"Table Service", @"ShutdownBlockReasonCreate", @"Shutdown block: " + this.m_isBlocked);

            // Create the TableWCFService
            m_serviceHost = new System.ServiceModel.ServiceHost(typeof(TableWCFService));
            m_serviceHost.Open();
            LogModel.Instance.Entry(@"Table Service", @"LoadTasks", @"done creating tableWCFservice");

        }

         /// <summary>
        /// When the VerityTouchService was running this caused a huge problem
        /// and there was no way of exiting the SBSDK code...
        /// </summary>
        private void TurnOffTouchService()
        {
            string logMessage;
            
            IntPtr systrayWindow = FindWindow(TOUCH_SERVICE_CLASSNAME, null);
            // The exit command is posted without waiting for it to be handled. The log entry below
            // is written whether or not the window was found.
            PostMessage(systrayWindow, WM_COMMAND, ID_OPTIONS_EXIT, 0);

            logMessage = "Touch Service disabled";
            LogModel.Instance.Entry("Table Service", "TurnOffTouchService", logMessage);
        }

        /// <summary>
        /// UnloadTasks()
        /// Turns monitoring off and destroys the table components
        /// </summary>
        private void UnloadTasks()
        {
            LogModel.Instance.Entry("", "UnloadTasks", "start");
            if (SBSDKHelper.Instance.Is230iTable)
            {
                // The touch service is told to exit first, then the 230i components are stopped in
                // the same order LoadTasks started them.
                TurnOffTouchService();
                ProjectorModel.Instance.TurnOffProjector();
                UPSModel.Instance.TurnOffMonitor();
                TouchServiceMonitorModel.Instance.TurnOffMonitor();
                PowerStateMonitorModel.Instance.TurnOffMonitor();
                TouchServiceLogModel.Instance.TurnOffLog();
            }
            TaskbarModel.Instance.TurnOffMonitor();
            TabletInputPanelModel.Instance.TurnOffMonitor();

            LogModel.Instance.Entry("", "UnloadTasks", "done -- turning log off");
            // Turning the log off last lets the entries above be written. Later Entry calls still
            // write, because each one reopens the file.
            LogModel.Instance.TurnOffLog();
        }
        /// <summary>
        /// Event handler for the form load event
        /// </summary>
        private void OnLoad()
        {
            this.Hide(); // hide the window

            this.ShowInTaskbar = false;
            LoadTasks(); // then load our tasks
        }
        /// <summary>
        /// True only on a 230i table whose COMPUTER::MODEL setting matches one particular model
        /// string, ignoring case. It also logs the PC model on every call.
        /// </summary>
        private bool NeedSlowShutdown()
        {
            if (SBSDKHelper.Instance.Is230iTable)
            {
                string pcModel = HardwareConfiguration.GetInfo("COMPUTER::MODEL");
                LogModel.Instance.Entry("Table Service", "Shutdown", "230i table, PC model: " + pcModel);
                if (pcModel != null && pcModel.ToLower() == "dc7900")
                {
                    return true;
                }
            }
            return false;
        }
        #endregion
        #region m_CoolingTimer
        private delegate void VoidDelegate();
        /// <summary>
        /// WndProc()
        /// Intercept windows session end method. This method was used instead of 
        /// OnClosing()/OnClosed() because these handlers are not always called.
        /// </summary>
        /// <param name="m">the message of value from windows</param>
        protected override void WndProc(ref Message m)
        {
            // Makes message handling exclusive with anything else that locks this form.
            lock (this)
            {
                if (SBSDKHelper.Instance.Is230iTable)
                {
                    TouchServiceMonitorModel.Instance.ProcessWindowMessage(m);
                }
                //If shutdown time finished
                if (m_isTimerFinished)
                {
                    // Only new OS should remove shutdown blocking message
                    if (System.Environment.OSVersion.Version.Major > 5)
                    {
                        // Windows versions at major 5 or below never registered a block reason, so
                        // only newer ones remove it.
                        ShutdownBlockReasonDestroy(this.Handle);
                    }
                    // The flag is set while a message posted by the timer handler is processed, so
                    // this exit happens on the message after that one.
                    Environment.Exit(0);
                }
                //If shutdown event received
                if ((m.Msg == WM_QUERYENDSESSION) || (m.Msg == WM_ENDSESSION))
                {
                    if (!m_isShutdown)
                    {
                        m_isShutdown = true;
                        LogModel.Instance.Entry(@"Table Service", @"Shutdown", @"Begin shutdown sequence...");
                        // This will hold the shutdown long enough for both
                        // the server and clients to gracefully close.
                        UnloadTasks();
                        // System.Timers.Timer fires on a pool thread and repeats every interval,
                        // so its handler only marshals the flag onto the UI thread.
                        m_CoolingTimer = new System.Timers.Timer();
                        m_CoolingTimer.Elapsed += new System.Timers.ElapsedEventHandler(m_CoolingTimer_Elapsed);
                        if (NeedSlowShutdown())
                        {
                            // The slow model waits 30000 ms; every other setup waits 2000 ms.
                            m_CoolingTimer.Interval = COOLING_TIME_MS_LONG;
                        }
                        else
                        {
                            m_CoolingTimer.Interval = COOLING_TIME_MS_SHORT;
                        }
                        m_CoolingTimer.Enabled = true;
                    }
                    return;
                }
                else
                {
                    base.WndProc(ref m);
                }
            }
        }

        /// <summary>
        /// Timer interval handler for the m_CoolingTimer instance
        /// The shutdown will be blocked for the specified amount of time.
        /// The TableServer and client CommServers need time to gracefully
        /// close the named pipes or they may not close properly.
        /// </summary>
        /// <param name="sender">The clock's sender object</param>
        /// <param name="e">The elapsed parameters</param>
        private void m_CoolingTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // BeginInvoke posts the flag write to the window's thread, so WndProc reads the flag
            // on the same thread that calls Environment.Exit.
            this.BeginInvoke(new Action(delegate
            {
                m_isTimerFinished = true;
            }));
        }
        private void LogHardware()
        {
            // Computer details are logged only when the Computer tag exists, and each subtag only
            // if it is present.
            if (HardwareConfiguration.TagExists("Computer") == true)
            {
                LogModel.Instance.Entry("HardwareConfiguration", "Computer", "Exists");
                if (HardwareConfiguration.TagExists("Computer::Manufacturer") == true)
                {
                    LogModel.Instance.Entry("HardwareConfiguration", "Computer - Manufacturer", HardwareConfiguration.GetInfo("COMPUTER::MANUFACTURER"));
                }
                if (HardwareConfiguration.TagExists("Computer::Model") == true)
                {
                    LogModel.Instance.Entry("HardwareConfiguration", "Computer - Model", HardwareConfiguration.GetInfo("COMPUTER::MODEL"));
                }
                if (HardwareConfiguration.TagExists("Computer::ProductID") == true)
                {
                    LogModel.Instance.Entry("HardwareConfiguration", "Computer - Product ID", HardwareConfiguration.GetInfo("COMPUTER::PRODUCTID"));
                }
                if (HardwareConfiguration.TagExists("Computer::OS") == true)
                {
                    LogModel.Instance.Entry("HardwareConfiguration", "Computer - OS", HardwareConfiguration.GetInfo("COMPUTER::OS"));
                }
            }
            // The camera name is logged unconditionally, and a camera without the USB tag is
            // logged as Firewire.
            LogModel.Instance.Entry("HardwareConfiguration", "Camera - Name", HardwareConfiguration.GetInfo("CAMERA::NAME"));
            if (HardwareConfiguration.TagExists("CAMERA::USB") == true)
            {
                LogModel.Instance.Entry("HardwareConfiguration", "Camera - USB", "Present");
            }
            else
            {
                LogModel.Instance.Entry("HardwareConfiguration", "Camera - Firewire", "Present");
            }

            if (HardwareConfiguration.TagExists("UPS") == true)
            {
                LogModel.Instance.Entry("HardwareConfiguration", "UPS", "Present");
            }
            else
            {
                LogModel.Instance.Entry("HardwareConfiguration", "UPS", "Not Present");
            }
        }
        #endregion m_CoolingTimer
    }




}
