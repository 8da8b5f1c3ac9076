using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using mivaVel.Controls;
using mivaVel.Input;
using mivaVel.Input.DragAndDrop;
using mivaVel.IO;
using mivaVel.Resources;
using mivaVel.Table.Utilities;
using ActivityCenter.Controllers;
using ActivityCenter.Controls;
using ActivityCenter.LocalContent.Controllers;
using ActivityCenter.LocalContent.Models;
using ActivityCenter.Resources;
using DragEventArgs = mivaVel.Input.DragAndDrop.DragEventArgs;
using ImageLibrary = ActivityCenter.Resources.ImageLibrary;

namespace ActivityCenter.LocalContent.UI
{
	/// <summary>
	/// Displays the USB Key volume in the activity center.
	/// </summary>
	public class USBKeyContentTab : ContentTabBase<USBKeyResultsController>, IDropTarget
	{
		#region Member Variables
		/// <summary>
		/// Flat list of results for the current search; rebuilt on every NewSearch and paged by
		/// GetSearchResults.
		/// </summary>
		private System.Collections.Generic.List<ItemInfo> m_searchResults;
		private DirectoryStructure m_fileStructure;
		private DirectoryStructure.Directory m_currentDirectory;
		#endregion Member Variables

		/// <summary>
		/// Constructor for the tab.
		/// </summary>
		public USBKeyContentTab():
			base(ImageLibrary.USBIcon, StringLibrary.USBContent)
		{
			// The tab only opens items, and the page counter is hidden, so only the previous and
			// next controls remain.
			this.m_bottomPanel.Mode = TabBottomButtonBar.ButtonsMode.OpenOnly;
			this.m_pagination.IsShowingNumbers = false;

			(this.m_swipeGrid as SwipeableBorder).SwipeAborted += this.OnSwipeAbort;

			this.m_searchToolbar.HintText = StringLibrary.SearchUSBContent;
			this.m_searchToolbar.BackButton.Visibility = Visibility.Visible;
			this.m_searchToolbar.NewFolderButton.Visibility = Visibility.Collapsed;
			this.m_searchToolbar.BackButton.Click += this.OnBackButtonClick;

			string drive = IOHandlerModel.Instance.GetAvailableDrive();

			// With no key present the tab still gets an empty structure, so m_currentDirectory is
			// never null and later navigation code needs no null check.
			if (string.IsNullOrEmpty(drive))
			{
				this.m_fileStructure = new DirectoryStructure();
				this.m_currentDirectory = this.m_fileStructure.Root;
				this.m_searchToolbar.IsEnabled = false;

				this.ShowMessage(StringLibrary.USBKeyNotInserted);
			}
			else
			{
				this.m_fileStructure = new DirectoryStructure(drive);
				this.m_currentDirectory = this.m_fileStructure.Root;
				this.m_searchToolbar.IsEnabled = true;

				// An empty term lists the contents of the root folder rather than running a
				// search.
				this.NewSearch(string.Empty);
			}

			this.UpdateButtonStates();

			// These subscriptions are never removed here, so the singletons keep this tab alive
			// for as long as they exist.
			IOHandlerModel.Instance.OnVolumeInserted += this.OnVolumeInserted;
			IOHandlerModel.Instance.OnVolumeRemoved += this.OnVolumeRemoved;

			Clipboard.Instance.ItemAdded += this.OnItemAddedToClipboard;
			Clipboard.Instance.ItemRemoved += this.OnItemRemovedFromClipboard;
			TouchInputManager.AddDropTarget(this);
		}

		private void OnItemAddedToClipboard(object sender, DataEventArgs<ItemBase> e)
		{
			this.GrayOutLocalItem(true, e.Data);
		}

		private void OnItemRemovedFromClipboard(object sender, DataEventArgs<ItemBase> e)
		{
			this.GrayOutLocalItem(false, e.Data);
		}

