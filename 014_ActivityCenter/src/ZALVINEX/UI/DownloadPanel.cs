/*
 * Shows a download button, a progress bar and a cancel image for one downloadable item, and
 * switches among them through the State property. The grid holds a horizontal row of button,
 * message and icon, with the progress bar and cancel image added directly to the grid on top of
 * it. The constructor adopts any download or queue entry that DownloadManager already has for the
 * same URL. Otherwise it picks a starting state, and for table applications it also checks whether
 * the app is installed. A click either raises OnOpenActivity or starts a download that runs or is
 * queued, and progress arrives through ProgressUpdate. A content-deleted event from the shared
 * database resets the panel to Download.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using System.Reflection;
using System.IO;

using mivaVel.Input;
using mivaVel.Resources;
using mivaVel.Extensions;
using mivaVel.Controls;
using mivaVel.Table;
using mivaVel.Table.Utilities;
using mivaVel.Web;

using ActivityCenter.LocalContent.Models;
using ActivityCenter.Controls;

using CM.TableData;

namespace ActivityCenter.ZALVINEX.UI
{
    /// <summary>
    /// Button Class to Display a "Download/Cancel Button" and a ProgressBar
    /// </summary>
    public class DownloadPanel : Grid
    {
        /// <summary>
        /// Minimum width and left/right padding of the button; MARGIN is subtracted from the
        /// panel's width when sizing the progress bar.
        /// </summary>
        private const int BUTTON_MIN_WIDTH = 25;
        private const int BUTTON_PADDING = 10;
        private const int MARGIN = 40;

        /// <summary>
        /// Font size and uniform margin of the italic red message text.
        /// </summary>
        private const double MESSAGE_FONT_SIZE = 12;
        private const double MESSAGE_MARGIN = 3;

        /// <summary>
        /// The always-present button used for downloading or opening
        /// </summary>
        private TouchButton m_Button;

        /// <summary>
        /// Current state of the download button
        /// </summary>
        private ItemState m_State;

        /// <summary>
        /// The progress bar showing download progress
        /// </summary>
        private ProgressBar m_Progress;

        /// <summary>
        /// The cancel button (thex X)
        /// </summary>
        private Image m_Cancel;

        /// <summary>
        /// Red italic text shown in place of the button; only the InvalidLink state makes it
        /// visible.
        /// </summary>
        private TextBlock m_Message;

        /// <summary>
        /// A 24x24 image beside the button; only the Failed state shows it, loaded with the error
        /// image.
        /// </summary>
        private Image m_Icon;

        /// <summary>
        /// Holds the button, message and icon in that order; the progress bar and cancel image are
        /// added to the grid itself, so they share its cell and overlay this row.
        /// </summary>
        private StackPanel m_ButtonAndMessage;

        /// <summary>
        /// The Active download
        /// </summary>
        private ActivityDownload m_CurrentDownload;

        /// <summary>
        /// Sync Event Args
        /// </summary>
        public class SyncActivityEventArgs : EventArgs
        {
            private string mSourceFile;

            private string mTargetName;

            /// <summary>
            /// Built by ProgressUpdate from the finished download's OutputFilename and
            /// OriginalName.
            /// </summary>
            public SyncActivityEventArgs(string sourceFile, string targetName)
            {
                mSourceFile = sourceFile;
                mTargetName = targetName;
            }

            /// <summary>
            /// File Downloaded to Temp
            /// </summary>
            public string SourceFile
            {
                get { return mSourceFile; }
            }

            /// <summary>
            /// Moving from Temp to Activities
            /// </summary>
            public string TargetName
            {
                get { return mTargetName; }
            }
        }

        /// <summary>
        /// OnFinishedDownload is raised from ProgressUpdate when a download reports it finished;
        /// OnOpenActivity is raised when the button is clicked in the Open state.
        /// </summary>
        public event EventHandler<SyncActivityEventArgs> OnFinishedDownload;
        public event EventHandler OnOpenActivity;

        /// <summary>
        /// The state of the download button
        /// </summary>
        public ItemState State
        {
            get { return m_State; }
            set
            {
                // Each case sets only the parts it lists, and anything a case does not touch keeps
                // its earlier setting; for example, Queued leaves the progress bar and cancel
                // image as they were.
                switch (value)
                {
                    case ItemState.Download:
                        m_Button.Visibility = Visibility.Visible;
                        m_Button.IsEnabled = true;
                        m_Button.Content = StringLibrary.Download;
                        m_Button.HorizontalAlignment = HorizontalAlignment.Left;
                        m_Progress.Visibility = Visibility.Collapsed;
                        m_Message.Visibility = Visibility.Collapsed;
                        m_Icon.Visibility = Visibility.Collapsed;
                        m_Cancel.Visibility = Visibility.Hidden;
                        break;

                    case ItemState.Downloading:
                        m_Button.Visibility = Visibility.Collapsed;
                        m_Message.Visibility = Visibility.Collapsed;
                        m_Icon.Visibility = Visibility.Collapsed;
                        m_Progress.Visibility = Visibility.Visible;
                        break;

                    case ItemState.Open:
                        m_Button.Visibility = Visibility.Visible;
                        m_Button.IsEnabled = true;
                        m_Button.Content = StringLibrary.Open;
                        m_Message.Visibility = Visibility.Collapsed;
                        m_Icon.Visibility = Visibility.Collapsed;
                        m_Progress.Visibility = Visibility.Collapsed;
                        m_Button.HorizontalAlignment = HorizontalAlignment.Left;
                        m_Cancel.Visibility = Visibility.Hidden;
                        break;

                    case ItemState.Queued:
                        // PlaceInQueue is given m_CurrentDownload, so Queued is set only after
                        // that field is assigned; place 2 appends " (2)" to the disabled button's
                        // text.
                        int place = DownloadManager.Instance.PlaceInQueue(m_CurrentDownload);
                        m_Button.Visibility = Visibility.Visible;
                        m_Button.Content = StringLibrary.NoMoreDownloads + " (" + place + ")";
                        m_Button.IsEnabled = false;
                        m_Message.Visibility = Visibility.Collapsed;
                        m_Icon.Visibility = Visibility.Collapsed;
                        m_Button.HorizontalAlignment = HorizontalAlignment.Stretch;
                        break;

                    case ItemState.Failed:
                        m_Button.Visibility = Visibility.Visible;
                        m_Button.IsEnabled = true;
                        m_Button.Content = StringLibrary.Retry;
                        m_Button.HorizontalAlignment = HorizontalAlignment.Left;
                        m_Message.Visibility = Visibility.Collapsed;
                        m_Icon.Visibility = Visibility.Visible;
                        m_Icon.Source = ActivityCenter.Resources.ImageLibrary.ZALVINEXButtons.ZALVINEX_Error.ToBitmapImage();
                        m_Progress.Visibility = Visibility.Collapsed;
                        m_Cancel.Visibility = Visibility.Collapsed;
                        break;

                    case ItemState.Installed:
                        m_Button.Visibility = Visibility.Visible;
                        m_Button.IsEnabled = false;
                        m_Button.Content = StringLibrary.Installed;
                        m_Button.HorizontalAlignment = HorizontalAlignment.Left;
                        m_Progress.Visibility = Visibility.Collapsed;
                        m_Message.Visibility = Visibility.Collapsed;
                        m_Icon.Visibility = Visibility.Collapsed;
                        m_Cancel.Visibility = Visibility.Hidden;
                        break;

                    case ItemState.InvalidLink:
                        m_Button.Visibility = Visibility.Collapsed;
                        m_Message.Visibility = Visibility.Visible;
                        m_Message.Text = StringLibrary.InvalidLink;
                        m_Icon.Visibility = Visibility.Collapsed;
                        m_Progress.Visibility = Visibility.Collapsed;
                        m_Cancel.Visibility = Visibility.Collapsed;
                        break;
                }

                // A value that matches no case is still stored, with the controls left unchanged.
                m_State = value;
            }
        }

        /// <summary>
        /// The Type
        /// </summary>
        public ItemBase.Type Type { get; private set; }

        /// <summary>
        /// The String to download
        /// </summary>
        private string URL { get; set; }

        /// <summary>
        /// For AC App
        /// </summary>
        public Guid AssociatedContentId { get; set; }

        /// <summary>
        /// For AC App
        /// </summary>
        private Guid ZalvinexGuid { get; set; }

        /// <summary>
        /// Creates a DownloadPanel
        /// </summary>
        /// <param name="type">The type of item</param>
        /// <param name="url">The URL to download</param>
        /// <param name="zalvinexGuid">UI Use Only</param>
        public DownloadPanel(ItemBase.Type type, string url, Guid zalvinexGuid)
        {
            // Set first because DetermineApplicationState, called later in this constructor, looks
            // the app up by this GUID.
            ZalvinexGuid = zalvinexGuid;
            this.SizeChanged += ZALVINEXButton_SizeChanged; //This is a panel
            m_ButtonAndMessage = new StackPanel();
            m_ButtonAndMessage.Orientation = Orientation.Horizontal;
            Children.Add(m_ButtonAndMessage);

            // Button
            m_Button = new TouchButton();
            // Assigned before the state logic below, which branches on the table application type.
            Type = type;
            m_Button.Click += DownloadButtonClicked;
            m_Button.Visibility = Visibility.Visible;
            m_Button.Padding = new Thickness(BUTTON_PADDING, 0.0, BUTTON_PADDING, 0.0);
            m_Button.MinWidth = BUTTON_MIN_WIDTH;
            m_Button.HorizontalAlignment = HorizontalAlignment.Left;
            m_ButtonAndMessage.Children.Add(m_Button);

            // Message
            m_Message = new TextBlock();
            m_Message.FontStyle = FontStyles.Italic;
            m_Message.FontSize = MESSAGE_FONT_SIZE;
            m_Message.TextWrapping = TextWrapping.Wrap;
            m_Message.TextAlignment = TextAlignment.Center;
            m_Message.Foreground = Brushes.Red;
            m_Message.Margin = new Thickness(MESSAGE_MARGIN);
            m_ButtonAndMessage.Children.Add(m_Message);

            // Icon
            m_Icon = new Image();
            m_Icon.Visibility = Visibility.Collapsed;
            m_Icon.Margin = new Thickness(4, 0, 0, 0);
            m_Icon.Width = 24;
            m_Icon.Height = 24;
            m_ButtonAndMessage.Children.Add(m_Icon);

            // Progress Bar
            m_Progress = new ProgressBar();
            m_Progress.Maximum = 100;
            m_Progress.Minimum = 0;
            m_Progress.Value = 0;
            m_Progress.Visibility = Visibility.Collapsed;
            m_Progress.HorizontalAlignment = HorizontalAlignment.Left;
            m_Progress.VerticalAlignment = VerticalAlignment.Center;
            Children.Add(m_Progress);

            // Cancel Button
            m_Cancel = new Image();
            BitmapImage img = new BitmapImage(ActivityCenter.Resources.ImageLibrary.ZALVINEXButtons.Cancel);
            m_Cancel.Source = img;
            // The cancel image reacts to touch-down through TouchInputManager, since an Image has
            // no Click event.
            TouchInputManager.AddTouchContactDownHandler(m_Cancel, CancelButton_Click);
            m_Cancel.Visibility = Visibility.Collapsed; // Don't show it until we're downloading
            m_Cancel.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
            Children.Add(m_Cancel);

            URL = url;

            // Used for its OnActivityDeleted event and for content lookups by GUID.
            var engine = ContentDatabaseManager.GetContentDatabase() as ContentDatabaseManager.TableContentWithEvents;

            //  If Current Download Exists
            ActivityDownload find;
            bool queued;
            // A panel rebuilt for a URL that already has a download picks it up again: completed
            // goes to Open, queued to Queued, and running to Downloading with the progress copied
            // over.
            if (DownloadManager.Instance.TryFind(url, out find, out queued))
            {
                m_CurrentDownload = find;
                m_CurrentDownload.SyncButton(this);
                if (m_CurrentDownload.IsCompleted)
                {
                    State = ItemState.Open;
                }
                else if (queued)
                {
                    State = ItemState.Queued;
                }
                else
                {
                    State = ItemState.Downloading;
                    m_Progress.Value = m_CurrentDownload.DownloadedPercent;
                }
            }
            else
            {
                // Download is the default; for table applications DetermineApplicationState may
                // change it to Installed or InvalidLink.
                State = ItemState.Download; // default
                if (Type == ItemBase.Type.TableApplication)
                {
                    DetermineApplicationState(engine);
                }
            }

            // This check runs last and overrides any state set above, even one adopted from an
            // existing download; for applications, URL may already have been rewritten by
            // FixupBrokenAppUrl.
            if (!IsURLOK(URL))
            {
                State = ItemState.InvalidLink;
            }

            // Subscribes to a shared database object, which holds a reference to this panel until
            // the panel is unloaded; the handler is restored when the panel loads again.
            engine.OnActivityDeleted += OnCMActivityDeleted;
            this.Loaded += (s, args) =>
            {
                // Removing before adding keeps exactly one subscription, even on the first load,
                // which follows the constructor's own subscription.
                engine.OnActivityDeleted -= OnCMActivityDeleted;
                engine.OnActivityDeleted += OnCMActivityDeleted;
                // A delete made while the panel was unloaded was not heard, so it is caught up here.
                if (AssociatedContentId != Guid.Empty && engine.GetContentPackData(AssociatedContentId) == null)
                {
                    State = ItemState.Download;
                }
            };
            this.Unloaded += (s, args) => engine.OnActivityDeleted -= OnCMActivityDeleted;
        }

        /// <summary>
        /// Resets to Download and then checks, in order: an empty file name after fixing the URL
        /// gives InvalidLink; an app found by ZalvinexGuid with no attached content gives
        /// Installed; attached content still present in the database gives Installed; missing
        /// content or no app leaves Download.
        /// </summary>
        private void DetermineApplicationState(ContentDatabaseManager.TableContentWithEvents engine)
        {
            State = ItemState.Download;

            // The rewritten URL is stored back, so IsURLOK and any later download use it rather
            // than the one passed in.
            URL = TableApplicationManager.Instance.FixupBrokenAppUrl(URL);

            // A URL ending in "/" yields an empty name here and is treated as an invalid link.
            string urlname = Path.GetFileNameWithoutExtension(URL);
            if (urlname == "")
            {
                State = ItemState.InvalidLink;
                return;
            }

            TableApplication app = TableApplicationManager.Instance.FindApp(ZalvinexGuid);
            if (app != null)
            {
                Guid guid = app.InstallData.AttachedContent;
                if (guid != Guid.Empty)
                {
                    ContentPackData found = engine.GetContentPackData(guid);
                    if (found != null)
                    {
                        State = ItemState.Installed;
                        return;
                    }
                }
                else
                {
                    State = ItemState.Installed;
                }
            }
        }

        /// <summary>
        /// Only a delete whose ID equals a nonempty AssociatedContentId resets the panel, and the
        /// state change is passed as an action to Utilities.SafeInvoke rather than set directly.
        /// </summary>
        private void OnCMActivityDeleted(object sender, ContentDatabaseManager.TableContentWithEvents.TableItemInfo e)
        {
            Action action = null;
            if (AssociatedContentId != Guid.Empty && e.ID == AssociatedContentId)
            {
                action = () =>
                    {
                        State = ItemState.Download;
                    };
                Utilities.SafeInvoke(action);
            }
        }

        /// <summary>
        /// A URL passes only when it is nonempty and FileSystem recognises it as either a table
        /// application file or a table content file.
        /// </summary>
        private bool IsURLOK(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                return false;
            }

            if (!FileSystem.IsTableApplicationFile(url) && !FileSystem.IsTableContentFile(url))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Shows the cancel button if this is in a downloading state
        /// </summary>
        public void ShowCancelButton()
        {
            // The cancel image appears only while a download is running or waiting in the queue;
            // in other states this call does nothing.
            if (State == ItemState.Downloading || State == ItemState.Queued)
            {
                m_Cancel.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Hides the cancel button no matter what
        /// </summary>
        public void HideCancelButton()
        {
            m_Cancel.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// updates the DownloadPanel to the current progress
        /// </summary>
        /// <param name="args">Progress Args</param>
        public void ProgressUpdate(DownloadHandler.ProgressEventArgs args)
        {
            // An error clears the current download and shows Failed, whose button reads Retry. A
            // finish raises OnFinishedDownload and then clears the download without changing
            // State. Any other update only moves the bar.
            if (args.IsError)
            {
                m_CurrentDownload = null;
                State = ItemState.Failed;
            }
            else if (args.IsFinished)
            {
                if (OnFinishedDownload != null)
                {
                    // m_CurrentDownload must still be set when the finish arrives, because its
                    // file names are read here before the field is cleared.
                    OnFinishedDownload(this, new SyncActivityEventArgs(m_CurrentDownload.OutputFilename, m_CurrentDownload.OriginalName));
                }
                m_CurrentDownload = null;
            }
            else
            {
                // The percentage goes straight into the bar, whose range is 0 to 100.
                m_Progress.Value = args.DownloadedPercent;
            }
        }

        private void ZALVINEXButton_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // For a 300-wide panel the bar is 260 wide; a 30-wide panel gives 0 instead of a
            // negative width, which WPF rejects. The bar's height is half the panel's.
            m_Progress.Width = Math.Max(e.NewSize.Width - MARGIN, 0);
            m_Progress.Height = e.NewSize.Height / 2;
        }

        /// <summary>
        /// This will cancel a download, but it only cancels the client side update
        /// </summary>
        private void CancelButton_Click(object sender, TouchContactEventArgs e)
        {
            // The bar resets even with no current download. Otherwise the download is cancelled,
            // removed from the manager under this panel's URL, DequeueNext is called on the
            // manager, and the panel returns to Download.
            m_Progress.Value = 0.0;
            if (m_CurrentDownload != null)
            {
                m_CurrentDownload.Cancel();
                DownloadManager.Instance.RemoveDownload(URL, m_CurrentDownload);
                DownloadManager.Instance.DequeueNext();
                m_CurrentDownload = null;
                State = ItemState.Download;
            }
        }

        /// <summary>
        /// Register for the Download or Open button clicks
        /// </summary>
        public void RegisterZALVINEXButtonClick(RoutedEventHandler touchDown)
        {
            // Added handlers run alongside DownloadButtonClicked on every click, whatever the
            // state.
            m_Button.Click += touchDown;
        }

        /// <summary>
        /// Open raises OnOpenActivity; every other clickable state, such as Download or Failed,
        /// starts a new download.
        /// </summary>
        private void DownloadButtonClicked(object sender, RoutedEventArgs e)
        {
            // Open Case
            if (State == ItemState.Open)
            {
                StartOpen();
            }
            else
            {
                StartDownload();
            }
        }

        private void StartDownload()
        {
            #region Obtain DownloadNeeded Guid
            // Handle Applications as a special case
            if (Type == ItemBase.Type.TableApplication)
            {
                // If the app is found and InstallContent succeeds, the content is installed
                // directly and no download is made. The returned GUID becomes AssociatedContentId,
                // so a later delete of that content resets the panel through OnCMActivityDeleted.
                TableApplication app = TableApplicationManager.Instance.FindApp(ZalvinexGuid);
                Guid installedGuid = Guid.Empty;
                if (app != null && app.InstallContent(out installedGuid))
                {
                    AssociatedContentId = installedGuid;
                    State = ItemState.Installed;
                    return;
                }
            }
            #endregion

            #region Setup the new download
            // Delay and cancel timeout come from the registry settings, and the file goes to the
            // system temp folder; SyncButton ties the download to this panel before it starts or
            // is queued.
            m_CurrentDownload = new ActivityDownload();

            m_CurrentDownload.MaxDownloadDelay = Registry.Download.MaxDelay;
            m_CurrentDownload.CancelTimeout = Registry.Download.CancelTimeout;

            m_CurrentDownload.URL = URL;
            m_CurrentDownload.TargetPath = Path.GetTempPath();

            m_CurrentDownload.SyncButton(this);
            #endregion

            #region Start the new download

            // With no free slot in the manager, the download is queued and the panel shows Queued
            // with its place.
            if (DownloadManager.Instance.CanAddDownload)
            {
                LaunchDownload();
            }
            else
            {
                DownloadManager.Instance.AddQueued(m_CurrentDownload);
                State = ItemState.Queued;
            }
            #endregion
        }

        private void LaunchDownload()
        {
            try
            {
                // Go runs before AddDownload, so if Go throws, the download is never registered
                // and the state stays as it was; the error is shown in a message box and logged.
                m_CurrentDownload.Go();
                DownloadManager.Instance.AddDownload(m_CurrentDownload.URL, m_CurrentDownload);
                State = ItemState.Downloading;
            }
            catch (Exception ex)
            {
                MessageBox.Show(StringLibrary.ZALVINEXGeneralError, StringLibrary.DownloadFailed);
                CuttingEdge.Logging.Logger.Log(CuttingEdge.Logging.LoggingEventType.Error, "Caught Exception", ex, MethodBase.GetCurrentMethod());
            }
        }

        /// <summary>
        /// Start an application
        /// </summary>
        private void StartOpen()
        {
            if (OnOpenActivity != null)
            {
                OnOpenActivity(this, new EventArgs());
            }
        }

        /// <summary>
        /// This is used by the Associated Content App to wrap the private method
        /// </summary>
        internal void Cancel()
        {
            // Passes nulls, which CancelButton_Click never reads.
            CancelButton_Click(null, null);
        }
    }
}
