/*
 * Decides whether to show a plug-in dialog for the USB camera and is reached through the Instance
 * singleton. Building the instance reads the camera VID/PID from the table service, creates the
 * front and back plug dialogs, wires two BackgroundWorkers and subscribes to volume insertion.
 * Each inserted volume can start the hub worker, which asks USBClass whether the camera shares a
 * hub; a true result shows the back dialog. CheckIfUSBCameraExists starts the camera worker, which
 * probes USB and then the SBSDK; a true result shows the front dialog on mainCanvas.
 */
using System;
using USBDeviceDetection;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

using ActivityCenter.DialogDomain;
using mivaVel.Table.Utilities;
using ActivityCenter.LocalContent.Models;
using System.Windows.Controls;
using SBSDKComWrapperLib;
using CuttingEdge.Logging;
using System.Reflection;

namespace ActivityCenter
{
    public class CameraBusVerifier
    {
        /// <summary>
        /// Keys of hardware tags read through the table service; POINT_GREY_ID is compared with the
        /// value stored under NAME_TAG.
        /// </summary>
        private const string POINT_GREY_ID = "Point Grey";
        private const string NAME_TAG = "CAMERA::NAME";
        private const string USB_TAG = "CAMERA::USB";
        private const string USB_PID_TAG = "CAMERA::USB::PID";
        private const string USB_VID_TAG = "CAMERA::USB::VID";
        /// <summary>
        /// Both SBSDK limits are in seconds: CameraExistsWorkerEntry polls for a connection for up
        /// to SBSDK_CONNECTION_TIMEOUT, then waits SBSDK_ENUMERATION_TIMEOUT before asking for the
        /// board.
        /// </summary>
        private const int SBSDK_ENUMERATION_TIMEOUT = 90;
        private const int SBSDK_CONNECTION_TIMEOUT = 10;
        private const int WM_DEVICECHANGE = 0x0219;

        private USBClass m_usbClass;

        /// <summary>
        /// Read once in the constructor and passed unchanged to every USBClass query; nothing in
        /// this class reloads them.
        /// </summary>
        private String m_vid;
        private String m_pid;

        /// <summary>
        /// volatile so the unlocked first test in Instance sees a fully assigned reference.
        /// </summary>
        private static volatile CameraBusVerifier m_instance;

        /// <summary>
        /// Each worker feeds one dialog, and a true Result means show it: hub worker to the back
        /// dialog, camera worker to the front dialog.
        /// </summary>
        private BackgroundWorker m_hubDetectionWorker;
        private BackgroundWorker m_cameraExistsWorker;

        private ActivityCenter.DialogUI.WizardDialog m_frontUSBDialog;
        private ActivityCenter.DialogUI.WizardDialog m_backUSBDialog;

        /// <summary>
        /// Must be set before either worker completes, because both completion handlers show their
        /// dialog on this canvas.
        /// </summary>
        public Canvas mainCanvas;

        private Dispatcher m_dispatcher;

        public Dispatcher Dispatcher
        {
            get
            {
                return m_dispatcher;
            }
            set
            {
                m_dispatcher = value;
            }
        }

        /// <summary>
        /// Private, so Instance is the only way to build it; construction calls the table service
        /// and subscribes to volume insertion, so from then on every inserted volume can trigger a
        /// hub check.
        /// </summary>
        private CameraBusVerifier()
        {
            m_usbClass = new USBClass();
            LoadUSBCameraVIDPID();

            m_frontUSBDialog = WizardDialogFactory.CreateFrontPlugDialog();
            m_backUSBDialog = WizardDialogFactory.CreateBackPlugDialog();

            m_hubDetectionWorker = new BackgroundWorker();
            m_hubDetectionWorker.DoWork += new DoWorkEventHandler(HubDetectionWorkerEntry);
            m_hubDetectionWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(HubDetectionWorkerCompleted);

            m_cameraExistsWorker = new BackgroundWorker();
            m_cameraExistsWorker.DoWork += new DoWorkEventHandler(CameraExistsWorkerEntry);
            m_cameraExistsWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(CameraExistsWorkerCompleted);

            IOHandlerModel.Instance.OnVolumeInserted += new EventHandler<mivaVel.Table.Utilities.DataEventArgs<int>>(onVolumeInserted);
        }


        /// <summary>
        /// Double-checked locking: the outer test skips the lock once the instance exists, and the
        /// inner test stops two threads racing on first access from each building one.
        /// </summary>
        public static CameraBusVerifier Instance
        {
            get
            {
                if (m_instance == null)
                {
                    lock (m_syncRoot)
                    {
                        if (m_instance == null)
                            m_instance = new CameraBusVerifier();
                    }
                }

                return m_instance;
            }
        }

        /// <summary>
        /// Runs only for a USB camera whose stored name equals POINT_GREY_ID; callers must not call
        /// it while a check is still running, since RunWorkerAsync throws InvalidOperationException
        /// on a busy worker.
        /// </summary>
        public void CheckIfUSBCameraExists()
        {
            if (m_cameraExistsWorker != null)
            {
                if (IsUSBPointGreyCameraConfigured())
                {
                    m_cameraExistsWorker.RunWorkerAsync();
                }
            }
        }

