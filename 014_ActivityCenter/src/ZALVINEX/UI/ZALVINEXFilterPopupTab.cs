/*
 * Shows one kind of search filter (countries, subjects, grades or file types) as a paged,
 * multi-select list whose first entry, All, stands for no restriction, with an error panel in its
 * place when there is nothing to list. SetContentFromZALVINEX picks the list for this tab's type,
 * SetListItems decides between an error and a rebuild, and UpdateOptionsList fills the list and
 * restores selections. Touches toggle items. FilterOption_Selected keeps the All rule and raises
 * FiltersChanged with the selected code names. Paging collapses items outside the current page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using mivaVel.Table.Utilities;
using QueryFilter = ActivityCenter.ZALVINEX.QueryFilter;
using ZALVINEXErrorMessages = mivaVel.Resources.StringLibrary;
using TableUtilities = mivaVel.Table.Utilities.Utilities;
using Extensions = mivaVel.Extensions.Extensions;
using TouchInputManager = mivaVel.Input.TouchInputManager;

namespace ActivityCenter.ZALVINEX.UI
{
    public class ZALVINEXFilterPopupTab : DockPanel
    {
        #region Fields
        /// <summary>
        /// Entries whose display name equals this get no list item.
        /// </summary>
        const string kUnknown = "Unknown";
        /// <summary>
        /// Tag of the All entry; it is never included in the code names sent with FiltersChanged.
        /// </summary>
        const string kCodeNameAll = "All";
        /// <summary>
        /// The 169 width is used on widescreen screens, the 43 width otherwise.
        /// </summary>
        const double OPTION_ITEM_WIDTH_43 = 270;
        const double OPTION_ITEM_WIDTH_169 = 300;
        const double OPTION_ITEM_HEIGHT = 38;
        const double OPTION_ITEM_MARGIN = 2;
        const double STANDARD_FONT_SIZE = 18;
        private ListBox m_OptionsListBox;
        private StackPanel m_ErrorPanel;
        private TextBlock m_ErrorMessage;
        private ZALVINEXFilterPopup.TabListType m_tabType;
        /// <summary>
        /// Set while this class changes selection or adds items itself, so FilterOption_Selected
        /// ignores those SelectionChanged events instead of treating them as user input.
        /// </summary>
        private bool m_bInternalSelection;
        /// <summary>
        /// Standard-screen defaults; AdjustSizeForHiDef replaces all three on widescreen before the
        /// children are built.
        /// </summary>
        double m_optionItemWidth = OPTION_ITEM_WIDTH_43;
        double m_tabContentWidth = 600;
        int m_maxItemsPerPage = 16;
        #endregion

        #region Properties
        /// <summary>
        /// Set only by ShowRelevantListboxItems.
        /// </summary>
        public int CurrentPage { get; private set; }
        public int NumPages
        {
            // Rounds up and counts the All entry too: 17 items at 16 per page give 2 pages, and an
            // empty list gives 0.
            get { return (int)Math.Ceiling((double)m_OptionsListBox.Items.Count / (double)m_maxItemsPerPage); }
        }
        /// <summary>
        /// Last mode passed to ShowError; it stays at NoError, the enum's first value, until
        /// content is set.
        /// </summary>
        public ErrorMode CurrentError { get; private set; }
        #endregion

        #region Events
        /// <summary>
        /// Raised after each user selection change, carrying this tab's type and the code names of
        /// the selected entries other than All; an empty list means All.
        /// </summary>
        public event EventHandler<FiltersChangedEventArgs> FiltersChanged;
        #endregion

        #region Constructors
        public ZALVINEXFilterPopupTab(ZALVINEXFilterPopup.TabListType tabType)
        {
            m_tabType = tabType;
            // Must run before CreateChildren, because the list box width and the item widths are
            // read from the fields it sets.
            AdjustSizeForHiDef();
            CreateChildren();
        }

        #endregion
        private void CreateChildren()
        {
            CreateOptionsListBox();
            // Both children dock to the top, so the error panel sits below the list; ShowError
            // keeps only one of them visible.
            DockPanel.SetDock(m_OptionsListBox, Dock.Top);

            CreateErrorPanel();
            DockPanel.SetDock(m_ErrorPanel, Dock.Top);


            this.Children.Add(m_OptionsListBox);
            this.Children.Add(m_ErrorPanel);

        }

        private void AdjustSizeForHiDef()
        {
            //item width slightly larger for wider columns
            if(Display.ScreenAspectRatio == Display.AspectRatio.Widescreen)
            {
                // Widescreen pages hold 24 items instead of 16.
                m_maxItemsPerPage = 24;
                                    
                m_optionItemWidth = OPTION_ITEM_WIDTH_169;

                //3 wide instead of four
                m_tabContentWidth = m_optionItemWidth * 3;
            }
        }

        private void CreateErrorPanel()
        {
            m_ErrorPanel = new StackPanel();
            m_ErrorPanel.Orientation = Orientation.Vertical;

            Image image = new Image();
            BitmapImage bitmapImage = new BitmapImage(ActivityCenter.Resources.ImageLibrary.ZALVINEXButtons.ZALVINEX_Error);
            image.Source = bitmapImage;
            // The image is sized to the bitmap's pixel dimensions.
            image.Width = bitmapImage.PixelWidth;
            image.Height = bitmapImage.PixelHeight;

            m_ErrorPanel.Children.Add(image);

            m_ErrorMessage = new TextBlock();
            m_ErrorMessage.TextWrapping = TextWrapping.Wrap;
            m_ErrorMessage.FontSize = STANDARD_FONT_SIZE;
            m_ErrorMessage.Foreground = System.Windows.Media.Brushes.Black;
            m_ErrorMessage.FontWeight = FontWeights.Regular;
            m_ErrorMessage.TextAlignment = TextAlignment.Center;
            m_ErrorMessage.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            m_ErrorPanel.VerticalAlignment = System.Windows.VerticalAlignment.Center;

            m_ErrorPanel.Children.Add(m_ErrorMessage);
            // Stays hidden until ShowError chooses an error mode.
            m_ErrorPanel.Visibility = Visibility.Collapsed;
        }

        #region Methods

        public void ShowRelevantListboxItems(int page)
        {
            // Items from start up to, but not including, start plus the page size are shown: with
            // 16 per page, page 1 shows indices 16 to 31. A page past the end collapses every
            // item, but CurrentPage still records it.
            int start = page * m_maxItemsPerPage;
            for (int i = 0; i < m_OptionsListBox.Items.Count; i++)
            {
                // Every entry is a ListBoxItem added by UpdateOptionsList, so this cast holds.
                UIElement item = m_OptionsListBox.Items[i] as UIElement;
                if (i >= start && i < start + m_maxItemsPerPage)
                {
                    //show relevant item
                    item.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    item.Visibility = System.Windows.Visibility.Collapsed;
                }
            }

            CurrentPage = page;
        }

        void CreateOptionsListBox()
        {
            m_OptionsListBox = new ListBox();
            m_OptionsListBox.FontFamily = TableUtilities.STANDARD_FONT_FAMILY;
            m_OptionsListBox.FontSize = STANDARD_FONT_SIZE;
            m_OptionsListBox.Margin = new Thickness(5);
            m_OptionsListBox.BorderThickness = new Thickness(0);
            m_OptionsListBox.Background = System.Windows.Media.Brushes.Transparent;
            m_OptionsListBox.VerticalAlignment = System.Windows.VerticalAlignment.Top;
            m_OptionsListBox.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            m_OptionsListBox.Width = m_tabContentWidth;

            //handle selection events
            m_OptionsListBox.SelectionMode = System.Windows.Controls.SelectionMode.Multiple;
            // In Multiple mode a selection change does not clear the other items;
            // FilterOption_Selected then applies the All rule on top of that.
            m_OptionsListBox.SelectionChanged += new SelectionChangedEventHandler(FilterOption_Selected);

            //set panel to vertical wrap
            FrameworkElementFactory panelFactory = new FrameworkElementFactory(typeof(WrapPanel));
            // A vertical wrap panel fills a column top to bottom before starting the next, so the
            // items flow into columns within the list's fixed width.
            panelFactory.SetValue(WrapPanel.OrientationProperty, Orientation.Vertical);
            m_OptionsListBox.ItemsPanel = new ItemsPanelTemplate(panelFactory);

            //don't use default listbox scroll wheel
            m_OptionsListBox.SetValue(ScrollViewer.CanContentScrollProperty, false);

            //align items to top left
            m_OptionsListBox.SetValue(Control.VerticalContentAlignmentProperty, VerticalAlignment.Top);
            m_OptionsListBox.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Left);

            //disable scroll bars
            m_OptionsListBox.SetValue(ScrollViewer.HorizontalScrollBarVisibilityProperty, ScrollBarVisibility.Disabled);
            m_OptionsListBox.SetValue(ScrollViewer.VerticalScrollBarVisibilityProperty, ScrollBarVisibility.Disabled);
        }


        /// <summary>
        /// Rebuilds the list from scratch: All at index 0, then each usable entry in the order
        /// given, with model selections restored, and finally page 0 shown.
        /// </summary>
        void UpdateOptionsList(IEnumerable<QueryFilter.FilterItem> sorted)
        {
            //set up style for list items, they will share the same look
            Style ListBoxItemStyle = new Style(typeof(ListBoxItem));

            //make selcted/Focused backgrounds invisible
            ListBoxItemStyle.Resources.Add(SystemColors.HighlightBrushKey, Brushes.Transparent);

            //stretch items to fill full width and height of container
            ListBoxItemStyle.Setters.Add(new Setter(ListBoxItem.HorizontalContentAlignmentProperty, HorizontalAlignment.Stretch));
            // One style instance is shared by every item built in this pass.
            ListBoxItemStyle.Setters.Add(new Setter(ListBoxItem.VerticalContentAlignmentProperty, VerticalAlignment.Stretch));

            //add stylized items   
            m_OptionsListBox.Items.Clear();

            //get all built
            //add 'all' first
            QueryFilter.FilterItem allFilterItemDummy = new QueryFilter.FilterItem(kCodeNameAll, ZALVINEXErrorMessages.All, false);
            // All is built from a dummy filter item and added directly, not through AddItem, since
            // it is not selected yet.
            ListBoxItem allItem = BuildListBoxItem(ListBoxItemStyle, allFilterItemDummy);
            m_OptionsListBox.Items.Add(allItem);


            //add rest
            bool noneSelected = true;
            foreach (QueryFilter.FilterItem item in sorted)
            {
                // Returns null for kUnknown entries, which are then skipped.
                ListBoxItem listBoxItem = BuildListBoxItem(ListBoxItemStyle, item);

                if (listBoxItem != null)
                {
                    //keep track of selections
                    if (item.IsSelected)
                    {
                        // The item is selected before it is added, so AddItem wraps the add in
                        // m_bInternalSelection to keep FilterOption_Selected from treating it as a
                        // user change.
                        SelectItem(listBoxItem);
                        noneSelected = false;
                    }

                    AddItem(listBoxItem);
                }
            }

            if (noneSelected) //need at least one selection
            {
                // With no preselected entries, All is checked; a fresh list of three unselected
                // subjects, for example, shows only All checked.
                SelectItem(allItem);
            }

            // A rebuild always returns to the first page.
            ShowRelevantListboxItems(0);
        }

        private void AddItem(ListBoxItem item)
        {
            m_bInternalSelection = true;
            m_OptionsListBox.Items.Add(item);
            m_bInternalSelection = false;
        }

        private ListBoxItem BuildListBoxItem(Style itemStyle, QueryFilter.FilterItem filterItem)
        {
            // Only an exact match with kUnknown is skipped, and callers must handle the null.
            if (kUnknown == filterItem.DisplayName)
            {
                return null;
            }

            //build a textblock to contain the item text
            TextBlock displayText = new TextBlock();            
            displayText.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            displayText.Text = filterItem.DisplayName;
            // Leaving 20 units off the row width makes room for the checkmark (at most 15 wide
            // plus its 5-unit right margin); longer names end in an ellipsis.
            displayText.Width = m_optionItemWidth-20;
            displayText.TextTrimming = TextTrimming.CharacterEllipsis;
                        
            Image radioButtonImage = new Image();
            radioButtonImage.Source = new BitmapImage(ActivityCenter.Resources.ImageLibrary.ZALVINEXButtons.Checkmark);
            radioButtonImage.MaxWidth = 15;
            radioButtonImage.MaxHeight = 15;
            radioButtonImage.Margin = new Thickness(0,0,5,0); //just a leftish margin
            // Hidden rather than Collapsed, so the checkmark keeps its space and the text does not
            // shift when SelectItem shows it.
            radioButtonImage.Visibility = System.Windows.Visibility.Hidden;

            StackPanel mainStackPanel = new StackPanel();
            mainStackPanel.Orientation = Orientation.Horizontal;
            mainStackPanel.Margin = new Thickness(OPTION_ITEM_MARGIN);
            mainStackPanel.Width = m_optionItemWidth;
            mainStackPanel.Height = OPTION_ITEM_HEIGHT;
            mainStackPanel.Children.Add(radioButtonImage);
            mainStackPanel.Children.Add(displayText);

            ListBoxItem item = new ListBoxItem { Style = itemStyle };
            // The code name travels in Tag; FilterOption_Selected reads it back for
            // FiltersChanged.
            item.Tag = filterItem.CodeName;
            item.Content = mainStackPanel;

            // Touch toggles selection directly, and the resulting SelectionChanged goes through
            // FilterOption_Selected.
            TouchInputManager.AddTouchContactDownHandler(item, ListItem_Touch);

            // Every item starts collapsed; ShowRelevantListboxItems makes the current page
            // visible.
            item.Visibility = System.Windows.Visibility.Collapsed;

            // Text containing right-to-left characters flows right to left only when the table
            // locale is right to left too; otherwise it flows left to right. Left-to-right text
            // under a right-to-left locale is right-aligned instead.
            if(Extensions.ContainsRTLChars(filterItem.DisplayName))
            {
                displayText.FlowDirection = System.Windows.FlowDirection.RightToLeft;
                if (!ActivityCenterModel.Instance.IsTableLocaleRightToLeft)
                {
                    displayText.FlowDirection = System.Windows.FlowDirection.LeftToRight;
                }
            }
            else
            {
                displayText.FlowDirection = System.Windows.FlowDirection.LeftToRight;
                if (ActivityCenterModel.Instance.IsTableLocaleRightToLeft)
                {
                    displayText.TextAlignment = System.Windows.TextAlignment.Right;
                }
            }

            return item;
        }

        private void ListItem_Touch(object sender, mivaVel.Input.TouchContactEventArgs e)
        {
            ListBoxItem item = sender as ListBoxItem;
            // A second touch on a selected item deselects it.
            item.IsSelected = !item.IsSelected;
        }

        private void FilterOption_Selected(object sender, SelectionChangedEventArgs e)
        {
            if(m_bInternalSelection)
            {
                // This skips the selection changes made by SelectItem, DeselectItem and AddItem.
                return;
            }

            //sanity
            if(m_OptionsListBox.Items.Count == 0)
            {
                // An empty list has no All entry at index 0, so there is no rule to apply.
                return;
            }

            //the rule with all is that it is always on, unless other things are selected.
            //all is the 0 item
            ListBoxItem selAll = m_OptionsListBox.Items[0] as ListBoxItem;
            
            //if the first one is added, we select all
            if( e.AddedItems.Contains(selAll) )
            {
                // Choosing All clears every other entry; SelectItem and DeselectItem set the
                // internal flag, so these changes do not re-enter this handler.
                SelectItem(selAll);

                //deselect all the others
                for (int i = 1; i < m_OptionsListBox.Items.Count; i++)
                {
                    DeselectItem(m_OptionsListBox.Items[i] as ListBoxItem);
                }
            }
            else //deselect the all
            {
                // Any other change unchecks All, then restyles the added and removed items to
                // match their new state.
                DeselectItem(selAll);

                foreach (ListBoxItem item in e.AddedItems)
                {
                    SelectItem(item);
                }

                foreach (ListBoxItem item in e.RemovedItems)
                {
                    DeselectItem(item);
                }
            }

            //if none are selected, we revert to ALL
            {
                // Collects the code names of every selected entry except All, in list order.
                List<string> selected = new List<string>();
                foreach (ListBoxItem item in m_OptionsListBox.Items)
                {
                    if(item != selAll && item.IsSelected)
                    {
                        selected.Add(item.Tag as string);
                    }
                }

                if (selected.Count == 0)
                {
                    // If the user cleared the last entry, All comes back on while selected stays
                    // empty. For example, with only subject A checked, touching A removes it, All
                    // is rechecked and the event carries an empty list.
                    SelectItem(selAll);
                }

                //notify of updated filters
                if (FiltersChanged != null)
                {
                    // Raised even when only All is selected; an empty list then means no
                    // restriction.
                    FiltersChanged(this, new FiltersChangedEventArgs(m_tabType, selected));
                }
            }
        }

        /// <summary>
        /// Shows the checkmark (child 0), colors and bolds the text (child 1), then sets IsSelected
        /// under the internal flag. This and DeselectItem rely on the content layout from
        /// BuildListBoxItem.
        /// </summary>
        private void SelectItem(ListBoxItem item)
        {
            item.Background = System.Windows.Media.Brushes.Transparent;

            StackPanel p = item.Content as StackPanel;
            p.Children[0].Visibility = System.Windows.Visibility.Visible;

            TextBlock t = p.Children[1] as TextBlock;
            t.Foreground = new SolidColorBrush(Color.FromRgb(62, 112, 182));
            t.FontWeight = System.Windows.FontWeights.Bold;

            m_bInternalSelection = true;
            // The flag keeps the SelectionChanged this raises from reaching FilterOption_Selected.
            item.IsSelected = true;
            m_bInternalSelection = false;
        }

        private void DeselectItem(ListBoxItem item)
        {
            item.Background = System.Windows.Media.Brushes.Transparent;

            StackPanel p = item.Content as StackPanel;
            // Hidden, not Collapsed, matching the checkmark's reserved space from
            // BuildListBoxItem.
            p.Children[0].Visibility = System.Windows.Visibility.Hidden;
            TextBlock t = p.Children[1] as TextBlock;
            t.Foreground = System.Windows.Media.Brushes.Black;
            t.FontWeight = System.Windows.FontWeights.Regular;

            m_bInternalSelection = true;
            item.IsSelected = false;
            m_bInternalSelection = false;
        }
        #endregion
        #region get and set content

        public void SetContentFromZALVINEX(QueryFilter filter)
        {
            // Picks the list for this tab's type; when filter.IsOK is false, null is passed so the
            // network error shows. A type not listed leaves the tab unchanged.
            switch (m_tabType)
            {
                case ZALVINEXFilterPopup.TabListType.Countries:
                    SetListItems(filter.IsOK ? filter.Locales : null);
                    break;
                case ZALVINEXFilterPopup.TabListType.Subjects:
                    SetListItems(filter.IsOK ? filter.Subjects : null);
                    break;
                case ZALVINEXFilterPopup.TabListType.Grades:
                    // Grades keep the order they arrive in; the other lists are sorted by display
                    // name.
                    SetListItems(filter.IsOK ? filter.Grades : null,false);
                    break;
                case ZALVINEXFilterPopup.TabListType.FileTypes:
                    SetListItems(filter.IsOK ? filter.FileTypes : null);
                    break;

                default:
                    break;
            }
        }


        private void SetListItems(IEnumerable<QueryFilter.FilterItem> filterItemData, bool sort = true)
        {
            // A null list means the query failed, an empty list means there are no options, and
            // anything else hides the error panel and rebuilds the list.
            if (filterItemData == null)
            {
                ShowError(ZALVINEXFilterPopupTab.ErrorMode.SMEXorInternetError);
                return;
            }

            // Count() walks the sequence here, and UpdateOptionsList walks it again while
            // building.
            if (filterItemData.Count() == 0)
            {
                ShowError(ZALVINEXFilterPopupTab.ErrorMode.NoOptionsAvailable);
                return;
            }

            ShowError(ZALVINEXFilterPopupTab.ErrorMode.NoError);


            IEnumerable<QueryFilter.FilterItem> sorted = filterItemData;
            if (sort)
            {
                
                //sorted alphabetical
                sorted = filterItemData.OrderBy(item => item.DisplayName);

            }

            UpdateOptionsList(sorted);
        }

        public enum ErrorMode
        {
            NoError,
            NoOptionsAvailable, //multiple locales and no countries are available
            SMEXorInternetError //zalvinex error or no internet connection
        }

        private void ShowError(ErrorMode errorMode)
        {
            // The message starts empty, so NoError and any mode not listed clear the message text.
            string errorMessage = string.Empty;
            CurrentError = errorMode;
            switch (errorMode)
            {
                case ErrorMode.NoError:
                    m_OptionsListBox.Visibility = System.Windows.Visibility.Visible;
                    m_ErrorPanel.Visibility = System.Windows.Visibility.Collapsed;
                    break;

                case ErrorMode.NoOptionsAvailable:
                    m_ErrorPanel.Visibility = System.Windows.Visibility.Visible;
                    m_OptionsListBox.Visibility = System.Windows.Visibility.Collapsed;
                    errorMessage = ZALVINEXErrorMessages.ZALVINEXMultipleLocaleError;
                    // [br] becomes a blank line and [name] becomes this tab's localized name from
                    // GetTabName.
                    errorMessage = errorMessage.Replace("[br]", "\n\n");
                    
                    errorMessage = errorMessage.Replace("[name]",GetTabName());
                    
                    break;

                case ErrorMode.SMEXorInternetError:
                    m_ErrorPanel.Visibility = System.Windows.Visibility.Visible;
                    m_OptionsListBox.Visibility = System.Windows.Visibility.Collapsed;
                    errorMessage = ZALVINEXErrorMessages.ZALVINEXNetworkError;
                    break;

                default:
                    break;
            }

            m_ErrorMessage.Text = errorMessage;
        }
        /// <summary>
        /// Returns the localized name of this tab's list, used in the no-options message.
        /// </summary>
        public string GetTabName()
        {
            switch (m_tabType)
            {
                case ZALVINEXFilterPopup.TabListType.Subjects:
                    return ZALVINEXErrorMessages.Subject;

                case ZALVINEXFilterPopup.TabListType.Grades:
                    return ZALVINEXErrorMessages.Grade;

                case ZALVINEXFilterPopup.TabListType.Countries:
                    return ZALVINEXErrorMessages.Country;

                case ZALVINEXFilterPopup.TabListType.FileTypes:
                    return ZALVINEXErrorMessages.FileType;

                default:
                    // Fallback text for a tab type not listed above.
                    return "INVALID_TAB_TYPE";
            }
        }


        #endregion

        #region Event Args

        /// <summary>
        /// Carries the tab type and the selected code names; the list is stored as passed, not
        /// copied.
        /// </summary>
        public class FiltersChangedEventArgs : EventArgs
        {
            #region Fields
            private ZALVINEXFilterPopup.TabListType m_TabType;
            private IList<string> m_CodeNames;
            #endregion

            #region Properties
            public ZALVINEXFilterPopup.TabListType TabType
            {
                get { return m_TabType; }
            }

            public IList<string> CodeNames
            {
                get { return m_CodeNames; }
            }
            #endregion

            #region Constructors
            public FiltersChangedEventArgs(ZALVINEXFilterPopup.TabListType tabType, IList<string> codeNames)
            {
                m_TabType = tabType;
                m_CodeNames = codeNames;
            }
            #endregion
        }
        #endregion
    }

}
