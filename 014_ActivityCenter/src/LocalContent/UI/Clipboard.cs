using ActivityCenter.Controls;
using ActivityCenter.LocalContent.Models;
using ActivityCenter.Resources;
using mivaVel.Behaviors;
using mivaVel.Controls;
using mivaVel.Extensions;
using mivaVel.Input;
using mivaVel.Input.DragAndDrop;
using mivaVel.Table.Utilities;
using mivaVel.Resources;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Colors = mivaVel.Table.Utilities.Registry.Colors;
using DragEventArgs = mivaVel.Input.DragAndDrop.DragEventArgs;
using ImageLibrary = ActivityCenter.Resources.ImageLibrary;
using StringLibrary = mivaVel.Resources.StringLibrary;

namespace ActivityCenter.LocalContent.UI
{
  public partial class Clipboard : UserControl
  {
    //-----------------------------------------------------------------------
    #region Constants

    private const Int32 SWIPE_ANIMATION_NORMAL = 400; // ms
    private const Int32 SWIPE_ANIMATION_FAST = 300;   // ms

    private const Int32 MIN_COLUMN_WIDTH = 100;             // px
    private const Int32 MIN_ROW_WIDTH = 84;                 // px

    #endregion Constants

    //-----------------------------------------------------------------------
    #region Member Variables

    private static volatile Clipboard m_instance;

    #endregion Member Variables

    //-----------------------------------------------------------------------
    #region Singleton

    /// <summary>
    /// Gets the Clipboard singleton instance, creating it on first access.
    /// </summary>
    public static Clipboard Instance
    {
        get
        {
            if (m_instance == null)
            {
                // The instance is created on first read of this property.
                m_instance = new Clipboard();
            }
            return m_instance;
        }
    }

    #endregion Singleton

    //-----------------------------------------------------------------------
    #region Events

    public event ItemBase.ItemCommandEventHandler ItemAdded;
    public event ItemBase.ItemCommandEventHandler ItemRemoved;

    #endregion Events
    
    //-----------------------------------------------------------------------
    #region Properties 

    /// <summary>
    /// The currently selected item.
    /// Selection indicates which item has been tapped and can be moved around.
    /// </summary>
    private ItemBase CurrentSelection { get; set; }

    /// <summary>
    /// List of item buttons currently in the deck
    /// </summary>
    public List<ItemBase> ItemList
    {
        get { return m_itemList; }
    }

    /// <summary>
    /// Gets the number of items per page
    /// </summary>
    private int ItemsPerPage
    {
        get { return m_rows * m_columns; }
    }

    /// <summary>
    /// Grid containing the previous page's results
    /// </summary>
    private Grid PreviousPageGrid
    {
        get
        {
            if (m_pageList.Count == 0)
                return null;
            return m_pageList.First.Value;
        }
    }

    /// <summary>
    /// Grid containing the current page's results
    /// </summary>
    private Grid CurrentPageGrid
    {
        get
        {
            if (m_pageList.Count == 0)
                return null;
            return m_pageList.First.Next.Value;
        }
    }

    /// <summary>
    /// Grid containing the next page's results
    /// </summary>
    private Grid NextPageGrid
    {
        get
        {
            if (m_pageList.Count == 0)
                return null;
            return m_pageList.Last.Value;
        }
    }

    #endregion Properties

    //-----------------------------------------------------------------------
    #region Constructor

