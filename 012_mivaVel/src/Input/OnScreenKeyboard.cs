using System.Diagnostics;
using System.Windows;
using mivaVel.Table;
using mivaVel.Table.Utilities;

namespace mivaVel.Input
{
    /// <summary>
    /// This class manages the lifecycle of the On Screen Keyboard
    /// </summary>
    public class OnScreenKeyboard
    {
        /// <summary>
        /// Process and window handle for the keyboard. A zero handle means the keyboard is not
        /// known to be running, and every window call is skipped then.
        /// </summary>
        private Process m_keyboardAppProcess;
        private FrameworkElement m_lastElement;
        private const int KEYBOARD_CLOSE_WAIT_TIME = 2000;
        private const int KEYBOARD_230i_WIDTH = 810;
        private const int KEYBOARD_230i_HEIGHT = 300;
        private const int KEYBOARD_442i_WIDTH = 1000;
        private const int KEYBOARD_442i_HEIGHT = 400;
        private const uint CB_GETCURSEL = 0x0147;
        private const uint CB_SETCURSEL = 0x014E;
        private const uint CB_SHOWDROPDOWN = 0x014F;
        private System.IntPtr m_keyboardHandle = System.IntPtr.Zero;

        public OnScreenKeyboard()
        {
        }
        
        #region Public Methods

