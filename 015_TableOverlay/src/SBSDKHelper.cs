using System;
using System.Windows;
using System.Windows.Interop;
using SBSDKComWrapperLib;

namespace TableOverlay
{
    class SBSDKHelper
    {
        private static SBSDKHelper _instance;
        public static SBSDKHelper Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new SBSDKHelper();

                return _instance;
            }
        }

        /// <summary>
        /// If the SDK object cannot be created, m_sbsdk stays null and every call afterwards
        /// returns false rather than throwing.
        /// </summary>
        private SBSDKHelper()
        {
            try
            {
                // create the sbsdk
                m_sbsdk = new SBSDKBaseClass2_2Class();
            }
            catch (Exception)
            {
                // if sbsdk xp but msg touch in vista, the error message 
                // for this exception says it couldn't find the snowbird
                // SDK;
            }
        }

        /// <summary>
        /// Needs a window that already has a handle; before SourceInitialized the handle is zero.
        /// Returns false if the SDK is missing or either call throws.
        /// </summary>
        public bool UnregisterMouseEventsForWindow(Window window)
        {
            if (m_sbsdk == null)
                return false;
            
            try
            {
                IntPtr hwnd = new WindowInteropHelper(window).Handle;
                Int32 hwnd32 = hwnd.ToInt32();

                // So that we don't get transformed by the SBMAL
                m_sbsdk.SBSDKAttachWithMsgWnd(hwnd.ToInt32(), false, hwnd.ToInt32());

                // We still want to send mouse events to WM...
                m_sbsdk.SBSDKSetSendMouseEvents(hwnd.ToInt32(),
                    // default mouse touch flags
                    _SBCSDK_MOUSE_EVENT_FLAG.MOUSE_TRANSMIT_RADIUS_FROM_TIP,
                    -1);
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        // snowbird sdk

        private static ISBSDKBaseClass2_2 m_sbsdk = null;
    }
}
