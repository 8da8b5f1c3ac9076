/*
 * Coordinates the activity center's user actions against the shared ActivityCenterModel.Instance:
 * switching student and teacher views, running a single activity process, showing dialogs on the
 * window's MainCanvas, calibration, shutdown and quitting. The controller is a lazily built
 * singleton. Its construction hooks window messages and key events, registers F8, F9 and F10 as
 * system hotkeys, and adds F1 to F5 in test mode. Hotkey messages pass through OnMessage to the
 * test-mode handler and then the overlay kill sequence. Window key events go to the standard and
 * test-mode shortcut handlers. Entering teacher view starts an immediate update check and a daily
 * timer.
 */
using System;
using System.Windows;
using System.Windows.Input;
using mivaVel.Table;
using mivaVel.Interop;
using mivaVel.Table.Utilities;
using mivaVel.Controls;
using mivaVel.Input;
using mivaVel.Resources;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Controls;
using System.Windows.Threading;
using ActivityCenter.DialogDomain;

namespace ActivityCenter
{
    internal class ActivityCenterController
    {
        #region fields

        /// <summary>
        /// Index into m_hotkeyStages of the next key expected in the overlay kill sequence. Between
        /// calls it stays from 0 to the array length minus one, because reaching the length resets
        /// it to 0.
        /// </summary>
        private int m_hotkeyState;

        /// <summary>
        /// Keys to press in order to cause an overlay kill
        /// </summary>
        private Key[] m_hotkeyStages = new Key[] { Key.F8, Key.F9, Key.F10, Key.F9, Key.F8 };
        /// <summary>
        /// Set true while the quit confirmation is showing. CloseActivityCenter shows nothing while
        /// it is true, and only that dialog's No and Close buttons set it back to false.
        /// </summary>
        private bool m_exclusiveDialog = false; // dialog which cannot be interrupted by user

        /// <summary>
        /// Created once by CreateUpdatesTimer on the first switch to teacher view, and kept for the
        /// life of the controller.
        /// </summary>
        DispatcherTimer m_dailyCheckForUpdatesTimer = null;

        /// <summary>
        /// Set lazily by Instance; volatile, so a write made on one thread is seen by reads on
        /// other threads.
        /// </summary>
        private static volatile ActivityCenterController m_instance;

        #endregion


        #region construction
        /// <summary>
        /// Window messages can be hooked only once the window has its native source. Registration
        /// therefore runs now if the window is loaded, and otherwise waits for SourceInitialized.
        /// With no window, no message or key handlers are attached.
        /// </summary>
        private ActivityCenterController()
        {
            if (ActivityCenterModel.Instance.Window != null)
            {
                if (ActivityCenterModel.Instance.Window.IsLoaded == true)
                {
                    RegisterMessageHandler();
                }
                else
                {
                    ActivityCenterModel.Instance.Window.SourceInitialized += (s, e) =>
                    {
                        RegisterMessageHandler();
                    };
                }
            }

            // When test mode is read as on at startup, the F1 to F5 diagnostic hotkeys are
            // registered, the same ones EnableTestMode registers later.
            if (Registry.TestMode == true)
            {
                EnableTestModeKeys();
            }

            // F8, F9 and F10 make up the overlay kill sequence and are registered in every mode.
            RegisterSystemHotKey(Key.F8);
            RegisterSystemHotKey(Key.F9);
            RegisterSystemHotKey(Key.F10);
        }

        #endregion


        #region public methods
        #region activity center view mode
        public void ShowStudentView()
        {
            // While Utilities.IsSPURunning() reports true, the switch is refused and the view mode
            // stays unchanged.
            if (Utilities.IsSPURunning())
                return;

            ActivityCenterModel.Instance.ViewMode = ActivityCenterViewType.StudentView;
        }

        public void ShowTeacherView()
        {
            ActivityCenterModel.Instance.ViewMode = ActivityCenterViewType.TeacherView;

            // Every call runs an update check immediately, but the daily timer is created only on
            // the first call.
            LaunchSilentCheckForUpdates();
            CreateUpdatesTimer();
        }
        #endregion