    public Clipboard()
    {
      InitializeComponent();

      m_itemList = new List<ItemBase>();
      m_pageList = new LinkedList<Grid>();

      m_swipeGrid = new SwipeableMultiGrid();
      m_swipeGrid.SwipeGesture += OnSwipeGesture;
      m_swipeGrid.SwipeAnimationComplete += OnSwipeAnimationComplete;
      m_swipeGrid.SwipeAborted += OnSwipeAborted;

      // Normal speed applies to user swipes. Automatic multi-page swipes switch to the fast
      // duration and restore this one when they reach the target.
      m_swipeGrid.SwipeDuration = TimeSpan.FromMilliseconds(SWIPE_ANIMATION_NORMAL);

      TouchInputManager.AddPreviewTouchContactDownHandler(ContentPanel, OnPreviewTouchDown);
      TouchInputManager.AddPreviewTouchContactUpHandler(ContentPanel, OnPreviewTouchUp);
      TouchInputManager.AddTouchPreviewDragHandler(ContentPanel, OnTouchPreviewDrag);
      TouchInputManager.AddTouchDragOverHandler(ContentPanel, OnTouchDragOver);
      TouchInputManager.AddTouchDragEnterHandler(ContentPanel, OnTouchDragEnter);
      TouchInputManager.AddTouchDragLeaveHandler(ContentPanel, OnTouchDragLeave);
      TouchInputManager.AddTouchDropHandler(ContentPanel, OnTouchDrop);

      // First event handler is a hack to remove touch contacts when disabling ZALVINEX
      // The visual tree is still loaded even if the user control is no longer visible.
      // Since we use templates, events don't get bubbled up to the parent.
      Unloaded += (s, e) => m_selectionMap.Clear();

      m_swipeCanvas = new Canvas();
      m_swipeCanvas.ClipToBounds = true;
      m_swipeCanvas.SizeChanged += (s, e) =>
      {
          // The swipe grid follows the canvas size so each page stays one canvas wide.
          m_swipeGrid.ResizeGrid(e.NewSize.Width, e.NewSize.Height);
      };

      var dock = new DockPanel();
      dock.LastChildFill = true;

      // Since we don't know the initial size of content panel,
      // FIRST is to make sure the swipe canvas is always set to the contentPanel size
      // Seccond is to initialize the variables and create the required grids
      //  once the content panel initial size is calculated
      dock.SizeChanged += (s,e) => {
          m_swipeCanvas.Width = e.NewSize.Width;
          m_swipeCanvas.Height = e.NewSize.Height;

          // I'm going to enforce size limitations here so at least we dont display
          // a page that allots zero vertical space for item buttons
          m_rows = Math.Max((Int32)Math.Floor(e.NewSize.Height / MIN_ROW_WIDTH), 1);
          m_columns = Math.Max((Int32)Math.Floor(e.NewSize.Width / MIN_COLUMN_WIDTH), 1);

          // The page list must hold exactly three grids. PreviousPageGrid reads First,
          // CurrentPageGrid reads First.Next and NextPageGrid reads Last, and every later swipe
          // keeps the count at three.
          m_pageList.AddFirst(CreateNewPageGrid());
          m_pageList.AddFirst(CreateNewPageGrid());
          m_pageList.AddFirst(CreateNewPageGrid());

          m_swipeGrid.SetGridElements(PreviousPageGrid, CurrentPageGrid, NextPageGrid);
          ReloadPageResults();

          // Removing the dock means this handler runs only for the first size. The grids are built
          // once, and the swipe canvas keeps this first size.
          DropArea.Children.Remove(dock);
      };
      m_swipeCanvas.Children.Add(m_swipeGrid);
      DropArea.Children.Add(m_swipeCanvas);

      DropArea.Children.Add(dock);


      m_pagination = new Pagination();
      m_pagination.AutoNavigate = false;
      m_pagination.IsShowingNumbers = false;
      m_pagination.PageChanged += OnPaginationPageChanged;
      m_pagination.NavigateNextPage += OnPaginationNextPage;
      m_pagination.NavigatePreviousPage += OnPaginationPreviousPage;
      m_pagination.CurrentPage = 0;
      ButtonsPanel.Children.Add(m_pagination.MainControl);

      OptionsButton.Click += OnOptionsButtonClick;
      OptionsButton.IsEnabledChanged += OnOptionsButtonEnabledChanged;
      OptionsButton.IsEnabled = false;

      m_optionsMenu.EmptyButton.Text = StringLibrary.EmptyAll;
      m_optionsMenu.EmptyButton.Click += OnEmptyButtonClick;
      m_optionsMenu.SelectAllButton.Text = StringLibrary.SelectAll;
      m_optionsMenu.SelectAllButton.Click += OnSelectAllButtonClick;
      m_optionsMenu.IsVisibleChanged += OnOptionsMenuVisiblityChanged;
      m_optionsMenu.Visibility = Visibility.Collapsed;
      PopupArea.Children.Add(m_optionsMenu);

      ActivityCenterModel.Instance.LocaleChanged += (s, e) =>
      {
          UpdateText();
      };

      UpdateText();

      // The cast assumes the database returned here supports deletion events. Without that,
      // removed activities would stay listed.
      var cd = ContentDatabaseManager.GetContentDatabase() as ContentDatabaseManager.TableContentWithEvents;
      cd.OnActivityDeleted += OnActivityDeleted;
    }

    #endregion Constructor

    //-----------------------------------------------------------------------
    #region User Actions

    public ItemBase FindSelectionByContact(TouchContact contact)
    {
        ItemBase item = null;
        if (m_selectionMap.TryGetValue(contact, out item))
        {
            return item;
        }
        return null;
    }

    private void OnActivityDeleted(object sender, ContentDatabaseManager.TableContentWithEvents.TableItemInfo e)
    {
        var toRemove = m_itemList.Find(o => o is CMFileItem && (o as CMFileItem).ID == e.ID);
        if (toRemove != null) Utilities.SafeInvoke(() =>
        {
            RemoveItem(toRemove);
            UpdateAppearance();
        });
    }

    /// <summary>
    /// Occurs when dragging an item from clipboard to somewhere hence
    /// source and removal of drag item occurs
    /// </summary>
    private void OnDropAccepted(object sender, DragAndDropData.DropAcceptedEventArgs e)
    {
      // When a drag from here is accepted, the local items it carried are removed because they
      // moved out. When it is cancelled or refused, they are un-grayed so they can be dragged
      // again.
      PasteItemsData data = e.Obj.GetData(typeof(PasteItemsData)) as PasteItemsData;
      if (data != null)
      {
          if (e.IsAccepted) // Moving
          {
            foreach (var pasteItem in data.Contents)
            {
                ItemBase local = FindLocalItem(pasteItem);
                if (local != null)
                {
                    RemoveItem(local);
                }
            }
          }
          else // Cancelled or dropped
          {
            foreach (var pasteItem in data.Contents)
            {
                ItemBase local = FindLocalItem(pasteItem);
                if (local != null)
                {
                  local.IsGrayedOut = false;
                }
            }
          }
      }

      UpdateAppearance();
    }

