/*
 * Turns one exchange search result into a list item with a type label, a thumbnail and a
 * DownloadPanel that follows the item's install state. The constructor looks up an installed
 * content pack by the result's ZalvinexGuid, so a non-empty CMID starts the panel in Open.
 * Thumbnails come from a temp-folder cache keyed by that guid, or are queued on the shared
 * ThumbnailDownloader and moved into the cache when done. When the panel finishes a download,
 * content files are imported into the content database on a background worker, and application
 * files are installed through TableApplicationManager; panel state then shows the outcome.
 */
using System;
using System.Collections.Generic;

using ActivityCenter.Controls;
using mivaVel.Table.Utilities;
using CM;
using ActivityCenter.LocalContent.Models;
using System.IO;
using System.Windows;
using mivaVel.Controls;

namespace ActivityCenter.ZALVINEX.UI
{
    public class Item : ItemBase
    {
        /// <summary>
        /// Guid.Empty means no installed content pack; set by the constructor and by a successful
        /// content import (from a worker thread), and reset by ClearCMID.
        /// </summary>
        public Guid CMID { get; private set; }

        public event EventHandler<DownloadPanel.SyncActivityEventArgs> SyncActivity;

        #region Contructor

        private const double TYPE_ROW_HEIGHT = 16;
        private string m_PreviewLocation = "";
        /// <summary>
        /// Its ZalvinexGuid keys the thumbnail cache file, the database lookup, the application
        /// lookup and RepresentsTheSame.
        /// </summary>
        private ResultItem m_ZALVINEXData;

        /// <summary>
        /// data.mediaTypes must hold at least one element: index 0 is read in the base call, here
        /// and again in AddZALVINEXButton.
        /// </summary>
        public Item(ResultItem data)
            : base(new UI.ItemView(), TypeFromMediaType(data.mediaTypes[0]), data.title, data.fileName)
        {
            
            m_ZALVINEXData = data;

            // Placeholder shown until DownloadThumbnail finds a cached file or the download
            // completes.
            ThumbnailSource = kDefaultActivityPackIcon;
            // A non-empty ID means the pack is already installed, and AddZALVINEXButton marks the
            // panel Open.
            this.CMID = RetrieveCMID(m_ZALVINEXData.ZalvinexGuid);

            // Adjust some visuals that are inconsistant between ZALVINEX data and the item
            UI.ItemView view = m_view as UI.ItemView;
            view.TypeRow.Height = new GridLength(TYPE_ROW_HEIGHT);

            view.TitleTextBlock.TextWrapping = System.Windows.TextWrapping.NoWrap;

            #region Translate ZALVINEX type into an SDK type
            UI.Item.Type type = TypeFromMediaType(data.mediaTypes[0]);
            view.TypeTextBlock.Text = TypeNameFromType(type);
            #endregion
            // May set ThumbnailSource at once when the cache file already exists; otherwise the
            // result arrives later through DownloadFinished.
            DownloadThumbnail();

            AddZALVINEXButton();

            // Unhooked nowhere in this class; the handler only runs when a thumbnail URL was
            // queued.
            Unloaded += Item_Unloaded;
        }

        /// <summary>
        /// Drops this item's URL from the shared downloader so an unloaded item leaves no queued
        /// request behind.
        /// </summary>
        void Item_Unloaded(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(ThumbnailURL))
            {
                ThumbnailDownloader.Instance.Remove(this.ThumbnailURL);
            }
        }

        /// <summary>
        /// Returns Guid.Empty when no content pack matches the item's ZalvinexGuid.
        /// </summary>
        private Guid RetrieveCMID(Guid zalvinexGuid)
        {

            Guid CMID = Guid.Empty;
            CM.ITableContent table = ContentDatabaseManager.GetContentDatabase();

            CM.TableData.ContentPackData contentPack = table.GetContentPackByZalvinexGuid(this.m_ZALVINEXData.ZalvinexGuid);

            if (contentPack != null)
            {
                CMID = contentPack.ID;
            }

            return CMID;
        }

        #endregion
        /// <summary>
        /// Shared by every Item, so two results with the same guid use one cached file.
        /// </summary>
        public static string ZALVINEXThumbnailCacheFolder
        {
            get
            {
                return Path.Combine(Path.GetTempPath(), "ZalvinexThumbnailCache");
            }
        }