        #region test mode
        public void EnableTestMode()
        {
            // Setting the model flag makes OnWindowKeyDown also consult the test-mode shortcuts.
            // Registering F1 to F5 afterwards lets those keys arrive as hotkeys too.
            ActivityCenterModel.Instance.TestMode = true;
            ActivityCenter.DialogDomain.DialogFactory.Alert("Enabled Testing Mode");

            EnableTestModeKeys();
        }

        private void EnableTestModeKeys()
        {
            RegisterSystemHotKey(Key.F1);
            RegisterSystemHotKey(Key.F2);
            RegisterSystemHotKey(Key.F3);
            RegisterSystemHotKey(Key.F4);
            RegisterSystemHotKey(Key.F5);
        }
        #endregion


        #region dialog display control

        public void ShowDialog(ActivityCenter.DialogUI.DialogBase dialog)
        {
            // Does nothing when there is no window.
            if (ActivityCenterModel.Instance.Window != null)
            {
                dialog.Show(ActivityCenterModel.Instance.Window.MainCanvas);
            }
        }

        /// <summary>
        /// Brings the activity center view to the front.
        /// </summary>
        public void BringViewToFront()
        {
            if (ActivityCenterModel.Instance.Window != null)
                ActivityCenterModel.Instance.Window.Activate();
        }

        #endregion


        #region launching activities
        public void LaunchActivity(TableApplication application)
        {
            // Only one activity runs at a time, so a running one is killed before the new
            // executable is launched.
            if (ActivityCenterModel.Instance.Activity.IsRunning)
            {
                ActivityCenterModel.Instance.Activity.Kill();
            }

            ActivityCenterModel.Instance.Activity.Launch(application.ExePath);
        }

        public void SuspendActivity()
        {
            // Kills the running activity, if any; the quit confirmation's Yes path also calls
            // this.
            if (ActivityCenterModel.Instance.Activity.IsRunning)
            {
                ActivityCenterModel.Instance.Activity.Kill();
            }
        }

        #endregion


        #region calibration
        public void LaunchCalibration()
        {
            // The 230i table gets an OK/Cancel sunlight warning whose OK sends the automatic
            // calibration command to the touch service. Other tables get a Yes/No warning whose
            // Yes runs Orient.exe from the drivers folder. The try block covers only building and
            // showing these dialogs; the button handlers run later, when clicked, outside it.
            try
            {
                if (ActivityCenterModel.Instance.TableModel == TableType.Table230i)
                {
                    ActivityCenterModel.Instance.Window.Focus();

                    // calibration warning dialog
                    SimpleOKCancelDialogFactory calibrationWarning = new SimpleOKCancelDialogFactory();
                    calibrationWarning.Text = StringLibrary.PleasePositionAwayFromSunlight1 + "\n\n" + StringLibrary.PleasePositionAwayFromSunlight2 + "\n\n" + StringLibrary.PleasePositionAwayFromSunlight3;
                    calibrationWarning.TextSize = 27;
                    calibrationWarning.TextAlignment = TextAlignment.Left;
                    calibrationWarning.OkayClicked += (sender, args) =>
                    {
                        // A return value of -1 from SendCommand is raised as an exception carrying
                        // the could-not-find-touch-service message.
                        if (-1 == TouchService.SendCommand(TouchService.TOUCHSERVICECOMMANDS.ID_CALIBRATION_AUTOMATIC))
                            throw new Exception(StringLibrary.CouldNotFindSMARTTouchService);
                    };

                    ShowDialog(calibrationWarning.Dialog);
                }
                else
                {
                    SimpleYesNoDialogFactory calibrationWarning = new SimpleYesNoDialogFactory();
                    calibrationWarning.Text = StringLibrary.PreCalibrationWarning1 + "\n\n" + StringLibrary.PreCalibrationWarning2 + "\n\n" + StringLibrary.PreCalibrationWarning3;
                    calibrationWarning.TextSize = 27;
                    calibrationWarning.TextAlignment = TextAlignment.Left;
                    calibrationWarning.YesClicked += (sender, args) =>
                    {
                        string cmdExe = Registry.SMARTDriversInstallFolder + @"Orient.exe";
                        System.Diagnostics.Process process = new System.Diagnostics.Process();
                        process.StartInfo = new System.Diagnostics.ProcessStartInfo();
                        process.StartInfo.FileName = cmdExe;
                        process.Start();

                        // The Yes handler blocks until Orient.exe exits. Only an exit code of 0
                        // goes on to show the spinner, for up to 20 seconds.
                        process.WaitForExit();

                        if (process.ExitCode == 0)
                        {
                            ShowSpinnerUntilTouch(TimeSpan.FromSeconds(20));
                        }
                    };

                    ShowDialog(calibrationWarning.Dialog);
                }
            }
            catch(Exception e)
            {
                // Errors are logged and passed to the model's debug handler instead of being
                // rethrown.
                CuttingEdge.Logging.Logger.Log(CuttingEdge.Logging.LoggingEventType.Error, "Caught Exception", e, System.Reflection.MethodBase.GetCurrentMethod());
                ActivityCenterModel.Instance.HandleExceptionInDebug(e);
            }
        }

