using System;
using System.Runtime.InteropServices;

namespace mivaVel.Table.Utilities
{
    /// <summary>
    /// The Windows API calls, constants and structures the framework and its programs use.
    /// </summary>
    public static class Win32
    {
        /// <summary>
        /// The API defines these indices as negative numbers. They select which style long
        /// GetWindowLong and SetWindowLong read or write.
        /// </summary>
        public const int GWL_STYLE = -16;
        public const int GWL_EXSTYLE = -20;
        /// <summary>
        /// This is an extended-style bit, so it must be tested against GWL_EXSTYLE, not GWL_STYLE.
        /// </summary>
        public const int WS_EX_TOPMOST = 0x00000008;

        public const int SW_RESTORE = 9;

        public const int SWP_NOSIZE = 0x0001;
        public const int SWP_NOMOVE = 0x0002;
        /// <summary>
        /// After SetWindowLong changes a style, SetWindowPos needs this flag before the frame is
        /// redrawn with the new style.
        /// </summary>
        public const int SWP_FRAMECHANGED = 0x0020;

        [StructLayout(LayoutKind.Sequential)]
        public struct RECT
        {
            public int left;
            public int top;
            public int right;
            public int bottom;
        }

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr FindWindowEx(IntPtr hwndParent, IntPtr hwndChildAfter, string lpszClass, string lpszWindow);

        [DllImport("user32.dll")]
        public static extern int SendMessage(IntPtr hWnd, uint msg, int wParam, int lParam);

