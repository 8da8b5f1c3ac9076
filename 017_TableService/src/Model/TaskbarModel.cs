/*
 * Hides the Windows taskbar and Start button while a named process is running, and shows them
 * again when it is not. TurnOnMonitor starts a timer that checks for the process every three
 * seconds and calls SetVisibility. TurnOffMonitor disposes that timer and leaves the taskbar as
 * the last tick set it. SetVisibility finds the tray window by class name. It looks for the Start
 * button first as a captioned child button, then as any top-level Button window, then among the
 * windows of the taskbar process's threads.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;
using Table_Service.Model;


namespace Table_Service.Model
{   
    //****************************************************************************
    //
    // TaskbarModel
    //
    //****************************************************************************
    public sealed class TaskbarModel
    {
        /// <summary>
        /// Callback signature for EnumThreadWindows; returning false stops the enumeration.
        /// </summary>
        private delegate bool EnumThreadProc(IntPtr hwnd, IntPtr lParam);

        /// <summary>
        /// Standard Win32 ShowWindow commands for hide and show.
        /// </summary>
        private const           int     SW_HIDE = 0;
        private const           int     SW_SHOW = 5;
        private const           string  VistaStartMenuCaption = "Start";

        /// <summary>
        /// Static and never cleared, so a Start window found once is returned again by later calls
        /// unless a new match overwrites it.
        /// </summary>
        private static          IntPtr  vistaStartMenuWnd = IntPtr.Zero;

        static volatile TaskbarModel    m_Instance;
        static private object           m_SyncRoot = new Object();

        /// <summary>
        /// Null until TurnOnMonitor runs; TurnOffMonitor disposes the timer but keeps the
        /// reference.
        /// </summary>
        private System.Threading.Timer  m_processTimer;
        private string                  m_processName;


        #region Pinvoke declarations

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        static extern bool EnumThreadWindows(int threadId, EnumThreadProc pfnEnum,
                                             IntPtr lParam);

        [DllImport("user32.dll", SetLastError = true)]
        static extern IntPtr FindWindow(string lpClassName,
            string lpWindowName);

        [DllImport("user32.dll", SetLastError = true)]
        static extern IntPtr FindWindowEx(IntPtr parentHandle,
            IntPtr childAfter, string className, string windowTitle);

        [DllImport("user32.dll")]
        static extern int ShowWindow(IntPtr hwnd, int nCmdShow);

        [DllImport("user32.dll")]
        static extern int GetWindowText(IntPtr hWnd, StringBuilder text, int count);

        [DllImport("user32.dll")]
        static extern uint GetWindowThreadProcessId(IntPtr hwnd, out int lpdwProcessId);

        #endregion

        #region Singleton Related Stuff

        //****************************************************************************
        // Ctor of this singleton class.
        //****************************************************************************
        private TaskbarModel()
        {
            m_processTimer = null;
            m_processName = string.Empty;
        }

        //****************************************************************************
        // Lazily instantiate an instance. 
        //****************************************************************************
        public static TaskbarModel Instance
        {
            get
            {
                if (m_Instance == null)
                {
                    lock (m_SyncRoot)
                    {
                        if (m_Instance == null)
                        {
                            m_Instance = new TaskbarModel();
                        }
                    }
                }

                return m_Instance;
            }
        }
        #endregion           

        /// <summary>
        /// The name is passed to Process.GetProcessesByName, which expects it without the .exe
        /// extension. The first tick comes after 3000 ms, then one every 3000 ms on a thread-pool
        /// thread.
        /// </summary>
        public void TurnOnMonitor(string processName)
        {
            try
            {
                m_processName = processName;

                //Setup timer to watch process
                m_processTimer = new System.Threading.Timer(ProcessTimer, null, 3000, 3000);
 
                LogModel.Instance.Entry("Taskbar", "TurnOnMonitor", "Success");
            }
            catch(Exception e)
            {
                LogModel.Instance.Entry("Taskbar", "TurnOnMonitor", e.Message);
            }
        }

        /// <summary>
        /// Hides when at least one process with that name exists and shows otherwise. The state is
        /// reapplied on every tick even if nothing changed, so if another program shows the
        /// taskbar, that is undone within three seconds.
        /// </summary>
        private void ProcessTimer(Object state)
        {
            try
            {
                Process[] processes = Process.GetProcessesByName(m_processName);
                if(processes.Length > 0)
                    SetVisibility(false);
                else
                    SetVisibility(true);
            }
            catch(Exception e)
            {
                LogModel.Instance.Entry("Taskbar", "ProcessTimer", e.Message);
            }

        }

        /// <summary>
        /// Does not restore the taskbar; if the last tick hid it, it stays hidden.
        /// </summary>
        public void TurnOffMonitor()
        {
            try
            {
                if (m_processTimer != null)
                {
                    m_processTimer.Dispose();
                    LogModel.Instance.Entry("Taskbar", "TurnOffMonitor", "Success");
                }
            }
            catch(Exception e)
            {
                LogModel.Instance.Entry("Taskbar", "TurnOffMonitor", e.Message);
            }
        }

        //****************************************************************************
        // Change the visibility state of the taskbar.
        //****************************************************************************
        private static void SetVisibility(bool show)
        {
            // Shell_TrayWnd is the taskbar's window class; a null title matches any caption.
            IntPtr hTaskBar = FindWindow("Shell_TrayWnd", null);
            IntPtr hStartBtn = FindWindowEx(hTaskBar, IntPtr.Zero, "Button", VistaStartMenuCaption);

            //************ Finding the Start Button:************\
            //Start button in XP is quite easy, as it is a Button 
            //with no FindWindowEx(...)
            if (hStartBtn == IntPtr.Zero)
            {
                // Falls back to the first top-level window of class Button, whatever its title.
                hStartBtn = FindWindow("Button", null);

                //For Vista, if no start button was found, it must be a 
                //V. Start Menu, try and find it.
                if (hStartBtn == IntPtr.Zero)
                    hStartBtn = GetVistaStartMenuWnd(hTaskBar);
            }

            // Both windows receive the same command, the taskbar first.
            ShowWindow(hTaskBar, show ? SW_SHOW : SW_HIDE);
            ShowWindow(hStartBtn, show ? SW_SHOW : SW_HIDE);

        }

        //****************************************************************************
        // Called by GetVistaStartMenuWnd
        //****************************************************************************
        private static bool MyEnumThreadWindowsProc(IntPtr hWnd, IntPtr lParam)
        {
            // Reads up to 255 characters of each window's title; untitled windows are passed over.
            StringBuilder buff = new StringBuilder(256);
            //Find the vista start menu
            if (GetWindowText(hWnd, buff, buff.Capacity) > 0)
            {
                Console.WriteLine(buff);
                if (buff.ToString() == VistaStartMenuCaption)
                {
                    vistaStartMenuWnd = hWnd;
                    // Returning false ends this thread's enumeration at the first window titled
                    // exactly Start.
                    return false;
                }
            }
            return true;
        }

        //****************************************************************************
        // Get Handle of the start menu in Vista.
        //****************************************************************************
        private static IntPtr GetVistaStartMenuWnd(IntPtr taskBarWnd)
        {
            //get process id
            int taskBarPid;
            // Finds the process that owns the taskbar window and enumerates the top-level windows
            // of each of its threads. A match stops only that thread's enumeration, so a later
            // thread can overwrite the handle with another match.
            GetWindowThreadProcessId(taskBarWnd, out taskBarPid);

            Process p2 = Process.GetProcessById(taskBarPid);
            if (p2 != null)
            {
                foreach (ProcessThread thread in p2.Threads)
                {
                    EnumThreadWindows(thread.Id, new EnumThreadProc(MyEnumThreadWindowsProc), IntPtr.Zero);
                }

            }
            return vistaStartMenuWnd;
        }
    }
}