        /// <summary>
        /// Launches the on-screen keyboard if its not already running
        /// </summary>
        /// <returns>true if the keyboard was launched or is disabled</returns>
        public bool LaunchProcess()
        {
            if (Registry.DisableOnScreenKeyboard == 1)
            {
                return true;
            }

            try
            {
                // First try to find a window that's already been launched
                // and has a matching title
                m_keyboardHandle = Win32.FindWindow("SMARTScreenKeyboard", null);

                // Has a process already been launched?
                if (m_keyboardHandle == System.IntPtr.Zero)
                {
                    SelectClassic();

                    // First setup the path including the startup application    
                    var kbPath = Registry.SMARTDriversInstallFolder + @"OnScreenKeyboard.exe";
                
                    // Create new process
                    m_keyboardAppProcess = new Process();
                    m_keyboardAppProcess.StartInfo = new ProcessStartInfo();
                    m_keyboardAppProcess.StartInfo.FileName = kbPath;
                    m_keyboardAppProcess.EnableRaisingEvents = true;

                    // This delegate will be triggered when the Keyboard process exits.
                    // The keyboard may exit of its own accord, if registry values are manually changed
                    // during development. This should send the cursor off screen so that its invisible
                    // to the user
                    m_keyboardAppProcess.Exited += (s, args) =>
                    {
                        Win32.MoveCursorOffScreen();
                    };

                    // Start keyboard process
                    m_keyboardAppProcess.Start();

                    // Wait until the Keyboard app has properly started
                    var startWait = Stopwatch.StartNew();
                    do
                    {
                        m_keyboardAppProcess.Refresh();
                        m_keyboardAppProcess.WaitForInputIdle();
                        m_keyboardHandle = m_keyboardAppProcess.MainWindowHandle;
                    } while (m_keyboardHandle == System.IntPtr.Zero &&
                        startWait.ElapsedMilliseconds < KEYBOARD_CLOSE_WAIT_TIME);

                    SetKeyboardTopmost();
                    
                    Customize();

                    Focus();

                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch
            {
                m_keyboardAppProcess = null;
                m_keyboardHandle = System.IntPtr.Zero;
                return false;
            }
        }

        /// <summary>
        /// Closes the currently running process
        /// </summary>        
        public void EndProcess()
        {            
            try
            {
                if (m_keyboardAppProcess != null && !m_keyboardAppProcess.HasExited)
                {
                    // Ask politely first, then kill if the process is still alive after the wait.
                    // Each wait is at most two seconds.
                    if (m_keyboardAppProcess.CloseMainWindow())
                    {
                        m_keyboardAppProcess.WaitForExit(KEYBOARD_CLOSE_WAIT_TIME);
                    }

                    if (!m_keyboardAppProcess.HasExited)
                    {
                        m_keyboardAppProcess.Kill();
                        m_keyboardAppProcess.WaitForExit(KEYBOARD_CLOSE_WAIT_TIME);
                    }
                    m_keyboardAppProcess.Dispose();
                    
                    m_keyboardAppProcess = null;
                    m_keyboardHandle = System.IntPtr.Zero;
                    m_lastElement = null;
                }
            }
            catch
            {
                // Certain security conditions can trigger exceptions here
                // SecurityException, InvalidOperationException, PlatformNotSupportedException, 
                // NotSupportedException, Win32Exception
                m_keyboardAppProcess = null;
                m_keyboardHandle = System.IntPtr.Zero;
            }

            return;
        }

        /// <summary>
        /// Brings the on-screen keyboard forward and give it the focus
        /// </summary>        
        public void Focus()
        {
            if (m_keyboardHandle != System.IntPtr.Zero)
            {
                Win32.SetForegroundWindow(m_keyboardHandle);
                Win32.SetFocus(m_keyboardHandle);
                Win32.SetActiveWindow(m_keyboardHandle);
            }
        }

        /// <summary>
        /// Shows the on screen keyboard if it is not already visible
        /// </summary>
        public void Show()
        {            
            // The keyboard is disabled in the registry
            if (Registry.DisableOnScreenKeyboard == 1)
            {
                return;
            }

            if (m_keyboardHandle != System.IntPtr.Zero)
            {
                if (!Win32.IsWindowVisible(m_keyboardHandle))
                {                    
                    Win32.ShowWindow(m_keyboardHandle, (int)WindowShowStyle.Restore); 
                }
                Win32.UpdateWindow(m_keyboardHandle);
            }
        }

        /// <summary>
        ///  If the Keyboard is visible, then Hide it
        /// </summary>
        public void Hide()
        {
            if (m_keyboardHandle != System.IntPtr.Zero && Win32.IsWindowVisible(m_keyboardHandle))
            {
                Win32.ShowWindow(m_keyboardHandle, (int)WindowShowStyle.Hide);
                Win32.MoveCursorOffScreen();

            }
        }

        /// <summary>
        /// Determine whether the OSK is showing
        /// </summary>
        public bool IsVisible
        {
            // Counts as showing only when the window is visible, not minimized and topmost.
            get {
                return (m_keyboardHandle != System.IntPtr.Zero && 
                    Win32.IsWindowVisible(m_keyboardHandle) &&
                    !Win32.IsIconic(m_keyboardHandle) &&
                    Win32.IsTopMostWindow(m_keyboardHandle));
            }
        }
        
        /// <summary>
        /// Implements the behaviour that gives the user 100% control over the 
        /// keyboard context button in the title bar at all times
        /// </summary>
        private void Customize()
        {
            if (m_keyboardHandle != System.IntPtr.Zero)
            {
                // Enforce "classic" keyboard as default, since we will hide the button that
                // allows end user to change keyboards.
                ForceClassic();
            }
        }

        /// <summary>
        /// Walks to the first child window, then to its first child, taken as the keyboard-type
        /// combo box. If the first entry is not selected, it selects entry 0 and sends a click so
        /// the choice takes effect; then it hides the first child so the user cannot change it.
        /// </summary>
        private void ForceClassic()
        {
            if (m_keyboardHandle != System.IntPtr.Zero)
            {
                // Locate the window that will be our keyboard
                System.IntPtr keyboardWindow = Win32.FindWindowEx(
                    m_keyboardHandle, new System.IntPtr(0), null, null);

                // Locate the button that we'd like to control
                System.IntPtr contextButton = Win32.FindWindowEx(
                    keyboardWindow, new System.IntPtr(0), null, null);

                // Select the first entry if another one is selected
                if (Win32.SendMessage(contextButton, CB_GETCURSEL, 0, 0) != 0)
                {
                    Win32.SendMessage(contextButton, CB_SHOWDROPDOWN, 1, 0);
                    Win32.SendMessage(contextButton, CB_SETCURSEL, 0, 0);
                    Win32.SendMessage(contextButton, (uint)ButtonMessages.WM_LBUTTONDOWN, 0, 0);
                    Win32.SendMessage(contextButton, (uint)ButtonMessages.WM_LBUTTONUP, 0, 0);
                    Win32.SendMessage(contextButton, CB_SHOWDROPDOWN, 0, 0);
                } 
                
                // Hide the original context button
                Win32.ShowWindow(keyboardWindow, (int)WindowShowStyle.Hide);
            }
        }

        /// <summary>
        /// Select To Use the classic on-screen keyboard in the windows registry
        /// </summary>
        private void SelectClassic()
        {
            Registry.OnScreenKeyboardFlags = 1;
        }

        /// <summary>
        /// Positions the on-screen keyboard so that it sits below
        /// and behind the element provided as a parameter.
        /// </summary>
        /// <param name="element">Element that we want the on-screen keyboard to appear beneath</param>
        public void PositionUnderControl(FrameworkElement element)
        {
            // The same element again is a no-op. The cache is cleared only by EndProcess.
            if (element == m_lastElement)
            {
                return;
            }

            m_lastElement = element;

            // Get window positions to enable us to calculate where the on-screen
            //  keyboard window needs to be placed.
            Win32.RECT keyboardWindowRect;
            Win32.GetWindowRect(m_keyboardHandle, out keyboardWindowRect);
            int keyboardWindowWidth = keyboardWindowRect.right - keyboardWindowRect.left;
            int keyboardWindowHeight = keyboardWindowRect.bottom - keyboardWindowRect.top;

            int screenWidth = (int)Display.GetScreenWidth();
            int screenHeight = (int)Display.GetScreenHeight();

            // Left edge of the focused element, bottom edge of the Focused control
            Point bottomEdgePoint = element.PointToScreen(new Point(0, element.ActualHeight));

            // Get screen coordinates of element clicked
            int x = (int)bottomEdgePoint.X;
            int y = (int)bottomEdgePoint.Y;

                
            // Check if the y is bigger than the screenheight part of the osk will be out of the touch device
            if (y + keyboardWindowHeight > screenHeight)
            {
                // Adjust the y position so that the entire window is displayed by the
                // window moving above the element.

                // top edge of the Focused control
                Point topEdgePoint = element.PointToScreen(new Point(0, 0));

                if (topEdgePoint.Y - keyboardWindowHeight > 0)
                {
                    y = (int)topEdgePoint.Y - keyboardWindowHeight;
                }

            }
                
            // Keep the window on screen depending on the flow direction
            if (element.FlowDirection == FlowDirection.LeftToRight)
            {
                x = System.Math.Min(x, (screenWidth - keyboardWindowWidth));
                Move(x, y);
            }
            else
            {
                x = System.Math.Max(x - keyboardWindowWidth, 0);
                Move(x, y);
            }
        }

        private void Move(int x, int y)
        {
            if (m_keyboardHandle != System.IntPtr.Zero)
            {
                // IntPtr HWND_TOP is used to make sure the window is not put behind Modality panel
                Win32.SetWindowPos(m_keyboardHandle, System.IntPtr.Zero, x, y, 0, 0,
                    (int)WindowPositioningFlags.SWP_NOSIZE
                    | (int)WindowPositioningFlags.SWP_SHOWWINDOW);
            }
        }

        public void AutoSize(TableType model)
        {
            if (model == TableType.Table230i)
            {
                Size(KEYBOARD_230i_WIDTH, KEYBOARD_230i_HEIGHT);
            }
            else
            {
                Size(KEYBOARD_442i_WIDTH, KEYBOARD_442i_HEIGHT);
            }
        }

        /// <summary>
        /// Screens at 16:9 get the 810 by 300 size; any other ratio gets 1000 by 400.
        /// </summary>
        public void AutoSize()
        {
            if (Display.AspectRatio.Widescreen == Display.ScreenAspectRatio)
            {
                Size(KEYBOARD_230i_WIDTH, KEYBOARD_230i_HEIGHT);
            }
            else
            {
                Size(KEYBOARD_442i_WIDTH, KEYBOARD_442i_HEIGHT);
            }
        }
        
        /// <summary>
        /// Resizes the keyboard window
        /// </summary>
        private void Size(int width, int height)
        {
            if (m_keyboardHandle != System.IntPtr.Zero)
            {
                // The resize is wrapped in enter and exit size-move messages so the keyboard
                // treats it as a user resize.
                Win32.SendMessage(m_keyboardHandle, (uint)WindowMessages.WM_ENTERSIZEMOVE, 0, 0);

                Win32.SetWindowPos(m_keyboardHandle,
                    System.IntPtr.Zero,
                    0, 0, width, height,
                    (int)WindowPositioningFlags.SWP_NOMOVE
                    | (int)WindowPositioningFlags.SWP_SHOWWINDOW);

                Win32.SendMessage(m_keyboardHandle, (uint)WindowMessages.WM_EXITSIZEMOVE, 0, 0);

            }
        }

        /// <summary>
        /// Topmost first, then top of the topmost band. SWP_NOACTIVATE keeps focus where it is.
        /// </summary>
        public void SetKeyboardTopmost()
        {
            System.IntPtr HWND_TOP = new System.IntPtr(0);
            System.IntPtr HWND_TOPMOST = new System.IntPtr(-1); 

            // Force OSK to the Top
            Win32.SetWindowPos(m_keyboardHandle, HWND_TOPMOST, 0, 0, 0, 0,
            (int)WindowPositioningFlags.SWP_NOACTIVATE |
            (int)WindowPositioningFlags.SWP_NOMOVE |
            (int)WindowPositioningFlags.SWP_NOSIZE);

            // Bring OSK to the top of the z-order
            Win32.SetWindowPos(m_keyboardHandle, HWND_TOP, 0, 0, 0, 0,
            (int)WindowPositioningFlags.SWP_NOACTIVATE | 
            (int)WindowPositioningFlags.SWP_NOMOVE |
            (int)WindowPositioningFlags.SWP_NOSIZE);

        }

        #endregion

        #region Singleton Implementation

        /// <summary>
        /// The singleton instance as a private static member
        /// </summary>
        static volatile OnScreenKeyboard m_instance;

        /// <summary>
        /// Gets a value indicating whether this instance exists.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance exists; otherwise, <c>false</c>.
        /// </value>
        public static bool Exists
        {
            get
            {
                return m_instance != null;
            }
        }

        /// <summary>
        /// Used to prevent multiple instances of this class 
        /// from being running at one time.
        /// </summary>
        public static OnScreenKeyboard Instance
        {
            // The null check is not locked, so two threads could each create an instance; volatile
            // only makes the write visible.
            get
            {
                if (m_instance == null)
                {
                    m_instance = new OnScreenKeyboard();
                }

                return m_instance;
            }
        }
        #endregion
    }
}