        [DllImport("user32.dll")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern IntPtr SetFocus(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern IntPtr SetActiveWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern bool IsWindowVisible(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern bool IsIconic(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        [DllImport("user32.dll")]
        public static extern bool UpdateWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern bool GetWindowRect(IntPtr hWnd, out RECT lpRect);

        [DllImport("user32.dll")]
        public static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int x, int y, int cx, int cy, int uFlags);

        [DllImport("user32.dll")]
        public static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll")]
        public static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        /// <summary>
        /// The same string yields the same message number in every process. A return of 0 means the
        /// call failed.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Ansi)]
        public static extern int RegisterWindowMessageA(string lpString);

        [DllImport("user32.dll")]
        public static extern bool RegisterHotKey(IntPtr hWnd, int id, int fsModifiers, int vk);

        [DllImport("user32.dll")]
        public static extern bool SetCursorPos(int x, int y);

        [DllImport("user32.dll")]
        public static extern int GetSystemMetrics(int nIndex);

        /// <summary>
        /// The native function returns a one-byte BOOLEAN, so it is marshalled as I1. A four-byte
        /// bool would read bytes that are not part of the result.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool CreateSymbolicLink(string lpSymlinkFileName, string lpTargetFileName, uint dwFlags);

        /// <summary>
        /// Whether the window sits in the topmost band.
        /// </summary>
        public static bool IsTopMostWindow(IntPtr hWnd)
        {
            // The bit is masked out of the extended style, so other style bits do not affect the
            // result.
            return (GetWindowLong(hWnd, GWL_EXSTYLE) & WS_EX_TOPMOST) == WS_EX_TOPMOST;
        }

        /// <summary>
        /// Parks the system cursor just past the bottom-right corner of the virtual screen, so no
        /// pointer shows over the table.
        /// </summary>
        public static void MoveCursorOffScreen()
        {
            // The virtual screen spans all monitors, and its origin is negative when a monitor
            // sits left of or above the primary. For a single 1920x1080 monitor the target is
            // (1920,1080), one past the last pixel. Windows keeps the cursor on the screen, so it
            // stops at the bottom-right pixel.
            const int SM_XVIRTUALSCREEN = 76, SM_YVIRTUALSCREEN = 77, SM_CXVIRTUALSCREEN = 78, SM_CYVIRTUALSCREEN = 79;
            SetCursorPos(GetSystemMetrics(SM_XVIRTUALSCREEN) + GetSystemMetrics(SM_CXVIRTUALSCREEN),
                         GetSystemMetrics(SM_YVIRTUALSCREEN) + GetSystemMetrics(SM_CYVIRTUALSCREEN));
        }

        private const int ENUM_CURRENT_SETTINGS = -1;
        private const int DMDO_DEFAULT = 0;
        private const int DMDO_90 = 1;
        private const int DMDO_270 = 3;
        private const int DM_DISPLAYORIENTATION = 0x00000080;
        private const int DM_PELSWIDTH = 0x00080000;
        private const int DM_PELSHEIGHT = 0x00100000;

        /// <summary>
        /// The layout must match the native ANSI DEVMODE field for field. The members after
        /// dmFields follow the display branch of the native union.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private struct DEVMODE
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string dmDeviceName;
            public short dmSpecVersion;
            public short dmDriverVersion;
            public short dmSize;
            public short dmDriverExtra;
            public int dmFields;
            public int dmPositionX;
            public int dmPositionY;
            public int dmDisplayOrientation;
            public int dmDisplayFixedOutput;
            public short dmColor;
            public short dmDuplex;
            public short dmYResolution;
            public short dmTTOption;
            public short dmCollate;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string dmFormName;
            public short dmLogPixels;
            public int dmBitsPerPel;
            public int dmPelsWidth;
            public int dmPelsHeight;
            public int dmDisplayFlags;
            public int dmDisplayFrequency;
            public int dmICMMethod;
            public int dmICMIntent;
            public int dmMediaType;
            public int dmDitherType;
            public int dmReserved1;
            public int dmReserved2;
            public int dmPanningWidth;
            public int dmPanningHeight;
        }

        [DllImport("user32.dll", CharSet = CharSet.Ansi)]
        private static extern bool EnumDisplaySettings(string deviceName, int modeNum, ref DEVMODE devMode);

        [DllImport("user32.dll", CharSet = CharSet.Ansi)]
        private static extern int ChangeDisplaySettings(ref DEVMODE devMode, int flags);

        /// <summary>
        /// Turns the primary display back to its default orientation when a program (such as the
        /// notebook program) left it rotated; an unrotated display is left alone.
        /// </summary>
        public static void RestoreScreenOrientation()
        {
            DEVMODE mode = new DEVMODE();
            // dmSize must be set before the call, because the API uses it to tell which structure
            // version it was given.
            mode.dmSize = (short)Marshal.SizeOf(typeof(DEVMODE));
            // A null device name means the display device the calling thread runs on. If the query
            // fails, or the display is already upright, nothing is changed.
            if (!EnumDisplaySettings(null, ENUM_CURRENT_SETTINGS, ref mode) || mode.dmDisplayOrientation == DMDO_DEFAULT)
            {
                return;
            }

            // At 90 or 270 degrees the mode reports width and height swapped, so they are swapped
            // back. For example, 1080x1920 becomes 1920x1080. At 180 degrees the sizes stay as
            // they are.
            if (mode.dmDisplayOrientation == DMDO_90 || mode.dmDisplayOrientation == DMDO_270)
            {
                int width = mode.dmPelsWidth;
                mode.dmPelsWidth = mode.dmPelsHeight;
                mode.dmPelsHeight = width;
            }
            mode.dmDisplayOrientation = DMDO_DEFAULT;
            // Only the members flagged here are applied, so the rest of the queried mode is left
            // unchanged.
            mode.dmFields = DM_DISPLAYORIENTATION | DM_PELSWIDTH | DM_PELSHEIGHT;
            // Flags 0 changes the mode for the current session without saving it to the registry.
            ChangeDisplaySettings(ref mode, 0);
        }
    }

    /// <summary>
    /// These values are the ones ShowWindow takes for nCmdShow, so Restore equals SW_RESTORE.
    /// </summary>
    public enum WindowShowStyle
    {
        Hide = 0,
        ShowNormal = 1,
        Restore = 9
    }

    public enum WindowMessages : uint
    {
        WM_ENTERSIZEMOVE = 0x0231,
        WM_EXITSIZEMOVE = 0x0232
    }

    public enum ButtonMessages : uint
    {
        WM_LBUTTONDOWN = 0x0201,
        WM_LBUTTONUP = 0x0202
    }

    /// <summary>
    /// These values combine bitwise into SetWindowPos's uFlags.
    /// </summary>
    [Flags]
    public enum WindowPositioningFlags
    {
        SWP_NOSIZE = 0x0001,
        SWP_NOMOVE = 0x0002,
        SWP_NOACTIVATE = 0x0010,
        SWP_SHOWWINDOW = 0x0040
    }
}