		private void OnSwipeAbort(object sender, DataEventArgs<TouchContact> e)
		{
			ItemBase folderItem = this.CurrentController.FindSelectionByContact(e.Data);
			if (folderItem != null && !folderItem.IsGrayedOut)
			{
				USBResultItem resultItem = folderItem as USBResultItem;
			    // Table application files are never dragged out; a swipe on one of them does
			    // nothing.
			    if (resultItem != null && !mivaVel.Table.Utilities.FileSystem.IsTableApplicationFile(resultItem.FileName))
			    {
			        this.CurrentController.ClearSelection();

			        PasteItemsData pasteItems = new PasteItemsData();
			        pasteItems.Contents.Add(resultItem.BuildPasteItem());

			        SingleItemDnD dragObj = new SingleItemDnD();
			        dragObj.mThumbnail.Source = resultItem.ItemView.ThumbnailImage.Source.CloneCurrentValue();
			        dragObj.mTitle.Content = resultItem.TitleText;
			        // The item is grayed out as soon as the drag starts. OnDropAccepted clears
			        // that again if no target accepts the drop.
			        e.Data.StartDragAndDrop(this, pasteItems, typeof(PasteItemsData), dragObj);
			        e.Data.DragAndDropData.DropAccepted += this.OnDropAccepted;
			        this.GrayOutLocalItem(true, resultItem);
			    }
			}
		}

		private void OnDropAccepted(object sender, DragAndDropData.DropAcceptedEventArgs e)
		{
			PasteItemsData pasteItems = e.Obj.GetData(typeof(PasteItemsData)) as PasteItemsData;
			// An accepted drop leaves the item grayed out. Only a rejected drop restores it.
			if (pasteItems != null && !e.IsAccepted)
			{
				foreach (IPasteItem pasteItem in pasteItems.Contents)
				{
					ItemBase resultItem = this.FindResultItem(pasteItem.BuildItemBase());
					if (resultItem != null)
					{
						this.GrayOutLocalItem(false, resultItem);
					}
				}
			}
		}

		/// <summary>
		/// Called when the back button is pressed (located in the search bar).
		/// </summary>
		/// <param name="sender">Sender of the event.</param>
		/// <param name="e">Additional arguments.</param>
		private void OnBackButtonClick(object sender, EventArgs e)
		{
			// Ignore the back button during a swipe, so the folder cannot change under a drag that
			// is still running.
			if ((this.m_swipeGrid as SwipeableBorder).IsSwiping)
			{
				return;
			}

			// Back first clears an active search. Only when no search term is set does it go up
			// one folder, and at the root it does nothing.
			if (this.m_searchTerm != string.Empty)
			{
				this.m_searchToolbar.ClearSearchTerm();
				this.NewSearch(string.Empty);
			}
			else if (this.m_currentDirectory != this.m_fileStructure.Root)
			{
				this.m_currentDirectory = this.m_currentDirectory.ParentFolder;
				this.NewSearch(string.Empty);
			}
		}

		/// <summary>
		/// Called when the USB key is inserted.
		/// </summary>
		/// <param name="sender">Event sender.</param>
		/// <param name="e">Additional arguments.</param>
		private void OnVolumeInserted(object sender, DataEventArgs<int> e)
		{
			string drive = IOHandlerModel.Instance.GetAvailableDrive();
			// The structure is rebuilt for the newly reported drive, which throws away the
			// previous folder position and any search results.
			this.m_fileStructure = new DirectoryStructure(drive);
			this.m_currentDirectory = this.m_fileStructure.Root;
			this.m_searchToolbar.IsEnabled = true;

			this.NewSearch(string.Empty);
		}

		/// <summary>
		/// Called when the USB key is removed.
		/// </summary>
		/// <param name="sender">Event sender.</param>
		/// <param name="e">Additional arguments.</param>
		private void OnVolumeRemoved(object sender, DataEventArgs<int> e)
		{
			// The old m_fileStructure is kept. It is replaced only when the next key is inserted.
			this.m_searchToolbar.IsEnabled = false;
			this.ShowMessage(StringLibrary.USBKeyNotInserted);
		}

		/// <summary>
		/// Creates a new USB Key controller.
		/// </summary>
		/// <returns>USB Key controller.</returns>
		protected override USBKeyResultsController CreateNewController()
		{
			USBKeyResultsController controller = new USBKeyResultsController();
			controller.ItemDoubleTap += this.OnItemDoubleTap;
			controller.ItemSelected += this.OnItemSelected;
			return controller;
		}

