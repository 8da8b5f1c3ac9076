/*
 * Presents online search results as a content tab. A filter popup holds the query options, and
 * paged Query results feed the results controller. The constructor configures the toolbar, shows a
 * connecting message, and waits for the popup to report initialization, which triggers the first
 * empty-term search or a network error. Each new search clears downloads, closes the popup, and
 * runs a one-result query to learn the page count before fetching pages. The tab also unlinks
 * results from deleted local items, and it never accepts a drop.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using ActivityCenter.Controllers;
using ActivityCenter.Controls;
using ActivityCenter.LocalContent.Models;
using ActivityCenter.Resources;
using ActivityCenter.ZALVINEX.Controllers;
using mivaVel.Controls;
using mivaVel.Input;
using mivaVel.Input.DragAndDrop;
using mivaVel.Resources;
using mivaVel.Table.Utilities;
using DragEventArgs = mivaVel.Input.DragAndDrop.DragEventArgs;
using ImageLibrary = ActivityCenter.Resources.ImageLibrary;

namespace ActivityCenter.ZALVINEX.UI
{
	public class ZALVINEXTab : ContentTabBase<ZALVINEXResultsController>, IDropTarget
	{
		#region Constants
		private const double DONE_BUTTON_WIDTH = 80;
		private const double DONE_BUTTON_HEIGHT = 40;

		protected const int BTN_HEIGHT = 28;
		protected const int BTN_PADDING = 10;
		protected const int BTN_MARGIN = 5;
		#endregion

		private ZALVINEXFilterPopup m_FilterPopup;

		public ZALVINEXTab() : base(ImageLibrary.ZALVINEXButtons.ZALVINEXIcon, StringLibrary.ZALVINEXContent)
		{
			m_bottomPanel.Mode = TabBottomButtonBar.ButtonsMode.None;
			m_pagination.IsShowingNumbers = true; // Show pages on ZALVINEX pagination controls

			SetupFilterPanel();

            m_searchToolbar.IsFilterButtonVisible = true;
            m_searchToolbar.NewFolderButton.Visibility = Visibility.Collapsed;
            m_searchToolbar.BackButton.Visibility = Visibility.Collapsed;
            m_searchToolbar.VerticalSeparator.Visibility = Visibility.Collapsed;
            m_searchToolbar.FilterButtonText = m_FilterPopup.GetFilterUserString(false);
            m_searchToolbar.SearchFilterClick += ShowSearchFilters;
            m_searchToolbar.HintText = StringLibrary.EmptySearchTermText;
            m_searchToolbar.FolderName.Visibility = Visibility.Collapsed;
		    m_searchToolbar.FolderName.Height = 0;
            m_searchToolbar.Height = 48;

			// The first search waits until the filter popup finishes initializing, because
			// NewSearch checks its IsFilterOK and builds queries from it. A failed initialization
			// shows the network error instead.
			m_FilterPopup.InitializationFinished += FiltersPanel_InitializationFinished;
			m_FilterPopup.InitializationFailing += FiltersPanel_InitializationFailing;

			ShowMessage(StringLibrary.ConnectingToZalvinex);

			ContentDatabaseManager.TableContentWithEvents contentDB = ContentDatabaseManager.GetContentDatabase() as ContentDatabaseManager.TableContentWithEvents;
			// Deletions in the local content database are relayed to OnCMItemDeleted so that
			// matching results drop their link.
			contentDB.OnActivityDeleted += OnCMItemDeleted;

			TouchInputManager.AddDropTarget(this);
		}

		void FiltersPanel_InitializationFailing(object sender, EventArgs e)
		{
			Utilities.SafeInvoke
				(
					delegate
					{
						ShowError(StringLibrary.ZALVINEXNetworkError);
					}
				);
		}

		void FiltersPanel_InitializationFinished(object sender, EventArgs e)
		{
			// The filter button caption is refreshed from the now-ready filters before the first
			// search runs with an empty term.
			QueryChanged(this, null);
			NewSearch(string.Empty);
		}

		private void SetupFilterPanel()
		{
			m_FilterPopup = new ZALVINEXFilterPopup();

			Grid.SetRow(m_FilterPopup, 1);
			Grid.SetColumn(m_FilterPopup, 0);
			m_mainLayoutGrid.Children.Add(m_FilterPopup);
			m_FilterPopup.Visibility = Visibility.Collapsed;
			m_FilterPopup.Margin = new Thickness(0, -16, 0, 0);
			m_FilterPopup.HorizontalAlignment = HorizontalAlignment.Left;
			m_FilterPopup.VerticalAlignment = VerticalAlignment.Top;
			m_FilterPopup.QueryChanged += QueryChanged;

            m_searchToolbar.FilterButtonText = m_FilterPopup.GetFilterUserString(false);
        }

		public void Clear(object sender, RoutedEventArgs e)
		{
			DownloadManager.Instance.Clear();
		}

		protected override void NewSearch()
		{
			DownloadManager.Instance.Clear();

			if (m_FilterPopup.Visibility == Visibility.Visible)
			{
				HideSearchFilter();
			}

			// The search runs only when the filters are valid and the count query finds at least
			// one page. Otherwise the message shown by DetermineMaxPages stays on screen.
			if (m_FilterPopup.IsFilterOK)
			{
				m_pagination.Reset();
				if (DetermineMaxPages() > 0)
				{
					DoSearch();
				}
			}
		}

		private int DetermineMaxPages()
		{
			Query query;
			BuildMessage noResultsMsg = null;
			QueryBuilder queryBuilder = m_FilterPopup.GetFilterQueryBuilder();
			queryBuilder.SearchTerm = m_searchTerm;
			// A page size of 1 keeps this query small, since only TotalResults is read and
			// UpdateMaxPages turns it into the page count.
			queryBuilder.PageSize = 1;
			queryBuilder.PageNo = 0;

			query = new Query(queryBuilder.Build());
			query.ResponseTimeout = Registry.Download.QueryResponseTimeout;
			try
			{
				ResultsData results = query.GetResults();
				UpdateMaxPages(results.TotalResults);

				// With zero pages, a no-results message is built lazily from the search term and
				// the filter summary.
				if (MaxPages == 0)
				{
					noResultsMsg = (param) => BuildNoResultsMessage(param, m_FilterPopup.GetFilterUserString(true), queryBuilder);
					ShowMessage(noResultsMsg);
				}
			}
			catch (Exception ex)
			{
				// On failure the page count is forced to 0, so NewSearch skips DoSearch and
				// GetSearchResults just clears the controller.
				UpdateMaxPages(0);
				ShowError(StringLibrary.ZALVINEXNetworkError);
			}

			return MaxPages;
		}

		public override void DoSearch()
		{
			// A failed base search disables swiping and the filter button; a successful one
			// re-enables the filter button.
			try
			{
				base.DoSearch();
			    m_searchToolbar.FilterButton.IsEnabled = true;
			}
			catch (Exception e)
			{
			    m_swipeGrid.IsSwipeEnabled = false;
				m_searchToolbar.FilterButton.IsEnabled = false;
				ShowError(StringLibrary.ZALVINEXNetworkError);
			}
		}

		protected override void GetSearchResults(ResultsControllerBase baseController, int page)
		{
			ZALVINEXResultsController controller = baseController as ZALVINEXResultsController;
			if (MaxPages == 0)
			{
				controller.Clear();
				return;
			}

			QueryBuilder queryBuilder = m_FilterPopup.GetFilterQueryBuilder();
			queryBuilder.SearchTerm = m_searchTerm;
			queryBuilder.PageSize = controller.ResultsPerPage;
			queryBuilder.PageNo = page;

			Query query = new Query(queryBuilder.Build());
			query.ResponseTimeout = Registry.Download.QueryResponseTimeout;
			try
			{
				ResultsData results = query.GetResults();
				controller.SetResults(results);
			}
			catch (Exception e)
			{
				ShowError(StringLibrary.ZALVINEXNetworkError);
				m_pagination.Reset();
				m_pagination.DisablePagination();
			}
		}

		private void BuildNoResultsMessage(InlineCollection inlines, string filterString, QueryBuilder queryBuilder)
		{
			// Example: term "maths" and a summary of StringLibrary.Filter followed by " Grade 5,
			// Science" give the list maths, Grade 5, Science. Each entry is trimmed, bolded and
			// separated by the localized And.
			filterString = filterString.Replace(StringLibrary.Filter, "");
			filterString = filterString.Trim();
			var filters = new List<string>();

			if (queryBuilder.SearchTerm != string.Empty)
			{
				filters.Add(queryBuilder.SearchTerm);
			}

			filters.AddRange(filterString.Split(new char[] { ',' }));
			// List.Remove drops only the first empty string, such as the single entry left when
			// the summary is empty.
			filters.Remove(string.Empty);

		    inlines.Add(new Run(StringLibrary.NoResults + "\r\n\r\n"));

			bool first = true;
			foreach (string filter in filters)
			{
				if (!first)
				{
					inlines.Add(new Run(" " + StringLibrary.And + " "));
				}
				first = false;
				inlines.Add(new Bold(new Run(filter.Trim())));
			}
		}

		private void ShowSearchFilters(object sender, EventArgs e)
		{
			// Closing the popup through the filter button also reruns the search with the current
			// term, so filter changes take effect.
			if (m_FilterPopup.Visibility == Visibility.Visible)
			{
				HideSearchFilter();
				NewSearch(m_searchTerm);
			}
			else
			{
				ShowSearchFilter();
			}
		}

		private void ShowSearchFilter()
		{
			m_FilterPopup.Visibility = Visibility.Visible;

			// Example: a 300-wide search column and a 40-wide filter button give width 300 + 3 -
			// 50 = 253 and height 40 - 2 = 38. The button's width serves as the height.
			double width = m_searchToolbar.SearchExprCol.ActualWidth;
			double height = m_searchToolbar.FilterButton.ActualWidth;

			width += 3;
			height -= 2;

			var rightMargin = 50;
			width -= rightMargin;

			m_FilterPopup.Margin = new Thickness(rightMargin, m_FilterPopup.Margin.Top, 0, 0);
			m_FilterPopup.Width = m_mainLayoutGrid.ActualWidth - (rightMargin * 2);

			m_FilterPopup.ShowTopJoinUI(width, height);

		    m_searchToolbar.FilterButtonArrow(System.Windows.Controls.ExpandDirection.Up);
		}

		private void HideSearchFilter()
		{
            m_FilterPopup.Visibility = Visibility.Collapsed;
		    m_searchToolbar.FilterButtonArrow(System.Windows.Controls.ExpandDirection.Down);
		}

		private void QueryChanged(object sender, RoutedEventArgs e)
		{
			m_searchToolbar.FilterButtonText = m_FilterPopup.GetFilterUserString(false);
		}

		/// <summary>
		/// Sets the term directly and calls DoSearch, skipping NewSearch's filter check and page
		/// count query.
		/// </summary>
		public ZALVINEXResultsController QuickSearch_UNITTESTONLY(string query)
		{
			CurrentController.Width = CurrentController.Height = 480;
			m_searchTerm = query;
			DoSearch();
			var completedController = CurrentController as ZALVINEXResultsController;
			return completedController;
		}

		#region Handle Incoming Events
		private void OnCMItemDeleted(object sender, ContentDatabaseManager.TableContentWithEvents.TableItemInfo e)
		{
			Utilities.SafeInvoke(delegate
			{
				IterateOverItems((item) => 
				{
					// Only the first item whose CMID matches the deleted ID is cleared; the
					// callback returns false for it and true for every other item.
					if (item is Item)
					{
						var CMItem = item as Item;
						if (CMItem.CMID == e.ID)
						{
							CMItem.ClearCMID();
							return false;
						}
					}

					return true;
				});
			});
		}
		#endregion

		public override void UpdateButtonStates()
		{
		}

		#region IDropTarget Members

		public void TouchPreviewDrag(object sender, DragEventArgs e)
		{
			e.Handled = true;
			e.Handler = this;
		}

		public void TouchDragOver(object sender, DragEventArgs e)
		{
			e.Handled = true;
			e.Handler = this;

			// Drags from other sources show the no-entry indicator, and TouchDrop refuses every
			// drop.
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

		#endregion
	}
}
