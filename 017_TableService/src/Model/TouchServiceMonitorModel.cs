/*
 * Keeps an external touch service process running by checking it every 250 ms from a timer and by
 * reacting to window messages the service posts back. One shared instance runs a state machine.
 * UNKNOWN checks for a camera and a running service, starting the service if it is absent. PENDING
 * posts registration requests, LOADING waits for the first alive message, and REGISTERED expects
 * alive messages at a learned rate. RESET kills the process and returns to UNKNOWN. ProcessTimer
 * and ProcessWindowMessage change the shared state under lock(this). TurnOnMonitor must run first
 * because it creates the timer and stores the window handle.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Table_Service.Utilities;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Linq;
using libHardwareConfiguration;

namespace Table_Service.Model
{
    public sealed class TouchServiceMonitorModel
    {
        #region Members

        /// <summary>
        /// Window class name passed to FindWindow to locate the service's window before each
        /// PostMessage.
        /// </summary>
        private const string TOUCH_SERVICE_CLASSNAME = "{F0614C9E-7328-4863-8325-40F831DBF958}";
        /// <summary>
        /// Command posted to the service in PENDING; the monitor's window handle travels with it as
        /// wParam.
        /// </summary>
        private const int ID_REGISTER_WATCHDOG = 0x9C59;
        /// <summary>
        /// Posted when the UPS reports that AC power is on.
        /// </summary>
        private const int ID_SUSPENDTOUCHMESSAGES = 0x9C5A;
		/// <summary>
		/// Posted when the UPS reports that AC power is off.
		/// </summary>
		private const int ID_SUSPENDTOUCHMESSAGESINDEFINITELY = 0x9C5C;

		/// <summary>
		/// Start of the Windows message range reserved for private application messages; the four
		/// replies handled in ProcessWindowMessage are numbered from it.
		/// </summary>
		private const int WM_APP = 0x8000;
        private const int WM_ACK_REGISTER = WM_APP + 0x01;
        private const int WM_ALIVE = WM_APP + 0x02;
        private const int WM_DEAD = WM_APP + 0x03;
        private const int WM_CLEAN_EXIT = WM_APP + 0x04;

        /// <summary>
        /// Process name, matched case-insensitively when checking for the service and matched by
        /// GetProcessesByName when killing it.
        /// </summary>
        private const string TOUCH_SERVICE_NAME = "SMARTTouchService";
        /// <summary>
        /// Folder name, resolved two levels above the executing assembly's path in
        /// GetAbsoluteSMARTTouchServicePath.
        /// </summary>
        private const string TOUCH_SERVICE_PATH = "SMART Touch Service";

        /// <summary>
        /// Timer period in milliseconds, so counts of ticks convert to time at four ticks per
        /// second: LOAD_COUNT_INIT of 200 ticks is 50 seconds.
        /// </summary>
        private const int ROUND_TIME = 250;
        /// <summary>
        /// A counter may reach up to ten times its queue's average before ValidateQueueCount
        /// rejects it.
        /// </summary>
        private const int QUEUE_COUNT_MARGIN = 10;
        /// <summary>
        /// Seeds the round queue, so a fresh registration tolerates up to 10 × 10 = 100 ticks (25
        /// s) without a WM_ALIVE.
        /// </summary>
        private const int ROUND_COUNT_INIT = 10;
        private const int ROUND_QUEUE_SIZE = 25;
        /// <summary>
        /// Seeds the pending queue, so the first registration attempt may post up to 151 requests
        /// (counts 0 through 150) before giving up.
        /// </summary>
        private const int PEND_COUNT_INIT = 15;
        private const int PEND_QUEUE_SIZE = 5;
        private const int LOAD_COUNT_INIT = 200;

        /// <summary>
        /// Guards only the lazy creation in Instance; the state machine itself locks on the
        /// instance.
        /// </summary>
        private static object m_SyncRoot = new Object();
        /// <summary>
        /// Read and written by both the timer thread and the message thread, always inside
        /// lock(this).
        /// </summary>
        private MonitorState m_currentMonitorState;

        enum MonitorState
        {
            UNKNOWN,
            RESET,
            PENDING,
            LOADING,
            REGISTERED
        }

        private USBDetection m_usbDetection;
        private String m_fullPathTouchService;
        private String m_workingDirTouchService;
        private String m_camera_VID;
        private String m_camera_PID;
        private System.Threading.Timer m_processTimer;
        /// <summary>
        /// Registration requests posted during the current PENDING phase; recorded into m_pendQueue
        /// when the service acknowledges.
        /// </summary>
        private int m_pendCount;
        private int m_loadCount;
        /// <summary>
        /// Timer ticks since the last tick that saw an alive message while REGISTERED.
        /// </summary>
        private int m_roundCount;
        /// <summary>
        /// WM_ALIVE messages received since the timer last checked; a nonzero value tells
        /// ProcessTimer the service responded during that round.
        /// </summary>
        private int m_aliveCount;
        /// <summary>
        /// History of up to PEND_QUEUE_SIZE request counts. It is never cleared after construction,
        /// so the limit learned in earlier cycles carries over to later attempts.
        /// </summary>
        private Queue<int> m_pendQueue;
        /// <summary>
        /// History of up to ROUND_QUEUE_SIZE tick gaps between alive messages. It is cleared and
        /// reseeded on every entry to PENDING and REGISTERED.
        /// </summary>
        private Queue<int> m_roundQueue;
        private const string PROBLEM_CODE_NO_CAMERA = "Camera";
        private const string PROBLEM_CODE_NO_TOUCH_SERVICE = "TouchService";
        #endregion

        #region Public Singleton Construction

        /// <summary>
        /// Volatile so the unlocked null check in Instance sees a fully published object.
        /// </summary>
        private static volatile TouchServiceMonitorModel m_Instance;
        /// <summary>
        /// Window handle supplied by TurnOnMonitor and posted to the service as wParam of the
        /// registration request.
        /// </summary>
        private int m_handle;

        private TouchServiceMonitorModel()
        {
            // The camera IDs and service paths are resolved once here, so later
            // hardware-configuration changes to them are not picked up.
            LoadUSBCameraVIDPID();
            GetAbsoluteSMARTTouchServicePath();
            m_handle = 0;
            m_processTimer = null;
            m_currentMonitorState = MonitorState.UNKNOWN;
            m_usbDetection = new USBDetection();
            m_pendCount = 0;
            m_loadCount = 0;
            m_aliveCount = 0;
            m_roundCount = 0;
            m_roundQueue = new Queue<int>();
            m_pendQueue = new Queue<int>();
            // Seeding the queue with one value keeps its average above zero. An empty queue
            // averages 0, and any count above 0 would then fail ValidateQueueCount.
            m_pendQueue.Clear();
            m_pendQueue.Enqueue(PEND_COUNT_INIT);
        }

        public static TouchServiceMonitorModel Instance
        {
            get
            {
                // Double-checked locking: the outer test avoids taking the lock once the instance
                // exists, and the inner test stops two racing threads from each constructing one.
                if (m_Instance == null)
                {
                    lock (m_SyncRoot)
                    {
                        if (m_Instance == null)
                            m_Instance = new TouchServiceMonitorModel();
                    }
                }
                return m_Instance;
            }
        }
        #endregion

        #region Functions
        /// <summary>
        /// Without a configured camera nothing is stored or started, and the monitor stays
        /// inactive.
        /// </summary>
        public void TurnOnMonitor(int handle)
        {
            if (IsCamera())
            {
                m_handle = handle;

                // A second call updates the handle but keeps the existing timer instead of
                // starting another one.
                if (m_processTimer == null)
                {
                    // System.Threading.Timer callbacks run on thread-pool threads, which is why
                    // ProcessTimer locks on the instance.
                    m_processTimer = new System.Threading.Timer(new System.Threading.TimerCallback(ProcessTimer), null, ROUND_TIME, ROUND_TIME);
                }
                LogModel.Instance.Entry("TouchServiceMonitor", "TurnOnMonitor", "Monitor turned on.");
            }
            else 
            {
                LogModel.Instance.Entry("TouchServiceMonitor", "TurnOnMonitor", "No USB or FireWire camera found. Failed to turn on monitor.");
            }
        }

        /// <summary>
        /// Called with messages from the monitor's window, which runs on a different thread from
        /// the timer callback; both take the same lock.
        /// </summary>
        public void ProcessWindowMessage(Message msg)
        {
            lock (this)
            {
                if (IsCamera())
                {
                    switch (msg.Msg)
                    {
                        case WM_ACK_REGISTER:
                            {
                                if (MonitorState.PENDING == m_currentMonitorState)
                                {
                                    m_currentMonitorState = MonitorState.LOADING;
                                    // Stores how many requests this attempt took, so later
                                    // attempts are limited by the recent history. For example,
                                    // queue {15, 3} averages 9 and allows 90.
                                    AddToQueueCount(m_pendQueue, m_pendCount, PEND_QUEUE_SIZE);
                                    m_loadCount = 0;
                                    LogModel.Instance.Entry("TouchServiceMonitor", "Process Message: ACK_REGISTER", "State changed to Loading.");
                                }
                                break;
                            }
                        case WM_ALIVE:
                            {
                                if (MonitorState.REGISTERED == m_currentMonitorState)
                                {
                                    // Counted only while REGISTERED; ProcessTimer reads the count
                                    // and resets it.
                                    m_aliveCount++;
                                }
                                // Checked after the REGISTERED test, so the alive message that
                                // causes this promotion does not also count as a heartbeat.
                                if (MonitorState.LOADING == m_currentMonitorState)
                                {
                                    m_currentMonitorState = MonitorState.REGISTERED;
                                    // m_pendCount has not changed since the acknowledgement, so
                                    // the same request count is recorded a second time.
                                    AddToQueueCount(m_pendQueue, m_pendCount, PEND_QUEUE_SIZE);
                                    m_aliveCount = 0;
                                    m_roundCount = 0;
                                    // A new registration starts round timing fresh from the seed
                                    // of 10 rather than from the previous registration's history.
                                    m_roundQueue.Clear();
                                    m_roundQueue.Enqueue(ROUND_COUNT_INIT);
                                    LogModel.Instance.Entry("TouchServiceMonitor", "Process Message: WM_ALIVE", "State changed to Registered.");
                                }
                                break;
                            }
                        case WM_DEAD:
                            {
                                // DEAD and CLEAN_EXIT are handled in any state. The next timer
                                // tick in RESET then kills any remaining process.
                                m_currentMonitorState = MonitorState.RESET;
                                LogModel.Instance.Entry("TouchServiceMonitor", "Process Message: DEAD", "State changed to Reset.");
                                TouchServiceLogModel.Instance.Entry(TouchServiceLogModel.EntryType.UPDATE, false, "Service posts: WM_DEAD", true);
                                break;
                            }
                        case WM_CLEAN_EXIT:
                            {
                                m_currentMonitorState = MonitorState.RESET;
                                LogModel.Instance.Entry("TouchServiceMonitor", "Process Message: CLEAN_EXIT", "State changed to Reset.");
                                TouchServiceLogModel.Instance.Entry(TouchServiceLogModel.EntryType.UPDATE, false, "Service posts: WM_CLEAN_EXIT", true);
                                break;
                            }
                        default:
                            {
                                break;
                            }
                    }
                }
            }
        }

        private void ProcessTimer(Object state)
        {
            // Serializes with ProcessWindowMessage and with overlapping timer callbacks, so each
            // tick sees and changes a consistent state.
            lock (this)
            {
                try
                {
                    if (IsCamera())
                    {
                        switch (m_currentMonitorState)
                        {
                            case MonitorState.UNKNOWN:
                                {
                                    // FireWire is tested first and short-circuits, so with a
                                    // FireWire camera the USB presence check, and its camera
                                    // problem entry, are skipped.
                                    if (IsFirewireCamera() || IsUSBCameraPresent())
                                    {
                                        if (IsTouchServiceRunning())
                                        {
                                            m_currentMonitorState = MonitorState.PENDING;
                                            m_pendCount = 0;
                                            m_roundQueue.Clear();
                                            m_roundQueue.Enqueue(ROUND_COUNT_INIT);
                                            LogModel.Instance.Entry("TouchServiceMonitor", "Process Timer: UNKNOWN", "State changed to Pending Registration.");
                                        }
                                        else
                                        {
                                            // The state stays UNKNOWN, so the next tick finds the
                                            // started process and moves to PENDING.
                                            StartTouchService();
                                        }
                                    }
                                    break;
                                }
                            case MonitorState.PENDING:
                                {
                                    // Passes while m_pendCount is at most ten times the
                                    // pending-queue average. With only the seed of 15 that is 150,
                                    // so requests go out for about 38 seconds.
                                    if (ValidateQueueCount(m_pendQueue, m_pendCount))
                                    {
                                        m_pendCount++;
                                        // The window is looked up on every tick because it can
                                        // appear only after the service finishes starting.
                                        var hwnd = FindWindow(TOUCH_SERVICE_CLASSNAME, null);
                                        PostMessage(hwnd, (uint)ID_REGISTER_WATCHDOG, m_handle, 0);
                                        LogModel.Instance.Entry("TouchServiceMonitor", "Process Timer: PENDING", "Registration request sent.");
                                    }
                                    else
                                    {
                                        m_currentMonitorState = MonitorState.RESET;
                                        LogModel.Instance.Entry("TouchServiceMonitor", "Process Timer: PENDING", "State changed to Reset.");
                                    }
                                    break;
                                }
                            case MonitorState.LOADING:
                                {
                                    // Only counts ticks waiting for the first WM_ALIVE; after 200
                                    // ticks (50 s) the service is treated as hung.
                                    if (m_loadCount < LOAD_COUNT_INIT)
                                    {
                                        m_loadCount++;
                                        LogModel.Instance.Entry("TouchServiceMonitor", "Process Timer: LOADING", "Registration request sent.");
                                    }
                                    else
                                    {
                                        m_currentMonitorState = MonitorState.RESET;
                                        LogModel.Instance.Entry("TouchServiceMonitor", "Process Timer: LOADING", "State changed to Reset.");
                                    }
                                    break;
                                }
                            case MonitorState.REGISTERED:
                                {
                                    // Allows gaps up to ten times the recent average. For example,
                                    // after 25 gaps of 1 tick the average is 1, so an 11th silent
                                    // tick triggers RESET.
                                    if (ValidateQueueCount(m_roundQueue, m_roundCount))
                                    {
                                        m_roundCount++;
                                        // Alive messages in the last round close the current gap,
                                        // record its length, and restart the counters.
                                        if (m_aliveCount > 0)
                                        {
                                            AddToQueueCount(m_roundQueue, m_roundCount, ROUND_QUEUE_SIZE);
                                            m_aliveCount = 0;
                                            m_roundCount = 0;
                                        }
                                    }
                                    else
                                    {
                                        m_currentMonitorState = MonitorState.RESET;
                                        LogModel.Instance.Entry("TouchServiceMonitor", "Process Timer: REGISTERED", "State changed to Reset.");
                                    }
                                    break;
                                }
                            case MonitorState.RESET:
                                {
                                    // The kill is repeated on later ticks until it succeeds; only
                                    // a successful kill, or finding no process, returns the state
                                    // to UNKNOWN.
                                    if (IsTouchServiceRunning())
                                    {
                                        if (KillTouchService())
                                        {
                                            m_currentMonitorState = MonitorState.UNKNOWN;
                                        }
                                    }
                                    else
                                    {
                                        m_currentMonitorState = MonitorState.UNKNOWN;
                                    }
                                    break;
                                }
                            default:
                                {
                                    break;
                                }
                        }
                    }
                }
                catch (Exception e)
                {
                    // The state is left unchanged, so the same step is retried on the next tick.
                    LogModel.Instance.Entry("TouchServiceMonitor", "Process Timer", e.Message);
                }
            }
        }

        /// <summary>
        /// Bounded FIFO: once the queue holds size entries, the oldest is dropped before the new
        /// count is added, so the average follows recent behaviour.
        /// </summary>
        private void AddToQueueCount(Queue<int> queue, int count, int size)
        {
            if (queue.Count >= size)
            {
                queue.Dequeue();
            }
            queue.Enqueue(count);
        }

        /// <summary>
        /// Returns 0 for an empty queue; otherwise the arithmetic mean, e.g. {15, 20} gives 17.5.
        /// </summary>
        private float AverageQueueCount(Queue<int> queue)
        {
            float average = 0.0f;

            if (queue.Count() > 0)
            {
                average = queue.Peek();
                for (int i = 1; i < queue.Count(); i++)
                {
                    average += queue.ElementAt(i);
                }
                average = average / queue.Count();
            }
            return average;
        }

        /// <summary>
        /// Allows counts equal to the limit. With an average of 15 and a margin of 10, 150 passes
        /// and 151 fails.
        /// </summary>
        private bool ValidateQueueCount(Queue<int> queue, int count)
        {
            float average = AverageQueueCount(queue);
            float QUEUE_MAX_VALUE = average * QUEUE_COUNT_MARGIN;
            if (count > QUEUE_MAX_VALUE)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Disposing the timer stops later ProcessTimer callbacks; the state machine keeps its
        /// current state.
        /// </summary>
        public void TurnOffMonitor()
        {
            if (IsCamera())
            {
                if (m_processTimer != null)
                {
                    m_processTimer.Dispose();
                }
                LogModel.Instance.Entry("TouchServiceMonitor", "TurnOffMonitor", "Turned off monitor.");
            }
        }

        //Wrap window message sending functions for service.
        private bool SendTouchServiceCommand(uint value)
        {
            // FindWindow returns a zero handle when no window of that class exists. PostMessage's
            // result is not checked, so this method reports true either way.
            var hwnd = FindWindow(TOUCH_SERVICE_CLASSNAME, null);
            PostMessage(hwnd, value, 0, 0);
            return true;
        }
        #endregion

        #region Privates
        //Check camera:
        //(Current state) UNKNOWN -> (New state) PENDING
        private bool IsUSBCameraPresent()
        {
            // Records the camera problem, and clears it, on each call. Its outcome therefore
            // follows the most recent UNKNOWN-state tick.
            if (m_usbDetection.IfUSBDevicesContain(m_camera_VID, m_camera_PID))
            {
                ProblemModel.Instance.RemoveProblem(PROBLEM_CODE_NO_CAMERA);
                LogModel.Instance.Entry("TouchServiceMonitor", "USB Camera is present", "Success");
                TouchServiceLogModel.Instance.Entry(TouchServiceLogModel.EntryType.CAMERA, true, "Camera found");
                return true;
            }
            else
            {
                ProblemModel.Instance.AddProblem(PROBLEM_CODE_NO_CAMERA);
                LogModel.Instance.Entry("TouchServiceMonitor", "USB Camera is present", "Failure");
                TouchServiceLogModel.Instance.Entry(TouchServiceLogModel.EntryType.CAMERA, false, "Camera lost");
                return false;
            }
        }

        //Kill touch service if:
        //(Current state) RESET -> (New State) UNKNOWN
        private bool KillTouchService()
        {
            TouchServiceLogModel.Instance.Entry(TouchServiceLogModel.EntryType.UPDATE, true, "Killing Service");
            // Returns true after the first matching process has exited; any other instances are
            // left running. With no matching process it falls through and reports failure.
            foreach (var process in Process.GetProcessesByName(TOUCH_SERVICE_NAME))
            {
                process.Kill();
                // Waiting for exit keeps the next tick from seeing the dying process as still
                // running.
                process.WaitForExit();
                if (process.HasExited)
                {
                    LogModel.Instance.Entry("TouchServiceMonitor", "Touch Service is killed", "Success");
                    return true;
                }
            }
            LogModel.Instance.Entry("TouchServiceMonitor", "Touch Service is killed", "Failure");
            return false;
        }

        //Start touch service if:
        //(Current state) UNKNOWN -> (New State) PENDING
        private void StartTouchService()
        {
            TouchServiceLogModel.Instance.Entry(TouchServiceLogModel.EntryType.UPDATE, true, "Starting Service");
            try
            {
                // A missing executable is only logged. The state stays UNKNOWN, and the start is
                // attempted again on every tick.
                if (!File.Exists(m_fullPathTouchService))
                {
                    LogModel.Instance.Entry("TouchServiceMonitor", "StartTouchService", "SMARTTouchService.exe couldn't be found.");
                    return;
                }

                // Disposing the Process object releases only its handle; the started service keeps
                // running.
                using (var p = new Process())
                {
                    p.StartInfo = new ProcessStartInfo();
                    p.StartInfo.FileName = m_fullPathTouchService;
                    p.StartInfo.WorkingDirectory = m_workingDirTouchService;
                    p.StartInfo.WindowStyle = ProcessWindowStyle.Minimized;
                    p.EnableRaisingEvents = true;
                    p.Start();
                }

                // Now add an event handler to the UPS model for power state changes.
                // This allows the table to notify the touch service when it has changed AC power state's.
                UPSModel.Instance.PowerStateChanged += ACPowerStateChanged;

                LogModel.Instance.Entry("TouchServiceMonitor", "StartTouchService", "Touch Service started.");
            }
            catch (Exception)
            {
                LogModel.Instance.Entry("TouchServiceMonitor", "StartTouchService", "Touch Service failed to start.");
            }
        }

        /// <summary>
        /// Relays the UPS's AC state to the service as one of two posted commands without
        /// parameters.
        /// </summary>
        private void ACPowerStateChanged(object sender, UPSModel.PowerStatedChangedEventArgs e)
        {
            // Send a different message whether the AC is on or off.

            if ( e.ACOn )
            {
                SendTouchServiceCommand((uint)ID_SUSPENDTOUCHMESSAGES);
            }
            else
            {
                SendTouchServiceCommand((uint)ID_SUSPENDTOUCHMESSAGESINDEFINITELY);
            }
        }

        //Check touch service:
        //(Current state) UNKNOWN -> (New state) PENDING / (Current state) RESET -> (New state) UNKNOWN
        private bool IsTouchServiceRunning()
        {
            // The "." machine name means the local computer.
            foreach (var process in Process.GetProcesses("."))
            {
                try
                {
                    // Compared in lower case, so the match ignores case.
                    if (process.ProcessName.ToString().ToLower() == TOUCH_SERVICE_NAME.ToLower())
                    {
                        ProblemModel.Instance.RemoveProblem(PROBLEM_CODE_NO_TOUCH_SERVICE);
                        LogModel.Instance.Entry("TouchServiceMonitor", "IsTouchServiceRunning", "Touch Service is running.");
                        TouchServiceLogModel.Instance.Entry(TouchServiceLogModel.EntryType.TOUCHSERVICE, true, "Service found");
                        return true;
                    }
                }
                catch 
                {
                    // Reading a process name can throw, for example when the process exits during
                    // the scan. The method then returns false at once, without updating the
                    // problem list or the logs.
                    return false;
                }
            }
            // Reached only when no process matched, so the missing-service problem is raised only
            // after a full scan.
            ProblemModel.Instance.AddProblem(PROBLEM_CODE_NO_TOUCH_SERVICE);
            LogModel.Instance.Entry("TouchServiceMonitor", "IsTouchServiceRunning", "Touch Service is not running.");
            TouchServiceLogModel.Instance.Entry(TouchServiceLogModel.EntryType.TOUCHSERVICE, false, "Service lost");
            return false;
        }

        [DllImport("user32.dll", SetLastError = true)]
        static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll", SetLastError = true)]
        static extern bool PostMessage(IntPtr hWnd, uint Msg, int wParam, int lParam);

        private void GetAbsoluteSMARTTouchServicePath()
        {
            try
            {
                // The assembly's file path is wrapped as a directory, so Parent is the folder
                // holding the assembly. Parent.Parent is one level above that: an assembly at
                // X\Bin\App.exe gives X plus the service folder.
                var assemblyPath = new DirectoryInfo(Assembly.GetExecutingAssembly().Location);
                m_workingDirTouchService = Path.Combine(assemblyPath.Parent.Parent.FullName, TOUCH_SERVICE_PATH);
                m_fullPathTouchService = Path.Combine(m_workingDirTouchService, "SMARTTouchService.exe");
                LogModel.Instance.Entry("TouchServiceMonitor", "Touch Service paths are assigned", "Success");
                // Finding no binary here is not logged; StartTouchService checks again before each
                // start.
                if (File.Exists(m_fullPathTouchService))
                {
                    LogModel.Instance.Entry("TouchServiceMonitor", "Found Touch Service binary", "Success");
                }
            }
            catch (Exception)
            {
                LogModel.Instance.Entry("TouchServiceMonitor", "GetAbsoluteSMARTTouchServicePath", "Failure");
            }
        }

        /// <summary>
        /// Reads the hardware configuration tags, not the attached devices. IsUSBCameraPresent is
        /// what checks for the actual USB device.
        /// </summary>
        private bool IsCamera()
        {
            return IsUSBCamera() || IsFirewireCamera();
        }

        private bool IsUSBCamera()
        {
            return HardwareConfiguration.TagExists("CAMERA::USB");
        }

        private bool IsFirewireCamera()
        {
            return HardwareConfiguration.TagExists("CAMERA::FireWire");
        }

        /// <summary>
        /// USB IDs searched for by IsUSBCameraPresent among the connected USB devices; they are
        /// read even when only a FireWire camera is configured.
        /// </summary>
        private void LoadUSBCameraVIDPID()
        {
            m_camera_VID = HardwareConfiguration.GetInfo("CAMERA::USB::VID");
            m_camera_PID = HardwareConfiguration.GetInfo("CAMERA::USB::PID");
        }
        #endregion
    }
}