		/// <summary>
		/// Called when a file in the file manager is double tapped.
		/// </summary>
		/// <param name="sender">Event sender.</param>
		/// <param name="e">Event arguments.</param>
		private void OnItemDoubleTap(object sender, DataEventArgs<ItemBase> e)
		{
			this.OpenButtonHandler(null, null);
			this.UpdateButtonStates();
		}

		/// <summary>
		/// Gets the search results from the file system.
		/// </summary>
		protected override void NewSearch()
		{
			// This must run first, because UpdateMaxPages needs m_searchResults to be built, and
			// DoSearch pages through it.
			base.NewSearch();
			this.BuildSearchResults(this.m_searchTerm);
			this.UpdateMaxPages(this.m_searchResults.Count);
			this.DoSearch();

			if (this.m_searchTerm == string.Empty)
			{
				// At the drive root, Info.Name would be the drive itself, so no folder name is
				// shown.
				if (this.m_currentDirectory.Info.ToString() == this.m_currentDirectory.Info.Root.ToString())
				{
					this.SetCurrentFolderName("");
				}
				else
				{
					this.SetCurrentFolderName(this.m_currentDirectory.Info.Name);
				}
			}
			else
			{
				this.SetCurrentFolderName(StringLibrary.SearchResults);
				this.m_searchToolbar.BackButton.IsEnabled = true;
			}
		}

		/// <summary>
		/// Builds the search results for the search term.
		/// </summary>
		/// <param name="searchTerm">Term to search for.</param>
		private void BuildSearchResults(string searchTerm)
		{
			this.m_searchResults = new System.Collections.Generic.List<ItemInfo>();
			// Browsing lists all folders first and then all files, each group in the order the
			// structure gives. A search returns only files, sorted by title without regard to
			// case.
			if (searchTerm == string.Empty)
			{
				// search for folders in the current directory
				foreach(DirectoryStructure.Directory directory in m_currentDirectory.Directories)
				{
					ItemInfo resultItem = this.BuildItemInfo(directory);
					this.m_searchResults.Add(resultItem);
				}
				// search for files in the current directory
				foreach(DirectoryStructure.File file in m_currentDirectory.Files)
				{
					ItemInfo resultItem = this.BuildItemInfo(file);
					this.m_searchResults.Add(resultItem);
				}
			}
			else
			{
				this.m_searchResults.AddRange(this.BuildSearchResults(this.m_currentDirectory, searchTerm));
			}
		}

		/// <summary>
		/// Searches the current directory for anything that matches the search term.
		/// </summary>
		/// <param name="currentDirectory">Directory to start searching from.</param>
		/// <param name="searchTerm">Term to search for.</param>
		/// <returns>Collection of search results.</returns>
		private System.Collections.Generic.IEnumerable<ItemInfo> BuildSearchResults(DirectoryStructure.Directory currentDirectory, string searchTerm)
		{
			System.Collections.Generic.IEnumerable<DirectoryStructure.File> files = currentDirectory.FindFiles(searchTerm);

			System.Collections.Generic.List<ItemInfo> searchResults = new System.Collections.Generic.List<ItemInfo>();

			foreach (DirectoryStructure.File file in files)
			{
				searchResults.Add(this.BuildItemInfo(file));
			}

			// OrderBy is deferred, so the sort actually runs when the caller's AddRange enumerates
			// it.
			return searchResults.OrderBy(item => item.title.ToUpper());
		}

		/// <summary>
		/// Creates an item info class out of the given file.
		/// </summary>
		/// <param name="item">File to create an item info class for.</param>
		/// <returns>The newly created item info.</returns>
		private ItemInfo BuildItemInfo(DirectoryStructure.File item)
		{
			ItemInfo resultItem = new ItemInfo();
			if(mivaVel.Table.Utilities.FileSystem.IsTableApplicationFile(item.Info.Name))
			{
				resultItem.ItemType = ItemBase.Type.TableApplication;
			}
			else
			{
				resultItem.ItemType = ItemBase.Type.TableContent;
			}

			resultItem.fileName = item.Info.FullName;
			resultItem.title = Path.GetFileNameWithoutExtension(item.Info.FullName);
			return resultItem;
		}