        /// <summary>
        /// Dims the screen with a lightbox and shows a centered spinner until the first touch or
        /// until the timespan elapses, whichever comes first. Both paths call DetachSpinner, which
        /// stops the timer and removes the touch handler so that neither fires again, then starts
        /// the hide animations. Each element removes itself from MainCanvas when its HideComplete
        /// fires.
        /// </summary>
        public void ShowSpinnerUntilTouch(TimeSpan timespan)
        {
            // Create the main UI elements.

            TouchContactEventHandler handler = null;
            LightBox lightbox = new LightBox();
            Spinner spinner = new Spinner();
            DispatcherTimer timer = new DispatcherTimer();

            // Define helper functions

            // remove and destroy spinner and associated stuff
            Action DetachSpinner = new Action(() =>
            {
                // stop timer
                timer.Stop();
                // handler is assigned further down but is captured by the closure, so by the time
                // DetachSpinner can run it holds the registered handler.
                TouchInputManager.RemovePreviewTouchContactDownHandler(TouchInputManager.RootControl, handler);

                // hide lightbox and spinner. When the animations are done, they'll be removed from the canvas
                lightbox.Hide();
                spinner.Hide();
            });

            //  Set animation complete event handlers to remove UI

            spinner.HideComplete += new EventHandler((s, e)=>
            {
                // Removal waits until the hide animation completes, so the element fades out
                // instead of vanishing.
                ActivityCenterModel.Instance.Window.MainCanvas.Children.Remove(spinner);
            });

            lightbox.HideComplete += new EventHandler((s, e) =>
            {
                ActivityCenterModel.Instance.Window.MainCanvas.Children.Remove(lightbox);
            });

            //  Timer Tick event handler and configuration
            //  If timer ticks, remove spinner and unregister touch event handler

            timer.Interval = timespan;
            timer.Tick += new EventHandler((s, e) =>
            {
                DetachSpinner();
            });

            //  Touch down handler and configuration
            //  If a touch down is registered, remove spinner and unregister timer

            handler = new TouchContactEventHandler((sender, e) =>
            {
                DetachSpinner();
            });

            // Registered as a preview handler on TouchInputManager.RootControl, so a touch
            // anywhere under that root ends the spinner.
            TouchInputManager.AddPreviewTouchContactDownHandler(TouchInputManager.RootControl, handler);


            //  Add lightbox and spinner to UI

            ActivityCenterModel.Instance.Window.MainCanvas.Children.Add(lightbox);
            // The spinner is added after the lightbox, so in canvas order it is drawn above it.
            ActivityCenterModel.Instance.Window.MainCanvas.Children.Add(spinner);

            //  Animate things

            spinner.Show();
            lightbox.Show();

            // The timer starts after the elements are shown, so the timespan counts from when the
            // spinner appears.
            timer.Start();

            //  Transforming spinner to match screen resolution

            double xStretchRecovery = Display.GetHorizontalStretchRecovery(Display.GetScreenWidth(), 1024, Display.GetScreenHeight(), 768);
            double yStretchRecovery = Display.GetVerticalStretchRecovery(Display.GetScreenWidth(), 1024,Display.GetScreenHeight(), 768);

            // size up to fit current resolution
            var scale = new ScaleTransform(xStretchRecovery * Display.GetScreenWidth() / 1024, yStretchRecovery * Display.GetScreenHeight() / 768);

            // move to center of screen
            var translate = new TranslateTransform();
            translate.X = ((1024 - spinner.Width * xStretchRecovery) * Display.GetScreenWidth() / 1024) / 2;
            translate.Y = ((768 - spinner.Height * yStretchRecovery) * Display.GetScreenHeight() / 768) / 2;

            // add both transformations
            var group = new TransformGroup();
            // Scale is added before translate, so the offset is applied in screen pixels after
            // scaling instead of being scaled itself.
            group.Children.Add(scale);
            group.Children.Add(translate);
            spinner.RenderTransform = group;
        }
        #endregion