        /// <summary>
        /// The volume number in e is not consulted; any insertion starts a hub check unless one is
        /// already running or no USB camera tag exists.
        /// </summary>
        private void onVolumeInserted(object sender, mivaVel.Table.Utilities.DataEventArgs<int> e)
        {
            if (m_hubDetectionWorker != null)
            {
                if(!m_hubDetectionWorker.IsBusy && IsUSBCameraConfigured())
                {
                    m_hubDetectionWorker.RunWorkerAsync();
                }
            }
        }

        /// <summary>
        /// Each call opens its own service client, which the using block disposes on return.
        /// </summary>
        private bool IsUSBCameraConfigured()
        {
            using (var serviceClient = new mivaVel.TableWCFServiceReference.TableWCFServiceClient())
            {
                if (serviceClient.HardwareTagExists(USB_TAG))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Both must hold: the name must match POINT_GREY_ID exactly (ordinal, case-sensitive) and
        /// the USB tag must exist.
        /// </summary>
        private bool IsUSBPointGreyCameraConfigured()
        {
            using (var serviceClient = new mivaVel.TableWCFServiceReference.TableWCFServiceClient())
            {
                if (serviceClient.HardwareGetInfo(NAME_TAG) == POINT_GREY_ID &&
                    serviceClient.HardwareTagExists(USB_TAG))
                {
                    return true;
                }
            }

            return false;
        }

        private bool IsAnyTableBoardDetected()
        {
            using (var serviceClient = new mivaVel.TableWCFServiceReference.TableWCFServiceClient())
            {
                return (serviceClient.Is230iTable() || serviceClient.Is442iTable());
            }
        }

        private void LoadUSBCameraVIDPID()
        {
            using (var serviceClient = new mivaVel.TableWCFServiceReference.TableWCFServiceClient())
            {
                m_vid = serviceClient.HardwareGetInfo(USB_VID_TAG);
                m_pid = serviceClient.HardwareGetInfo(USB_PID_TAG);
            }
        }

        /// <summary>
        /// Runs on a pool thread; the bool stored in Result is read by HubDetectionWorkerCompleted.
        /// </summary>
        private void HubDetectionWorkerEntry(object sender, DoWorkEventArgs e)
        {
            e.Result = m_usbClass.CheckIfUSBDeviceSharesHub(m_vid, m_pid);
        }

        /// <summary>
        /// Result true means prompt: the camera is missing from the USB device list, or the SBSDK
        /// connected but reported no board. No connection within the timeout, or an exception,
        /// gives false.
        /// </summary>
        private void CameraExistsWorkerEntry(object sender, DoWorkEventArgs e)
        {
            bool camExists = m_usbClass.IfUSBDevicesContain(m_vid, m_pid);
            Logger.Log(LoggingEventType.Information, "230i Camera Verifier - Camera Detected: " + camExists, MethodInfo.GetCurrentMethod());

            // A missing camera ends the check at once, with no SBSDK work.
            if (!camExists)
            {
                e.Result = true;
                return;
            }
            
            // If the camera exists, test the SBSDK for the board.

            try
            {
                ISBSDKBaseClass2_4 baseClass = new SBSDKBaseClass2_4Class();

                if (baseClass != null)
                {
                    // Poll until the SBSDK reports a connection or the timeout elapses.
                    int lastSBSDKConnectAttempt = Environment.TickCount / 1000;

                    // Whole-second arithmetic with 500 ms sleeps: about 20 polls before giving up
                    // after 10 s.
                    while (Environment.TickCount / 1000 - lastSBSDKConnectAttempt < SBSDK_CONNECTION_TIMEOUT)
                    {
                        if (baseClass.SBSDKIsConnected())
                            break;

                        Thread.Sleep(500);
                    }

                    // Tested again because the loop can also end on timeout without a connection.
                    if (baseClass.SBSDKIsConnected())
                    {
                        // Give the SBSDK time to enumerate the camera before asking for the board.
                        Thread.Sleep(SBSDK_ENUMERATION_TIMEOUT * 1000);

                        bool boardConnected = baseClass.SBSDKIsABoardConnected();
                        Logger.Log(LoggingEventType.Information, "230i Camera Verifier - SBSDKIsABoardConnected: " + boardConnected, MethodInfo.GetCurrentMethod());

                        // Inverted: a connected board means no prompt is needed.
                        e.Result = !boardConnected;
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(LoggingEventType.Error, "Caught Exception", ex, MethodInfo.GetCurrentMethod());
            }

            // Reached after an exception or when the SBSDK never connected, so no dialog is shown.
            e.Result = false;
        }

        private void HubDetectionWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            bool shouldPlug = (bool)e.Result;

            // The IsShowing test stops a second insertion from adding the same dialog to the
            // canvas twice.
            if (shouldPlug && !m_backUSBDialog.IsShowing)
            {
                m_backUSBDialog.Show(mainCanvas);
            }
        }

        private void CameraExistsWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            bool shouldPlug = (bool)e.Result;

            if (shouldPlug && !m_frontUSBDialog.IsShowing)
            {
                m_frontUSBDialog.Show(mainCanvas);
            }
        }

        /// <summary>
        /// Lock object for Instance; static initializers run before Instance is first read, so it
        /// is set when the lock is taken.
        /// </summary>
        private static Object m_syncRoot = new Object();
    }
}
