/*
 * Shows the local content library as a paged grid of folders and content packs, with folder
 * navigation, search, folder creation, rename, delete and touch drag and drop. The current folder
 * and the active search term decide which two arrays get loaded: m_Folders and m_ContentPacks.
 * BuildResults then slices these arrays into pages for the results controller. Database events and
 * clipboard events come in through handlers, which refresh the listing or grey out items.
 * DBNotificationsEnabled lets a bulk delete silence those refreshes until it finishes. Dragging
 * starts from an aborted swipe, and the tab also acts as a drop target that pastes clipboard data
 * into the current folder.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using CM;
using CM.TableData;
using ActivityCenter.Controls;
using ActivityCenter.Controllers;
using ActivityCenter.DialogUI;
using ActivityCenter.LocalContent.Controllers;
using ActivityCenter.LocalContent.Models;
using TableContentWithEvents = ActivityCenter.LocalContent.Models.ContentDatabaseManager.TableContentWithEvents;
using ActivityCenter.DialogDomain;
using ActivityCenter.Resources;
using mivaVel.Controls;
using mivaVel.Input.DragAndDrop;
using mivaVel.Input;
using mivaVel.Table.Utilities;
using mivaVel.Resources;
using Timer = mivaVel.Table.Utilities.Timer;
using ImageLibrary = ActivityCenter.Resources.ImageLibrary;


namespace ActivityCenter.LocalContent.UI
{
    internal class CMContentTab : ContentTabBase<CMResultsController>, IDropTarget
    {
        public CMContentTab()
            : base(ImageLibrary.TableIcon, StringLibrary.LocalContent)
        {
            // The tab starts at the root folder, so the header name stays empty until the user
            // opens a subfolder.
            m_bottomPanel.Mode = TabBottomButtonBar.ButtonsMode.All;
            m_pagination.IsShowingNumbers = false;

            m_swipeGrid.SwipeAborted += OnSwipeAborted;

            m_itemsHovering = 0;

            m_searchToolbar.IsFilterButtonVisible = false;
            m_searchToolbar.BackButton.Visibility = System.Windows.Visibility.Visible;
            m_searchToolbar.NewFolderButton.Visibility = System.Windows.Visibility.Visible;
            m_searchToolbar.HintText = StringLibrary.SearchLocalContent;

            // The folder is set before the database events are subscribed, so handlers that
            // compare against m_CurrentFolder never see an unset Guid.
            SetCurrentFolder(Engine.GetFolderData(Engine.RootFolderId));

            var db = (Engine as TableContentWithEvents);

            db.OnActivityAdded += OnItemAdded;
            db.OnActivityRenamed += OnItemRenamed;
            db.OnFolderRenamed += OnItemRenamed;
            db.OnActivityDeleted += OnItemDeleted;
            db.OnFolderAdded += OnItemAdded;
            db.OnFolderDeleted += OnItemDeleted;
            db.OnItemMoved += OnItemMoved;
            db.OnActivityOpened += OnActivityOpened;

            // Notifications start enabled and are switched off only while DeleteMultipleItems runs
            // its background job.
            DBNotificationsEnabled = true;

            m_bShown = false;

            m_searchToolbar.NewFolderButton.Click += OnNewFolderClick;
            m_searchToolbar.BackButton.Click += OnBackButtonClick;

            m_FolderCounter = 0;
            // With this false, NewSearch always takes the synchronous search path; the
            // BeginSearchForContentPack/ShowResults route is used only when it is set to true.
            SearchAsync = false;

            Clipboard.Instance.ItemAdded += OnItemAddedToClipboard;
            Clipboard.Instance.ItemRemoved += OnItemRemovedFromClipboard;

            TouchInputManager.AddDropTarget(this);

            // The last opened content from the registry seeds NowOpenActivity, so
            // UpdateButtonStates can flag the open activity before any OnActivityOpened event
            // arrives.
            NowOpenActivity = Registry.LastOpenedContent;
        }

        /// <summary>
        /// Records which activity is now open and refreshes the bottom buttons, because their state
        /// depends on whether the selection is that activity.
        /// </summary>
        private void OnActivityOpened(object sender, TableContentWithEvents.TableItemInfo e)
        {
            Utilities.SafeInvoke(() =>
            {
                NowOpenActivity = e.ID;
                UpdateButtonStates();
            });
        }

        /// <summary>
        /// Items placed on the clipboard are greyed out here, and taking them off restores them, so
        /// the grid mirrors what is pending for paste.
        /// </summary>
        private void OnItemAddedToClipboard(object sender, DataEventArgs<ItemBase> e)
        {
            GrayOutLocalItem(true, e.Data);
        }

        private void OnItemRemovedFromClipboard(object sender, DataEventArgs<ItemBase> e)
        {
            GrayOutLocalItem(false, e.Data);
        }

        /// <summary>
        /// A swipe that ends without scrolling on a selectable, non-greyed, unprotected item
        /// becomes a drag: the item is wrapped in PasteItemsData, shown with a thumbnail and title,
        /// and greyed out until the drop result is known.
        /// </summary>
        private void OnSwipeAborted(object sender, DataEventArgs<TouchContact> e)
        {
            ItemBase item = CurrentController.FindSelectionByContact(e.Data);
            if (item == null || item.IsGrayedOut)
                return;

            CMResultItem selectedItem = item as CMResultItem;
            if (Engine.IsProtected(selectedItem.ID))
                return;
            
            CurrentController.ClearSelection();

            if (selectedItem != null)
            {
                var pasteItem = new PasteItemsData();
                pasteItem.Contents.Add(selectedItem.BuildPasteItem());

                var dndGraphic = new SingleItemDnD();
                // CloneCurrentValue gives the drag graphic its own copy of the thumbnail image
                // source instead of sharing the grid's.
                dndGraphic.mThumbnail.Source = selectedItem.ItemView.ThumbnailImage.Source.CloneCurrentValue();
                dndGraphic.mTitle.Content = selectedItem.TitleText;

                e.Data.StartDragAndDrop(this, pasteItem, typeof(PasteItemsData), dndGraphic);
                // The handler is attached after StartDragAndDrop, once DragAndDropData exists on
                // the contact, so the tab learns whether the drop was taken.
                e.Data.DragAndDropData.DropAccepted += OnDropAccepted;

                GrayOutLocalItem(true, selectedItem);
            }
        }

        /// <summary>
        /// Only a rejected drop needs work: each dragged item that is still listed is un-greyed so
        /// it becomes usable again, and an accepted drop leaves the items greyed.
        /// </summary>
        private void OnDropAccepted(object sender, DragAndDropData.DropAcceptedEventArgs e)
        {
            var item = e.Obj.GetData(typeof(PasteItemsData)) as PasteItemsData;
            if (item == null)
                return;

            if (e.IsAccepted)
                return;

            foreach (IPasteItem pasteItem in item.Contents)
            {
                var childItem = FindResultItem(pasteItem.BuildItemBase());
                if (childItem != null)
                {
                    GrayOutLocalItem(false, childItem);
                }
            }
        }

        /// <summary>
        /// Search mode is defined by a non-empty m_searchTerm; an empty term means the plain folder
        /// listing.
        /// </summary>
        bool IsShowingSearchResults { get { return m_searchTerm != String.Empty; } }

        /// <summary>
        /// Every controller created for the tab gets the double-tap and selection handlers, so a
        /// double tap behaves exactly like pressing Open.
        /// </summary>
        protected override CMResultsController CreateNewController()
        {
            var controller = new CMResultsController();
            controller.ItemDoubleTap += OnItemDoubleTap;
            controller.ItemSelected += OnItemSelected;
            return controller;
        }

        void OnItemDoubleTap(object sender, DataEventArgs<ItemBase> e)
        {
            OpenButtonHandler(null, null);
        }

        void OnItemDeleted(object sender, TableContentWithEvents.TableItemInfo e)
        {
            // At this point, this item has already been deleted from the storage dictionaries
            // which means the search will never list again = never find this item, to be able
            // to remove it from current displaying results.
            if (DBNotificationsEnabled && IsCurrentlyDisplaying(e.ID))
            {
                Action removeItemInUI = () =>
                {
                    // update view
                    int oldPage = CurrentPage;
                    RefreshResults();
                    if (MaxPages <= oldPage)
                        GoToPage(oldPage - 1);
                    else
                        GoToPage(oldPage);
                };

                Utilities.SafeInvoke(removeItemInUI);
            }
            
            // If the deleted item was the last opened content, the content directory is checked
            // again and refilled from the default pack when it is missing.
            if (Registry.LastOpenedContent == e.ID)
            {
                ValidateOpenContent();
            }
        }

        void OnItemMoved(object sender, TableContentWithEvents.TableItemInfo e)
        {
            if (DBNotificationsEnabled)
            {
                // The refresh runs when the moved item is in the loaded listing, or when its
                // reported parent is the folder being shown, so the item disappears from its old
                // place and appears in its new one.
                if (IsCurrentlyDisplaying(e.ID) || m_CurrentFolder == e.ParentFolder)
                {
                    Action refreshPage = () =>
                    {
                        RefreshResults();
                    };

                    Utilities.SafeInvoke(refreshPage);
                }
            }
        }

        /// <summary>
        /// Tests whether FileSystem.ContentPath exists by trying to switch the working directory
        /// into it, and always restores the original directory in finally. When the switch throws,
        /// the default content pack is fetched into the content directory.
        /// </summary>
        void ValidateOpenContent()
        {
            var dir = Directory.GetCurrentDirectory();
            var exists = false;

            try
            {
                Directory.SetCurrentDirectory(FileSystem.ContentPath);
                exists = true;
            }
            catch (Exception)
            {
                // doesn't exist
            }
            finally
            {
                Directory.SetCurrentDirectory(dir);
            }

            if (!exists)
            {
                Engine.RetrieveContentPack(Registry.DefaultContentGuid, FileSystem.ContentDirectory);
            }
        }

        /// <summary>
        /// After a rename the order can change, so the listing is rebuilt and the renamed item is
        /// selected again by ID, which also moves to the page that now holds it.
        /// </summary>
        void OnItemRenamed(object sender, TableContentWithEvents.TableItemInfo e)
        {
            if (DBNotificationsEnabled && IsCurrentlyDisplaying(e.ID))
            {
                Action selectItemInUI = () =>
                {
                    RefreshResults();
                    SelectItem(e.ID);
                };

                Utilities.SafeInvoke(selectItemInUI);
            }
        }

        /// <summary>
        /// Only items added to the folder on screen matter; the new item is selected after the
        /// refresh, so a freshly made folder lands selected and on its page.
        /// </summary>
        void OnItemAdded(object sender, TableContentWithEvents.TableItemInfo e)
        {
            if (DBNotificationsEnabled && e.ParentFolder == m_CurrentFolder)
            {
                Action selectItemInUI = () =>
                {
                    RefreshResults();
                    SelectItem(e.ID);
                };

                Utilities.SafeInvoke(selectItemInUI);
            }
        }
        /// <summary>
        /// Checks the whole loaded listing, not only the visible page, so an item on another page
        /// of the same folder still counts as displayed.
        /// </summary>
        bool IsCurrentlyDisplaying(Guid itemId)
        {
            foreach (var fd in m_Folders)
            {
                if (fd.ID == itemId)
                    return true;
            }

            foreach (var cp in m_ContentPacks)
            {
                if (cp.ID == itemId)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Back is ignored while a swipe is in progress, and at the root when no search is active,
        /// since there is nowhere to go.
        /// </summary>
        void OnBackButtonClick(object sender, EventArgs e)
        {
            if (m_swipeGrid.IsSwiping)
                return;

            if (m_CurrentFolder == Engine.RootFolderId && !IsShowingSearchResults)
                return;

            // Outside search, back climbs to the parent folder; inside search, it stays in the
            // current folder and only leaves search mode.
            if (!IsShowingSearchResults)
            {
                FolderData currentFolderData = Engine.GetFolderData(m_CurrentFolder);
                FolderData parentFolderData = Engine.GetFolderData(currentFolderData.ParentId);
                SetCurrentFolder(parentFolderData);
            }
            else
            {
                // We always want to display the results of the current Folder when leaving
                // searchmode/back button is pressed
                FolderData currentFolderData = Engine.GetFolderData(m_CurrentFolder);

                SetCurrentFolder(currentFolderData);
            }

            // The toolbar text is cleared before NewSearch(String.Empty) so the box and
            // m_searchTerm agree on the folder listing.
            m_searchToolbar.ClearSearchTerm();
            NewSearch(String.Empty);
        }

        void SetCurrentFolder(FolderData folderData)
        {
            SetCurrentFolder(folderData.ID, folderData.Title);
        }

        void SetCurrentFolder(CMFolderItem folderItem)
        {
            SetCurrentFolder(folderItem.ID, folderItem.TitleText);
        }

        /// <summary>
        /// The root folder always shows an empty name whatever title it carries, and every other
        /// folder shows the name passed in.
        /// </summary>
        void SetCurrentFolder(Guid id, string name)
        {
            m_CurrentFolder = id;
            if (m_CurrentFolder == Engine.RootFolderId)
            {
                SetCurrentFolderName("");
            }
            else
            {
                SetCurrentFolderName(name);
            }
        }

        /// <summary>
        /// New folders are only made in folder view, since in search mode m_Folders is empty and
        /// the names could not be checked for uniqueness. The folder shows up through the
        /// OnFolderAdded event, which refreshes and selects it.
        /// </summary>
        void OnNewFolderClick(object sender, EventArgs e)
        {
            if (m_swipeGrid.IsSwiping)
                return;
            
            if (!IsShowingSearchResults)
            {
                string name = BuildNewFolderName();
                Engine.CreateFolder(m_CurrentFolder, name);

                ((System.Windows.UIElement)CurrentSelection).Focus();
            }
        }

        /// <summary>
        /// m_FolderCounter is never reset, so numbering keeps rising for the life of the tab. For
        /// example, with the counter at 2 and "3" already taken in this folder, the loop tries 3
        /// and then 4 and returns the name ending in 4.
        /// </summary>
        string BuildNewFolderName()
        {
            string newFolderName = String.Empty;
            do
            {
                newFolderName = String.Format("{0} {1}", StringLibrary.NewFolderNo, ++m_FolderCounter);
            } while (!IsUniqueName(newFolderName));

            return newFolderName;
        }

        /// <summary>
        /// A name counts as unique when no loaded folder and no loaded content pack in the current
        /// listing carries the same title; the comparison is exact and case-sensitive.
        /// </summary>
        bool IsUniqueName(string name)
        {
            // check folders
            foreach (var folderData in m_Folders)
            {
                if (folderData.Title == name)
                    return false;
            }

            // check activities
            foreach (var activityData in m_ContentPacks)
            {
                if (activityData.Title == name)
                    return false;
            }
            
            return true;
        }

        /// <summary>
        /// Folders come before content packs in the merged listing, so a pack's index is offset by
        /// the folder count. For example, with 3 folders and the item at pack index 5, itemIndex is
        /// 8. With 6 results per page, that gives page 1 and slot 2.
        /// </summary>
        void SelectItem(Guid itemId)
        {
            // find item index among folders and activities
            int itemIndex = -1;
            for (int i = 0; i < m_Folders.Length; i++)
            {
                if (m_Folders[i].ID == itemId)
                {
                    itemIndex = i;
                    break;
                }
            }

            if (itemIndex == -1)
            {
                for (int i = 0; i < m_ContentPacks.Length; i++)
                {
                    if (m_ContentPacks[i].ID == itemId)
                    {
                        itemIndex = i;
                        break;
                    }
                }

                if (itemIndex != -1)
                    itemIndex += m_Folders.Length;
            }

            // select page
            if (itemIndex == -1)
                return;
            var page = itemIndex / CurrentController.ResultsPerPage;
            m_pagination.CurrentPage = page;

            // select item
            var itemInPage = itemIndex % CurrentController.ResultsPerPage;
            CurrentController.SelectItem(itemInPage);
        }

        /// <summary>
        /// The database is looked up on every access rather than cached, and the event code casts
        /// it to TableContentWithEvents.
        /// </summary>
        private ITableContent Engine { get { return ContentDatabaseManager.GetContentDatabase(); } }

        private bool SearchAsync { get; set; }

        /// <summary>
        /// After the base class records the term, the header shows the search results label in
        /// search mode. In folder mode, the name is reset from the current folder's data.
        /// </summary>
        protected override void NewSearch(string searchTerm)
        {
            base.NewSearch(searchTerm);
            if (!String.IsNullOrEmpty(searchTerm))
                SetCurrentFolderName(StringLibrary.SearchResults);
            else
            {
                // We always want to display the results of the current Folder when entering
                // a new searchmode
                FolderData currentFolderData = Engine.GetFolderData(m_CurrentFolder);
                SetCurrentFolder(currentFolderData);
            }
        }

        /// <summary>
        /// Reloads the two arrays for the current folder or term, then sets the page count and
        /// shows results. An empty result shows the no-results view.
        /// </summary>
        protected override void NewSearch()
        {
            base.NewSearch();

            // perform search
            if (String.IsNullOrEmpty(m_searchTerm))
            {
                m_Folders = Engine.GetSubFolders(m_CurrentFolder);
                m_ContentPacks = Engine.GetContentPacks(m_CurrentFolder);
            }
            else
            {
                // The async path returns early: paging and display happen later in ShowResults
                // when the search completes.
                if (SearchAsync)
                {
                    var db = Engine as TableContentWithEvents;
                    db.BeginSearchForContentPack(m_CurrentFolder, m_searchTerm, ShowResults, null);
                    return;
                }
                else
                {
                    // A search lists only content packs; folders are cleared so the paging and
                    // index arithmetic cover packs alone.
                    m_Folders = new FolderData[] { };

                    using (new Timer(String.Format("Search for: {0}", m_searchTerm)))
                    {
                        // Results are ordered by uppercased title, so the ordering ignores case.
                        m_ContentPacks = Engine.SearchForContentPack(m_CurrentFolder, m_searchTerm, true).OrderBy(item => item.Title.ToUpper()).ToArray();
                    }
                }
            }


            int totalItems = m_Folders.Length + m_ContentPacks.Length;
            UpdateMaxPages(totalItems);

            DoSearch();
            if (totalItems == 0)
                ShowNoResults();
        }

        /// <summary>
        /// Completion callback for the asynchronous search. It fills the arrays the same way the
        /// synchronous path does, then updates paging and shows the page through SafeInvoke.
        /// </summary>
        void ShowResults(System.IAsyncResult async)
        {
            m_Folders = new FolderData[] { };

            var db = Engine as TableContentWithEvents;
            m_ContentPacks = db.EndSearchForContentPack(async).ToArray();

            // Results have been updated, most show them as soon as possible
            Utilities.SafeInvoke(() =>
            {
                UpdateMaxPages(m_Folders.Length + m_ContentPacks.Length);
                DoSearch();
            });
        }

        protected override void GetSearchResults(ResultsControllerBase baseController, int page)
        {
            CMResultsController controller = baseController as CMResultsController;

            // MaxPages of zero means nothing to show, so the controller is emptied instead of
            // asking BuildResults for a page.
            if (MaxPages == 0)
            {
                controller.Clear();
                return;
            }

            try
            {
                // Any failure while building or setting the page shows an error titled with the
                // local content label, rather than letting the exception escape.
                CMResultsData data = BuildResults(m_Folders, m_ContentPacks, controller.ResultsPerPage, page);
                controller.SetResults(data);
            }
            catch (Exception)
            {
                ShowError(StringLibrary.LocalContent);
            }
        }

        /// <summary>
        /// Pages a virtual list made of all folders followed by all content packs. For example,
        /// with 5 folders, 10 packs and 4 per page, page 1 holds folder 4 plus packs 0 to 2, and
        /// page 2 starts at item 8, which after subtracting 5 folders is pack 3.
        /// </summary>
        CMResultsData BuildResults(FolderData[] folders, ContentPackData[] contentPacks, int itemsPerPage, int currentPage)
        {
            var mergedList = new List<CMResultsItem>();

            int firstItem = currentPage * itemsPerPage;
            int itemsPerPageCounter = itemsPerPage;
            int currentItem = firstItem;

            // folders
            if (firstItem < folders.Length)
            {
                for (; currentItem < folders.Length && itemsPerPageCounter > 0; ++currentItem, --itemsPerPageCounter)
                    mergedList.Add(new Models.CMFolderItem(folders[currentItem]));
            }
            // Subtracting the folder count turns the running index into a pack index. This works
            // both after the folder loop and when the page starts past all folders.
            currentItem -= folders.Length;

            // activities
            for (; currentItem < contentPacks.Length && itemsPerPageCounter > 0; ++currentItem, --itemsPerPageCounter)
                mergedList.Add(new Models.CMActivityPackItem(contentPacks[currentItem]));

            // The total count covers the whole listing, not only this page, so the controller can
            // relate the page to the full set.
            return new CMResultsData(folders.Length + contentPacks.Length, mergedList.ToArray());
        }
        
        /// <summary>
        /// The first call runs the initial folder listing and later calls do nothing, so the
        /// database is only queried once the tab is actually shown.
        /// </summary>
        public void DoInitialSearchIfNecessary()
        {
            //Check if this user control has been shown yet
            if (!m_bShown)
            {
                NewSearch(String.Empty);
                m_bShown = true;
            }
        }

        public void OpenSelectedItem()
        {
            //If Selected object is a CMFolderItem - open folder
            if ((CurrentSelection as CMFolderItem) != null)
            {
                CMFolderItem currentItem = CurrentSelection as CMFolderItem;
                SetCurrentFolder(currentItem);
                NewSearch();

                return;
            }

            //If Selected object is a CMFileItem - open file
            if ((CurrentSelection as CMFileItem) != null)
            {
                CMResultItem item = CurrentSelection as CMResultItem;

                // Retrieve the selected content pack locally
                Engine.RetrieveContentPack(item.ID, FileSystem.ContentDirectory);

                // Check for possibility activity does not exist locally
                var csModel = new ContentSyncModel();
                string missing = csModel.GetMissingApplicationsMessage(FileSystem.ContentDirectory);
                if (missing.Length > 0)
                {
                    DialogFactory.Alert(missing);
                }
            }
        }

        /// <summary>
        /// Folders go through the progress-dialog bulk delete because they may contain many items.
        /// A single pack is removed directly, and its deletion event refreshes the view.
        /// </summary>
        public void DeleteSelectedItem()
        {
            CMResultItem currentItem = CurrentSelection as CMResultItem;

            // Deleting folder
            if (currentItem as CMFolderItem != null)
            {
                DeleteMultipleItems(currentItem.ID);
            }
            else
            {
                // Delete from database
                Engine.RemoveContentPack(currentItem.ID, true);
            }
        }

        bool DBNotificationsEnabled
        {
            get;
            set;
        }
    
        /// <summary>
        /// Gathers the folder's whole subtree, deletes it on a BackgroundWorker behind a progress
        /// dialog, and keeps database notifications off until the job ends.
        /// </summary>
        void DeleteMultipleItems(System.Guid guid)
        {
            // create the list of items to delete
            List<KeyValuePair<Guid, ItemBase.Type>> toDelete = new List<KeyValuePair<Guid, ItemBase.Type>>();
            
            GetItemsToDelete(guid, toDelete);

            // delete item itself
            toDelete.Add(new KeyValuePair<Guid, ItemBase.Type>(guid, ItemBase.Type.Folder));

            var dialog = new TableDialogBase();
            var dialogContent = new ProgressContent();
            dialogContent.m_Title.Content = StringLibrary.Deleting;
            dialogContent.Cancelled += (object o, EventArgs e) => dialog.Dismiss();
            dialog.IsCloseEnabled = false;
            dialog.SetContent(dialogContent);
            dialog.Show();

            // Without this, each removal would trigger its own refresh through OnItemDeleted and
            // OnItemMoved while the job is running.
            DBNotificationsEnabled = false;

            var deleteJob = new BackgroundWorker();
            deleteJob.WorkerReportsProgress = true;
            deleteJob.WorkerSupportsCancellation = true;
            deleteJob.DoWork += (object o, DoWorkEventArgs e) =>
                {
                    double progress = 0;
                    foreach (KeyValuePair<Guid, ItemBase.Type> item in toDelete)
                    {
                        // Cancellation is checked before each item, so a cancelled job stops
                        // between removals and leaves the remaining items in place.
                        if (deleteJob.CancellationPending)
                            break;

                        if (item.Value == ItemBase.Type.Folder)
                        {
                            Engine.RemoveFolder(item.Key);
                        }
                        else
                        {
                            Engine.RemoveContentPack(item.Key, true);
                        }

                        // Progress grows by an equal share per item. With 4 items, the reports are
                        // 25, 50, 75 and 100.
                        progress += 1.0 / toDelete.Count;

                        deleteJob.ReportProgress((int)(100 * progress));
                    }
                };

            deleteJob.ProgressChanged += (object o, ProgressChangedEventArgs e) =>
                {
                    dialogContent.SetProgress(e.ProgressPercentage);
                };

            // On completion, whether finished or cancelled, the dialog is closed, notifications
            // are turned back on, and one refresh shows the final state.
            deleteJob.RunWorkerCompleted += (object o, RunWorkerCompletedEventArgs e) =>
                {
                    dialog.Dismiss();
                    deleteJob.Dispose();

                    DBNotificationsEnabled = true;

                    Utilities.SafeInvoke(() =>
                        {
                            RefreshResults();
                        });
                };

            // Closing the dialog, including through its Cancel button, cancels a job that is still
            // running.
            dialog.DialogClosed += (object o, EventArgs e) =>
                {
                    if (deleteJob.IsBusy)
                        deleteJob.CancelAsync();
                };

            deleteJob.RunWorkerAsync();
        }

        /// <summary>
        /// Builds the list depth first: subfolders are recursed into first, then this folder's
        /// packs are added, then its subfolders. Every folder therefore comes after all of its
        /// contents.
        /// </summary>
        private void GetItemsToDelete(Guid guid, List<KeyValuePair<Guid, ItemBase.Type>> toDelete)
        {
            // recurse through all children
            FolderData[] subFolders = Engine.GetSubFolders(guid);
            foreach (FolderData subFolder in subFolders)
                GetItemsToDelete(subFolder.ID, toDelete);

            // add content packs to list
            ContentPackData[] contentPacks = Engine.GetContentPacks(guid);
            foreach (ContentPackData data in contentPacks)
                toDelete.Add(new KeyValuePair<Guid, ItemBase.Type>(data.ID, ItemBase.Type.TableContent));

            // add result subfolders to list
            foreach (FolderData folderData in subFolders)
                toDelete.Add(new KeyValuePair<Guid, ItemBase.Type>(folderData.ID, ItemBase.Type.Folder));
        }

        /// <summary>
        /// Counts packs and subfolders recursively; a folder counts once, plus everything below it.
        /// </summary>
        private int CountItemsUnderFolder(Guid guid)
        {
            int totalItems = 0;

            ContentPackData[] contentPacks = Engine.GetContentPacks(guid);
            totalItems = contentPacks.Length;

            FolderData[] resultFolders = Engine.GetSubFolders(guid);
            totalItems += resultFolders.Length;

            foreach (FolderData folderData in resultFolders)
            {
                totalItems += CountItemsUnderFolder(folderData.ID);
            }

            return totalItems;
        }

        /// <summary>
        /// Re-runs the current search, or the folder listing when the term is empty, and keeps the
        /// current folder.
        /// </summary>
        public void RefreshResults()
        {
            NewSearch(m_searchTerm);
        }

        #region Button Handlers

        /// <summary>
        /// After opening, the buttons are recomputed, because the selection or the open activity
        /// may have changed.
        /// </summary>
        protected override void OpenButtonHandler(object sender, EventArgs e)
        {
            if (CurrentSelection == null)
                return;

            OpenSelectedItem();
            UpdateButtonStates();
        }

        /// <summary>
        /// Renaming is done inline in the item's view; the database event that follows the edit
        /// refreshes and reselects the item.
        /// </summary>
        protected override void RenameButtonHandler(object sender, EventArgs e)
        {
            if (CurrentSelection == null)
                return;

            ItemView itemView = CurrentSelection.ItemView as ItemView;
            itemView.StartRenaming();
        }

        protected override void DeleteButtonHandler(object sender, EventArgs e)
        {
            if (CurrentSelection == null)
                return;

            // The dialog shows no close buttons, so the user has to answer yes or no explicitly.
            SimpleYesNoDialogFactory confirmDialog = new SimpleYesNoDialogFactory();
            Dialog dialog = confirmDialog.Dialog;
            dialog.HideCloseButtons();

            CMResultItem currentItem = (CurrentSelection as CMResultItem);
            // The prompt text depends on whether the selection is a pack or a folder, and the item
            // title is appended after a blank line.
            switch (currentItem.ItemType)
            {
                case ItemBase.Type.TableContent:
                    confirmDialog.Text = StringLibrary.ConfirmActivityPackDeletion + "\r\n\n" + currentItem.TitleText;
                    break;
                case ItemBase.Type.Folder:
                    confirmDialog.Text = StringLibrary.ConfirmActivityFolderDeletion + "\r\n\n" + currentItem.TitleText;
                    break;
            }
            
            confirmDialog.YesClicked += delegate(object senderObj, System.Windows.RoutedEventArgs routedEvent) {
                dialog.Dismiss();
                DeleteSelectedItem();
            };
            dialog.Show(ApplicationSwitcherWindow.m_mainWindow.MainCanvas);
        }

        #endregion

        #region Bottom Panel Methods

        /// <summary>
        /// The checks run in order: no selection, then greyed out, then protected, then normal. A
        /// greyed-out protected item therefore shows no-selection buttons. The second argument
        /// flags whether the selection is the open activity.
        /// </summary>
        public override void UpdateButtonStates()
        {
            if (CurrentSelection == null)
            {
                m_bottomPanel.SetButtons(TabBottomButtonBar.ButtonsState.NoSelection, false);
                return;
            }

            Guid currentSelectionID = (CurrentSelection as CMResultItem).ID;
            var openActivityIsSelected = (currentSelectionID == NowOpenActivity);
            if (CurrentSelection.IsGrayedOut)
            {
                m_bottomPanel.SetButtons(TabBottomButtonBar.ButtonsState.NoSelection, false);
                return;
            }

            if (ContentDatabaseManager.GetProtectedItems().Contains(currentSelectionID))
            {
                m_bottomPanel.SetButtons(TabBottomButtonBar.ButtonsState.Protected, openActivityIsSelected);
                return;
            }

            m_bottomPanel.SetButtons(TabBottomButtonBar.ButtonsState.Normal, openActivityIsSelected);
        }

        #endregion

        private Guid NowOpenActivity { get; set; }

        #region IDnD

        /// <summary>
        /// Claims every preview drag, so drags over this tab are always routed to it.
        /// </summary>
        public void TouchPreviewDrag(object sender, DragEventArgs e)
        {
            e.Handled = true;
            e.Handler = this;
        }

        public void TouchDragOver(object sender, DragEventArgs e)
        {
            // Only clipboard drags that PasteHelper allows into the current folder get the plus
            // indicator; other drags are still marked handled, without an indicator.
            if (e.DropSource == Clipboard.Instance && PasteHelper.CanDropHere(e.Data, m_CurrentFolder, e.DropSource != this))
            {
                if (PasteHelper.DnDContainsUSBData(e.Data))
                   e.Indicator = DragAndDropData.IndicatorMode.Plus;
                else
                   e.Indicator = DragAndDropData.IndicatorMode.Plus;
            }

            e.Handled = true;
            e.Handler = this;
        }

        public void TouchDragEnter(object sender, DragEventArgs e)
        {
            // Enter, leave and drop all use the same filter, so m_itemsHovering only counts
            // contacts that were counted on entry and stays balanced.
            if (e.DropSource != Clipboard.Instance || !PasteHelper.CanDropHere(e.Data, m_CurrentFolder, e.DropSource != this))
                return;

            e.Handled = true;
            e.Handler = this;

            ++m_itemsHovering;
            // Hover feedback switches on with the first qualifying contact and, in the leave and
            // drop handlers, off only when the count returns to zero.
            HoverFeedback(true);
        }

        public void TouchDragLeave(object sender, DragEventArgs e)
        {
            if (e.DropSource != Clipboard.Instance || !PasteHelper.CanDropHere(e.Data, m_CurrentFolder, e.DropSource != this))
                return;

            e.Handled = true;
            e.Handler = this;

            --m_itemsHovering;
            if (m_itemsHovering == 0)
                HoverFeedback(false);
        }

        public void TouchDrop(object sender, DragEventArgs e)
        {
            if (e.DropSource != Clipboard.Instance || !PasteHelper.CanDropHere(e.Data, m_CurrentFolder, e.DropSource != this))
            {
                e.Handled = true;
                e.Handler = this;

                // A drop that fails the filter is still handled but refused, so the drag source
                // can restore its items.
                e.IsDropAccepted = false;
                return;
            }

            e.Handled = true;
            e.Handler = this;

            --m_itemsHovering;
            if (m_itemsHovering == 0)
                HoverFeedback(false);

            // The drop is accepted only if PasteHelper actually pasted the data into the current
            // folder.
            e.IsDropAccepted = PasteHelper.PasteObject(e.Data, m_CurrentFolder);
        }
        #endregion

        #region Fields

        /// <summary>
        /// Suffix for generated folder names; it only ever increases.
        /// </summary>
        int m_FolderCounter;
        /// <summary>
        /// Set once the first listing has run, through DoInitialSearchIfNecessary.
        /// </summary>
        bool m_bShown;
        Guid m_CurrentFolder;
        /// <summary>
        /// Folders and packs for the current folder or search, in display order; BuildResults pages
        /// them and the lookup methods scan them.
        /// </summary>
        FolderData[] m_Folders;
        ContentPackData[] m_ContentPacks;

        /// <summary>
        /// Number of clipboard drag contacts currently hovering over the tab, used to decide when
        /// to turn hover feedback off.
        /// </summary>
        int m_itemsHovering;

        #endregion
    }
}