        #region content display
        public void ShowContentDialog()
        {
            // Delegates to the window; nothing happens when there is no window.
            if (ActivityCenterModel.Instance.Window != null)
            {
                ActivityCenterModel.Instance.Window.ShowContentDialog();
            }
        }
        #endregion

        #region about dialog
        public void ShowAboutBox()
        {
            AboutBoxController control = new AboutBoxController();
            control.DisplayAbout();
        }
        #endregion


        #region settings control
        public void ShowSettingsOptions()
        {
            SettingsController controller = new SettingsController();
            controller.Display();
        }
        #endregion


        #region show shutdown options
        /// <summary>
        /// displays the shutdown options.
        /// </summary>
        public void StartShutdown(bool bIsForced = false)
        {
            if (ActivityCenterModel.Instance.Window != null)
            {
                // Close buttons are always hidden, and Cancel is hidden only when bIsForced is
                // true. This button setup runs on every call, even while a shutdown dialog is
                // already active.
                ApplicationLauncher.RevertTo64Bit();
                ShutdownDialog.Instance.HideCloseButtons();
                if (bIsForced)
                {
                    ShutdownDialog.Instance.HideCancelButton();
                }
                else
                {
                    ShutdownDialog.Instance.ShowCancelButton();
                }
                // The IsActive check means a second call during a shutdown does not reset the
                // text, redisplay the dialog or start Table.StartShutdown again.
                if (ShutdownDialog.Instance.IsActive == false)
                {
                    ShutdownDialog.Instance.Text = StringLibrary.ShutDownWillBegin1 + "\r\n";
                    // The 230i table gets an extra line of shutdown text.
                    if (ActivityCenterModel.Instance.TableModel == TableType.Table230i)
                    {
                        ShutdownDialog.Instance.Text += StringLibrary.ShutDownWillBegin2;
                    }
                    ShutdownDialog.Instance.Show(ActivityCenterModel.Instance.Window.MainCanvas);

                    Action shuttingDown = new Action(Table.StartShutdown);
                    // BeginInvoke runs Table.StartShutdown on a thread-pool thread, so this method
                    // returns and the dialog can render while shutdown proceeds.
                    shuttingDown.BeginInvoke(null, null);
                }
            }
        }
        #endregion


