/*
 * Main full-screen window that starts the table activity host, then coordinates menus, background,
 * corner controls and a tabbed content dialog for loading activity content. The constructor sets
 * culture and flow direction, hooks application and model events, and detects the table model
 * before the window loads. OnLoaded builds the menus, dialogs and controls, starts the file
 * watcher and USB sync hooks, and shows the student menu. A file dropped into the user's Personal
 * folder, or a USB drive appearing, runs a background load through one of two progress dialogs.
 * Only one such load runs at a time, because each path checks IsSyncProcessBusy first. View and
 * locale changes either hide the content dialog for reuse or clear it so that it is rebuilt.
 */
using System;
using System.IO;
using System.Xml.Linq;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;
using System.Security.Permissions;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Interop;
using System.Globalization;
using System.Reflection;
using System.Runtime.InteropServices;

using System.ServiceModel;

using TextBox = System.Windows.Controls.TextBox;
using TabControl = System.Windows.Controls.TabControl;
using TabItem = System.Windows.Controls.TabItem;
using Bitmap = System.Drawing.Bitmap;
using System.Windows.Threading;

using CM.TableData;
using BackgroundWorker = System.ComponentModel.BackgroundWorker;

using ActivityCenter.Controls;
using ActivityCenter.CommunicationDispatcher;
using mivaVel.TableWCFServiceReference;

using mivaVel.Controls;
using mivaVel.Extensions;
using mivaVel.Input;
using mivaVel.Table;
using mivaVel.Table.Utilities;
using mivaVel.Overlay;
using mivaVel.Resources;

using CuttingEdge.Logging;


namespace ActivityCenter
{
    public partial class ApplicationSwitcherWindow : Window
    {
        private TeacherMenu m_teacherMenu;
        private StudentMenu m_studentMenu;
        private ContentLoader m_content;
        /// <summary>
        /// Static handle to the single window, assigned in the constructor so other code can reach
        /// it.
        /// </summary>
        public static ApplicationSwitcherWindow m_mainWindow = null;
        private CornerDockPanel m_cornerPanel;
        private ActivityCenter.Controls.CornerCloseButton m_closeButton;
        private CornerShutdownButton m_shutdownButton;
        private CornerTeacherButton m_teacherButton;
        private SecretTeacherButton m_teacherTrigger;
        private CommunicationDispatcher.Dispatcher m_communicationDispatcher;
        /// <summary>
        /// Set when ShowContentDialog resets a non-zero dialog angle to zero, and read in
        /// OnContentDialogVisibilityChanged to turn force-rotate back on.
        /// </summary>
        private bool m_wasForceRotated;
        /// <summary>
        /// Path of a content or application file waiting for a network load; an empty string means
        /// nothing is pending.
        /// </summary>
        private string m_networkSyncFile = string.Empty;
        /// <summary>
        /// Built lazily by ShowContentDialog. HideContentDialog keeps it for reuse, while
        /// ClearContentDialog drops it so the next show rebuilds it.
        /// </summary>
        private ActivityCenter.DialogUI.Dialog m_contentDialog;
        private TabControl m_contentTabControl;
        private StackPanel m_nowOpenPanel;
        private DockPanel m_contentPanel;
        private Grid m_contentGrid;
        private TextBlock m_nowOpenLabel;
        private TextBlock m_nowOpenName;
        private Image m_nowOpenImage;
        /// <summary>
        /// Waits in the background for a newly created file to be unlocked. It handles one file at
        /// a time.
        /// </summary>
        private BackgroundWorker m_fileAccessThread;
        private LocalContent.UI.USBKeyContentTab m_USBTabItem;
        private LocalContent.UI.CMContentTab m_CMTabItem;
        private ZALVINEX.UI.ZALVINEXTab m_ZALVINEXTabItem;
        /// <summary>
        /// Progress dialog for loads of the watched-folder file; its worker runs
        /// doSyncWorkerNetwork_DoWork.
        /// </summary>
        private ActivityCenter.DialogDomain.BackgroundWorkerDialogFactory m_networkDialog = new ActivityCenter.DialogDomain.BackgroundWorkerDialogFactory();
        /// <summary>
        /// Progress dialog for loads chosen on the USB tab; its worker runs doSyncWorkerUSB_DoWork
        /// with a USBWorkerArgs.
        /// </summary>
        private ActivityCenter.DialogDomain.BackgroundWorkerDialogFactory m_usbDialog = new ActivityCenter.DialogDomain.BackgroundWorkerDialogFactory();
        /// <summary>
        /// Keeps the "Table Service not running" message to one showing per run, however many
        /// communication errors reach the dispatcher.
        /// </summary>
        private bool m_shownTableServiceError = false;

        public ApplicationSwitcherWindow()
        {
            try
            {
                Logger.Log("ApplicationSwitcherWindow ctor");
                // With the -reseteulas argument the process only resets the EULAs and exits,
                // before any UI or service setup.
                if (System.Environment.CommandLine.EndsWith("-reseteulas"))
                {
                    EULAManager2.DataAccess dataAccess = new EULAManager2.DataAccess(false);
                    dataAccess.ResetEULAs();
                    System.Environment.Exit(0);
                }

                // Stored before the rest of setup so later code in this class has the window's
                // dispatcher available through Utilities.
                Utilities.UIDispatcher = this.Dispatcher;
                m_mainWindow = this;

                // set this first, so the rest of table service is affected
                System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(ActivityCenterModel.Instance.TableLocale);
                // Flow direction is taken from the locale before InitializeComponent, so the XAML
                // content is laid out in that direction from the start.
                this.FlowDirection = ActivityCenterModel.Instance.IsTableLocaleRightToLeft ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;

                InitializeComponent();

                // The global handler is skipped under a debugger, so exceptions then reach the
                // debugger instead of being marked handled.
                if (!System.Diagnostics.Debugger.IsAttached)
                {
                    Application.Current.DispatcherUnhandledException += OnDispatcherUnhandledException;
                }

                Application.Current.Activated += OnActivated;
                Application.Current.Exit += OnExit;

                ActivityCenterModel.Instance.Window = this;
                ActivityCenterModel.Instance.ViewChanged += OnViewChanged;
                ActivityCenterModel.Instance.LocaleChanged += OnLocaleChanged;
                ActivityCenterModel.Instance.Activity.Exited += OnApplicationExit;

                InitializeWindowsRegistrySettings();

                // The table manager is initialised with this window and its canvas before it
                // switches to full screen.
                TableManager.Initialize(this, MainCanvas);
                TableManager.SetFullScreen();

                Diagnostics.Manager.Instance.Initialize();

                InitializeTableRegistrySettings();
                // This blocks the constructor until the service answers or 90 seconds pass.
                // OnLoaded reads the TableModel it sets to decide whether to run the camera check.
                QueryTableModel();

                ZALVINEX.QueryBuilder.OverwriteExchangeAddress(Registry.ZALVINEXServer);
                ZALVINEX.QueryFilter.Initialize();

                // Handlers for Loaded and Closing are attached last, so a failure earlier in the
                // constructor leaves them unattached.
                this.Loaded += OnLoaded;
                this.Closing += OnClose;
            }
            catch (Exception exc)
            {
                // Any failure in the constructor is logged and passed to the model's debug handler
                // instead of stopping the window.
                Logger.Log(LoggingEventType.Error, "Caught Exception", exc, System.Reflection.MethodBase.GetCurrentMethod());
                ActivityCenterModel.Instance.HandleExceptionInDebug(exc);
            }
        }

