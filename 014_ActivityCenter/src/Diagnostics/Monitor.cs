/*
 * Connects to the board SDK once the table's root control has loaded, and turns the SDK's bubble
 * notifications into diagnostic errors. The constructor either calls OnLoaded at once, when the
 * root control is already loaded, or subscribes it to the Loaded event. OnLoaded starts the SDK
 * only while m_sbsdk is still null. OnMessage answers window messages whose id equals m_message by
 * asking the SDK to process its pending data. OnBubbleNotification maps five notification kinds to
 * error codes reported through Manager.Instance.
 */
using System;

using System.Windows;
using System.Windows.Controls;

using mivaVel;
using mivaVel.Controls;

using SBSDKComWrapperLib;

namespace ActivityCenter.Diagnostics
{
    partial class Monitor
    {
        #region Initialization

        /// <summary>
        /// When RootControl is null, this constructor neither calls nor schedules OnLoaded, so the
        /// SDK is not started by this path.
        /// </summary>
        public Monitor()
        {
            if (mivaVel.Table.TableManager.RootControl != null)
            {
                if (mivaVel.Table.TableManager.RootControl.IsLoaded)
                {
                    // Loaded has already fired for the current load, so a new subscription would
                    // not be called back. OnLoaded is invoked directly with null arguments, which
                    // it never reads.
                    OnLoaded(null, null);
                }
                else
                {
                    mivaVel.Table.TableManager.RootControl.Loaded += OnLoaded;
                }
            }
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (m_sbsdk == null)
            {
                // m_initialized keeps the result of InitializeSBSDK. Once m_sbsdk is set, the null
                // check makes repeat calls, such as a later Loaded event, skip initialization.
                m_initialized = InitializeSBSDK();
            }
        }

        #endregion

        #region Message Hooks

        /// <summary>
        /// Has the shape of a WPF HwndSourceHook: handled tells the dispatcher whether the message
        /// was consumed, and the returned IntPtr.Zero is the message result.
        /// </summary>
        private IntPtr OnMessage(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == m_message)
            {
                // m_sbsdk is dereferenced without a check, so it must be set before a message with
                // this id arrives.
                m_sbsdk.SBSDKProcessData();
                handled = true;
            }
            else
            {
                // Leaving handled false lets later hooks and the default window procedure see
                // every other message.
                handled = false;
            }

            return IntPtr.Zero;
        }


        #endregion

        #region BubbleNotificationHooks

        private void OnBubbleNotification(int iBoardNumber,
        _SBCSDK_BUBBLE_NOTIFICATION_TYPE iNotification,
        int lXPos, int lYPos)
        {
            // Only these five notification types raise an error; any other value does nothing. The
            // board number and X/Y position are ignored in every case.
            switch (iNotification)
            {
                case _SBCSDK_BUBBLE_NOTIFICATION_TYPE.SB_NOTIFICATION_CRITICAL_OVERHEAT:
                    {
                        Manager.Instance.GenerateError(Codes.CriticalOverheatError);
                        break;
                    }
                case _SBCSDK_BUBBLE_NOTIFICATION_TYPE.SB_NOTIFICATION_HIGH_TEMPERATURE:
                    {
                        Manager.Instance.GenerateError(Codes.HighTemperatureWarning);
                        break;
                    }
                case _SBCSDK_BUBBLE_NOTIFICATION_TYPE.SB_NOTIFICATION_CALIBRATION:
                    {
                        Manager.Instance.GenerateError(Codes.CalibrationWarning);
                        break;
                    }
                case _SBCSDK_BUBBLE_NOTIFICATION_TYPE.SB_NOTIFICATION_CAMERA_MALFUNCTION:
                    {
                        Manager.Instance.GenerateError(Codes.CameraMalfunctionWarning);
                        break;
                    }
                case _SBCSDK_BUBBLE_NOTIFICATION_TYPE.SB_NOTIFICATION_FAN_MALFUNCTION:
                    {
                        Manager.Instance.GenerateError(Codes.FanMalfunctionWarning);
                        break;
                    }
                default:
                    {
                        break;
                    }
            }
        }

        #endregion

        #region Member Fields

        // initialization flags
        private Boolean m_initialized;

        // sbsdk bubble notification

        private ISBSDKBaseClass2_4 m_sbsdk;


        private ISBSDKBaseClass2_4_Private m_private;

        private _ISBSDKBaseClass2_4PrivateEvents_Event m_events;

        /// <summary>
        /// Window message id that OnMessage compares against; a message with this id triggers SDK
        /// data processing.
        /// </summary>
        private int m_message;

        #endregion

    }
}
