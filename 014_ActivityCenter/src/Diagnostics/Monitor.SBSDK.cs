using System;
using System.Reflection;
using CuttingEdge.Logging;
using mivaVel.Interop;
using mivaVel.Table.Utilities;
using SBSDKComWrapperLib;

namespace ActivityCenter.Diagnostics
{
    partial class Monitor
    {
        /// <summary>
        /// Creates the touch-board SDK object, listens to its bubble notifications and lets the
        /// root window's message hook hand the SDK's data messages to OnMessage.
        /// </summary>
        /// <returns>Whether the SDK could be created and attached.</returns>
        private bool InitializeSBSDK()
        {
            try
            {
                SBSDKBaseClass2_4Class sbsdk = new SBSDKBaseClass2_4Class();
                m_sbsdk = sbsdk;
                m_private = sbsdk;
                m_events = sbsdk;
                m_events.OnBubbleNotification += OnBubbleNotification;

                m_message = Win32.RegisterWindowMessageA("SBSDK_NEW_MESSAGE");
                MessageHandler.OnMessage += OnMessage;
                m_sbsdk.SBSDKAttachWithMsgWnd(MessageHandler.Handle.ToInt32(), false, MessageHandler.Handle.ToInt32());
                return true;
            }
            catch (Exception exception)
            {
                Logger.Log(LoggingEventType.Error, "The touch SDK could not be initialized", exception, MethodBase.GetCurrentMethod());
                m_sbsdk = null;
                m_private = null;
                m_events = null;
                return false;
            }
        }
    }
}
