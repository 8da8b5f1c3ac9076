using System;
using System.Reflection;
using CuttingEdge.Logging;
using mivaVel.Interop;

namespace mivaVel.Input
{
    internal sealed partial class TableTouchDevice
    {
        /// <summary>
        /// Creates the touch-board SDK object, feeds its contact event to OnMultiPointContact and
        /// lets the root window's message handler pass the SDK's data messages on to it.
        /// </summary>
        /// <returns>Whether the SDK could be created and attached.</returns>
        private bool InitializeSBSDK()
        {
            try
            {
                m_sbsdk = new SBSDKComWrapperLib.SBSDKBaseClass2_4Class();
                m_sbsdkEvents = (SBSDKComWrapperLib._ISBSDKBaseClass2_4Events_Event)m_sbsdk;
                m_sbsdkEvents.OnMultiPointContact += OnMultiPointContact;

                MessageHandler.RegisterSBSDK(m_sbsdk);
                return true;
            }
            catch (Exception exception)
            {
                // Without the SDK the table gives no touches; the mouse devices still work.
                Logger.Log(LoggingEventType.Error, "The touch SDK could not be initialized", exception, MethodBase.GetCurrentMethod());
                m_sbsdk = null;
                m_sbsdkEvents = null;
                return false;
            }
        }
    }
}