		/// <summary>
		/// Creates an item info class out of the given directory.
		/// </summary>
		/// <param name="item">Directory to create an item info class for.</param>
		/// <returns>The newly created item info.</returns>
		private ItemInfo BuildItemInfo(DirectoryStructure.Directory item)
		{
			return new ItemInfo
				{
					ItemType = ItemBase.Type.Folder,
					fileName = item.Info.FullName,
					title = item.Info.Name
				};
		}

		/// <summary>
		/// Gets the search results.
		/// </summary>
		/// <param name="baseController">Controller to fill with results.</param>
		/// <param name="page">Page of results to show.</param>
		protected override void GetSearchResults(ActivityCenter.Controllers.ResultsControllerBase baseController, int page)
		{
			USBKeyResultsController controller = baseController as USBKeyResultsController;

			// With no results, clear the view instead of asking for page 0 of an empty list.
			if (this.MaxPages == 0)
			{
				controller.Clear();
				this.ShowNoResults();
				return;
			}

			try
			{
				ResultsData data = new ResultsData();
				data.TotalResults = this.m_searchResults.Count;

				// Example: with 12 results per page and 30 results, page 2 gives offset 24 and a
				// count of min(12, 6) = 6.
				int offset = page * controller.ResultsPerPage;
				int count = Math.Min(controller.ResultsPerPage, this.m_searchResults.Count - offset);

				data.Results = new ItemInfo[count];

				for(int i = 0; i < count; ++i)
				{
					data.Results[i] = this.m_searchResults[i + offset];
				}

				controller.SetResults(data);
			}
			catch (Exception)
			{
				this.ShowMessage(StringLibrary.NoContentFound);
			}
		}

		public USBKeyResultsController QuickSearch_UNITTESTONLY(string searchTerm)
		{
			CurrentController.Width = CurrentController.Height = 480;
			NewSearch(searchTerm);
			return CurrentController as USBKeyResultsController;
		}
		
		protected override void OpenButtonHandler(object sender, EventArgs e)
		{
			if (this.CurrentSelection == null)
			{
				return;
			}

			this.OpenSelectedItem();
			this.UpdateButtonStates();
		}

		private void OpenSelectedItem()
		{
			if (this.CurrentSelection is FolderItem)
			{
				// FolderItem.FileName holds the full path stored by BuildItemInfo(Directory), so
				// it is used to find the child folder.
				this.m_currentDirectory = this.m_currentDirectory.FindDirectory((this.CurrentSelection as FolderItem).FileName);
				this.NewSearch(string.Empty);
			}
			else
			{
				ApplicationSwitcherWindow.m_mainWindow.OpenUSBTabCurrentItem(false);
			}
		}

		public override void UpdateButtonStates()
		{
			// Buttons are enabled only for an item that is selected and not grayed out; a
			// grayed-out item is one on the clipboard or being dragged.
			if (this.CurrentSelection != null && !this.CurrentSelection.IsGrayedOut)
			{
				this.m_bottomPanel.SetButtons(TabBottomButtonBar.ButtonsState.Protected, false);
				return;
			}

			this.m_bottomPanel.SetButtons(TabBottomButtonBar.ButtonsState.NoSelection, false);
		}

		public void TouchPreviewDrag(object sender, DragEventArgs e)
		{
			e.Handled = true;
			e.Handler = this;
		}

		public void TouchDragOver(object sender, DragEventArgs e)
		{
			e.Handled = true;
			e.Handler = this;

			// Drops from other sources are marked read-only, and TouchDrop always rejects them, so
			// this tab never receives files.
			if (e.DropSource != this)
			{
				e.Indicator = DragAndDropData.IndicatorMode.NoEntry;
			}
		}

		public void TouchDragEnter(object sender, DragEventArgs e)
		{
			e.Handled = true;
			e.Handler = this;
		}

		public void TouchDragLeave(object sender, DragEventArgs e)
		{
			e.Handled = true;
			e.Handler = this;
		}

		public void TouchDrop(object sender, DragEventArgs e)
		{
			e.Handled = true;
			e.Handler = this;
			e.IsDropAccepted = false;
		}
	}
}