        /// <summary>
        /// For a guid 1b4e28ba-2fa1-11d2-883f-0016d3cca427 this gives
        /// &lt;temp&gt;\ZalvinexThumbnailCache\Thumbnail-1b4e28ba-2fa1-11d2-883f-0016d3cca427.png.
        /// </summary>
        private string BuildThumbnailFilename()
        {
            String folder = ZALVINEXThumbnailCacheFolder;
            String filename = string.Format("Thumbnail-{0}.png", this.m_ZALVINEXData.ZalvinexGuid.ToString());
            folder = Path.Combine(folder, filename);
            return folder;
        }

        /// <summary>
        /// Special icons go straight to the base; any other value is a real picture, so the frame
        /// and backdrop are made visible before it is loaded.
        /// </summary>
        public override string ThumbnailSource
        {
            set
            {
                if (IsSpecialIcon(value))
                {
                    base.ThumbnailSource = value;
                    return;
                }

                // ZALVINEX thumbnails have a white bg, and
                // have sharp edges, so we display the frame
                // and the black backdrop for them.
                m_view.ThumbnailFrame.Visibility = Visibility.Visible;
                m_view.ThumbnailBackdrop.Visibility = Visibility.Visible;

                m_thumbnailFilename = string.Empty;

                LoadThumbnail(value, true);
            }
        }

        private string ThumbnailURL { get; set; }

        #region Async Thumbnail Download


        private void DownloadThumbnail()
        {
            string thumbFilename = BuildThumbnailFilename();

            // see if we already have a thumbnail
            if (File.Exists(thumbFilename))
            {
                ThumbnailSource = thumbFilename;
                m_PreviewLocation = thumbFilename;
            }
            else
            {
                string preview = "";

                // The first preview of the smallest size present is used: small, then medium, then
                // large.
                if(m_ZALVINEXData.smallImagePreviews != null && m_ZALVINEXData.smallImagePreviews.Length > 0)
                {
                    preview = this.m_ZALVINEXData.smallImagePreviews[0].downloadLocation;
                }
                else if(m_ZALVINEXData.mediumImagePreviews != null && m_ZALVINEXData.mediumImagePreviews.Length > 0)
                {
                    preview = this.m_ZALVINEXData.mediumImagePreviews[0].downloadLocation;
                }
                else if(m_ZALVINEXData.largeImagePreviews != null && m_ZALVINEXData.largeImagePreviews.Length > 0)
                {
                    preview = this.m_ZALVINEXData.largeImagePreviews[0].downloadLocation;
                }

                // With no preview at all, ThumbnailURL stays null, so Item_Unloaded and
                // BoostThumbnailDownload do nothing.
                if (preview != "")
                {
                    ThumbnailURL = preview;
                    ThumbnailDownloader.Instance.AddRequest(preview, DownloadFinished);
                }
            }

        }

        /// <summary>
        /// Callback from ThumbnailDownloader with the path of the downloaded file.
        /// </summary>
        private void DownloadFinished(string location)
        {
            string thumbFilename = BuildThumbnailFilename();

            // If an item with the same guid already filled the cache, the new download is left at
            // location and the cached file is shown instead.
            if (!File.Exists(thumbFilename))
            {
                File.Move(location, thumbFilename);
            }

            ThumbnailSource = thumbFilename;
            m_PreviewLocation = thumbFilename;
        }
        #endregion

