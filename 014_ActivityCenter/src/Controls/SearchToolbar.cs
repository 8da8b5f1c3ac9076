/*
 * Builds a touch toolbar in code as one grid row with seven columns. The column of the search box
 * is star-sized and exposed as SearchExprCol, so it takes whatever width is left. Every other
 * column sizes to its element, so a collapsed button takes no room. A grey hint overlays the empty
 * search box. Enter in the box or a tap on the search button raises StartSearchClick with the
 * trimmed text. The filter button only raises SearchFilterClick; the caller sets its text and its
 * arrow.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using mivaVel.Controls;
using mivaVel.Extensions;
using mivaVel.Resources;
using mivaVel.Table.Utilities;

namespace ActivityCenter.Controls
{
    /// <summary>
    /// The bar on top of each content tab: back and new-folder buttons, the folder name, the search
    /// box with its search button, and the filter button of the online tab. A search starts on the
    /// search button or on Enter and hands the typed term on through StartSearchClick.
    /// </summary>
    public class SearchToolbar : UserControl
    {
        private TouchTextBox m_searchBox = new TouchTextBox();
        private TextBlock m_hint = new TextBlock();
        private SearchToolbarButton m_searchButton = new SearchToolbarButton();
        private TextBlock m_filterText = new TextBlock();
        private Image m_filterArrow = new Image();

        public event EventHandler<DataEventArgs<string>> StartSearchClick;
        public event EventHandler SearchFilterClick;

        public SearchToolbarButton BackButton { get; private set; }
        public SearchToolbarButton NewFolderButton { get; private set; }
        public TouchButton FilterButton { get; private set; }
        public TextBlock FolderName { get; private set; }
        public Rectangle VerticalSeparator { get; private set; }
        public ColumnDefinition SearchExprCol { get; private set; }

        public SearchToolbar()
        {
            BackButton = new SearchToolbarButton();
            BackButton.IconSource = ActivityCenter.Resources.ImageLibrary.Controls.Back.ToBitmapImage();
            NewFolderButton = new SearchToolbarButton();
            NewFolderButton.Text = StringLibrary.NewFolderNo;
            // Hidden by default; because its column is auto-sized, it takes no width until a
            // caller shows it.
            NewFolderButton.Visibility = Visibility.Collapsed;

            FolderName = new TextBlock();
            FolderName.FontSize = 18;
            FolderName.VerticalAlignment = VerticalAlignment.Center;
            FolderName.TextTrimming = TextTrimming.CharacterEllipsis;
            FolderName.Margin = new Thickness(5, 0, 5, 0);

            VerticalSeparator = new Rectangle();
            VerticalSeparator.Width = 1;
            VerticalSeparator.Fill = Brushes.Gray;
            VerticalSeparator.Margin = new Thickness(5, 4, 5, 4);

            m_searchBox.FontSize = 18;
            m_searchBox.VerticalContentAlignment = VerticalAlignment.Center;
            // Keeps the hint in step with every text change, including ClearSearchTerm and edits
            // that empty the box.
            m_searchBox.TextChanged += delegate { UpdateHint(); };
            m_searchBox.KeyDown += OnSearchBoxKeyDown;
            m_hint.FontSize = 18;
            m_hint.Foreground = Brushes.Gray;
            // Without this, taps on the hint, which lies on top of the text box in the same cell,
            // would not reach the box.
            m_hint.IsHitTestVisible = false;
            m_hint.VerticalAlignment = VerticalAlignment.Center;
            m_hint.Margin = new Thickness(6, 0, 0, 0);
            Grid searchGrid = new Grid();
            searchGrid.Children.Add(m_searchBox);
            // Added after the box, so the hint is drawn on top of it.
            searchGrid.Children.Add(m_hint);

            m_searchButton.IconSource = ActivityCenter.Resources.ImageLibrary.ZALVINEXButtons.SearchButtonUp.ToBitmapImage();
            m_searchButton.Click += delegate { StartSearch(); };

            StackPanel filterContent = new StackPanel();
            filterContent.Orientation = Orientation.Horizontal;
            m_filterText.VerticalAlignment = VerticalAlignment.Center;
            m_filterText.TextTrimming = TextTrimming.CharacterEllipsis;
            m_filterArrow.Height = 16;
            m_filterArrow.Margin = new Thickness(5, 0, 0, 0);
            filterContent.Children.Add(m_filterText);
            filterContent.Children.Add(m_filterArrow);
            FilterButton = new TouchButton();
            FilterButton.Content = filterContent;
            FilterButton.Margin = new Thickness(5, 4, 5, 4);
            FilterButton.Click += delegate { if (SearchFilterClick != null) SearchFilterClick(this, EventArgs.Empty); };
            // Sets the initial arrow. It has to run after m_filterArrow is configured and added,
            // since FilterButtonArrow only swaps its image source.
            FilterButtonArrow(ExpandDirection.Down);

            Grid grid = new Grid();
            SearchExprCol = new ColumnDefinition();
            SearchExprCol.Width = new GridLength(1, GridUnitType.Star);
            // The array order is the column order. Each element gets column i, and only searchGrid
            // gets the star column.
            UIElement[] parts = { BackButton, NewFolderButton, FolderName, VerticalSeparator, searchGrid, m_searchButton, FilterButton };
            for (int i = 0; i < parts.Length; i++)
            {
                grid.ColumnDefinitions.Add(parts[i] == searchGrid ? SearchExprCol : new ColumnDefinition { Width = GridLength.Auto });
                Grid.SetColumn(parts[i], i);
                grid.Children.Add(parts[i]);
            }
            Content = grid;
            // Shows the hint at start, since the box is empty and no TextChanged has fired yet.
            UpdateHint();
        }

        public string HintText
        {
            get { return m_hint.Text; }
            set { m_hint.Text = value; }
        }

        public bool IsFilterButtonVisible
        {
            get { return FilterButton.Visibility == Visibility.Visible; }
            // Collapsed rather than Hidden, so the auto-sized column gives its width to the search
            // column.
            set { FilterButton.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }

        public string FilterButtonText
        {
            get { return m_filterText.Text; }
            set { m_filterText.Text = value; }
        }

        public string SearchTerm
        {
            // Returns the raw text. The StartSearchClick event carries the trimmed text, so "
            // cats " reads back untrimmed here but arrives as "cats".
            get { return m_searchBox.Text; }
        }

        public void FilterButtonArrow(ExpandDirection direction)
        {
            // Only Up picks the up image; Down, Left and Right all show the down arrow.
            Uri arrow = direction == ExpandDirection.Up ? ActivityCenter.Resources.ImageLibrary.ZALVINEXButtons.Up : ActivityCenter.Resources.ImageLibrary.ZALVINEXButtons.Down;
            m_filterArrow.Source = arrow.ToBitmapImage();
        }

        public void ClearSearchTerm()
        {
            m_searchBox.Text = string.Empty;
        }

        private void OnSearchBoxKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                // Marked handled so the key is not processed further once the search has started.
                e.Handled = true;
                StartSearch();
            }
        }

        private void StartSearch()
        {
            if (StartSearchClick != null)
            {
                // Raised even when the trimmed term is empty; handlers decide what an empty search
                // means.
                StartSearchClick(this, new DataEventArgs<string>(m_searchBox.Text.Trim()));
            }
        }

        private void UpdateHint()
        {
            m_hint.Visibility = string.IsNullOrEmpty(m_searchBox.Text) ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
