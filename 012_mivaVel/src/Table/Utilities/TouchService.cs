using System;

namespace mivaVel.Table.Utilities
{
    public class TouchService
    {
        /// <summary>
        ///     TOUCHSERVICECOMMANDS
        ///         Description:
        ///         The list of all of the options which are access through the system tray and the Touch Service console,
        ///         expressed in here so that they can be directly sent to the application with a SendCommand invovation.
        /// </summary>
        [Flags]
        public enum TOUCHSERVICECOMMANDS
        {
            /// <summary>
            /// These values are the service's menu item identifiers and must match them exactly,
            /// since they are passed unchanged as the command word.
            /// </summary>
            ID_OPTIONS_MODEL = 40001,
            ID_OPTIONS_SETTINGS = 40002,
            ID_OPTIONS_EXIT = 40003,
            ID_CALIBRATION_CAPTURE = 40004,
            ID_CALIBRATION_MANUAL = 40007,
            ID_CALIBRATION_AUTOMATIC = 40008,
            ID_OPTIONS_HIDE = 40009,
            ID_OPTIONS_SHOW = 40010,
            ID_VIEW_ZOOM = 40011,
            ID_VIEW_DIAGNOSTIC = 40012,
            ID_VIEW_SHOWPRESSURE = 40013,
            ID_CALIBRATION_POINT = 40014,
            ID_CALIBRATION_4POINT = 40015,
            ID_CALIBRATION_9POINT = 40016,
            ID_CALIBRATION_12POINT = 40017,
            ID_CALIBRATION_20POINT = 40018,
            ID_VIEW_SHOWUNDISTORT = 40019,
            ID_VIEW_SHOWLABELS = 40020,
            ID_OPTIONS_FLIP = 40036,
            ID_SUSPEND_PROCESSING = 40037,
        };

        public static string TOUCH_SERVICE_CLASSNAME = "{F0614C9E-7328-4863-8325-40F831DBF958}";

        public static int SendCommand(TOUCHSERVICECOMMANDS cmd, int argument)
        {
            // The service window is located by its class name on every call, so a restarted
            // service is found again without caching a stale handle; no window title is matched.
            IntPtr hWnd = Win32.FindWindow(TouchService.TOUCH_SERVICE_CLASSNAME, null);

            if (IntPtr.Zero != hWnd)
            {
                // WM_COMMAND
                return Win32.SendMessage(hWnd, 273u, (int)cmd, argument);
            }
            else
            {
                // -1 means the service window was not found; callers cannot tell this apart from a
                // command whose handler itself returns -1.
                return -1;
            }
        }

        public static int SendCommand(TOUCHSERVICECOMMANDS cmd)
        {
            // Commands that take no argument send 0 as the extra parameter.
            return TouchService.SendCommand(cmd, 0);
        }

        /// <summary>
        /// Tells the touch service to suspend processing messages for the given time
        /// </summary>
        /// <param name="milliseconds"></param>
        public static void SuspendTouchProcessing(int milliseconds)
        {
            // The return value is discarded, so a missing service window goes unnoticed here.
            TouchService.SendCommand(TouchService.TOUCHSERVICECOMMANDS.ID_SUSPEND_PROCESSING, milliseconds);
        }
    }
}
