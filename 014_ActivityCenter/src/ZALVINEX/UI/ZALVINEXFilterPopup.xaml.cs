/*
 * Hosts a four-tab filter popup in which each tab edits one part of a shared QueryFilter. Setup
 * runs on Loaded in a fixed order: pagination first, then the tab arrays and tab objects, then the
 * query filter, whose setup reads the tabs and the pagination, and last the bottom buttons. A
 * one-second timer polls the filter until it reports IsOK, then reloads the defaults, refills
 * every tab and raises InitializationFinished. Each tab's FiltersChanged event updates the
 * matching filter selection and raises QueryChanged. The reset and set-default buttons rewrite the
 * filter and refresh the tabs.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Controls;
using System.Windows.Threading;
using ActivityCenter.Controls;
using mivaVel.Controls;
using mivaVel.Input;
using mivaVel.Resources;
using OverlayTcpServer;

namespace ActivityCenter.ZALVINEX.UI
{
    /// <summary>
    /// Interaction logic for ZALVINEXFilterPopup.xaml
    /// </summary>
    public partial class ZALVINEXFilterPopup : UserControl
    {
        /// <summary>
        /// The order of these values matches the indexes in m_tabContents, and UpdateAllTabsContent
        /// relies on Countries being index 2.
        /// </summary>
        public enum TabListType
        {
            Subjects = 0,
            Grades,
            Countries,
            FileTypes
        };


        private Border[] m_tabBorders = null;
        private TextBlock[] m_tabTexts = null;
        /// <summary>
        /// This count must match the four borders, texts and tab objects listed in
        /// InitializeTabVariables.
        /// </summary>
        private const int kTabCount = 4;
        private ZALVINEXFilterPopupTab[] m_tabContents = null;
        private Pagination m_Pagination = null;
        private QueryFilter m_QueryFilter = null;
        public ZALVINEXFilterPopup()
        {
            Loaded += OnLoaded;
            InitializeComponent();
        }

        private void OnLoaded(object sender, EventArgs args)
        {
            CreatePaginationPanel();
            InitializeTabVariables();
            InitializeQueryFilter();
            InitializeBottomButtons();
        }

        private void InitializeTabVariables()
        {
            // The null check keeps the handlers and tab objects from being created a second time
            // if Loaded fires again.
            if (m_tabBorders == null)
            {
                m_tabBorders = new Border[kTabCount] { m_TabButton0, m_TabButton1, m_TabButton2, m_TabButton3 };
                m_tabTexts = new TextBlock[kTabCount] { m_TabText0, m_TabText1, m_TabText2, m_TabText3 };

                TouchInputManager.AddTouchContactDownHandler(m_TabButton0, OnTabTouch);
                TouchInputManager.AddTouchContactDownHandler(m_TabButton1, OnTabTouch);
                TouchInputManager.AddTouchContactDownHandler(m_TabButton2, OnTabTouch);
                TouchInputManager.AddTouchContactDownHandler(m_TabButton3, OnTabTouch);

                m_tabContents = new ZALVINEXFilterPopupTab[kTabCount]
                                    { new ZALVINEXFilterPopupTab(TabListType.Subjects),
                                        new ZALVINEXFilterPopupTab(TabListType.Grades), 
                                        new ZALVINEXFilterPopupTab(TabListType.Countries), 
                                        new ZALVINEXFilterPopupTab(TabListType.FileTypes)
                                    };

                // Each tab's FiltersChanged event feeds Tab_SelectionChanged, and each tab label
                // comes from the tab object itself.
                for (int i = 0; i < kTabCount; i++)
                {
                    m_tabContents[i].FiltersChanged += Tab_SelectionChanged;
                    m_tabTexts[i].Text = m_tabContents[i].GetTabName();
                }
            }
        }

        private void InitializeBottomButtons()
        {
            (m_resetAllFiltersButton.Content as TextBlock).Text = StringLibrary.ResetFilters;
            (m_setAsDefaultButton.Content as TextBlock).Text = StringLibrary.SetDefaultFilters;

            m_resetAllFiltersButton.Click += ResetToDefaults;
            m_setAsDefaultButton.Click += SetNewDefaultValues;
        }

        public event RoutedEventHandler QueryChanged;

        private void InitializeQueryFilter()
        {
            if (m_QueryFilter == null)
            {
                // The handler is attached to the static event before the filter is constructed, so
                // a failure raised during construction is also forwarded through this popup's
                // InitializationFailing.
                QueryFilter.InitializationFailing += QueryFilter_InitializationFailing;
                m_QueryFilter = new QueryFilter();

                // Defaults are applied at once, before the filter reports IsOK, and the timer tick
                // applies them again once it does.
                ResetToDefaults(null, null);

                DispatcherTimer checkReadyTimer = new DispatcherTimer();
                checkReadyTimer.Interval = TimeSpan.FromSeconds(1);
                checkReadyTimer.Tick += CheckFilterReady_Tick;
                checkReadyTimer.Start();

                // Selecting the first tab needs m_Pagination, which CreatePaginationPanel built
                // earlier in OnLoaded.
                OnTabTouch(m_tabBorders[0], null);
            }
        }

        public event EventHandler InitializationFinished;

        public event EventHandler InitializationFailing;

        private void QueryFilter_InitializationFailing(object sender, EventArgs e)
        {
            if (InitializationFailing != null)
            {
                InitializationFailing(this, e);
            }
        }

        /// <summary>
        /// This runs every second. The timer is stopped only on the first tick that finds the
        /// filter ready; that tick reloads the defaults, fills all tabs from the filter and
        /// reselects the first tab so its page count is current.
        /// </summary>
        private void CheckFilterReady_Tick(object sender, EventArgs e)
        {
            if (m_QueryFilter.IsOK)
            {
                DispatcherTimer s = sender as DispatcherTimer;
                s.Stop();
                ResetToDefaults(null, null);
                InitializeTabContentsFromZALVINEX();
                OnTabTouch(m_tabBorders[0], null);

                if (InitializationFinished != null)
                {
                    InitializationFinished(this, new EventArgs());
                }
            }
        }

        private void InitializeTabContentsFromZALVINEX()
        {
            for (int i = 0; i < kTabCount; i++)
            {
                m_tabContents[i].SetContentFromZALVINEX(m_QueryFilter);
            }
        }

        public void CreatePaginationPanel()
        {
            if (m_Pagination == null)
            {
                m_Pagination = new Pagination();
                m_Pagination.PageChanged += Pagination_PageChanged;
                m_Pagination.IsShowingNumbers = false;
                DockPanel.SetDock(m_Pagination.MainControl, Dock.Right);
                m_bottomButtons.Children.Add(m_Pagination.MainControl);
            }
        }

        /// <summary>
        /// This casts m_mainContent.Child to a filter tab, which holds because OnTabTouch always
        /// places one of m_tabContents there.
        /// </summary>
        private void Pagination_PageChanged(object o, Pagination.PageChangedEventArgs args)
        {
            (m_mainContent.Child as ZALVINEXFilterPopupTab).ShowRelevantListboxItems(m_Pagination.CurrentPage);
        }

        /// <summary>
        /// This is called both by touch and directly with the first border and null args. The
        /// sender is compared by reference to find the selected tab, every other tab is styled as
        /// unselected, and the pagination takes the selected tab's page count and current page.
        /// </summary>
        private void OnTabTouch(object sender, TouchContactEventArgs e)
        {
            for (int i = 0; i < m_tabBorders.Length; i++)
            {
                bool selected = (sender == m_tabBorders[i]);
                UpdateTabStyle(i, selected);
                if (selected)
                {
                    m_mainContent.Child = m_tabContents[i];
                    m_Pagination.MaxPages = m_tabContents[i].NumPages;
                    m_Pagination.CurrentPage = m_tabContents[i].CurrentPage;
                }
            }
        }

        private void UpdateTabStyle(int tab, bool active)
        {
            // Tab 0 gets its own border style key: an active tab 0 uses "SelectedTab0", while an
            // active tab 2 uses "SelectedTab".
            string borderStyleName = (active ? "SelectedTab" : "UnselectedTab") + (tab == 0 ? "0" : "");
            m_tabBorders[tab].Style = FindResource(borderStyleName) as Style;

            string textStyleName = active ? "SelectedTabText" : "UnselectedTabText";
            m_tabTexts[tab].Style = FindResource(textStyleName) as Style;
        }

        private void Tab_SelectionChanged(object sender, ZALVINEXFilterPopupTab.FiltersChangedEventArgs args)
        {
            // Each tab type maps to its own filter update, and only a Countries change also
            // refreshes the other tabs.
            switch (args.TabType)
            {
                case TabListType.Countries:
                    m_QueryFilter.UpdateLocalesSelection(args.CodeNames);
                    OnCountriesChanged();
                    break;
                case TabListType.Grades:
                    m_QueryFilter.UpdateGradeSelection(args.CodeNames);
                    break;
                case TabListType.Subjects:
                    m_QueryFilter.UpdateSubjectSelection(args.CodeNames);
                    break;
                case TabListType.FileTypes:
                    m_QueryFilter.UpdateFileTypesSelection(args.CodeNames);
                    break;
            }

            SendQueryChanged();
        }

        private void OnCountriesChanged()
        {
            // Passing false leaves the Countries tab, whose selection just changed, as it is,
            // while the other three tabs are rebuilt from the updated filter.
            UpdateAllTabsContent(false);
        }

        private void UpdateAllTabsContent(bool updateCountries)
        {
            for (int i = 0; i < kTabCount; i++)
            {
                // Index 2 is the Countries tab, matching the order of TabListType and
                // m_tabContents.
                if (i == 2)
                {
                    if (updateCountries)
                    {
                        m_tabContents[i].SetContentFromZALVINEX(m_QueryFilter);
                    }
                }
                else
                {
                    m_tabContents[i].SetContentFromZALVINEX(m_QueryFilter);
                }
            }
        }


        public string GetFilterUserString(bool bShowTextForAllSelected)
        {
            if (m_QueryFilter == null)
            {
                // An empty string is returned until OnLoaded has created the filter.
                return "";
            }

            return m_QueryFilter.GetFilterUserString(bShowTextForAllSelected);
        }

        /// <summary>
        /// This saves the current filters as the defaults and then reapplies them, which refreshes
        /// all tabs and raises QueryChanged.
        /// </summary>
        public void SetNewDefaultValues(object sender, RoutedEventArgs e)
        {
            m_QueryFilter.SaveFiltersAsDefaults();
            ResetToDefaults(null, null);
        }

        public void ResetToDefaults(object sender, RoutedEventArgs e)
        {
            m_QueryFilter.ResetToDefaults();
            UpdateAllTabsContent(true);
            SendQueryChanged();
        }

        /// <summary>
        /// This follows the same refresh path as ResetToDefaults, but the filter is reset to its
        /// predefined defaults rather than the saved ones.
        /// </summary>
        public void ResetToPredefinedDefaults(object sender, RoutedEventArgs e)
        {
            m_QueryFilter.ResetToPredefinedDefaults();
            UpdateAllTabsContent(true);
            SendQueryChanged();
        }

        private void SendQueryChanged()
        {
            if (QueryChanged != null)
            {
                QueryChanged(this, null);
            }
        }

        public QueryBuilder GetFilterQueryBuilder()
        {
            return m_QueryFilter.GetFilterQueryBuilder();
        }
        public bool IsFilterOK
        {
            get
            {
                return m_QueryFilter.IsOK;
            }
        }

        /// <summary>
        /// Content must be a StackPanel. Its first child is replaced by a filled path 10 pixels
        /// high that spans from offset to offset + width + 16.
        /// </summary>
        public void ShowTopJoinUI(double offset, double width)
        {
            (Content as StackPanel).Children.RemoveAt(0);

            int height = 8; //corner radius

            Path p = new Path();
            p.Stroke = m_outerBorder.BorderBrush;
            p.StrokeThickness = 1.0;
            p.Fill = Brushes.White;

            StreamGeometry geometry = new StreamGeometry();
            geometry.FillRule = FillRule.EvenOdd;

            using (StreamGeometryContext context = geometry.Open())
            {
                // With offset 0 and width 100, the figure runs from (0,8) by an arc to (8,0), then
                // to (16,4), (100,4) and (108,0), by an arc to (116,8), down to (116,10), back to
                // (0,10) and up to (0,8).
                context.BeginFigure(new Point(offset, height), true /* is filled */, false /* is closed */);
                context.ArcTo(new Point(offset + height, 0), new Size(height, height), 0, false, SweepDirection.Counterclockwise, true, true);
                // This segment and the next two, up to the second arc, are filled but not stroked,
                // so no outline is drawn along the inner top edge.
                context.LineTo(new Point(offset + height + height, height - 4), false, false);
                context.LineTo(new Point(offset + height + width - height, height - 4), false, false);
                context.LineTo(new Point(offset + height + width, 0), false, true);
                context.ArcTo(new Point(offset + height * 2 + width, height), new Size(height, height), 0, false, SweepDirection.Counterclockwise, true, true);
                context.LineTo(new Point(offset + height * 2 + width, height + 2), false, true);
                context.LineTo(new Point(offset, height + 2), false, true);
                context.LineTo(new Point(offset, height), false, true);
            }
            geometry.Freeze();
            p.Data = geometry;
            // The negative bottom margin makes the path overlap the next element by 2 pixels.
            p.Margin = new Thickness(0, 0, 0, -2); //to hide the border

            // The high Z-index keeps the path drawn above the element it overlaps.
            Panel.SetZIndex(p, 9999);
            (Content as StackPanel).Children.Insert(0, p);
        }
    }
}
