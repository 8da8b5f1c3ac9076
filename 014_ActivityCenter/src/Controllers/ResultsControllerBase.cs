using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

using mivaVel.Input;
using mivaVel.Table.Utilities;

using ActivityCenter.Controls;

namespace ActivityCenter.Controllers
{
    ///<summary>
    ///Base class for the results controllers.  Handles things that
    ///are common across all results controllers such as size changed
    ///behaviour, many of the events and most of the state handling.
    ///</summary>
    public class ResultsControllerBase: UserControl
    {
        ///<summary>
        ///Event to indicate that a result item has been selected or deselected.
        ///</summary>
        public event ItemBase.ItemCommandEventHandler ItemSelected;

        ///<summary>
        ///Event to indicate that the open button of a result item has been clicked.
        ///</summary>
        public event ItemBase.ItemCommandEventHandler ItemOpenButtonTouch;

        ///<summary>
        ///Event to indicate that the delete button of a result item has been clicked.
        ///</summary>
        public event ItemBase.ItemCommandEventHandler ItemDeleteButtonTouch;

        ///<summary>
        ///Event to indicate that a result item has been double tapped.
        ///</summary>
        public event ItemBase.ItemCommandEventHandler ItemDoubleTap;

        ///<summary>Font size for page navigation items</summary>
        protected const int FONT_SIZE = 15;

        ///<summary>Number of results per page</summary>
        protected const int DEFAULT_RESULTS_PER_PAGE = 12;

        ///<summary>The grid containing the result item thumbnails</summary>
        public Grid m_grid;

        ///<summary>The last clicked on result item</summary>
        private ItemBase m_currentSelection;

        ///<summary>The thumbnails</summary>
        protected ItemBase[] m_resultItems;

        ///<summary>Stores which result item's touch contacts are associated with</summary>
        protected Dictionary<TouchContact, ItemBase> m_selectionMap;

        ///<summary>Number of grid columns when in widescreen aspect ratio.</summary>
        protected virtual int WidescreenColumns { get { return 4; } }

        ///<summary>Number of grid columns when in standard aspect ratio.</summary>
        protected virtual int StandardColumns { get { return 3; } }

        ///<summary>Number of grid rows.</summary>
        protected virtual int Rows { get { return 4; } }

        ///<summary>The last clicked on result item</summary>
        public ItemBase CurrentSelection
        {
            get
            {
                return m_currentSelection;
            }
            private set
            {
                // Clearing the previous item first keeps at most one item flagged as selected at
                // any time.
                if (m_currentSelection != null)
                {
                    m_currentSelection.IsSelected = false;
                }

                m_currentSelection = value;

                // Null is allowed and means no selection; ItemSelected still fires in that case,
                // with a null sender and null data.
                if (m_currentSelection != null)
                {
                    m_currentSelection.IsSelected = true;
                    // Focus goes to the newly selected item so keyboard and touch input follow the
                    // selection.
                    m_currentSelection.Focus();
                }

                // send the event to report the selection was changed
                if (this.ItemSelected != null)
                {
                    // The sender is the new value, so handlers cannot tell which item was
                    // deselected.
                    this.ItemSelected.Invoke(value, new DataEventArgs<ItemBase>(this.CurrentSelection));
                }
            }
        }

        /// <summary>
        /// Given a touch contact, return the current selection of the results controller that is associated 
        /// with this touch contact.  Returns null if contact not associated with a result.
        /// </summary>
        /// <param name="contact"></param>
        /// <returns></returns>
        public ItemBase FindSelectionByContact(TouchContact contact)
        {
            ItemBase selection = null;
            // An unmapped contact and a contact mapped to no item both give null.
            if (m_selectionMap.TryGetValue(contact, out selection))
            {
                return selection;
            }

            return null;
        }

        /// <summary>
        /// Number of results per page
        /// </summary>
        public int ResultsPerPage
        {
            get
            {
                // Derived from the grid, not from DEFAULT_RESULTS_PER_PAGE; with the default 4
                // rows and 4 widescreen columns this is 16.
                return (this.m_grid.RowDefinitions.Count * this.m_grid.ColumnDefinitions.Count);
            }
        }