        #region Download Panel
        private void AddZALVINEXButton()
        {
            UI.Item.Type type = TypeFromMediaType(m_ZALVINEXData.mediaTypes[0]);
            string downloadLocation = m_ZALVINEXData.downloadLocation;
            if (downloadLocation != null)
            {
                // Decodes escape sequences, so "%20" becomes a space; a null location becomes an
                // empty string.
                downloadLocation = Uri.UnescapeDataString(downloadLocation);
            }
            else
            {
                downloadLocation = "";
            }

            // Create the download panel
            DownloadPanel panel = new DownloadPanel(type, downloadLocation, m_ZALVINEXData.ZalvinexGuid);
            panel.RegisterZALVINEXButtonClick(OnDownloadPanelTouchDown);
            panel.OnFinishedDownload += new EventHandler<DownloadPanel.SyncActivityEventArgs>(OnFinishedDownload);
            panel.OnOpenActivity += new EventHandler(OnOpenActivity);
            
            // Update it with the CMID
            if (this.CMID != Guid.Empty)
            {
                // Uses the CMID set earlier in the constructor.
                panel.State = ItemState.Open;
            }

            if (this.m_view is UI.ItemView)
            {
                UI.ItemView view = this.m_view as UI.ItemView;
                view.SetButtonPanel(panel);
            }

            // IsSelected, ClearCMID and OnFinishedDownload all use this field, so they depend on
            // the constructor having run this method.
            m_DownloadPanel = panel;
        }

        /// <summary>
        /// Copies the installed pack (by CMID) into the content directory, then alerts if the sync
        /// model reports applications the pack needs but lacks.
        /// </summary>
        void OnOpenActivity(object sender, EventArgs e)
        {
            ITableContent parentTable = ContentDatabaseManager.GetContentDatabase();
            parentTable.RetrieveContentPack(this.CMID, FileSystem.ContentDirectory);
            ContentSyncModel contentSync = new ContentSyncModel();
            string missingApplicationsMessage = contentSync.GetMissingApplicationsMessage(FileSystem.ContentDirectory);
            if (!String.IsNullOrEmpty(missingApplicationsMessage))
            {
                ActivityCenter.DialogDomain.DialogFactory.Alert(missingApplicationsMessage);
            }
        }

        private DownloadPanel m_DownloadPanel;


        /// <summary>
        /// The content-file and application-file checks are separate, so whichever test matches the
        /// result's file name decides which install path runs.
        /// </summary>
        void OnFinishedDownload(object sender, DownloadPanel.SyncActivityEventArgs e)
        {
            if (FileSystem.IsTableContentFile(m_ZALVINEXData.fileName))
            {
                System.ComponentModel.BackgroundWorker installThread = new System.ComponentModel.BackgroundWorker();
                installThread.DoWork += new System.ComponentModel.DoWorkEventHandler((object o, System.ComponentModel.DoWorkEventArgs workArgs) =>
                {
                    string fileName = m_ZALVINEXData.fileName;

                    // Without a file name the last path segment of downloadLocation is used:
                    // ".../packs/Maths.xyz" gives "Maths.xyz", then "Maths" once the extension is
                    // removed.
                    if (string.IsNullOrEmpty(fileName))
                    {
                        int last = m_ZALVINEXData.downloadLocation.LastIndexOf('/');

                        if (last != -1)
                        {
                            fileName = m_ZALVINEXData.downloadLocation.Substring(last + 1);
                        }
                    }

                    fileName = Path.GetFileNameWithoutExtension(fileName);

                    ITableContent parentTable = ContentDatabaseManager.GetContentDatabase();
                    // CMID is written on the worker thread; panel state is changed through
                    // SafeInvoke in both outcomes.
                    CMID = parentTable.AddTableContentFile(e.SourceFile, m_ZALVINEXData.ZalvinexGuid, this.ThumbnailSource, parentTable.RootFolderId, fileName);
                    if (CMID != Guid.Empty)
                    {
                        parentTable.RenameContentPack(CMID, m_ZALVINEXData.title);
                        Utilities.SafeInvoke(() => { m_DownloadPanel.State = ItemState.Open; });
                    }
                    else
                    {
                        Utilities.SafeInvoke(() => { m_DownloadPanel.State = ItemState.Failed; });
                    }

                });
                installThread.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler((object o, System.ComponentModel.RunWorkerCompletedEventArgs workArgs) =>
                {
                    // An exception thrown in DoWork lands here and also marks the panel Failed.
                    if (workArgs.Error != null)
                    {
                        Utilities.SafeInvoke(() => { m_DownloadPanel.State = ItemState.Failed; });
                    }
                    // Each download builds its own worker, disposed after it completes.
                    installThread.Dispose();
                });
                installThread.RunWorkerAsync();

            }

            if (FileSystem.IsTableApplicationFile(m_ZALVINEXData.fileName))
            {
                // We need to create a copy of the TableApplication's table
                // decleration with the correct name, since the ZALVINEX file
                // is missing some information:
                string declarationPath = System.IO.Path.GetDirectoryName(e.SourceFile) + "\\" + System.IO.Path.GetFileName(m_ZALVINEXData.fileName);
                // File.Delete does not throw for a missing file, so a first install copies cleanly
                // and a later one replaces the old copy.
                System.IO.File.Delete(declarationPath);
                System.IO.File.Copy(e.SourceFile, declarationPath);

                // Add the application to this table
                TableApplication app = TableApplicationManager.Instance.FindApp(m_ZALVINEXData.ZalvinexGuid);

                Guid associatedContentId = Guid.Empty;

                // This declaration is already on the table, so just associate it with this activity.
                if (app != null)
                {
                    // An application already known for this guid takes the declaration as new
                    // content; the id it reports is stored on the panel.
                    app.InstallContent(declarationPath, out associatedContentId);
                    m_DownloadPanel.AssociatedContentId = associatedContentId;
                    m_DownloadPanel.State = ItemState.Installed;
                }
                else
                {
                    if (TableApplicationManager.Instance.AddAppFromTableApplicationFile(declarationPath, m_ZALVINEXData.ZalvinexGuid, true, out associatedContentId))
                    {
                        m_DownloadPanel.AssociatedContentId = associatedContentId;
                        m_DownloadPanel.State = ItemState.Installed;
                    }
                    else
                    {
                        // A failed add returns the panel to Download rather than Failed.
                        m_DownloadPanel.State = ItemState.Download;
                    }
                }
            }
        }