        private void OnLoaded(object sender, EventArgs args)
        {
            try
            {
                // Created first because AbortOverlayInstructions, OnApplicationExit and OnExit use
                // this dispatcher.
                m_communicationDispatcher = new CommunicationDispatcher.Dispatcher();

                // This value is computed but nothing later in the method reads it.
                bool bootRequest = System.Environment.CommandLine.EndsWith("-boot");

                SetCanvasBackground(ActivityCenter.Resources.ImageLibrary.Background);
                
                m_teacherMenu = new TeacherMenu();
                m_studentMenu = new StudentMenu();

                // Dialogs and controls must exist before the watcher and USB hooks below can start
                // a load that uses them.
                InitializeDialogs();
                InitializeControls();

                Display.SetBackgroundSize(1024, 768, false);

                // Watches the user's Personal folder. A created file goes to
                // Instance_OnDirWatcherFileCreated and then to the background worker set up below.
                LocalContent.Models.IOHandlerModel.Instance.SetupDirectoryWatcher(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), this.Dispatcher);
                LocalContent.Models.IOHandlerModel.Instance.OnDirWatcherFileCreated += Instance_OnDirWatcherFileCreated;
                m_fileAccessThread = new System.ComponentModel.BackgroundWorker();
                m_fileAccessThread.WorkerSupportsCancellation = true;
                m_fileAccessThread.DoWork += fileAccessThread_DoWork;
                m_fileAccessThread.RunWorkerCompleted += fileAccessThread_RunWorkerCompleted;

                // The USB camera check runs only on the model that QueryTableModel reported as
                // Table230i.
                if (ActivityCenterModel.Instance.TableModel == TableType.Table230i)
                {
                    CameraBusVerifier.Instance.mainCanvas = MainCanvas;
                    CameraBusVerifier.Instance.Dispatcher = this.Dispatcher;
                    CameraBusVerifier.Instance.CheckIfUSBCameraExists();
                }

                ApplicationLauncher.Force32Bit();
                // If a removable drive is already present, its file list is filled in now; later
                // drive changes arrive through the USB sync events.
                EnableUSBSync();

                ForceFocus();

                ActivityCenterController activityCenterController = ActivityCenterController.Instance;


                if (ActivityCenterModel.Instance.TableLocale == "es-MX") {
                    ActivityCenterModel.Instance.TableLocale = "es-ES";
                }
                // The view starts as StudentView, so no ViewChanged shows the student view at start.
                LoadActivityCenterContentAtStartup();
                ShowStudentMenu();
                PlayStartupSound();
                LanguageAndEulaController languageAndEulaController = new LanguageAndEulaController();
                languageAndEulaController.DoStartupTasks();
            }
            catch (Exception exc)
            {
                Logger.Log(LoggingEventType.Error, "Caught Exception", exc, System.Reflection.MethodBase.GetCurrentMethod());
                ActivityCenterModel.Instance.HandleExceptionInDebug(exc);
            }
          
        }

        /// <summary>
        /// Handles a change between student and teacher view. Student view hides the content dialog
        /// for reuse, shows the student menu and replays the content's instructions. Teacher view
        /// discards the dialog so it is rebuilt, then shows the teacher menu.
        /// </summary>
        private void OnViewChanged(object sender, DataEventArgs<ActivityCenterViewType> view)
        {
            UpdateBackground();

            if (view.Data == ActivityCenterViewType.StudentView)
            {
                HideContentDialog();
                ShowStudentMenu();
                // Instructions play only when there is text or an audio mode other than None.
                if (m_content.InstructionsText != "" || m_content.InstructionsAudioMode != AudioMode.None)
                {
                    TableManager.PlayInstruction(m_content.InstructionsText, m_content.InstructionsAudioMode, m_content.InstructionsAudioContent);
                }
            }
            else if (view.Data == ActivityCenterViewType.TeacherView)
            {
                ClearContentDialog();
                ShowTeacherMenu();
            }
        }