    private ItemBase FindLocalItem(IPasteItem item)
    {
      return m_itemList.Find(o => item.RepresentsTheSame(o));
    }

    /// <summary>
    /// Handler for swipe animation completion
    /// </summary>
    private void OnSwipeAnimationComplete(object sender, HorizontalSwipeBehavior.SwipeEventArg e)
    {
      if (e.Direction == HorizontalSwipeBehavior.SwipeDirection.Left)
      {
        // Grids are rotated only after the animation finishes, so the page that was sliding in
        // becomes the current grid.
        LoadNextPage();
      }
      else if (e.Direction == HorizontalSwipeBehavior.SwipeDirection.Right)
      {
        LoadPreviousPage();
      }
    }

    private void OnSwipeGesture(object sender, HorizontalSwipeBehavior.SwipeEventArg e)
    {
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
    /// A swipe that is aborted becomes a drag out. With more than one item selected, every item not
    /// already grayed is dragged. Otherwise the item is the one selected by this contact, or else
    /// the last tapped item.
    /// </summary>
    private void OnSwipeAborted(object sender, DataEventArgs<TouchContact> e)
    {
      int selectedItems = 0;
      foreach (var item in m_itemList)
      {
        if (item.IsSelected)
        {
          ++selectedItems;
        }
      }

      if (selectedItems > 1)
      {
        StartDragAll(e.Data);
      }
      else
      {
        var item = FindSelectionByContact(e.Data) ?? m_tapItem;
        // Grayed-out items are already in an outgoing drag and are not started twice.
        if (item != null && !item.IsGrayedOut)
        {
            PasteItemsData data = new PasteItemsData();
            AddToPasteItems(data, item);
    
            var dragItemContent = new SingleItemDnD();
            // The drag visual gets its own copy of the thumbnail source rather than the item's
            // image object.
            dragItemContent.mThumbnail.Source = item.ItemView.ThumbnailImage.Source.CloneCurrentValue();
            dragItemContent.mTitle.Content = item.TitleText;
    
            e.Data.StartDragAndDrop(this, data, typeof(PasteItemsData), dragItemContent);
            e.Data.DragAndDropData.DropAccepted += OnDropAccepted;
    
            // Graying marks the item as in transit. Clear() keeps such items until the drop result
            // arrives.
            item.IsGrayedOut = true;
        }
      }
    }

    /// <summary>
    /// Goes to the first page.
    /// </summary>
    private void GotoFirstPage()
    {
      GotoTargetPage(0);
    }

    /// <summary>
    /// Animates forward to the next page.
    /// </summary>
    private void GotoNextPage()
    {
      // The page counter moves only if the swipe grid accepted the swipe, so it stays in step with
      // what is displayed.
      if(m_swipeGrid.AnimateSwipeLeft())
      {
          m_pagination.CurrentPage++;
      }
    }

    /// <summary>
    /// Animates backward to the previous page.
    /// </summary>
    private void GotoPreviousPage()
    {
      // The counter decreases only when the backward swipe actually starts.
      if(m_swipeGrid.AnimateSwipeRight())
      {
          m_pagination.CurrentPage--;
      }
    }

    /// <summary>
    /// Goes to the expandhed page if necessary.
    /// Destination page is set to the index of the last page.
    /// If no expansion is necessary, leave page as-is.
    /// </summary>
    private void GotoAvailablePage()
    {
        // Items still hovering count as if already dropped, so a page is opened for them before
        // the drop. For example, with 12 per page, 1 page and 12 stored items, one hovering item
        // gives 13 > 12, so MaxPages becomes 2. Each call adds at most one page.
        int items = m_itemList.Count + m_itemsHovering;
        if (items > ItemsPerPage*m_pagination.MaxPages)
        {
            m_pagination.MaxPages++;
        }

        if (m_pagination.CurrentPage != m_pagination.MaxPages - 1)
        {
           GotoLastPage();
        }
    }

    /// <summary>
    /// Goes to the last expanded page of the clipboard.
    /// </summary>
    private void GotoLastPage()
    {
        if (m_pagination.CurrentPage != m_pagination.MaxPages - 1)
        {
            GotoTargetPage(Math.Max(m_pagination.MaxPages - 1, 0));
        }
    }

    /// <summary>
    /// Goes to the target page by swiping animations.
    /// </summary>
    /// <param name="page"></param>
    private void GotoTargetPage(int page)
    {
      // The target is clamped into [0, MaxPages - 1]. A call made during an automatic swipe only
      // retargets it, because the running chain reads m_targetPage at each step.
      if (page >= m_pagination.MaxPages) page = m_pagination.MaxPages - 1;
      m_targetPage = Math.Max(page, 0);
      if (!m_autoswipe)
      {
        m_autoswipe = true;
        m_swipeGrid.SwipeDuration = TimeSpan.FromMilliseconds(SWIPE_ANIMATION_FAST);
        // This starts a chain of one-page swipes. Each completed swipe loads results, which calls
        // GotoTargetPage() again, until the current page equals the target.
        GotoTargetPage();
      }
    }

    private void GotoTargetPage()
    {
      if (m_autoswipe)
      {
        // Reaching the target ends the chain and restores the normal swipe speed for user
        // gestures.
        if (m_pagination.CurrentPage == m_targetPage)
        {
          // Done animating!
          m_autoswipe = false;
          m_swipeGrid.SwipeDuration = TimeSpan.FromMilliseconds(SWIPE_ANIMATION_NORMAL);
        }
        else if (m_pagination.CurrentPage < m_targetPage)
        {
          // Proceed to the next page
          GotoNextPage();
        }
        else
        {
          // Proceed to the previous page
          GotoPreviousPage();
        }
      }
    }

    /// <summary>
    /// Animation has completed swipe left, load next page results
    /// </summary>
    private void LoadNextPage()
    {
      // Reorder our grids appropriately
      m_pageList.RemoveFirst();
      // The grid that left on the far side is dropped and a fresh empty one is appended, keeping
      // three grids: the old next grid is now current.
      m_pageList.AddLast(CreateNewPageGrid());

      ResetSwipeElements();

      LoadNextPageResults();
    }

    /// <summary>
    /// Animation has completed swipe right, load previous page results
    /// </summary>
    private void LoadPreviousPage()
    {
      // Reorder our grids appropriately
      m_pageList.RemoveLast();
      // This mirrors LoadNextPage: the far-right grid is dropped and a new empty grid becomes the
      // previous page.
      m_pageList.AddFirst(CreateNewPageGrid());

      ResetSwipeElements();

      LoadPreviousPageResults();
    }

    private void ReloadPageResults()
    {
        // Reset our buttons if we are not automatically swiping
        if (!m_autoswipe)
        {
            // Only the current grid is cleared here. The neighbour loaders clear or refill their
            // own grids.
            CurrentPageGrid.Children.Clear();
            LoadPreviousPageResults();

            GetPageResults(CurrentPageGrid, m_pagination.CurrentPage);

            LoadNextPageResults();
        }
        else if (m_targetPage == m_pagination.CurrentPage)
        {
            // Done animating!
            ClearAllGrids();
            if (m_pagination.CurrentPage > 0)
            {
                GetPageResults(CurrentPageGrid, m_pagination.CurrentPage - 1);
            }
            GetPageResults(NextPageGrid, m_pagination.CurrentPage);
        }
    }

    private void LoadNextPageResults()
    {
      if (m_pagination.CanGoForward)
      {
        m_swipeGrid.IsSwipeForwardEnabled = true;
        GetPageResults(NextPageGrid, m_pagination.CurrentPage + 1);
      }
      else
      {
        m_swipeGrid.IsSwipeForwardEnabled = false;
        NextPageGrid.Children.Clear();
      }

      // This continues an automatic swipe toward m_targetPage after each step.
      if (m_autoswipe)
        GotoTargetPage();
    }

    private void LoadPreviousPageResults()
    {
      if (m_pagination.CanGoBack)
      {
         m_swipeGrid.IsSwipeBackwardEnabled = true;
         GetPageResults(PreviousPageGrid, m_pagination.CurrentPage - 1);
      }
      else
      {
          m_swipeGrid.IsSwipeBackwardEnabled = false;
          PreviousPageGrid.Children.Clear();
      }

      if (m_autoswipe)
        GotoTargetPage();
    }

    private void ResetSwipeElements()
    {
      m_swipeGrid.SetGridElements(PreviousPageGrid, CurrentPageGrid, NextPageGrid);
      // The translation is reset to SwipeOffset so the middle grid is in view after the rotation.
      m_swipeGrid.TranslateTransform.X = m_swipeGrid.SwipeOffset;

      m_swipeGrid.IsSwipeForwardEnabled = m_pagination.CanGoForward;
      m_swipeGrid.IsSwipeBackwardEnabled = m_pagination.CanGoBack;
    }

    private void GetPageResults(Grid grid, int page)
    {
      // Items are laid out by page index. For example, with 12 per page, page 2 covers items
      // 24–35, and the end is clipped to the item count, so a short last page shows fewer items. A
      // page beyond the list adds nothing.
      int startIndex = ItemsPerPage * page;
      int endIndex = Math.Min(startIndex+ItemsPerPage, m_itemList.Count);

      int rowIndex = 0;
      int colIndex = 0;

      for (int i = startIndex; i < endIndex; ++i)
      {
        // An element can have only one visual parent, so the item is detached from whatever page
        // canvas held it before. That parent is assumed to be a Canvas.
        if (m_itemList[i].Parent != null)
        {
          (m_itemList[i].Parent as Canvas).Children.Remove(m_itemList[i]);
        }
        var itemCanvas = new System.Windows.Controls.Canvas();
        itemCanvas.SizeChanged += (s, e) =>
        {
            // The actual size is copied into Width/Height because OnItemSizeChanged reads
            // parent.Width and parent.Height to fit the item.
            itemCanvas.Width = e.NewSize.Width;
            itemCanvas.Height = e.NewSize.Height;
        };

        Grid.SetRow(itemCanvas, rowIndex);
        Grid.SetColumn(itemCanvas, colIndex);
        ++colIndex;
        // Cells fill row-major: the column wraps at m_columns and then the row advances.
        if (colIndex == m_columns)
        {
          colIndex = 0;
          ++rowIndex;
        }
        itemCanvas.Children.Add(m_itemList[i]);
        grid.Children.Add(itemCanvas);
      }
    }

    /// <summary>
    /// Next page is requested
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="args"></param>
    private void OnPaginationNextPage(object sender, Pagination.PageChangedEventArgs args)
    {
        GotoNextPage();
    }

    /// <summary>
    /// Previous page is requested
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="args"></param>
    private void OnPaginationPreviousPage(object sender, Pagination.PageChangedEventArgs args)
    {
        GotoPreviousPage();
    }

    /// <summary>
    /// Occurs when a page has changed, most commonly via page numbers
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="args"></param>
    private void OnPaginationPageChanged(object sender, Pagination.PageChangedEventArgs args)
    {
      // When the page number changes directly, the swipe direction follows the change. An
      // unchanged page does nothing.
      if (args.CurrentPage > args.PriorPage)
      {
        m_swipeGrid.AnimateSwipeLeft();
      }
      else if (args.CurrentPage < args.PriorPage)
      {
        m_swipeGrid.AnimateSwipeRight();
      }
    }

    /// <summary>
    /// Creates a new grid, proper until next resize.
    /// </summary>
    /// <returns></returns>
    private Grid CreateNewPageGrid()
    {
      var grid = new Grid();
      UpdatePageLayout(grid);
      return grid;
    }

    private void UpdatePageLayout(Grid grid)
    {
      // This returns early when the grid already matches the current row and column counts.
      if (!(grid.RowDefinitions.Count != m_rows ||
          grid.ColumnDefinitions.Count != m_columns))
      {
        return;
      }
      while (grid.ColumnDefinitions.Count < m_columns)
      {
        grid.ColumnDefinitions.Add(new ColumnDefinition());
      }
      while (grid.ColumnDefinitions.Count > m_columns)
      {
        grid.ColumnDefinitions.Remove(grid.ColumnDefinitions.Last());
      }
      while (grid.RowDefinitions.Count < m_rows)
      {
        grid.RowDefinitions.Add(new RowDefinition());
      }
      while (grid.RowDefinitions.Count > m_rows)
      {
        grid.RowDefinitions.Remove(grid.RowDefinitions.Last());
      }
    }

    private bool IsEmpty
    {
      get { return m_itemList.Count == 0; }
    }

    public void HoverFeedback(bool isOn)
    {
      if (isOn)
      {
        ContentBorder.Fill = m_HighlightBackground;
        ContentBorder.Stroke = m_HighlightStroke;
      }
      else
      {
        ContentBorder.Fill = m_NormalBackground;
        ContentBorder.Stroke = m_NormalStroke;
      }
    }

    #endregion User Actions

    //-----------------------------------------------------------------------
    #region Drag And Drop

    public void OnTouchPreviewDrag(object sender, DragEventArgs e)
    {
      // ContentPanel claims the drag so the other drag handlers on it receive it.
      e.Handled = true;
      e.Handler = ContentPanel;
    }

    public void OnTouchDragOver(object sender, DragEventArgs e)
    {
      if (CanAccept(e.Data))
      {
        e.Indicator = DragAndDropData.IndicatorMode.Plus;
      }
      else
      {
        e.Indicator = DragAndDropData.IndicatorMode.None;
      }
      e.Handled = true;
      e.Handler = ContentPanel;
    }

    public void OnTouchDragEnter(object sender, DragEventArgs e)
    {
      if (!CanAccept(e.Data)) return;
      ++m_itemsHovering;
      HoverFeedback(true);

      // The page to return to is recorded only when the first item enters, and not mid auto-swipe,
      // so leaving restores the page the user was on.
      if (m_itemsHovering == 1 && !m_autoswipe)
      {
        m_priorPage = m_pagination.CurrentPage;
      }
      // This may add a page and swipe to the last page so hovering items have a free slot in view.
      GotoAvailablePage();

      e.Handled = true;
      e.Handler = ContentPanel;
    }

    public void OnTouchDragLeave(object sender, DragEventArgs e)
    {
      if (!CanAccept(e.Data)) return;
      --m_itemsHovering;
      if (m_itemsHovering == 0)
      {
        HoverFeedback(false);
        UpdateMaxPages();
        // When the last hovering item leaves, pages shrink back to what the stored items need and
        // the view returns to the recorded page.
        GotoTargetPage(m_priorPage);
      }

      e.Handled = true;
      e.Handler = ContentPanel;
    }

    public void OnTouchDrop(object sender, DragEventArgs e)
    {
      if (!CanAccept(e.Data))
      {
        e.Handled = true;
        e.Handler = ContentPanel;
        e.IsDropAccepted = false;
        return;
      }

      // This balances the increment from drag enter. Only accepted data reaches this point,
      // matching how enter counts.
      --m_itemsHovering;
      if (m_itemsHovering == 0)
      {
        HoverFeedback(false);
      }

      var data = e.Data;
      if (data.GetDataPresent(typeof(PasteItemsData)))
      {
        PasteItemsData pasteData = data.GetData(typeof(PasteItemsData)) as PasteItemsData;
        foreach (var pasteItem in pasteData.Contents)
        {
            // Each paste item becomes a new ItemBase. A folder dragged in arrives as several paste
            // items.
            AddItem(pasteItem.BuildItemBase());
        }

        e.IsDropAccepted = true;
      }
      else
      {
        e.IsDropAccepted = false;
      }

      e.Handled = true;
      e.Handler = ContentPanel;
    }

    /// <summary>
    /// Checks to see if contents in clipboard can be accepted by dataObject
    /// </summary>
    private bool CanAccept(IDataObject obj)
    {
      PasteItemsData data = obj.GetData(typeof(PasteItemsData)) as PasteItemsData;
      if (data == null)
      {
        return false;
      }

      // Do not allow duplicates
      foreach (var pasteItem in data.Contents)
      {
        if (ContainsItem(pasteItem))
          return false;
      }

      return true;
    }

    private bool ContainsItem(IPasteItem item)
    {
      return null != m_itemList.Find(o => item.RepresentsTheSame(o));
    }

    private void UpdateMaxPages()
    {
        // Find the greatest page number
        int maxPageNum = 0;
        if (m_itemList.Count > 0)
        {
            // The page count is rounded up. For example, 13 items at 12 per page give 13/12 = 1,
            // plus a remainder, so 2 pages. Zero items give 0 pages and reset pagination.
            maxPageNum = m_itemList.Count / ItemsPerPage;
            if (m_itemList.Count % ItemsPerPage != 0)
            {
                ++maxPageNum;
            }

        }
        else
        {
            m_pagination.DisablePagination();
            m_pagination.Reset();
        }
        m_pagination.MaxPages = maxPageNum;
    }

    #endregion Drag and Drop

    //-----------------------------------------------------------------------
    #region Add/Remove Items

    /// <summary>
    /// Adds a new item to the clipboard list.
    /// </summary>
    private Boolean AddItem(ItemBase item)
    {
      // Size and touch handlers are attached once per item here, when it enters the list.
      item.SizeChanged += OnItemSizeChanged;
      item.TouchDown += OnItemTouchDown;
      m_itemList.Add(item);

      if (item is USBResultItem)
      {
          (item as USBResultItem).MakeLocalCopy();
      }

      if (ItemAdded != null) ItemAdded(this, new DataEventArgs<ItemBase>(item));

      // Only the newly added item stays selected and becomes the current selection.
      ClearSelection();

      item.IsEditable = false;
      item.IsSelected = true;
      CurrentSelection = item;

      OptionsButton.IsEnabled = true;

      UpdateMaxPages();
      ReloadPageResults();

      // While other items are still hovering, the auto-swipe set up by drag enter is left alone.
      if (m_itemsHovering == 0)
      {
          GotoLastPage();
      }
        
      UpdateAppearance();
      return true;
    }

    /// <summary>
    /// Removes an item from the clipboard list.
    /// </summary>
    private void RemoveItem(ItemBase item)
    {
      m_itemList.Remove(item);
      // Listeners hear of the removal before pages are recounted and redrawn.
      if (ItemRemoved != null) ItemRemoved(this, new DataEventArgs<ItemBase>(item));

      UpdateMaxPages();
      ReloadPageResults();
      
      OptionsButton.IsEnabled = m_itemList.Count > 0;
      
      if (CurrentSelection == item)
      {
        CurrentSelection = null;
      }

      // If removal shrank the page count below the current page, the view moves to the new last
      // page. This is skipped while items are hovering.
      if (m_itemsHovering == 0 && m_pagination.CurrentPage > m_pagination.MaxPages - 1)
      {
          GotoLastPage();
      }
      
      UpdateAppearance();
    }

    /// <summary>
    /// Check if the clipboard contains this activity
    /// </summary>
    public bool ContainsItem(Guid guid)
    {
        // Storing a table activity id into the clipboard still stores the data AND the id.
        // Thefore, we need to only check items that are CMItems.
        for (int i = 0; i < ItemList.Count; ++i)
        {
            // Only CMResultItem entries are matched by ID here.
            if (ItemList[i] is CMResultItem && guid == (ItemList[i] as CMResultItem).ID)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Check if the clipboard contains this image.
    /// </summary>
    public bool ContainsItem(String path)
    {
        for (int i = 0; i < ItemList.Count; ++i)
        {
            // Only USBResultItem entries are matched, by their FileName.
            if (ItemList[i] is USBResultItem && path == (ItemList[i] as USBResultItem).FileName) // Local path
            {
                return true;
            }
        }

        return false;
    }
    #endregion Add/Remove Items

    //-----------------------------------------------------------------------
    #region Item Events

    /// <summary>
    /// Occurs when an Item handle has scaled.
    /// Scales the child items appropriately (truncate, push).
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void OnItemSizeChanged(object sender, SizeChangedEventArgs e)
    {
      FrameworkElement item = sender as FrameworkElement;
      // Figure out what parts of the item we may or may not want to show
      double itemRatio = e.NewSize.Width / e.NewSize.Height;
      FrameworkElement parent = item.Parent as FrameworkElement;
      double parentRatio = parent.Width / parent.Height;

      double scale = 1.0;
      Point translate = new Point(0, 0);

      // The fit depends on shape. An item relatively wider than its cell is scaled to the cell
      // width, for example 200×100 in a 100×84 cell gives scale 0.5. Otherwise it is scaled to the
      // cell height and may be clipped at the sides.
      if (itemRatio > parentRatio)
      {
        // This means we want to shrink down the item so it's not clipped
        scale = parent.Width / e.NewSize.Width;
      }
      else
      {
        // For this case we don't care if it's clipped, push it down
        scale = parent.Height / e.NewSize.Height;
      }

      // Always center the item
      translate.X = (parent.Width - e.NewSize.Width)/2;
      // The centering offset uses the unscaled size.
      translate.Y = (parent.Height - e.NewSize.Height)/2;

      TransformGroup transform = new TransformGroup();
      transform.Children.Add(new ScaleTransform(scale, scale));
      transform.Children.Add(new TranslateTransform(translate.X, translate.Y));

      item.RenderTransform = transform;
    }

    /// <summary>
    /// Occurs when an item is pressed down
    /// </summary>
    private void OnItemTouchDown(object sender, TouchContactEventArgs e)
    {
      var item = sender as ItemBase;
      if (!item.IsSelected)
      {
        ClearSelection();

        CurrentSelection = item;
        CurrentSelection.IsSelected = true;
        m_selectionMap.Add(e.TouchContact, item);
      }
    }

    /// <summary>
    /// Occurs when a selected item is pressed down
    /// Item is pressed that is already selected so toggling drag & drop is possible
    /// by proper hit-testing the press (just using e.TouchContact.DragHandler as the handler
    /// does not provide proper testing)
    /// </summary>
    private void OnPreviewTouchDown(object sender, TouchContactEventArgs e)
    {
      foreach(var item in m_itemList)
      {
        // Tapping an already selected item is remembered so the touch-up can reselect it. Tapping
        // anywhere else clears the selection.
        if (item.IsSelected && item.ItemView != null && item.ItemView.IntersectsPoint(TouchInputManager.RootControl, e.TouchContact.Position))
        {
          m_tapItem = item;
          return;
        }
      }
      ClearSelection();
    }

    /// <summary>
    /// Occurs when an item is released
    /// </summary>
    private void OnPreviewTouchUp(object sender, TouchContactEventArgs e)
    {
      if (m_tapItem != null)
      {
        ClearSelection();

        ItemBase touchDown = m_tapItem;
        CurrentSelection = touchDown;
        CurrentSelection.IsSelected = true;
        // The contact is recorded so FindSelectionByContact can find which item a later swipe
        // abort should drag.
        m_selectionMap.Add(e.TouchContact, touchDown);

        m_tapItem = null;
      }
    }

    /// <summary>
    /// Clears the current selection marker
    /// </summary>
    private void ClearSelection()
    {
      foreach (var item in m_itemList)
      {
        item.IsSelected = false;
      }

      var removeContacts = new List<TouchContact>();
      foreach (var selection in m_selectionMap)
      {
        // Only contacts that are no longer captured are forgotten, so a contact still dragging
        // keeps its item. CurrentSelection is reset only when at least one entry was dropped.
        if (selection.Key.CaptureMode == TouchContactCaptureMode.None)
        {
          removeContacts.Add(selection.Key);
        }
      }
      if (removeContacts.Count > 0)
      {
        CurrentSelection = null;

        foreach (var contact in removeContacts)
        {
          m_selectionMap.Remove(contact);
        }
      }
    }

    private void StartDragAll(TouchContact contact)
    {
      var data = new PasteItemsData();
      var dragItemContent = new MultipleItemsDnD();

      foreach (var item in m_itemList)
      {
        if (!item.IsGrayedOut)
        {
          AddToPasteItems(data, item);
          dragItemContent.AddThumbnail(item.ItemView.ThumbnailImage.Source.CloneCurrentValue());

          item.IsGrayedOut = true;
        }
      }

      // A drag starts only if at least one item was not already in transit.
      if (data.Contents.Count > 0)
      {
        dragItemContent.SetItemCount(data.Contents.Count);
        dragItemContent.IsHitTestVisible = false;
        contact.StartDragAndDrop(this, data, typeof(PasteItemsData), dragItemContent);
        contact.DragAndDropData.DropAccepted += OnDropAccepted;
      }

      // The pending tap is cleared so the touch-up does not reselect a single item after a
      // drag-all.
      m_tapItem = null;
    }

    private void AddToPasteItems(PasteItemsData data, ItemBase item)
    {
        // A folder expands into the paste items for its contents rather than one item for itself.
        if (item is FolderInClipboard)
        {
            FolderInClipboard folder = item as FolderInClipboard;
            data.Contents.AddRange(folder.BuildPasteItems());
        }
        else
        {
            data.Contents.Add(item.BuildPasteItem());
        }
    }

    #endregion Item Events

    //-----------------------------------------------------------------------
    #region Options Menu

    /// <summary>
    /// Occurs when the options button is clicked.
    /// Can toggle whether or not the popup menu is visible.
    /// </summary>
    private void OnOptionsButtonClick(object sender, RoutedEventArgs e)
    {
      m_optionsMenu.Visibility = m_optionsMenu.Visibility == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible;
    }

    /// <summary>
    /// Occurs when the options button flips from disabled to enabled
    /// </summary>
    private void OnOptionsButtonEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      // Determine if we should fade the icon depending on the enability
      var newProperty = (bool)e.NewValue;
      // The icon is dimmed to 30 % opacity while the button is disabled.
      OptionsIcon.Opacity = (newProperty) ? 1.0 : 0.30;
    }

    /// <summary>
    /// Occurs when the options menu gets shown or hidden.
    /// Changes the arrow of the options button to indicate the hidden/shown state.
    /// </summary>
    private void OnOptionsMenuVisiblityChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      // Change the icon to be upward / downwards facing
      if (m_optionsMenu.Visibility == Visibility.Visible)
      {
        OptionsIcon.Source = ImageLibrary.ZALVINEXButtons.Down.ToBitmapImage();
      }
      else
      {
        OptionsIcon.Source = ImageLibrary.ZALVINEXButtons.Up.ToBitmapImage();
      }
    }

    /// <summary>
    /// Occurs when the Select All button has been clicked
    /// Selects all the items in the clipboard
    /// </summary>
    private void OnSelectAllButtonClick(object sender, EventArgs e)
    {
      foreach (var item in m_itemList )
      {
        item.IsSelected = true;
      }

      // With exactly one item, Select All also makes it the current selection.
      if (m_itemList.Count == 1)
      {
        CurrentSelection = m_itemList[0];
      }

      m_optionsMenu.Visibility = Visibility.Collapsed;
    }

    /// <summary>
    /// Occurs when the Empty button has been clicked
    /// Removes all items from the clipboard
    /// </summary>
    private void OnEmptyButtonClick(object sender, EventArgs e)
    {
      Clear();
    }

    /// <summary>
    /// Clears the clipboard. Keeps those currently being dragged
    /// </summary>
    public void Clear()
    {
        // Items still in an outgoing drag stay listed, because OnDropAccepted removes or restores
        // them when the drop ends. ItemRemoved is raised only for items actually dropped from the
        // list.
        var toKeep = new List<ItemBase>(); // Cache items being dragged
        foreach (var item in m_itemList)
        {
            if (item.IsGrayedOut)
            {
                toKeep.Add(item); // Will be removed on drag complete
            }
            else
            {
                if (ItemRemoved != null) ItemRemoved(this, new DataEventArgs<ItemBase>(item));
            }
        }
        m_itemList = toKeep;

        ClearAllGrids();
        UpdateMaxPages();
        // The page grids exist only after the first sizing pass, so before that the list is
        // replaced without any redraw.
        if (CurrentPageGrid != null)
        {
            ReloadPageResults();
            ResetSwipeElements();
        }
        UpdateAppearance();

        GotoLastPage();
        m_optionsMenu.Visibility = Visibility.Collapsed;
    }

    private void ClearAllGrids()
    {
      if (CurrentPageGrid != null)
      {
          CurrentPageGrid.Children.Clear();
      }
      if (NextPageGrid != null)
      {
          NextPageGrid.Children.Clear();
      }
      if (PreviousPageGrid != null)
      {
          PreviousPageGrid.Children.Clear();
      }
    }

    #endregion Options Menu

    //-----------------------------------------------------------------------
    #region Text

    private void UpdateText()
    {
      Title.Content = StringLibrary.Clipboard;
      OptionsLabel.Text = StringLibrary.Options;
      m_optionsMenu.SelectAllButton.Text = StringLibrary.SelectAll;
      m_optionsMenu.EmptyButton.Text = StringLibrary.EmptyAll;

      // The envelope artwork is chosen from the table locale's reading direction.
      if (ActivityCenterModel.Instance.IsTableLocaleRightToLeft)
      {
          EnvelopeImage.Source = ImageLibrary.Controls.EnvelopeR2L.ToBitmapImage();
      }
      else
      {
          EnvelopeImage.Source = ImageLibrary.Controls.EnvelopeL2R.ToBitmapImage();
      }
      UpdateAppearance();
    }

    private void UpdateAppearance()
    {
      if (m_itemList.Count > 0)
      {
          OptionsButton.IsEnabled = true;
          TooltipLabel.Text = StringLibrary.DragSelectedContentNewLocation;
          EnvelopeImage.Visibility = Visibility.Hidden;
      }
      else
      {
          OptionsButton.IsEnabled = false;
          TooltipLabel.Text = StringLibrary.DragContentToOrganize;
          EnvelopeImage.Visibility = Visibility.Visible;
      }

      // The hover highlight stays on while any accepted item is still over the panel.
      HoverFeedback(m_itemsHovering > 0);
    }

    #endregion Text

    //-----------------------------------------------------------------------
    #region Member Variables

    private SwipeableMultiGrid m_swipeGrid;
    private Canvas m_swipeCanvas;
    private LinkedList<Grid> m_pageList;

    private Pagination m_pagination;
    private Int32 m_rows;     // Number of rows for each page
    private Int32 m_columns;  // Number of columns for each page
    private ItemBase m_tapItem = null;

    protected Dictionary<TouchContact, ItemBase> m_selectionMap = new Dictionary<TouchContact, ItemBase>();

    // Logic for the automated swipes to the end
    private bool m_autoswipe = false;
    private int m_targetPage;
    private int m_priorPage;

    private List<ItemBase> m_itemList;

    private int m_itemsHovering = 0;

    // Hovering
    private ClipboardPopupMenu m_optionsMenu = new ClipboardPopupMenu();
    private Brush m_NormalBackground = new SolidColorBrush(Colors.ClipboardBackground);
    private Brush m_HighlightBackground = new SolidColorBrush(Colors.DropHighlight);
    private Brush m_NormalStroke = Brushes.SteelBlue;
    private Brush m_HighlightStroke = Brushes.SlateBlue;

    #endregion Member Variables
  }
}