        #region show quit confirmation dialog
        public void CloseActivityCenter()
        {
            if (ActivityCenterModel.Instance.Window != null)
            {
                // While the quit confirmation is showing, further calls, such as repeated Escape
                // presses, show nothing.
                if (m_exclusiveDialog == false)
                {
                    // Close dialog.
                    SimpleYesNoDialogFactory dialogFactory = new SimpleYesNoDialogFactory();
                    dialogFactory.Text = StringLibrary.ExitWarning1 + "\r\n" + StringLibrary.ExitWarning2 + "\r\n" + StringLibrary.ExitWarning3;
                    dialogFactory.YesClicked += (s, e) =>
                        {
                            // Yes stops the activity, reverts the launcher and closes the table
                            // manager, in that order, logging each step. m_exclusiveDialog is not
                            // reset on this path.
                            CuttingEdge.Logging.Logger.Log("ActivityCenterController::CloseActivityCenter");

                            CuttingEdge.Logging.Logger.Log("    SuspendActivity");
                            SuspendActivity();
                            CuttingEdge.Logging.Logger.Log("    RevertTo64Bit");
                            ApplicationLauncher.RevertTo64Bit();
                            CuttingEdge.Logging.Logger.Log("    TableManager.Close()");
                            TableManager.Close();

                            CuttingEdge.Logging.Logger.Log("    Done");
                        };
                    dialogFactory.NoClicked += (s, e) =>
                        {
                            m_exclusiveDialog = false;
                        };
                    dialogFactory.CloseClicked += (s, e) =>
                        {
                            m_exclusiveDialog = false;
                        };
                    // The flag is set before showing, so a key event raised during display already
                    // sees the dialog as exclusive.
                    m_exclusiveDialog = true;
                    dialogFactory.Dialog.Show(ActivityCenterModel.Instance.Window.MainCanvas);
                }
            }
        }
        #endregion
        #region credits dialog
        public void ShowCredits()
        {
            // Builds a dialog that holds only the signatures image, centered and scaled uniformly
            // to fit, and shows it through ShowDialog.
            BitmapImage image = new BitmapImage(ActivityCenter.Resources.ImageLibrary.Signatures);

            Image creditImage = new Image();
            creditImage.Source = image;
            creditImage.HorizontalAlignment = HorizontalAlignment.Center;
            creditImage.VerticalAlignment = VerticalAlignment.Center;
            creditImage.Stretch = Stretch.Uniform;

            DialogUI.DialogBase dialog = new DialogUI.DialogBase();
            dialog.AlternativePanel.VerticalAlignment = VerticalAlignment.Center;
            dialog.AlternativePanel.HorizontalAlignment = HorizontalAlignment.Center;
            dialog.AlternativePanel.Children.Add(creditImage);
            dialog.Focus();

            ShowDialog(dialog);
        }
        #endregion

        /// <summary>
        /// launches an immediate check for actiivity updates
        /// </summary>
        private void LaunchSilentCheckForUpdates()
        {
            mivaVel.Table.Utilities.SPU.RunCheckForUpdates();
        }

        /// <summary>
        /// creates a timer for regular checks for updates
        /// </summary>
        private void CreateUpdatesTimer()
        {
            // The guard keeps a single daily timer, so repeated switches to teacher view add no
            // further ticks.
            if (m_dailyCheckForUpdatesTimer == null)
            {
                m_dailyCheckForUpdatesTimer = new System.Windows.Threading.DispatcherTimer();
                // TimeSpan(1, 0, 0, 0) is one day, and setting IsEnabled starts the timer.
                m_dailyCheckForUpdatesTimer.Interval = new TimeSpan(1, 0, 0, 0);            // daily check
                m_dailyCheckForUpdatesTimer.Tick += new EventHandler(CheckForUpdatesTick);
                m_dailyCheckForUpdatesTimer.IsEnabled = true;
            }
        }

        /// <summary>
        /// Check to see if it is time to check for app updates
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CheckForUpdatesTick(Object sender, EventArgs e)
        {
            // The check runs only if the view is still teacher view when the timer fires; the
            // timer keeps running either way.
            if (ActivityCenterModel.Instance.ViewMode == ActivityCenterViewType.TeacherView)
            {
                CuttingEdge.Logging.Logger.Log("Launching check for updates after timer expiry");
                LaunchSilentCheckForUpdates();
            }
        }
        #endregion