        /// <summary>
        /// Array of results items for the current page.  Needed for semi-random thumbnail
        /// animation.
        /// </summary>
        public ItemBase[] ResultItems
        {
            get
            {
               return this.m_resultItems;
            }
        }

        /// <summary>
        /// Constructor.  Sets up the grid and assigns event handlers.
        /// </summary>
        public ResultsControllerBase()
        {
            this.m_grid = new Grid();
            this.m_selectionMap = new Dictionary<TouchContact, ItemBase>();

            this.SizeChanged += OnControllerSizeChanged;
            // The grid becomes the whole content, so every size change reaches it through
            // ResizeGrid.
            this.Content = this.m_grid;
            
            this.Unloaded += (s, e) =>
            {
                // Contacts recorded for items on this page must not outlive the control, or later
                // lookups could return items that are gone.
                this.m_selectionMap.Clear();
            };

            // Column count depends on the screen aspect ratio at construction; DisplayItems
            // rebuilds the layout again later.
            SetupGridLayout();
        }

        /// <summary>
        /// Sets which item in the grid is the current item.
        /// </summary>
        /// <param name="iIndex"></param>
        public void SelectItem(int iIndex)
        {
            UIElementCollection cte = this.m_grid.Children;
            // Children is indexed in the order DisplayItems added them, so iIndex matches the
            // position in m_resultItems; an index outside the range throws.
            this.CurrentSelection = cte[iIndex] as ItemBase;
        }

        /// <summary>
        /// This event handler raised when a result is clicked on.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void OnItemTouchDown(object sender, TouchContactEventArgs e)
        {
            ItemBase item = sender as ItemBase;

            // A grayed-out item never becomes selected and never gets a contact mapped to it.
            if (!item.IsGrayedOut)
            {
                this.CurrentSelection = item;

                if(e != null && e.TouchContact != null)
                {
                    // Dictionary.Add throws if the same contact is already mapped, so each contact
                    // must be released through ClearSelection before it touches down again.
                    this.m_selectionMap.Add(e.TouchContact, item);
                }
            }
        }

        /// <summary>
        /// Clears the current selection if there isn't a touch contact associated with it.
        /// </summary>
        public void ClearSelection()
        {
            // Loop through the touch map and clear any selections that are not associated
            // with any touch contacts.  This is a useful optimization to deal with the
            // lack of behaviour which would get rid of unassociated "default"
            // touches when there are associated touches on the same item.
            //
            // Contacts are removed from the touch map in a separate loop rather than while
            // iterating through the map.
            List<TouchContact> contactsToRemove = new List<TouchContact>();

            foreach (KeyValuePair<TouchContact, ItemBase> kvp in this.m_selectionMap)
            {
                // Only contacts that no longer hold capture are treated as released.
                if (kvp.Key.CaptureMode == TouchContactCaptureMode.None)
                {
                    contactsToRemove.Add(kvp.Key);
                }
            }

            if (contactsToRemove.Count > 0)
            {
                // The selection is cleared as soon as any released contact is found, even if other
                // contacts still hold the same item.
                this.CurrentSelection = null;

                foreach (TouchContact contact in contactsToRemove)
                {
                    // Removal happens in this second loop because a Dictionary cannot be changed
                    // while it is being enumerated.
                    this.m_selectionMap.Remove(contact);
                }
            }
        }

        /// <summary>
        /// This event handler raised when the item's open button is clicked on.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void OnItemOpenButtonClicked(object sender, DataEventArgs<ItemBase> e)
        {
            if (this.ItemOpenButtonTouch != null)
            {
                this.ItemOpenButtonTouch.Invoke(sender, e);
            }
        }

        /// <summary>
        /// This event handler raised when the item's delete button is clicked on.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void OnItemDeleteButtonClicked(object sender, DataEventArgs<ItemBase> e)
        {
            if (this.ItemDeleteButtonTouch != null)
            {
                this.ItemDeleteButtonTouch.Invoke(sender, e);
            }
        }

