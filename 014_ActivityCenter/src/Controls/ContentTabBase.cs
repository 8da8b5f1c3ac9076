/*
 * Builds an abstract tab for browsing paged search results by touch. The tab has a header with an
 * icon and a label, a search toolbar, a swipeable results area and a bottom bar that holds action
 * buttons and pagination. Three results controllers sit in a linked list as the previous, current
 * and next page, and all three are shown side by side in the swipe grid, so a neighbouring page is
 * already loaded when the user swipes. A swipe gesture or a pagination arrow starts the animation
 * and moves the page number; when the animation completes, the list is rotated, the grid is
 * rebound and the newly exposed neighbour is refilled through the abstract GetSearchResults.
 * Errors, warnings and empty results hide the grid and show text in a centred message panel until
 * DoSearch shows the grid again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using System.Windows;
using System.Windows.Documents;
using mivaVel.Controls;
using mivaVel.Extensions;
using mivaVel.Table.Utilities;
using mivaVel.Resources;
using ActivityCenter.Controllers;
using Extensions = mivaVel.Extensions;
using mivaVel.Behaviors;
using mivaVel.Input;

namespace ActivityCenter.Controls
{
    /// <summary>
    /// Subclasses supply GetSearchResults and UpdateButtonStates; T needs a parameterless
    /// constructor so that CreateNewController can build one controller for each page slot.
    /// </summary>
    public abstract class ContentTabBase<T> : TabItem where T:ResultsControllerBase,new()
    {
        private const int TAB_HEADER_ICON_WIDTH = 30;
        private const int TAB_HEADER_ICON_HEIGHT = 30;
        private const int TAB_HEADER_MARGIN = 6;

        /// <summary>
        /// Fraction of the canvas width given to the message text; the rest is split equally into
        /// left and right margins in MessageContainer.OnSizeChanged.
        /// </summary>
        protected const double MESSAGE_RELATIVE_SIZE = (2 / 3.0);

        /// <summary>
        /// Canvas background used by HoverFeedback while highlighting is on; it is created once and
        /// reused.
        /// </summary>
        private System.Windows.Media.Brush m_BackgroundHighlight = new SolidColorBrush(Registry.Colors.DropHighlight);

        protected SearchToolbar m_searchToolbar;
        protected SwipeableMultiGrid m_swipeGrid;
        protected Canvas m_swipeCanvas;

        /// <summary>
        /// Holds three controllers after construction: First is the previous page, the middle node
        /// is the current page and Last is the next page. LoadNextPage and LoadPreviousPage each
        /// remove one end and add one node, so the count stays at three.
        /// </summary>
        protected LinkedList<T> m_controllerList;

        protected Pagination m_pagination;
        protected TabBottomButtonBar m_bottomPanel;

        protected Grid m_mainLayoutGrid;

        private MessageContainer m_MessageContainer;

        /// <summary>
        /// Tracks the name of the tab.
        /// Used to set the default folder name.
        /// </summary>
        private string m_tabName;
        /// <summary>
        /// The current search term for this tab
        /// </summary>
        protected string m_searchTerm;

        /// <summary>
        /// Updates the state of the back, delete, rename, and open buttons
        /// based on what the user selects
        /// </summary>
        public abstract void UpdateButtonStates();

        /// <summary>
        /// The results controller representing the previous page of results.
        /// </summary>
        protected ResultsControllerBase PreviousController
        {
            get
            {
                return m_controllerList.First.Value;
            }
        }

        /// <summary>
        /// The results controller representing the current page of results.
        /// </summary>
        protected ResultsControllerBase CurrentController
        {
            get
            {
                // The middle node is valid because the constructor and both load methods keep
                // exactly three controllers in the list.
                return m_controllerList.First.Next.Value;
            }
        }

        /// <summary>
        /// The results controller representing the next page of results.
        /// </summary>
        protected ResultsControllerBase NextController
        {
            get
            {
                return m_controllerList.Last.Value;
            }
        }

        /// <summary>
        /// Handles a click on the open button.
        /// </summary>
        protected virtual void OpenButtonHandler(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Handles a click on the delete button.
        /// </summary>
        protected virtual void DeleteButtonHandler(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Handles a click on the rename button.
        /// </summary>
        protected virtual void RenameButtonHandler(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// The delegate that builds the message content.
        /// </summary>
        /// <param name="inlines"></param>
        public delegate void BuildMessage(InlineCollection inlines);

        /// <summary>
        /// Builds the whole visual tree once: the header, the button bar with pagination docked on
        /// the right, a three-row grid (search toolbar auto, results star, bottom bar auto) and the
        /// three controllers. CreateNewController is virtual and is called here, so an override
        /// runs before the derived class's own constructor body and must not depend on fields set
        /// there.
        /// </summary>
        public ContentTabBase(Uri iconUri, string label)
        {
            Image icon = new Image();

            // A null URI leaves the image without a source, but it still takes its margin in the
            // header.
            if (iconUri != null)
            {
                icon.Source = new BitmapImage(iconUri);
            }

            icon.Margin = new Thickness(0, 5, 5, 5);
            // The icon is capped at 30 by 30 but may be smaller.
            icon.MaxWidth = TAB_HEADER_ICON_WIDTH;
            icon.MaxHeight = TAB_HEADER_ICON_HEIGHT;

            TextBlock message = new TextBlock();
            message.Text = label;
            message.FontSize = 18;
            message.VerticalAlignment = VerticalAlignment.Center;

            m_tabName = label;

            StackPanel header = new StackPanel();
            header.Orientation = System.Windows.Controls.Orientation.Horizontal;
            header.Children.Add(icon);
            header.Children.Add(message);
            header.Margin = new Thickness(TAB_HEADER_MARGIN, 0, TAB_HEADER_MARGIN, 0);
            Header = header;

            m_bottomPanel = new TabBottomButtonBar();
            m_bottomPanel.m_OpenButton.Click += OpenButtonHandler;
            m_bottomPanel.m_DeleteButton.Click += DeleteButtonHandler;
            m_bottomPanel.m_RenameButton.Click += RenameButtonHandler;
            m_bottomPanel.Mode = TabBottomButtonBar.ButtonsMode.None;

            m_pagination = new Pagination();
            m_pagination.AutoNavigate = false;
            m_pagination.IsShowingNumbers = true;
            // NavigateNextPage and NavigatePreviousPage are routed through the same swipe methods
            // a gesture uses, so both paths animate and move the page number in the same way.
            m_pagination.PageChanged += OnPaginationPageChanged;
            m_pagination.NavigateNextPage += OnPaginationNextPage;
            m_pagination.NavigatePreviousPage += OnPaginationPreviousPage;

            m_bottomPanel.m_DockPanel.Children.Add(m_pagination.MainControl);
            DockPanel.SetDock(m_pagination.MainControl, System.Windows.Controls.Dock.Right);

            m_mainLayoutGrid = new Grid();

            RowDefinition searchRow = new RowDefinition();
            RowDefinition resultsRow = new RowDefinition();
            RowDefinition navigationRow = new RowDefinition();

            searchRow.Height = GridLength.Auto;
            resultsRow.Height = new GridLength(1, GridUnitType.Star);
            navigationRow.Height = GridLength.Auto;

            m_mainLayoutGrid.RowDefinitions.Add(searchRow);
            m_mainLayoutGrid.RowDefinitions.Add(resultsRow);
            m_mainLayoutGrid.RowDefinitions.Add(navigationRow);

            m_searchToolbar = new SearchToolbar();
            m_searchToolbar.IsFilterButtonVisible = false;
            m_searchToolbar.StartSearchClick += StartSearchClick;

            // initialize our three controllers
            m_controllerList = new LinkedList<T>();
            // All three controllers are fresh, so adding each one at the front gives the same
            // previous, current and next layout as any other order would.
            m_controllerList.AddFirst(CreateNewController());
            m_controllerList.AddFirst(CreateNewController());
            m_controllerList.AddFirst(CreateNewController());

            // initialize our swipeable grid
            m_swipeGrid = new SwipeableMultiGrid();
            m_swipeGrid.SwipeGesture += OnSwipeGesture;
            m_swipeGrid.SwipeAnimationComplete += OnSwipeAnimationComplete;
            // The grid is bound to the list order, so after any rotation ResetSwipeElements must
            // rebind it.
            m_swipeGrid.SetGridElements(PreviousController, CurrentController, NextController);

            // A preview handler sees contacts on the grid before its children do; it is used to
            // clear the selection when a touch falls outside the selected item.
            TouchInputManager.AddPreviewTouchContactDownHandler(m_swipeGrid, OnSwipePreviewTouchDown);

            m_swipeCanvas = new Canvas();
            m_swipeCanvas.Background = System.Windows.Media.Brushes.Transparent;

            m_MessageContainer = new MessageContainer();

            // The canvas does not size its children, so the swipe grid and the message panel are
            // resized by hand whenever the canvas changes size.
            m_swipeCanvas.SizeChanged += (s, e) =>
            {
                m_swipeGrid.ResizeGrid(e.NewSize.Width, e.NewSize.Height);
                m_MessageContainer.OnSizeChanged(e.NewSize.Width, e.NewSize.Height);
            };

            // Add a dockpanel to position the right hand pagination toolbar.  This should be removed when the controller size changes
            DockPanel dock = new DockPanel();
            dock.LastChildFill = true;

            // The dock shares row 1 with the canvas and serves only to measure that row. On its
            // size change it copies the size to the canvas, which fires the canvas handler above,
            // and then removes itself from the grid.
            dock.SizeChanged += (s, e) => {
                m_swipeCanvas.Width = e.NewSize.Width;
                m_swipeCanvas.Height = e.NewSize.Height;
                m_mainLayoutGrid.Children.Remove(dock);
            };
            

            m_swipeCanvas.Children.Add(m_swipeGrid);
            // Added after the swipe grid so that the message panel draws on top of it.
            m_swipeCanvas.Children.Add(m_MessageContainer.Container);

            // Add the major elements
            Grid.SetRow(m_searchToolbar, 0);
            Grid.SetRow(m_swipeCanvas, 1);
            Grid.SetRow(dock, 1);
            Grid.SetRow(m_bottomPanel, 2);

            m_mainLayoutGrid.Children.Add(m_searchToolbar);
            m_mainLayoutGrid.Children.Add(m_swipeCanvas);
            m_mainLayoutGrid.Children.Add(dock);
            m_mainLayoutGrid.Children.Add(m_bottomPanel);

            BorderThickness = new Thickness(0);
            Content = m_mainLayoutGrid;
        }

        /// <summary>
        /// Clicking anywhere on the table will clear the selection unless the
        /// click is on the selected content.  This is the PreviewTouchHandler
        /// that manages that behavior.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void OnSwipePreviewTouchDown(object sender, TouchContactEventArgs e)
        {
            // If the touch lands on any selected item's view, the selection is kept;
            // IntersectsPoint is tested against RootControl, the same root the contact position
            // comes from.
            foreach (ItemBase result in this.CurrentController.ResultItems)
            {
                if (result.IsSelected && result.ItemView != null && result.ItemView.IntersectsPoint(TouchInputManager.RootControl, e.TouchContact.Position))
                {
                    return;
                }
            }

            // No selected item was hit, so a touch anywhere else in the grid clears the current
            // page's selection.
            CurrentController.ClearSelection();
        }

        /// <summary>
        /// This is the handler associated with the swipe complete event.  Depending on what
        /// direction we went in, will launch loading the next or previous pages.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void OnSwipeAnimationComplete(object sender, HorizontalSwipeBehavior.SwipeEventArg e)
        {
            // The animation has already moved the pages, so this handler only rotates the
            // controllers and loads data. Left means the next page was revealed and Right means
            // the previous one.
            if (e.Direction == HorizontalSwipeBehavior.SwipeDirection.Left)
            {
                LoadNextPage();
            }
            else if (e.Direction == HorizontalSwipeBehavior.SwipeDirection.Right)
            {
                LoadPreviousPage();
            }
        }

        /// <summary>
        /// This is the API to start the swipe to the next page.  This
        /// will trigger the animation and also update the pagination when
        /// the animation is complete
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void OnSwipeGesture(object sender, HorizontalSwipeBehavior.SwipeEventArg e)
        {
            // Left maps to the next page and Right to the previous one, the same mapping used when
            // the animation completes.
            if (e.Direction == HorizontalSwipeBehavior.SwipeDirection.Left)
            {
                GotoNextPage();
            }
            else if (e.Direction == HorizontalSwipeBehavior.SwipeDirection.Right)
            {
                GotoPreviousPage();
            }
        }

        /// <summary>
        /// The current page number from the paginator
        /// </summary>
        protected int CurrentPage
        {
            get
            {
                return m_pagination.CurrentPage;
            }
        }

        /// <summary>
        /// The max pages in the paginator
        /// </summary>
        protected int MaxPages
        {
            get
            {
                return m_pagination.MaxPages;
            }
        }

        /// <summary>
        /// Update the max pages for a given number of items.  Will compute
        /// the number of pages based on the number of items per page
        /// </summary>
        /// <param name="itemCount"></param>
        protected void UpdateMaxPages(int itemCount)
        {
            // Rounds up: 25 items at 10 per page gives 25 / 10 = 2, plus 1 for the remainder of 5,
            // so 3 pages; 20 items gives exactly 2. A count of zero or less disables pagination
            // and sets MaxPages to 0.
            int maxPages = 0;
            if (itemCount > 0)
            {
                maxPages = itemCount / CurrentController.ResultsPerPage;

                if (itemCount % CurrentController.ResultsPerPage != 0)
                {
                    maxPages++;
                }
            }
            else
            {
                m_pagination.DisablePagination();
            }

            m_pagination.MaxPages = maxPages;
        }

        /// <summary>
        /// Go to page will update the current page of the paginator
        /// </summary>
        /// <param name="page"></param>
        protected void GoToPage(int page)
        {
            // Only sets the paginator's page; no results are loaded in this method.
            m_pagination.CurrentPage = page;
        }

        #region paging
        /// <summary>
        /// Go to the next page of results.
        /// </summary>
        private void GotoNextPage()
        {
            // The page number moves only when AnimateSwipeLeft returns true, so a refused swipe
            // leaves pagination unchanged; loading waits for OnSwipeAnimationComplete.
            if (m_swipeGrid.AnimateSwipeLeft())
            {
                m_pagination.CurrentPage++;
            }
        }

        /// <summary>
        /// Go to the previous page of results.
        /// </summary>
        private void GotoPreviousPage()
        {
            if (m_swipeGrid.AnimateSwipeRight())
            {
                m_pagination.CurrentPage--;
            }
        }

        /// <summary>
        /// Load the next page of results.
        /// </summary>
        protected virtual void LoadNextPage()
        {
            // Rotates forward: with the list [A, B, C], A is dropped and a new D is appended. That
            // gives previous B, current C (the page just swiped to) and an empty next D, which
            // LoadNextPageResults then fills with page CurrentPage + 1.
            m_controllerList.RemoveFirst();
            m_controllerList.AddLast(CreateNewController());

            ResetSwipeElements();

            LoadNextPageResults();
        }

        /// <summary>
        /// Load the previous page of results.
        /// </summary>
        protected virtual void LoadPreviousPage()
        {
            // Mirror of LoadNextPage: with [A, B, C], C is dropped and a new controller is put in
            // front. A becomes the current page and the new first node is filled with page
            // CurrentPage - 1.
            m_controllerList.RemoveLast();
            m_controllerList.AddFirst(CreateNewController());

            ResetSwipeElements();

            LoadPreviousPageResults();
        }

        /// <summary>
        /// Resets the grid element.  Used in the swipe animation complete.
        /// </summary>
        protected void ResetSwipeElements()
        {
            // Rebinds the grid to the rotated list and sets the translation back to SwipeOffset so
            // the new current page sits in view. It then enables each swipe direction only where
            // the paginator has a page, refreshes the buttons and finally calls SetCurrent on the
            // middle controller.
            m_swipeGrid.SetGridElements(PreviousController, CurrentController, NextController);
            m_swipeGrid.TranslateTransform.X = m_swipeGrid.SwipeOffset;
            m_swipeGrid.IsSwipeForwardEnabled = m_pagination.CanGoForward;
            m_swipeGrid.IsSwipeBackwardEnabled = m_pagination.CanGoBack;
            UpdateButtonStates();
            CurrentController.SetCurrent();
        }

        private void OnPaginationNextPage(object sender, Pagination.PageChangedEventArgs args)
        {
            GotoNextPage();
        }

        private void OnPaginationPreviousPage(object sender, Pagination.PageChangedEventArgs args)
        {
            GotoPreviousPage();
        }

        private void OnPaginationPageChanged(object sender, Pagination.PageChangedEventArgs args)
        {
            // A change to the same page does nothing.
            if (args.CurrentPage == args.PriorPage)
            {
                return;
            }

            // Adjacent pages reuse the preloaded neighbour by animating, and the controller
            // rotation follows on completion; the paginator has already changed the page number,
            // so it is not changed again here. Any larger jump, for example from page 3 to page 7,
            // has no preloaded page and runs a full DoSearch for the new current page.
            if (args.CurrentPage == (args.PriorPage + 1))
            {
                m_swipeGrid.AnimateSwipeLeft();
            }
            else if (args.CurrentPage == (args.PriorPage - 1))
            {
                m_swipeGrid.AnimateSwipeRight();
            }
            else
            {
                DoSearch();
            }
        }

        #endregion

        #region abstract methods
        /// <summary>
        /// Create a new controller instance
        /// </summary>
        /// <returns></returns>
        protected virtual T CreateNewController()
        {
            // Uses the parameterless constructor that the new() constraint on T guarantees.
            T controller = Activator.CreateInstance<T>();
            return controller;
        }

        /// <summary>
        /// Perform the controller search.
        /// </summary>
        /// <param name="controller">The parent results controller</param>
        /// <param name="page">The current results page</param>
        protected abstract void GetSearchResults(ResultsControllerBase controller, int page);

        /// <summary>
        /// The current search selection
        /// </summary>
        public ItemBase CurrentSelection
        {
            get
            {
                // The selection comes from the middle, visible controller, not from the preloaded
                // neighbours.
                return CurrentController.CurrentSelection;
            }
        }
        #endregion

        #region search
        /// <summary>
        /// When a search is started restore to first page and show search message.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void StartSearchClick(object sender, DataEventArgs<string> e)
        {
            // The toolbar's search text becomes the new search term.
            NewSearch(e.Data);
        }

        /// <summary>
        /// On resize any shown results should be refreshed based on the new size.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected virtual void OnControllerSizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
            // Resizing restarts the search with an empty term, so the previous term is not carried
            // over.
            NewSearch(string.Empty);
        }

        /// <summary>
        /// Reset the pagination and show the search message.
        /// </summary>
        protected virtual void NewSearch(string searchTerm)
        {
            // The term is stored before the overridable parameterless NewSearch runs, so an
            // override can read m_searchTerm. Any exception from that call is shown as the network
            // error message, with the grid hidden.
            m_searchTerm = searchTerm;
            try
            {
                NewSearch();
            }
            catch (System.Exception)
            {
                ShowError(StringLibrary.ZALVINEXNetworkError);
            }
        }

        protected void ShowError(string message)
        {
            // Resets and disables pagination and hides the grid so that no earlier page stays
            // visible; only DoSearch makes the grid visible again. Unlike the message overloads,
            // this shows the error icon with the text.
            m_pagination.Reset();
            m_pagination.DisablePagination();
            m_swipeGrid.Visibility = Visibility.Hidden;
            m_MessageContainer.ShowError(message);
        }

        protected void ShowWarning(string message)
        {
            // Warnings look the same as plain messages, with no icon.
            ShowMessage(message);
        }

        protected void ShowMessage(string message)
        {
            m_pagination.Reset();
            m_pagination.DisablePagination();
            m_swipeGrid.Visibility = Visibility.Hidden;
            m_MessageContainer.ShowMessage(message);
        }

        /// <summary>
        /// Same as the string overload, but the caller builds formatted inlines, as ShowNoResults
        /// does for the bold search term.
        /// </summary>
        protected void ShowMessage(BuildMessage messageBuilder)
        {
            m_pagination.Reset();
            m_pagination.DisablePagination();
            m_swipeGrid.Visibility = Visibility.Hidden;
            m_MessageContainer.ShowMessage(messageBuilder);
        }

        protected void BuildNoResultsMessage(InlineCollection inlines, string searchTerm)
        {
            // Example: the term "  cats " gives the no-results text, a blank line, and then "cats"
            // in bold.
            inlines.Add(new Run(StringLibrary.NoResults + "\r\n\r\n"));
            inlines.Add(new Bold(new Run(searchTerm.Trim())));
        }

        protected void ShowNoResults()
        {
            // Only an exactly empty term shows the generic no-content text. Any other term,
            // including one made only of whitespace, gets the builder form with the trimmed term
            // in bold.
            if (m_searchTerm != string.Empty)
            {
                ShowMessage((inlines) => { BuildNoResultsMessage(inlines, m_searchTerm); });
            }
            else
            {
                ShowMessage(StringLibrary.NoContentFound);
            }
        }

        public virtual void DoSearch()
        {
            // Restores the grid and hides the message panel if an earlier Show call hid the grid.
            if (m_swipeGrid.Visibility != Visibility.Visible)
            {
                m_swipeGrid.Visibility = Visibility.Visible;
                m_MessageContainer.Hide();
            }

            // The current page is fetched first and then both neighbours, so a later swipe in
            // either direction finds its page already loaded.
            GetSearchResults(CurrentController, m_pagination.CurrentPage);
            LoadPreviousPageResults();
            LoadNextPageResults();

            UpdateButtonStates();
        }

        private void LoadNextPageResults()
        {
            // Swiping forward is allowed only when a next page exists; otherwise the next
            // controller is cleared and the grid cannot swipe that way.
            if (m_pagination.CanGoForward)
            {
                m_swipeGrid.IsSwipeForwardEnabled = true;
                GetSearchResults(NextController, m_pagination.CurrentPage + 1);
            }
            else
            {
                m_swipeGrid.IsSwipeForwardEnabled = false;
                NextController.Clear();
            }
        }

        private void LoadPreviousPageResults()
        {
            // Mirrors LoadNextPageResults for page CurrentPage - 1; when the paginator cannot go
            // back, the previous controller is cleared and backward swiping is disabled.
            if (m_pagination.CanGoBack)
            {
                m_swipeGrid.IsSwipeBackwardEnabled = true;
                GetSearchResults(PreviousController, m_pagination.CurrentPage - 1);
            }
            else
            {
                m_swipeGrid.IsSwipeBackwardEnabled = false;
                PreviousController.Clear();
            }
        }

        /// <summary>
        /// Reset the pagination
        /// </summary>
        protected virtual void NewSearch()
        {
            // Overrides run here, after NewSearch(string) has stored the term; the base version
            // only resets the paginator.
            m_pagination.Reset();
        }
        #endregion

        protected void IterateOverItems(Func<UIElement,bool> itemHandler)
        {
            // Visits each child of the swipe grid, and for a UserControl whose Content is a Grid,
            // passes that grid's children to itemHandler. Returning false ends only the loop over
            // the current grid, because the outer lambda has no way to stop the swipe grid's own
            // iteration.
            m_swipeGrid.IterateOverChildren(child =>
            {
                if (child is UserControl)
                {
                    UserControl userControl = child as UserControl;
                    if (userControl.Content is Grid)
                    {
                        Grid grid = userControl.Content as Grid;
                        foreach (UIElement element in grid.Children)
                        {
                            if (!itemHandler(element)) break;
                        }
                    }
                }
            });
        }

        protected void GrayOutLocalItem(bool isGrayedOut, ItemBase item)
        {
            // Looks up the displayed item that represents the same thing as item; nothing happens
            // if no such item is shown.
            ItemBase resultItem = FindResultItem(item);
            if (resultItem != null)
            {
                resultItem.IsGrayedOut = isGrayedOut;
                // Buttons are refreshed only when the changed item is the current selection,
                // because the button states follow the selection.
                if (CurrentSelection == resultItem)
                {
                    UpdateButtonStates();
                }
            }
        }

        protected ItemBase FindResultItem(ItemBase item)
        {
            ItemBase result = null;
            IterateOverItems(element =>
            {
                ItemBase currentItem = element as ItemBase;
                // Matches with RepresentsTheSame rather than by reference, so an item obtained
                // elsewhere finds its displayed counterpart; returning false stops scanning the
                // rest of that grid.
                if (currentItem != null && item.RepresentsTheSame(currentItem))
                {
                    result = currentItem;
                    return false;
                }
                return true;
            });

            return result;
        }

        protected void SetCurrentFolderName(string s)
        {
            // An empty name shows the tab's own label and disables the back button. A null name is
            // not equal to the empty string, so it takes the other branch.
            if (s == string.Empty)
            {
                m_searchToolbar.FolderName.Text = m_tabName;
                m_searchToolbar.BackButton.IsEnabled = false;
            }
            else
            {
                m_searchToolbar.FolderName.Text = s;
                m_searchToolbar.BackButton.IsEnabled = true;
            }
        }

        /// <summary>
        /// Highlights the results area with the drop highlight colour while on and returns it to
        /// transparent when off.
        /// </summary>
        protected void HoverFeedback(bool isOn)
        {
            if (isOn)
            {
                m_swipeCanvas.Background = m_BackgroundHighlight;
            }
            else
            {
                m_swipeCanvas.Background = Brushes.Transparent;
            }
        }

        protected void OnItemSelected(object sender, DataEventArgs<ItemBase> e)
        {
            // Any selection change refreshes the button states.
            UpdateButtonStates();
        }
        /// <summary>
        /// Handles messaging display.  Resizes and centers the message
        /// in the result area
        /// </summary>
        private class MessageContainer
        {
            /// <summary>
            /// Vertical stack with the icon above the text; it is the element placed on the canvas
            /// and positioned by OnSizeChanged.
            /// </summary>
            StackPanel m_Panel;

            Image m_Image;
            /// <summary>
            /// The error icon is loaded once and reused by every ShowError call.
            /// </summary>
            BitmapImage m_ErrorIcon;

            TextBlock m_MessageLabel;

            public System.Windows.Media.Brush Background
            {
                set
                {
                    m_Panel.Background = value;
                }
            }

            public MessageContainer()
            {
                m_Panel = new StackPanel();
                m_Panel.Orientation = System.Windows.Controls.Orientation.Vertical;

                m_Image = new Image();
                m_ErrorIcon = ActivityCenter.Resources.ImageLibrary.ZALVINEXButtons.ZALVINEX_Error.ToBitmapImage();

                m_MessageLabel = SetupMessageLabel();

                m_Panel.Children.Add(m_Image);
                m_Panel.Children.Add(m_MessageLabel);

                // Hit testing is off so that the panel, drawn above the swipe grid, does not take
                // touches meant for the grid.
                m_Panel.IsHitTestVisible = false;
            }

            public Panel Container
            {
                get
                {
                    return m_Panel;
                }
            }

            public void Hide()
            {
                // Hidden keeps the panel's layout space; any of the Show methods makes it visible
                // again.
                m_Panel.Visibility = Visibility.Hidden;
            }

            public void ShowError(string message)
            {
                m_Panel.Visibility = Visibility.Visible;

                SetImage(m_ErrorIcon);

                m_MessageLabel.Inlines.Clear();
                m_MessageLabel.Inlines.Add(new Run(message));
            }

            public void ShowMessage(string message)
            {
                m_Panel.Visibility = Visibility.Visible;

                ClearImage();

                m_MessageLabel.Inlines.Clear();
                m_MessageLabel.Inlines.Add(new Run(message));
            }

            public void ShowMessage(BuildMessage messageBuilder)
            {
                m_Panel.Visibility = Visibility.Visible;

                ClearImage();

                m_MessageLabel.Inlines.Clear();
                // The builder writes straight into the label's inlines, which were just cleared.
                messageBuilder(m_MessageLabel.Inlines);
            }

            public void OnSizeChanged(double width, double height)
            {
                // Example: a canvas 900 wide gives a label 600 wide and a left offset of 900 ×
                // (1/3) / 2 = 150, which centres it. The panel's top edge is set at half the
                // height, so the message starts at the vertical middle.
                m_MessageLabel.Width = width * MESSAGE_RELATIVE_SIZE;
                Canvas.SetLeft(m_Panel, width * (1 - MESSAGE_RELATIVE_SIZE) / 2);
                Canvas.SetTop(m_Panel, height / 2);
            }

            private void SetImage(BitmapImage image)
            {
                m_Image.Source = image;
                // The image is sized to the bitmap's pixel dimensions rather than scaled to the
                // panel.
                m_Image.Width = image.PixelWidth;
                m_Image.Height = image.PixelHeight;
            }

            private void ClearImage()
            {
                // The image is removed by collapsing it to zero size; its Source stays in place,
                // and SetImage restores the size when an error is shown.
                m_Image.Width = 0;
                m_Image.Height = 0;
            }

            private TextBlock SetupMessageLabel()
            {
                // Centred, wrapping text, so long messages break within the width set in
                // OnSizeChanged.
                return new TextBlock
                {
                    FontFamily = mivaVel.Table.Utilities.Utilities.STANDARD_FONT_FAMILY,
                    FontSize = 20,
                    TextWrapping = TextWrapping.Wrap,
                    TextAlignment = TextAlignment.Center,
                };
            }

        }

    }
}