        #region private methods
        #region hotkey mechanics
        /// <summary>
        /// binds a key to be recognized as available for a hotkey combination. This
        /// prevents the associated key from being addressed by other applications.
        /// </summary>
        /// <param name="key"></param>
        private void RegisterSystemHotKey(Key key)
        {
            // The virtual-key code is used both as the hotkey id and as the key, with no
            // modifiers. OnMessage relies on this to turn wParam back into a Key.
            Win32.RegisterHotKey(MessageHandler.Handle, KeyInterop.VirtualKeyFromKey(key), 0, KeyInterop.VirtualKeyFromKey(key));
        }
        #endregion

        #region messaging
        private void RegisterMessageHandler()
        {
            MessageHandler.OnMessage += OnMessage;
            ActivityCenterModel.Instance.Window.PreviewKeyDown += OnWindowKeyDown;
            // Both key down and key up events go to OnWindowKeyDown.
            ActivityCenterModel.Instance.Window.PreviewKeyUp += OnWindowKeyDown;
        }

        /// <summary>
        /// processes window messages.
        /// </summary>
        /// <param name="hwnd"></param>
        /// <param name="msg"></param>
        /// <param name="wParam"></param>
        /// <param name="lParam"></param>
        /// <param name="handled"></param>
        /// <returns></returns>
        private IntPtr OnMessage(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == 0x0312) // WM_HOTKEY (http://msdn.microsoft.com/en-us/library/ms632646(VS.85).aspx)
            {
                // wParam carries the hotkey id, which RegisterSystemHotKey set to the virtual-key
                // code. Test-mode keys are tried first, and only keys they leave unhandled advance
                // or reset the overlay kill sequence.
                var key = KeyInterop.KeyFromVirtualKey(wParam.ToInt32());
                handled = ProcessTestModeKeyDown(key);
                if (handled == false)
                    handled = ProcessKillOverlayKeyDown(key);
            }
            else
                handled = false;

            // Returns zero for every message; the outcome is reported only through handled.
            return IntPtr.Zero;
        }

        private void OnWindowKeyDown(object sender, KeyEventArgs e)
        {
            // While the on-screen keyboard is visible, a key is swallowed only when Control and
            // Alt are both held. All other keys pass through without shortcut handling.
            if (OnScreenKeyboard.Instance.IsVisible)
            {
                if ((Keyboard.Modifiers & ModifierKeys.Control) > 0 && (Keyboard.Modifiers & ModifierKeys.Alt) > 0)
                {
                    e.Handled = true;
                }
            }
            else
            {
                // In test mode, the test-mode result replaces the standard result in e.Handled.
                e.Handled = ProcessStandardKeyDown(e.Key);
                if (ActivityCenterModel.Instance.TestMode == true)
                    e.Handled = ProcessTestModeKeyDown(e.Key);
            }
        }
        #endregion


        #region standard mode hotkey methods
        private bool ProcessStandardKeyDown(Key key)
        {
            // Escape, Control+T and Control+Y are read from the live keyboard state rather than
            // from the key parameter, so they also match while those keys are held during other
            // key events. Escape opens the quit confirmation but is not reported as handled.
            if (Keyboard.IsKeyDown(Key.Escape))
            {
                CloseActivityCenter();
            }
            else if ((Keyboard.Modifiers & ModifierKeys.Control) > 0 && Keyboard.IsKeyDown(Key.T))
            {
                ShowTeacherView();
                return true;
            }
            else if ((Keyboard.Modifiers & ModifierKeys.Control) > 0 && Keyboard.IsKeyDown(Key.Y))
            {
                ShowStudentView();
                return true;
            }

            // secret key for enabling test mode
            if ((Keyboard.Modifiers & ModifierKeys.Control) > 0 && (Keyboard.Modifiers & ModifierKeys.Alt) > 0 && (Keyboard.Modifiers & ModifierKeys.Shift) > 0 && (key).Equals(Key.Return))
            {
                EnableTestMode();
                return true;
            }

            return false;
        }
        #endregion