        /// <summary>
        /// Plays the startup sound if the shared resources folder has the file. A missing file or
        /// any error just gives silence.
        /// </summary>
        private void PlayStartupSound()
        {
            // play startup sound
            try
            {
                String filename = System.IO.Path.Combine(FileSystem.SharedResourcesDirectory, @"Resources\Sounds\Ascension-MasterStereo.wav");
                if (File.Exists(filename))
                {
                    // The MediaElement is never added to the visual tree; LoadedBehavior Play
                    // together with setting Source is what starts playback.
                    MediaElement me = new MediaElement();
                    ResourceHelper.RegisterSound(me);
                    me.LoadedBehavior = MediaState.Play;
                    me.Source = new Uri(filename);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// After a locale change the window re-applies flow direction, refreshes the language of
        /// both progress dialogs and redraws the background, which is mirrored for right-to-left.
        /// It then discards the content dialog so it is rebuilt with the new strings.
        /// </summary>
        private void OnLocaleChanged(object sender, DataEventArgs<string> e)
        {
            FlowDirection = ActivityCenterModel.Instance.IsTableLocaleRightToLeft ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;

            m_usbDialog.ResetLanguageSettings();
            m_networkDialog.ResetLanguageSettings();
            UpdateBackground();
            ClearContentDialog();
        }

        /// <summary>
        /// Runs when the launched activity exits. Sound stops at once, and any network load held
        /// back while the activity ran is queued on the window's dispatcher.
        /// </summary>
        private void OnApplicationExit(object sender, EventArgs e)
        {
            m_communicationDispatcher.StopAllSound();
            this.Dispatcher.BeginInvoke(new System.Windows.Forms.MethodInvoker(delegate() { TryNetworkSync(); }));
            
        }

        /// <summary>
        /// Turns off balloon tips, the touch keyboard UI and the shake gesture. The certificate
        /// revocation setting is checked once, tracked by a registry flag, and is changed only if
        /// it holds one specific value.
        /// </summary>
        private void InitializeWindowsRegistrySettings()
        {
            Registry.WindowsSettings.EnableBalloonTips = false; // don't want balloon tips
            Registry.WindowsSettings.EnableTouchUI = false; // don't need windows touch keyboard open
            Registry.WindowsSettings.EnableAeroShakeGesture = false;
            if (!mivaVel.Table.Utilities.Registry.HaveCheckedPublisherCertificateCRLCheck)
            {
                mivaVel.Table.Utilities.Registry.HaveCheckedPublisherCertificateCRLCheck = true;
                if (mivaVel.Table.Utilities.Registry.WindowsSettings.CheckPublisherCertificateRevocation == 146944)
                {
                    mivaVel.Table.Utilities.Registry.WindowsSettings.CheckPublisherCertificateRevocation = 146432;
                }
            }
        }

        /// <summary>
        /// Creates the content folder if it is missing, then points the file system paths at the
        /// content, shared resource and archive roots.
        /// </summary>
        private void InitializeTableRegistrySettings()
        {
            if (!Directory.Exists(FileSystem.ContentPath)) Directory.CreateDirectory(FileSystem.ContentPath);
            FileSystem.ContentDirectory = FileSystem.ContentPath;
            FileSystem.SharedResourcesDirectory = FileSystem.ResourceRootPath;
            FileSystem.ArchivesDirectory = FileSystem.ArchivesRootPath;

            // if -1, set total learners to 2
            if (Utilities.TotalLearners == -1)
            {
                Utilities.TotalLearners = 2;
            }
        }

        /// <summary>
        /// Wires both progress dialogs to their worker methods and messages and hides their close
        /// buttons. Only the network dialog returns to the student view when OK is pressed.
        /// </summary>
        private void InitializeDialogs()
        {
            DialogDomain.ShutdownDialog.Instance.CloseButtonClicked += ShutdownCancelled;
            DialogDomain.ShutdownDialog.Instance.OnCancelClicked += ShutdownCancelled;


            m_networkDialog.worker.DoWork += doSyncWorkerNetwork_DoWork;
            m_networkDialog.OkayClicked += OnContentLoadedDialogOkayClicked;
            m_networkDialog.workingMessage = StringLibrary.Opening;
            m_networkDialog.failedMessage = StringLibrary.OpenFailed;
            m_networkDialog.finishedMessage = StringLibrary.Opened;
            m_networkDialog.Dialog.HideCloseButtons();

            m_usbDialog.worker.DoWork += doSyncWorkerUSB_DoWork;
            m_usbDialog.workingMessage = StringLibrary.Opening;
            m_usbDialog.failedMessage = StringLibrary.OpenFailed;
            m_usbDialog.finishedMessage = StringLibrary.Opened;
            m_usbDialog.Dialog.HideCloseButtons();
        }

        /// <summary>
        /// Builds the corner buttons, the hidden teacher trigger and the touch effect layer on the
        /// main canvas, and rescales them on screens that are not of standard aspect.
        /// </summary>
        private void InitializeControls()
        {
            m_cornerPanel = new CornerDockPanel();
            m_cornerPanel.Width = MainCanvas.GetProbableWidth();
            m_cornerPanel.Height = MainCanvas.GetProbableHeight();

            m_shutdownButton = new CornerShutdownButton();
            // The shutdown button needs as many clicks as there are learners before ClickComplete
            // fires.
            m_shutdownButton.RequiredClicks = TableManager.TotalLearners;
            m_shutdownButton.ClickComplete += OnShutdownClick;
            m_cornerPanel.Children.Add(m_shutdownButton);

            m_teacherButton = new CornerTeacherButton();
            m_teacherButton.StartingDock = CornerDock.TopRightCorner;
            
            // The teacher button starts hidden; only the secret trigger gesture shows it while in
            // student view.
            m_teacherButton.Visibility = System.Windows.Visibility.Hidden;
            m_teacherButton.ClickComplete += OnTeacherButtonClick;
            m_cornerPanel.Children.Add(m_teacherButton);

            m_closeButton = new ActivityCenter.Controls.CornerCloseButton();
            m_closeButton.RequiredClicks = 1;
            m_closeButton.AutoClose = false;
            m_closeButton.ClickComplete += OnCloseButtonClickComplete;
            m_closeButton.StartingDock = CornerDock.TopLeftCorner;
            m_closeButton.DockState = CornerDockState.CornerDockClosed;
            m_closeButton.Visibility = System.Windows.Visibility.Hidden;
            m_cornerPanel.Children.Add(m_closeButton);

            m_teacherTrigger = new SecretTeacherButton();
            m_teacherTrigger.GestureCompleted += OnTeacherTriggerGestureComplete;
            m_teacherTrigger.GestureRelease += OnTeacherTriggerGestureRelease;

            MainCanvas.Children.Add(m_teacherTrigger);
            MainCanvas.Children.Add(m_cornerPanel);
            // add touch effect last so it displays over top of all controls
            MainCanvas.Children.Add(new TouchEffectCanvas());
            Panel.SetZIndex(TouchEffectCanvas.Instance, Int16.MaxValue - 1);

            if (Display.ScreenAspectRatio != Display.AspectRatio.Standard)
            {
                ApplyAspectRatioScale();
            }
        }

        /// <summary>
        /// Fits the 1024x768 design surface, the teacher trigger and the corner buttons to the real
        /// screen. Each uses a scale factor and a translation that centres it.
        /// </summary>
        public void ApplyAspectRatioScale()
        {
            double horizontalRescale = Display.GetHorizontalStretchRecovery(Display.GetScreenWidth(), 1024, Display.GetScreenHeight(), 768);
            double verticalRescale = Display.GetVerticalStretchRecovery(Display.GetScreenWidth(), 1024, Display.GetScreenHeight(), 768);

            // Worked example: a 1280-wide screen with a horizontal recovery of 0.8 gives
            // 0.8*1280/1024 = 1.0, so the surface keeps its width in screen pixels.
            double fudgeFactorX = (horizontalRescale * Display.GetScreenWidth()) / 1024;
            double fudgeFactorY = (verticalRescale * Display.GetScreenHeight()) / 768;


            ScaleTransform appSurfaceScaleTransform = new ScaleTransform();
            appSurfaceScaleTransform.ScaleX = fudgeFactorX;
            appSurfaceScaleTransform.ScaleY = fudgeFactorY;

            TranslateTransform appSurfaceTranslateTransform = new TranslateTransform();
            // With the same numbers and a surface 1024 wide: (1024 - 819.2) * 1280/1024 / 2 = 128,
            // so the surface is shifted 128 pixels to centre it.
            appSurfaceTranslateTransform.X = (1024 - (AppSurface.Width * horizontalRescale)) * Display.GetScreenWidth() / 1024 / 2;
            appSurfaceTranslateTransform.Y = (768 - (AppSurface.Height * verticalRescale)) * Display.GetScreenHeight() / 768 / 2;

            TransformGroup appTransformGroup = new TransformGroup();
            // The scale is added before the translation, so the translation is applied in screen
            // pixels after scaling.
            appTransformGroup.Children.Add(appSurfaceScaleTransform);
            appTransformGroup.Children.Add(appSurfaceTranslateTransform);

            AppSurface.RenderTransform = appTransformGroup;


            ScaleTransform triggerScaleTransform = new ScaleTransform();
            triggerScaleTransform.ScaleX = (horizontalRescale * Display.GetScreenWidth()) / 1024;
            triggerScaleTransform.ScaleY = (verticalRescale * Display.GetScreenHeight()) / 768;

            TranslateTransform triggerTranslateTransform = new TranslateTransform();
            triggerTranslateTransform.X = (1024 - (m_teacherTrigger.Width * horizontalRescale)) * Display.GetScreenWidth() / 1024 / 2;
            triggerTranslateTransform.Y = (768 - (m_teacherTrigger.Height * verticalRescale)) * Display.GetScreenHeight() / 768 / 2;

            TransformGroup triggerTransformGroup = new TransformGroup();
            triggerTransformGroup.Children.Add(triggerScaleTransform);
            triggerTransformGroup.Children.Add(triggerTranslateTransform);

            m_teacherTrigger.RenderTransform = triggerTransformGroup;

            // scale buttons
            m_closeButton.SetScaleTransform(fudgeFactorX, fudgeFactorY);
            m_shutdownButton.SetScaleTransform(fudgeFactorX, fudgeFactorY);
            m_teacherButton.SetScaleTransform(fudgeFactorX, fudgeFactorY);

            Canvas.SetLeft(AppSurface, 0);
            Canvas.SetTop(AppSurface, 0);
        }

        /// <summary>
        /// Asks the table service for the table model and retries every half second for up to 90
        /// seconds. The first successful call ends the loop, even if it gives None. If every call
        /// fails, TableModel is left as it was.
        /// </summary>
        public void QueryTableModel()
        {
            int runTime = 90;
            int startTime = Environment.TickCount / 1000;
            while (Environment.TickCount / 1000 - startTime < runTime)
            {
                try
                {
                    // get table model
                    using (TableWCFServiceClient client = new TableWCFServiceClient())
                    {
                        if (client.Is230iTable())
                        {
                            ActivityCenterModel.Instance.TableModel = TableType.Table230i;
                            Logger.Log(LoggingEventType.Information, "Table Model: " + ActivityCenterModel.Instance.TableModel, System.Reflection.MethodBase.GetCurrentMethod());
                            break;
                        }
                        else if (client.Is442iTable())
                        {
                            ActivityCenterModel.Instance.TableModel = TableType.Table442i;
                            Logger.Log(LoggingEventType.Information, "Table Model: " + ActivityCenterModel.Instance.TableModel, System.Reflection.MethodBase.GetCurrentMethod());
                            break;
                        }
                        else
                        {
                            ActivityCenterModel.Instance.TableModel = TableType.None;
                            Logger.Log(LoggingEventType.Information, "Table Model: " + ActivityCenterModel.Instance.TableModel, System.Reflection.MethodBase.GetCurrentMethod());
                            break;
                        }
                    }
                }
                catch (Exception exc)
                {
                    Logger.Log(LoggingEventType.Error, "Caught Exception", exc, System.Reflection.MethodBase.GetCurrentMethod());
                }
                Thread.Sleep(500);
            }
        }

        /// <summary>
        /// Marks every unhandled UI-thread exception as handled, so the application keeps running.
        /// Communication errors mean the table service is unreachable and show a message once; all
        /// other errors go to the model's debug handler.
        /// </summary>
        private void OnDispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            e.Handled = true;
            if (e.Exception is CommunicationException)
            {
                if (m_shownTableServiceError)
                {
                    return;
                }
                m_shownTableServiceError = true;

                MessageBox.Show("Table Service is not running. You must run Table Service before running Table Activities.", "Table Service not running");
            }
            else
            {
                ActivityCenterModel.Instance.HandleExceptionInDebug(e.Exception);
            }
        }

        /// <summary>
        /// Loads the file list from a removable drive already present at startup, then subscribes
        /// to later drive availability changes.
        /// </summary>
        private void EnableUSBSync()
        {
            string usbDrive = ActivityCenter.LocalContent.Models.IOHandlerModel.Instance.FindRemovableDrive();
            if (usbDrive != string.Empty)
            {
                LocalContent.Models.FileSearchModel.Instance.PopulateFileList(usbDrive);
            }

            LocalContent.Models.USBSyncModel.Instance.SyncAvailable += USBSyncAvailable;
            LocalContent.Models.USBSyncModel.Instance.SyncUnavailable += USBSyncUnavailable;
        }

        /// <summary>
        /// Gives the window keyboard focus and makes it a focus scope, then moves the mouse pointer
        /// off the screen.
        /// </summary>
        private void ForceFocus()
        {
            this.Focus();
            Keyboard.Focus(this);
            FocusManager.SetFocusedElement(this, this);
            FocusManager.SetIsFocusScope(this, true);

            Win32.MoveCursorOffScreen();
        }

        /// <summary>
        /// Releasing the trigger gesture hides the teacher button again, but only in student view.
        /// </summary>
        private void OnTeacherTriggerGestureRelease(object sender, EventArgs e)
        {
            if (ActivityCenterModel.Instance.ViewMode == ActivityCenterViewType.StudentView)
            {
                m_teacherButton.Visibility = System.Windows.Visibility.Hidden;
            }
        }

        /// <summary>
        /// Completing the trigger gesture shows the teacher button, but only in student view.
        /// </summary>
        private void OnTeacherTriggerGestureComplete(object sender, EventArgs e)
        {
            if (ActivityCenterModel.Instance.ViewMode == ActivityCenterViewType.StudentView)
            {
                m_teacherButton.Visibility = System.Windows.Visibility.Visible;
            }
        }

        /// <summary>
        /// Sets the canvas background to an image stretched to fill it, mirrored horizontally for
        /// right-to-left locales.
        /// </summary>
        public void SetCanvasBackground(Uri image)
        {
            try
            {
                // reset to default black.  if we fail to create the new image, we want default
                MainCanvas.Background = Brushes.Black;

                BitmapImage src = new BitmapImage();
                src.BeginInit();
                src.UriSource = image;
                // OnLoad reads the whole file during EndInit, and IgnoreImageCache makes a changed
                // file at the same URI load again rather than come from the cache.
                src.CacheOption = BitmapCacheOption.OnLoad;
                src.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
                src.EndInit();

                ImageSource bg = src;
                // flip left and right if in right to left mode
                if (ActivityCenterModel.Instance.IsTableLocaleRightToLeft)
                {
                    bg = new TransformedBitmap(src, new ScaleTransform(-1, 1));
                }

                ImageBrush imageBrush = new ImageBrush();
                imageBrush.Stretch = Stretch.Fill;
                imageBrush.ImageSource = bg;
                MainCanvas.Background = imageBrush;
            }
            catch (Exception exc)
            {
                Logger.Log(LoggingEventType.Error, "Caught Exception", exc, System.Reflection.MethodBase.GetCurrentMethod());
                ActivityCenterModel.Instance.HandleExceptionInDebug(exc);
            }
        }

        /// <summary>
        /// Toggles between views. Going to teacher view also makes the corner teacher button
        /// visible so it can be used to switch back.
        /// </summary>
        private void OnTeacherButtonClick(Object sender, EventArgs e)
        {
            if (ActivityCenterModel.Instance.ViewMode == ActivityCenterViewType.TeacherView)
            {
                ActivityCenterController.Instance.ShowStudentView();
            }
            else
            {
                ActivityCenterController.Instance.ShowTeacherView();
                m_teacherButton.Visibility = System.Windows.Visibility.Visible;
            }
        }

        /// <summary>
        /// Restores the last opened content at startup: it updates the now-open label, loads it
        /// through ContentLoader and, in student view, plays its instructions and sets its
        /// background.
        /// </summary>
        public void LoadActivityCenterContentAtStartup()
        {
            try
            {
                // At startup the now-open controls do not exist yet, so this call only looks up
                // the pack and writes its ID back to the registry if the pack is found.
                UpdateNowOpenLabel(Registry.LastOpenedContent);
                this.m_content = new ContentLoader();


                if (ActivityCenterModel.Instance.ViewMode == ActivityCenterViewType.StudentView)
                {
                    if (m_content.InstructionsText != "" || m_content.InstructionsAudioMode != AudioMode.None)
                    {
                        TableManager.PlayInstruction(m_content.InstructionsText, m_content.InstructionsAudioMode, m_content.InstructionsAudioContent);
                    }
                    UpdateBackground();
                }
            }
            catch (Exception exc)
            {
                Logger.Log(LoggingEventType.Error, "Caught Exception", exc, System.Reflection.MethodBase.GetCurrentMethod());
                ActivityCenterModel.Instance.HandleExceptionInDebug(exc);
            }
        }

        /// <summary>
        /// Deletes temporary downloaded content and images on exit. The thumbnail cache folder is
        /// also emptied unless the registry asks to keep it.
        /// </summary>
        private void CleanupDownloads()
        {
            string[] downloadFiles = Directory.GetFiles(Path.GetTempPath(), "*.tableContent") as string[];
            DeleteFiles(downloadFiles);

            downloadFiles = Directory.GetFiles(Path.GetTempPath(), "download*.png") as string[];
            DeleteFiles(downloadFiles);

            if (!Registry.KeepZALVINEXThumbnailCache && Directory.Exists(ZALVINEX.UI.Item.ZALVINEXThumbnailCacheFolder))
            {
                downloadFiles = Directory.GetFiles(ZALVINEX.UI.Item.ZALVINEXThumbnailCacheFolder, "*.*") as string[];
                DeleteFiles(downloadFiles);
            }
        }

        /// <summary>
        /// Deletes each file and ignores any failure, so one locked file does not stop the rest.
        /// </summary>
        private void DeleteFiles(string[] files)
        {
            foreach (string f in files)
            {
                try
                {
                    File.Delete(f);
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// While the worker is still waiting on a previous file, a new creation notice is ignored.
        /// </summary>
        private void Instance_OnDirWatcherFileCreated(object sender, DataEventArgs<string> e)
        {
            if (!m_fileAccessThread.IsBusy)
            {
                m_fileAccessThread.RunWorkerAsync(e.Data);
            }
        }

        /// <summary>
        /// Treats the file as locked if an exclusive read-write open throws an IOException. This
        /// includes a file that is missing, because FileNotFoundException derives from IOException.
        /// </summary>
        private bool IsFileLocked(FileInfo file)
        {
            FileStream stream = null;

            try
            {
                // FileShare.None makes the open fail while any other handle, such as a writer
                // still copying, is open.
                stream = file.Open(FileMode.Open, FileAccess.ReadWrite, FileShare.None);
            }
            catch (IOException exc)
            {
                Logger.Log(LoggingEventType.Error, "Caught Exception", exc, System.Reflection.MethodBase.GetCurrentMethod());
                // file is unavailable because it is:
                // still being written to
                // or being processed by another thread
                // or does not exist (has already been processed)
                return true;
            }
            finally
            {
                if (stream != null)
                    stream.Close();
            }

            // file is not locked
            return false;
        }

        /// <summary>
        /// Runs on the worker thread and polls every 100 ms until the file can be opened
        /// exclusively or no longer exists. The path is returned either way, or null if an
        /// exception escapes.
        /// </summary>
        private void fileAccessThread_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                string newFile = e.Argument.ToString();
                FileInfo file = new FileInfo(newFile);
                while (File.Exists(newFile) && IsFileLocked(file))
                {
                    Thread.Sleep(100);
                }

                e.Result = newFile;
            }
            catch (Exception exc)
            {
                Logger.Log(LoggingEventType.Error, "Caught Exception", exc, System.Reflection.MethodBase.GetCurrentMethod());
                e.Result = null;
            }
        }

        /// <summary>
        /// Runs back on the UI thread. A content or application file that still exists becomes the
        /// pending network load, which starts at once unless a load is busy or an activity is
        /// running.
        /// </summary>
        private void fileAccessThread_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error == null && !e.Cancelled && e.Result != null)
            {
                string newFile = e.Result.ToString();
                if (File.Exists(newFile))
                {
                    if (FileSystem.IsTableContentFile(newFile) || FileSystem.IsTableApplicationFile(newFile))
                    {
                        m_networkSyncFile = newFile;
                    }
                }

                //Only start our hook event if there isn't a sync process going already
                if(m_networkSyncFile != string.Empty && !IsSyncProcessBusy() && !ActivityCenterModel.Instance.Activity.IsRunning)
                {
                    DoNetworkSync();
                }
            }
        }

        private void OnCloseButtonClickComplete(object sender, EventArgs e)
        {
            ActivityCenterController.Instance.CloseActivityCenter();
        }

        /// <summary>
        /// When the application becomes active again, a pending network load that was held back is
        /// started.
        /// </summary>
        private void OnActivated(object sender, EventArgs e)
        {
            //Only start our hook event if there isn't a sync process going already
            if (m_networkSyncFile != string.Empty && !IsSyncProcessBusy() && !ActivityCenterModel.Instance.Activity.IsRunning)
            {
                DoNetworkSync();
            }
        }

        private void OnShutdownClick(Object sender, EventArgs e)
        {
            // Reset the shutdown button in case the user clicks cancel.  
            // Avoids accidental shutdowns.
            m_shutdownButton.Reset();
            ActivityCenterController.Instance.StartShutdown(false);
        }

        /// <summary>
        /// Closing is always cancelled here; the controller's CloseActivityCenter decides how the
        /// window really closes.
        /// </summary>
        private void OnClose(object sender, CancelEventArgs args)
        {
            args.Cancel = true;
            ActivityCenterController.Instance.CloseActivityCenter();
        }

        /// <summary>
        /// Runs on application exit: deletes temporary downloads, calls SPU.KillSPU, stops the
        /// query filter from retrying and shuts down the communication dispatcher if OnLoaded
        /// created it.
        /// </summary>
        private void OnExit(object sender, ExitEventArgs e)
        {
            Logger.Log("AppSwitcher::OnExit");
            Logger.Log("    CleanupDownloads");
            CleanupDownloads();

            Logger.Log("    Utilities.SPU.KillSPU");
            SPU.KillSPU();
            Logger.Log("    QueryFilter.KeepTrying = false");
            ZALVINEX.QueryFilter.KeepTrying = false;
            Logger.Log("    QueryFilter.StopTrying");
            ActivityCenter.ZALVINEX.QueryFilter.StopTrying();
            Logger.Log("    Close TTS Service");
            if (null != m_communicationDispatcher)
            {
                m_communicationDispatcher.Shutdown();
            }

            Logger.Log("    Done!");
        }

        /// <summary>
        /// Starts a pending network load if neither dialog is busy. It is queued from
        /// OnApplicationExit, after the activity has exited.
        /// </summary>
        private void TryNetworkSync()
        {
            Logger.Log("AppSwitcher::TryNetworkSync");
            if (m_networkSyncFile != string.Empty && !IsSyncProcessBusy())
            {
                DoNetworkSync();
            }
            Logger.Log("    Done!");
        }

        /// <summary>
        /// Uses the loaded content's background in student view when one is set, and the default
        /// background image otherwise.
        /// </summary>
        private void UpdateBackground()
        {
            if (ActivityCenterModel.Instance.ViewMode == ActivityCenterViewType.StudentView && m_content != null && m_content.Background != "")
            {
                SetCanvasBackground(new Uri(m_content.Background));
            }
            else
            {
                SetCanvasBackground(ActivityCenter.Resources.ImageLibrary.Background);
            }
        }

        /// <summary>
        /// Handles cancel or close on the shutdown dialog. It dismisses the dialog if shown and
        /// starts StopShutdown on another thread through BeginInvoke, so the UI thread does not
        /// wait for it.
        /// </summary>
        private void ShutdownCancelled(object sender, RoutedEventArgs e)
        {
            ApplicationLauncher.Force32Bit();
            // dismiss the dialog if it is present
            if (DialogDomain.ShutdownDialog.Instance.IsActive)
            {
                DialogDomain.ShutdownDialog.Instance.Dismiss();
            }

            // unsuspend thread
            Action taskRunner = mivaVel.Table.Utilities.Table.StopShutdown;
            taskRunner.BeginInvoke(null, null);
        }

        /// <summary>
        /// When a USB drive becomes available the window switches to teacher view. If the drive's
        /// root folder has the setup program, that program is run hidden with -c and waited for,
        /// and exit code 1 brings up the software update dialog.
        /// </summary>
        private void USBSyncAvailable(object sender, EventArgs e)
        {
            ActivityCenterController.Instance.ShowTeacherView();

            if (File.Exists(LocalContent.Models.USBSyncModel.Instance.USBDriveFolder + "SmartTableSetup.exe"))
            {
                ProcessStartInfo startInfo = new ProcessStartInfo(LocalContent.Models.USBSyncModel.Instance.USBDriveFolder + "SmartTableSetup.exe");
                startInfo.CreateNoWindow = true;
                startInfo.UseShellExecute = false;
                startInfo.RedirectStandardOutput = true;
                startInfo.Arguments = "-c";

                Process process = Process.Start(startInfo);
                // WaitForExit holds this handler on the calling thread until the setup check
                // finishes.
                process.WaitForExit();
                if (process != null)
                {
                    if (process.ExitCode == 1)
                    {
                        ActivityCenter.DialogUI.SoftwareUpdateDialog updateDialog = ActivityCenter.DialogUI.SoftwareUpdateDialog.Instance;
                        if (!updateDialog.IsActive)
                        {
                            updateDialog.SoftwareUpdate += OnSoftwareUpdateAvailable;
                            updateDialog.Show(MainCanvas);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Suspends the activity, starts the setup program from the USB drive unless a process with
        /// the updater's name is already running, then shuts the application down.
        /// </summary>
        private void OnSoftwareUpdateAvailable(object sender, EventArgs e)
        {
            ActivityCenterController.Instance.SuspendActivity();
            Process[] processes = Process.GetProcessesByName("SMARTTableSetup"); //Find the updater
            if (processes.Length == 0) //If the updater isn't already running
            {
                Process.Start(LocalContent.Models.USBSyncModel.Instance.USBDriveFolder + "SmartTableSetup.exe"); //Start the updater
            }
            Application.Current.Shutdown();
        }

        private void USBSyncUnavailable(object sender, EventArgs e)
        {
            ActivityCenterController.Instance.ShowStudentView();
        }

        /// <summary>
        /// True while either progress dialog is running a load. Every path that starts a load
        /// checks it, so two loads never run together.
        /// </summary>
        private bool IsSyncProcessBusy()
        {
            return m_networkDialog.IsBusy || m_usbDialog.IsBusy;
        }

        /// <summary>
        /// Loads the item selected on the USB tab. Nothing happens if a load is busy, another tab
        /// is selected or nothing is selected. A file that is not table content and was synced
        /// before asks for confirmation first; cancel or close returns to the content dialog.
        /// </summary>
        public void OpenUSBTabCurrentItem(bool restoreCurrentContent = false)
        {
            try
            {
                if (!IsSyncProcessBusy())
                {
                    // find the correct file
                    string file = string.Empty;

                    TabItem tabItem = m_contentTabControl.SelectedItem as TabItem;
                    if (ReferenceEquals(tabItem, m_USBTabItem))
                    {
                        LocalContent.UI.USBResultItem selectedItem = m_USBTabItem.CurrentSelection as LocalContent.UI.USBResultItem;
                        if (selectedItem != null)
                        {
                            file = selectedItem.FileName;
                        }
                    }

                    if (file != string.Empty)
                    {
                        List<string> filesToSync = new List<string>();
                        filesToSync.Add(file);

                        //If this file has been synchronized before
                        if (!FileSystem.IsTableContentFile(file)
                            && LocalContent.Models.ContentSyncModel.IsPreviouslySyncedFile(filesToSync))
                        {
                            ActivityCenter.DialogDomain.SimpleOKCancelDialogFactory cancelDialog =
                                new ActivityCenter.DialogDomain.SimpleOKCancelDialogFactory();

                            string fileName = Path.GetFileNameWithoutExtension(file);
                            string dialogText = StringLibrary.SyncConfirmOverwrite;
                            // [br] becomes a blank line and [name] the file name without its
                            // extension, so "Math.zip" appears as "Math".
                            dialogText = dialogText.Replace("[br]", "\n\n"); //replace all the \n, if there is one, with \n\n,
                            //for view purposes. Don't want a one liner
                            //replace the text [name] with the toolkit name to delete.
                            dialogText = dialogText.Replace("[name]", fileName);
                            cancelDialog.Text = dialogText;
                            cancelDialog.OkayClicked +=
                                delegate(object senderObj, RoutedEventArgs routedEvent)
                                {
                                    // The load starts only after OK. The list and the restore flag
                                    // are captured by this delegate from the enclosing call.
                                    m_usbDialog.Start(MainCanvas, new USBWorkerArgs(filesToSync, restoreCurrentContent));
                                };
                            cancelDialog.CancelledClicked +=
                                delegate(object senderObj, RoutedEventArgs routedEvent)
                                {
                                    ShowContentDialog();
                                };
                            cancelDialog.CloseClicked += delegate(object senderObj, RoutedEventArgs routedEvent)
                                {
                                    ShowContentDialog();
                                };
                            ActivityCenterController.Instance.ShowDialog(cancelDialog.Dialog);

                        }
                        else
                        {
                            // get file size
                            long fileSize = new FileInfo(filesToSync[0]).Length;

                            // The file size is used to pace the progress display before the load
                            // starts.
                            m_usbDialog.SetProgressSpeed(fileSize);

                            m_usbDialog.Start(MainCanvas, new USBWorkerArgs(filesToSync, restoreCurrentContent));
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                Logger.Log(LoggingEventType.Error, "Caught Exception", exc, System.Reflection.MethodBase.GetCurrentMethod());
                ActivityCenter.DialogDomain.DialogFactory.Alert(StringLibrary.OpenFailed + "\n" + exc.Message);
            }
        }

        /// <summary>
        /// Switches to teacher view and starts the network progress dialog with the pending path,
        /// unless a load is already running. A failure to start shows an alert with the error text.
        /// </summary>
        public void DoNetworkSync()
        {
            try
            {
                // dont' do the sync when we're already doing one
                if (!IsSyncProcessBusy())
                {
                    ActivityCenterController.Instance.ShowTeacherView();
                    m_networkDialog.Start(MainCanvas, m_networkSyncFile);
                }
            }
            catch (Exception exc)
            {
                Logger.Log(LoggingEventType.Error, "Caught Exception", exc, System.Reflection.MethodBase.GetCurrentMethod());
                ActivityCenter.DialogDomain.DialogFactory.Alert(StringLibrary.OpenFailed + "\n" + exc.Message);
            }
        }

        private void OnContentLoadedDialogOkayClicked(object sender, RoutedEventArgs e)
        {
            ActivityCenterController.Instance.ShowStudentView();
        }

        /// <summary>
        /// Runs on the network dialog's worker thread and loads the pending file. It refreshes the
        /// CM tab on the UI thread if that tab exists, then clears the pending path. On failure the
        /// path stays set and the result is false.
        /// </summary>
        private void doSyncWorkerNetwork_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                // do the loading
                List<string> filesToSync = new List<string>();
                filesToSync.Add(m_networkSyncFile);

                e.Result = LocalContent.Models.USBSyncModel.Instance.LoadFilesFromSynchroneyes(filesToSync, Dispatcher);

                // refresh CM thumbnails if we are already on the CM tab
                if (m_CMTabItem != null)
                {
                    Utilities.SafeInvoke(new Action(delegate() { m_CMTabItem.RefreshResults(); }));
                }

                m_networkSyncFile = string.Empty;
            }
            catch (Exception exc)
            {
                Logger.Log(LoggingEventType.Error, "Caught Exception", exc, System.Reflection.MethodBase.GetCurrentMethod());
                ActivityCenterModel.Instance.HandleExceptionInDebug(exc);

                e.Result = false;
            }
        }

        /// <summary>
        /// Runs on the USB dialog's worker thread and loads the chosen files. If asked, it restores
        /// the content that was open before, then re-runs the USB tab search on the UI thread. Any
        /// failure makes the result false.
        /// </summary>
        private void doSyncWorkerUSB_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                USBWorkerArgs arg = e.Argument as USBWorkerArgs;
                // Captured before loading, so the restore below uses the content that was open
                // when the load began.
                Guid currentContent = Registry.LastOpenedContent;

                // do the loading
                e.Result = LocalContent.Models.USBSyncModel.Instance.LoadFilesFromUSB(arg.Files, Dispatcher);

                // if user copied while previewing the change, do a restore.
                if (arg.RestoreCurrentContent)
                {
                    LocalContent.Models.ContentDatabaseManager.GetContentDatabase().RetrieveContentPack(currentContent, FileSystem.ContentDirectory);
                }

                Utilities.SafeInvoke(new Action(delegate() { m_USBTabItem.DoSearch(); }));
            }
            catch (Exception exc)
            {
                Logger.Log(LoggingEventType.Error, "Caught Exception", exc, System.Reflection.MethodBase.GetCurrentMethod());
                ActivityCenterModel.Instance.HandleExceptionInDebug(exc);

                e.Result = false;
            }
        }

        /// <summary>
        /// Carries the file list and the restore flag through the BackgroundWorker argument; both
        /// are set only in the constructor.
        /// </summary>
        private class USBWorkerArgs
        {
            public List<string> Files { get; private set; }
            public bool RestoreCurrentContent { get; private set; }

            public USBWorkerArgs(List<string> files, bool restoreCurrentContent)
            {
                Files = files;
                RestoreCurrentContent = restoreCurrentContent;
            }
        }

        /// <summary>
        /// Dismisses the dialog but keeps the instance and its controls for the next
        /// ShowContentDialog.
        /// </summary>
        private void HideContentDialog()
        {
            if (null != m_contentDialog)
            {
                m_contentDialog.Dismiss();
            }
        }

        /// <summary>
        /// Drops the dialog and its panels so the next ShowContentDialog rebuilds them. The shared
        /// Clipboard is removed from the old grid first so the new grid can take it, since a WPF
        /// element can have only one parent panel.
        /// </summary>
        private void ClearContentDialog()
        {
            m_contentTabControl = null;
            m_nowOpenPanel = null;
            m_contentPanel = null;
            if (null != m_contentGrid) m_contentGrid.Children.Remove(LocalContent.UI.Clipboard.Instance);
            m_contentDialog = null;
        }

        /// <summary>
        /// Shows the content browser dialog, building it on first use or after ClearContentDialog.
        /// The clipboard is cleared each time the dialog goes back onto the canvas.
        /// </summary>
        public void ShowContentDialog()
        {
            // A rotated dialog angle is reset to zero, and the flag lets the visibility handler
            // re-enable force rotation afterwards.
            if (ActivityCenter.DialogUI.DialogBase.angle != 0)
            {
                ActivityCenter.DialogUI.DialogBase.angle = 0;
                m_wasForceRotated = true;
            }

            if (null == m_contentDialog)
            {
                m_contentDialog = DialogDomain.DialogFactory.CreateSimpleDialog();
                m_contentDialog.HideRotateButtons();

                double screenEdgeGap = 15;
                double dialogWidth = 1024 - screenEdgeGap;
                // Standard screens give 1009 by 753. On widescreen the width is 768*16/9 - 15,
                // about 1350.3, so the dialog fills the wider design surface.
                double dialogHeight = 768 - screenEdgeGap; // decrease so that drop shadow is visible

                if (Display.ScreenAspectRatio == Display.AspectRatio.Widescreen)
                {
                    dialogWidth = 768 * (16.0 / 9.0) - screenEdgeGap;
                    dialogHeight = 768 - screenEdgeGap; // decrease so that drop shadow is visible
                }

                m_contentDialog.DialogWidth = dialogWidth;
                m_contentDialog.DialogHeight = dialogHeight;

                m_contentDialog.ContentWidth = m_contentDialog.Contents.Width;
                // The content height is the dialog height less another 15, the top margin of the
                // contents and the button strip; for example 753 - 15 = 738 before those two are
                // taken off.
                m_contentDialog.ContentHeight = (dialogHeight - screenEdgeGap) - m_contentDialog.Contents.Margin.Top - m_contentDialog.ButtonStrip.Height;

                CreateContentPanel();

                m_contentDialog.Contents.Children.Add(m_contentPanel);

                m_contentDialog.IsVisibleChanged += OnContentDialogVisibilityChanged;
                // The now-open panel sits over the tab header row, so its label is pushed right
                // past the three tab headers plus 80 pixels, and the name gets whatever width is
                // left, less 15.
                m_contentGrid.LayoutUpdated += delegate(object content, EventArgs args)
                {
                    if (m_nowOpenPanel != null)
                    {
                        double width = (m_CMTabItem.Header as StackPanel).ActualWidth + (m_USBTabItem.Header as StackPanel).ActualWidth + (m_ZALVINEXTabItem.Header as StackPanel).ActualWidth;
                        width += 80;
                        m_nowOpenLabel.Margin = new Thickness(width, 5, 5, 5);
                        m_nowOpenImage.Height = m_nowOpenPanel.ActualHeight - 8;
                        m_nowOpenName.MaxWidth = m_contentGrid.ActualWidth - (width + m_nowOpenLabel.ActualWidth + m_nowOpenImage.ActualWidth + 15);
                    }
                };
            }

            UpdateClipboardVisibility();

            // A dialog that already has a parent is on the canvas, so it is not shown a second
            // time.
            if (null == m_contentDialog.Parent)
            {
                LocalContent.UI.Clipboard.Instance.Clear();
                m_contentDialog.Show(MainCanvas);
            }
        }

        /// <summary>
        /// Builds the grid once: a 48-pixel header row, two equal rows and four equal columns. The
        /// tabs span rows 0 to 2 and columns 0 to 2, the now-open panel spans row 0, and the
        /// Clipboard fills rows 1 and 2 of column 3.
        /// </summary>
        private void CreateContentPanel()
        {
            CreateContentTabControl();
            CreateNowOpenPanel();

            if (null == m_contentPanel)
            {
                m_contentGrid = new Grid();
                RowDefinition headerRow = new RowDefinition();
                headerRow.Height = new GridLength(48, GridUnitType.Pixel);
                RowDefinition blankRow = new RowDefinition();
                RowDefinition tabRow = new RowDefinition();
                m_contentGrid.RowDefinitions.Add(headerRow);
                m_contentGrid.RowDefinitions.Add(blankRow);
                m_contentGrid.RowDefinitions.Add(tabRow);

                ColumnDefinition colOne = new ColumnDefinition();
                ColumnDefinition colTwo = new ColumnDefinition();
                ColumnDefinition colThree = new ColumnDefinition();
                ColumnDefinition colFour = new ColumnDefinition();
                m_contentGrid.ColumnDefinitions.Add(colOne);
                m_contentGrid.ColumnDefinitions.Add(colTwo);
                m_contentGrid.ColumnDefinitions.Add(colThree);
                m_contentGrid.ColumnDefinitions.Add(colFour);

                Grid.SetRow(m_contentTabControl, 0);
                Grid.SetRowSpan(m_contentTabControl, 3);
                Grid.SetColumn(m_contentTabControl, 0);
                Grid.SetColumnSpan(m_contentTabControl, 3);

                Grid.SetRow(m_nowOpenPanel, 0);
                Grid.SetColumn(m_nowOpenPanel, 0);
                Grid.SetColumnSpan(m_nowOpenPanel, 4);

                Grid.SetRow(LocalContent.UI.Clipboard.Instance, 1);
                Grid.SetRowSpan(LocalContent.UI.Clipboard.Instance, 2);
                Grid.SetColumn(LocalContent.UI.Clipboard.Instance, 3);

                m_contentGrid.Children.Add(m_contentTabControl);
                m_contentGrid.Children.Add(m_nowOpenPanel);
                m_contentGrid.Children.Add(LocalContent.UI.Clipboard.Instance);

                m_contentPanel = new DockPanel();
                m_contentPanel.Height = m_contentDialog.ContentHeight;
                m_contentPanel.LastChildFill = true;
                m_contentPanel.Children.Add(m_contentGrid);

                DockPanel.SetDock(m_contentGrid, Dock.Top);
            }
        }

        /// <summary>
        /// Builds the horizontal "now open" strip (label, thumbnail, name) once and fills it from
        /// the last opened content.
        /// </summary>
        private void CreateNowOpenPanel()
        {
            if (null == m_nowOpenPanel)
            {
                m_nowOpenLabel = new TextBlock();
                m_nowOpenLabel.FontSize = 18;
                m_nowOpenLabel.Foreground = Brushes.White;
                m_nowOpenLabel.TextAlignment = TextAlignment.Center;
                m_nowOpenLabel.TextWrapping = TextWrapping.Wrap;
                m_nowOpenLabel.TextTrimming = TextTrimming.CharacterEllipsis;
                m_nowOpenLabel.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                m_nowOpenLabel.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                m_nowOpenLabel.Margin = new Thickness(5);
                m_nowOpenLabel.TextWrapping = TextWrapping.NoWrap;

                m_nowOpenName = new TextBlock();
                m_nowOpenName.FontSize = 18;
                m_nowOpenName.Foreground = Brushes.White;
                m_nowOpenName.TextAlignment = TextAlignment.Center;
                m_nowOpenName.TextWrapping = TextWrapping.Wrap;
                m_nowOpenName.TextTrimming = TextTrimming.CharacterEllipsis;
                m_nowOpenName.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                m_nowOpenName.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                m_nowOpenName.Margin = new Thickness(5);
                m_nowOpenName.TextWrapping = TextWrapping.NoWrap;
                // The name is always laid out left to right, whatever the window's flow direction.
                m_nowOpenName.FlowDirection = FlowDirection.LeftToRight;

                m_nowOpenImage = new Image();
                m_nowOpenImage.Height = 18;

                System.Windows.Media.Imaging.BitmapImage bitmap = ActivityCenter.Resources.ImageLibrary.ContentIcons.Activity16x9.ToBitmapImage();
                m_nowOpenImage.Source = bitmap;

                m_nowOpenPanel = new StackPanel();
                m_nowOpenPanel.Orientation = Orientation.Horizontal;
                m_nowOpenPanel.HorizontalAlignment = HorizontalAlignment.Left;
                m_nowOpenPanel.Children.Add(m_nowOpenLabel);
                m_nowOpenPanel.Children.Add(m_nowOpenImage);
                m_nowOpenPanel.Children.Add(m_nowOpenName);
                m_nowOpenPanel.Margin = new Thickness(25, 0, 0, 0);

                UpdateNowOpenLabel(Registry.LastOpenedContent);
            }
        }

        /// <summary>
        /// Builds the tab control once, with the CM, USB and ZALVINEX tabs in that order. Changing
        /// tab starts the CM tab's first search only when needed, logs the tab and updates the
        /// clipboard layout.
        /// </summary>
        private void CreateContentTabControl()
        {
            if (null == m_contentTabControl)
            {
                m_contentTabControl = new TabControl();
                m_contentTabControl.Padding = new Thickness(0);
                m_contentTabControl.BorderThickness = new Thickness(0);

                CreateCMTab();
                CreateUSBTab();
                CreateZALVINEXTab();

                m_contentTabControl.Items.Add(m_CMTabItem);
                m_contentTabControl.Items.Add(m_USBTabItem);
                m_contentTabControl.Items.Add(m_ZALVINEXTabItem);

                m_contentTabControl.SelectionChanged += delegate(object sender, SelectionChangedEventArgs e)
                {
                    // find out if this is a search tab change
                    TabItem selectedTab = m_contentTabControl.SelectedItem as TabItem;

                    if (ReferenceEquals(selectedTab, m_CMTabItem))
                    {
                        m_CMTabItem.DoInitialSearchIfNecessary();
                    }

                    if (ReferenceEquals(selectedTab, m_CMTabItem))
                    {
                        Logger.Log("Switched to CM Tab");
                    }

                    if (ReferenceEquals(selectedTab, m_USBTabItem))
                    {
                        Logger.Log("Switched to USB Tab");
                    }

                    if (ReferenceEquals(selectedTab, m_ZALVINEXTabItem))
                    {
                        Logger.Log("Switched to ZALVINEX Tab");
                    }
                    
                    UpdateClipboardVisibility();
                };
            }
        }

        private void CreateUSBTab()
        {
            m_USBTabItem = new LocalContent.UI.USBKeyContentTab();
            TouchInputManager.AddTouchContactDownHandler(m_USBTabItem, OnContentTabTouch);
        }

        /// <summary>
        /// A new CM tab is made on each rebuild, but the content database events are subscribed
        /// only the first time, while no tab exists yet, so they are not attached twice.
        /// </summary>
        private void CreateCMTab()
        {
            bool firstTime = (m_CMTabItem == null);
            m_CMTabItem = new LocalContent.UI.CMContentTab();
            TouchInputManager.AddTouchContactDownHandler(m_CMTabItem, OnContentTabTouch);

            if (firstTime)
            {
                LocalContent.Models.ContentDatabaseManager.TableContentWithEvents toolkits = LocalContent.Models.ContentDatabaseManager.GetContentDatabase() as LocalContent.Models.ContentDatabaseManager.TableContentWithEvents;
                toolkits.OnActivityOpened += OnActivityOpened;
                toolkits.OnActivityRenamed += OnActivityRenamed;
            }

            UpdateNowOpenLabel(Registry.LastOpenedContent);
        }

        /// <summary>
        /// A rename updates the label only when it concerns the content that is currently open.
        /// </summary>
        private void OnActivityRenamed(object sender, LocalContent.Models.ContentDatabaseManager.TableContentWithEvents.TableItemInfo e)
        {
            if (e.ID == Registry.LastOpenedContent) UpdateNowOpenLabel(e.ID);
        }

        /// <summary>
        /// The database event may arrive off the UI thread, so the work is marshalled through
        /// SafeInvoke. It reloads the content and, in student view, shows the student menu and that
        /// content's background.
        /// </summary>
        private void OnActivityOpened(object sender, LocalContent.Models.ContentDatabaseManager.TableContentWithEvents.TableItemInfo e)
        {
            Utilities.SafeInvoke(new Action(() =>
            {
                UpdateNowOpenLabel(e.ID);
                m_content = new ContentLoader();
                if (ActivityCenterModel.Instance.ViewMode == ActivityCenterViewType.StudentView)
                {
                    ShowStudentMenu();
                    if (m_content != null && m_content.Background != "")
                    {
                        SetCanvasBackground(new System.Uri(m_content.Background));
                    }
                }
            }
            ));

        }

        /// <summary>
        /// Looks up the content pack for the ID. When found, its title is shown and its ID is saved
        /// as the last opened content. The label and thumbnail change only after CreateNowOpenPanel
        /// has run.
        /// </summary>
        public void UpdateNowOpenLabel(Guid id)
		{
            ContentPackData ae = LocalContent.Models.ContentDatabaseManager.GetContentDatabase().GetContentPackData(id);
			string str = string.Empty;
            if (ae != null)
            {
                str = ae.Title;
                Registry.LastOpenedContent = ae.ID; // update last open item
            }

            if (m_nowOpenName != null)
            {
                m_nowOpenLabel.Text = String.Format(StringLibrary.NowOpen, "");
                m_nowOpenName.Text = str;
                // A missing pack leaves ae null and the constructor throws, so both that case and
                // an unreadable thumbnail fall back to the default activity icon.
                try
                {
                    Bitmap thumbnailBitmap = new Bitmap(ae.Thumbnail);
                    BitmapSource thumbnailSource = thumbnailBitmap.BuildBitmapSource();
                    System.Windows.Int32Rect rect = Utilities.GetCropRectForIncorrectToolkitThumbnailAlpha(thumbnailSource);
                    m_nowOpenImage.Source = new System.Windows.Media.Imaging.CroppedBitmap(thumbnailSource, rect);
                }
                catch (Exception)
                {
                    m_nowOpenImage.Source = ActivityCenter.Resources.ImageLibrary.ContentIcons.Activity16x9.ToBitmapImage();
                }
            }
        }

        private void CreateZALVINEXTab()
        {
            m_ZALVINEXTabItem = new ZALVINEX.UI.ZALVINEXTab();
            TouchInputManager.AddTouchContactDownHandler(m_ZALVINEXTabItem, OnContentTabTouch);
            // The ZALVINEX tab is cleared when the window unloads; each new tab adds its own
            // handler.
            Unloaded += m_ZALVINEXTabItem.Clear;
        }

        /// <summary>
        /// A touch on a tab header selects that tab.
        /// </summary>
        private void OnContentTabTouch(object sender, TouchContactEventArgs e)
        {
            TabItem tabItem = (sender as TabItem);
            tabItem.IsSelected = true;
        }

        /// <summary>
        /// Re-enables force rotation if ShowContentDialog turned it off. Hiding the dialog ends the
        /// on-screen keyboard and disposes the content database, and showing it opens the database
        /// again.
        /// </summary>
        private void OnContentDialogVisibilityChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (m_wasForceRotated)
            {
                ActivityCenter.DialogUI.DialogBase.IsForceRotateEnabled = true;
                m_wasForceRotated = false;
            }

            if (!(bool)e.NewValue)
            {
                OnScreenKeyboard.Instance.EndProcess();
            }

            // show or hide app content browser database based on the visiblity of the app content dialog
            if ((bool)e.NewValue)
            {
                LocalContent.Models.ContentDatabaseManager.GetContentDatabase();
            }
            else
            {
                LocalContent.Models.ContentDatabaseManager.DisposeContentDatabase();
            }
        }

        /// <summary>
        /// The CM and USB tabs show the Clipboard in column 3. The ZALVINEX tab collapses it and
        /// lets the tabs use all four columns.
        /// </summary>
        private void UpdateClipboardVisibility()
        {
            if (null != m_contentTabControl)
            {
                TabItem selectedTab = m_contentTabControl.SelectedItem as TabItem;
                if (selectedTab == m_USBTabItem || selectedTab == m_CMTabItem)
                {
                    LocalContent.UI.Clipboard.Instance.Visibility = Visibility.Visible;
                    Grid.SetColumnSpan(m_contentTabControl, 3);
                }
                else if (selectedTab == m_ZALVINEXTabItem)
                {
                    LocalContent.UI.Clipboard.Instance.Visibility = Visibility.Collapsed;
                    Grid.SetColumnSpan(m_contentTabControl, 4);
                }
            }
        }

        /// <summary>
        /// Requires OnLoaded to have created the menu first; the menu is shown on AppSurface.
        /// </summary>
        public void ShowStudentMenu()
        {
            m_studentMenu.Show(this.AppSurface);
        }

        public void ShowTeacherMenu()
        {
            m_teacherMenu.Show(AppSurface);
        }

        /// <summary>
        /// Hides compliments and stops all sound through the communication dispatcher that OnLoaded
        /// created.
        /// </summary>
        public void AbortOverlayInstructions()
        {
            m_communicationDispatcher.HideCompliments();
            m_communicationDispatcher.StopAllSound();
        }
    }
}