        #region ZALVINEX Button

        /// <summary>
        /// Passes touches on the panel's button to the base class's touch handling.
        /// </summary>
        private void OnDownloadPanelTouchDown(object sender, RoutedEventArgs e)
        {
            OnControlTouchDown(sender, e);
        }

        private void OnDownloadPanelSyncActivity(object sender, DownloadPanel.SyncActivityEventArgs args)
        {
            if (SyncActivity != null)
            {
                SyncActivity(sender, args);
            }
        }
        #endregion
        #endregion

        #region ItemBase Overrides

        /// <summary>
        /// Two items match when both are Item instances with the same ZalvinexGuid; any other
        /// ItemBase gives false.
        /// </summary>
        public override bool RepresentsTheSame(ItemBase another)
        {
            Item otherItem = another as Item;

            return (otherItem != null) && (otherItem.m_ZALVINEXData.ZalvinexGuid == this.m_ZALVINEXData.ZalvinexGuid);
        }

        public override bool IsSelected
        {
            get
            {
                return base.IsSelected;
            }
            set
            {
                // Acts only on a real change, so setting the same value again leaves the cancel
                // button alone.
                if (IsSelected != value)
                {
                    base.IsSelected = value;
                    if (IsSelected)
                    {
                        m_DownloadPanel.ShowCancelButton();
                    }
                    else
                    {
                        m_DownloadPanel.HideCancelButton();
                    }
                }

            }
        }

        /// <summary>
        /// Marks the item as not installed and returns the panel to the Download state.
        /// </summary>
        public void ClearCMID()
        {
            this.CMID = Guid.Empty;
            m_DownloadPanel.State = ItemState.Download;
        }

        #endregion

        /// <summary>
        /// Empty until a cached thumbnail file is in place, then that file's path.
        /// </summary>
        public string PreviewLocation
        {
            get
            {
                return m_PreviewLocation;
            }
        }

        /// <summary>
        /// Boosts the current priority of the item if its thumbnail has not be downloaded.
        /// </summary>
        public void BoostThumbnailDownload()
        {
            // Moves the queued request to the front; does nothing when no preview URL was queued.
            if (string.IsNullOrEmpty(ThumbnailURL) == false)
            {
                ThumbnailDownloader.Instance.PutInFront(this.ThumbnailURL);
            }

        }

        public override IPasteItem BuildPasteItem()
        {
            // An exchange item is downloaded, never pasted; the clipboard is hidden on this tab.
            throw new NotSupportedException();
        }
    }
}