        /// <summary>
        /// This event handler raised when the item is double tapped 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void OnItemDoubleTap(object sender, DataEventArgs<ItemBase> e)
        {
            if (this.ItemDoubleTap != null)
            {
                this.ItemDoubleTap.Invoke(sender, e);
            }
        }

        /// <summary>
        /// Reaction to changing size of this control.  Adjust the grid dimensions as needed.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnControllerSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // An unbounded width would give infinite column widths, so such a measure pass is
            // ignored.
            if(double.IsInfinity(e.NewSize.Width))
            {
                return;
            }

            // Fixing Width and Height here lets ResizeGrid split an actual size instead of NaN.
            this.Width = e.NewSize.Width;
            this.Height = e.NewSize.Height;

            ResizeGrid();
        }

        /// <summary>
        /// Sets up the grid layout.
        /// </summary>
        protected void SetupGridLayout()
        {
            this.m_grid.ColumnDefinitions.Clear();
            this.m_grid.RowDefinitions.Clear();

            int rows = Rows;
            int columns;

            if (Display.ScreenAspectRatio == Display.AspectRatio.Standard)
            {
                columns = StandardColumns;
            }
            else
            {
                columns = WidescreenColumns;
            }

            // Row and column counts come from the virtual properties, so derived controllers
            // decide the shape of the page.
            for (int i = 0; i < columns; i++)
            {
                this.m_grid.ColumnDefinitions.Add(new ColumnDefinition());
            }

            for (int j = 0; j < rows; j++)
            {
                this.m_grid.RowDefinitions.Add(new RowDefinition());
            }
        }

        /// <summary>
        /// Resizes the grid based on the current size of this control.
        /// </summary>
        protected void ResizeGrid()
        {
            if(double.IsNaN(this.Width))
            {
                return;
            }

            if(double.IsNaN(this.Height))
            {
                return;
            }

            this.m_grid.Width = this.Width;
            this.m_grid.Height = this.Height;

            // The loop over ColumnDefinitions splits the width; for example, a
            // width of 800 across 4 columns gives 200 each.
            for (int i = 0, columns = this.m_grid.ColumnDefinitions.Count; i < columns; i++)
            {
                this.m_grid.ColumnDefinitions[i].Width = new GridLength(this.Width / columns);
            }

            // A height of 600 across 4 rows gives 150 each.
            for (int j = 0, rows = this.m_grid.RowDefinitions.Count; j < rows; j++)
            {
                this.m_grid.RowDefinitions[j].Height = new GridLength(this.Height / rows);
            }
        }
       
        /// <summary>
        /// Sets the results on the screen.
        /// </summary>
        /// <param name="base_data" cref="ResultsData"></param>
        public virtual void SetResults(ResultsDataBase base_data)
        {
            Clear();
        }

        /// <summary>
        /// Displays the items in the result controller.
        /// </summary>
        protected void DisplayItems()
        {
            this.m_grid.Children.Clear();

            // This goes through the property so that the old item is unflagged and ItemSelected
            // reports null.
            this.CurrentSelection = null;

            SetupGridLayout();

            int column = 0;
            int row = 0;
            // Items are placed row by row from the top left. With 4 columns, item 5 goes to row 1,
            // column 1. Items beyond rows times columns get a row with no definition, and WPF
            // places them in the last row.
            for (int i = 0; i < m_resultItems.Length; i++ )
            {
                ItemBase item = m_resultItems[i];

                Grid.SetColumn(item, column);
                Grid.SetRow(item, row);

                ++column;
                if (column == this.m_grid.ColumnDefinitions.Count)
                {
                    column = 0;
                    ++row;
                }

                this.m_grid.Children.Add(item);
            }
        }
        /// <summary>
        /// Clears the results currently being shown.
        /// </summary>
        public void Clear()
        {
            this.m_grid.Children.Clear();
            // The field is set directly, so the old item keeps IsSelected and no ItemSelected
            // event fires.
            this.m_currentSelection = null;
        }

        /// <summary>
        /// Sets the current item in a result controller.
        /// </summary>
        public virtual void SetCurrent()
        {
        }
    }
}