        #region test mode hotkey methods
        private bool ProcessTestModeKeyDown(Key key)
        {
            // Control+O and Control+F switch the projector on and off through a WCF client that is
            // disposed after the call. On other table models these keys fall through and return
            // false.
            if (((Keyboard.Modifiers & ModifierKeys.Control) > 0) && (key).Equals(Key.O))
            {
                if (ActivityCenterModel.Instance.TableModel == TableType.Table230i)
                {
                    using (mivaVel.TableWCFServiceReference.TableWCFServiceClient client = new mivaVel.TableWCFServiceReference.TableWCFServiceClient())
                    {
                        client.TurnOnProjector();
                        return true;
                    }
                }
            }
            else if (((Keyboard.Modifiers & ModifierKeys.Control) > 0) && (key).Equals(Key.F))
            {
                if (ActivityCenterModel.Instance.TableModel == TableType.Table230i)
                {
                    using (mivaVel.TableWCFServiceReference.TableWCFServiceClient client = new mivaVel.TableWCFServiceReference.TableWCFServiceClient())
                    {
                        client.TurnOffProjector();
                        return true;
                    }
                }
            }
            else if ((key).Equals(Key.F1))
            {
                // F1 to F5 each generate one diagnostic code through the diagnostics manager and
                // report the key as handled.
                ActivityCenter.Diagnostics.Manager.Instance.GenerateError(ActivityCenter.Diagnostics.Codes.CriticalOverheatError);
                return true;
            }
            else if ((key).Equals(Key.F2))
            {
                ActivityCenter.Diagnostics.Manager.Instance.GenerateError(ActivityCenter.Diagnostics.Codes.HighTemperatureWarning);
                return true;
            }
            else if ((key).Equals(Key.F3))
            {
                ActivityCenter.Diagnostics.Manager.Instance.GenerateError(ActivityCenter.Diagnostics.Codes.FanMalfunctionWarning);
                return true;
            }
            else if ((key).Equals(Key.F4))
            {
                ActivityCenter.Diagnostics.Manager.Instance.GenerateError(ActivityCenter.Diagnostics.Codes.CalibrationWarning);
                return true;
            }
            else if ((key).Equals(Key.F5))
            {
                ActivityCenter.Diagnostics.Manager.Instance.GenerateError(ActivityCenter.Diagnostics.Codes.CameraMalfunctionWarning);
                return true;
            }
            return false;
        }

        /// <summary>
        /// processes a hotkey pressed to kill the sample curtain overlay
        /// </summary>
        /// <param name="key"></param>
        private bool ProcessKillOverlayKeyDown(Key key)
        {
            // check for hotkey press to kill dialog for samples11 sample curtain
            if (key.Equals(m_hotkeyStages[m_hotkeyState]))
            {
                // Example: pressing F8, F9, F10, F9, F8 moves the state from 0 to 5, and reaching
                // the array length aborts the overlay instructions and resets the state to 0. Any
                // key that does not match resets the state to 0 and is not handled, so F8 followed
                // by F8 leaves the state at 0, not 1.
                m_hotkeyState += 1;
                if (m_hotkeyState == m_hotkeyStages.Length)
                {
                    ApplicationSwitcherWindow.m_mainWindow.AbortOverlayInstructions();
                    m_hotkeyState = 0;
                }
                return true;
            }
            else
            {
                m_hotkeyState = 0;
            }
            return false;
        }
        #endregion
        #endregion


        #region singleton
        public static ActivityCenterController Instance
        {
            get
            {
                // Constructed on first access; the constructor's handler and hotkey registration
                // happen at that moment.
                if (m_instance == null)
                {
                    m_instance = new ActivityCenterController();
                }

                return m_instance;
            }
        }
        #endregion
    }
}
