/*
 * Builds and runs a settings dialog with a Display tab for choosing scaled or stretched table
 * output and a Language tab holding the shared language list. The constructor assembles the tabs
 * and dialog once and records the current locale; Display shows the dialog, and the user's choices
 * are held in fields until OK applies them. OK commits a changed locale, opens the EULA dialog,
 * and writes the display mode to the model. Cancel, the close button and a switch to student view
 * all reach Hide, with Cancel and close first discarding the pending language choice.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

using mivaVel.Controls;
using mivaVel.Table;
using mivaVel.Input;
using mivaVel.Extensions;
using mivaVel.Resources;
using ActivityCenter.DialogUI;
using ActivityCenter.DialogDomain;

namespace ActivityCenter
{
    public class SettingsController
    {
        /// <summary>
        /// Layout sizes in device-independent units; IMAGE_BORDER is the left and right margin
        /// around each display image button.
        /// </summary>
        private const int TAB_CONTROL_HEIGHT = 328;
        private const int TAB_FONT_SIZE = 14;
        private const int TAB_MIN_WIDTH = 100;
        private const int TAB_MIN_HEIGHT = 34;
        private const int IMAGE_BORDER = 21;
        private const int FONT_SIZE=25;

	    /// <summary>
	    /// Locale in effect when the dialog was built; OK compares against it to decide whether the
	    /// language really changed.
	    /// </summary>
	    private string m_currentLocale;

        private TextBlock m_displayText;
        private TouchImageRadioButton m_scaleButton;
        private TouchImageRadioButton m_stretchButton;

        private TabControl m_tabControl;

        private Dialog m_currentDialog;

        /// <summary>
        /// Pending display choice that reaches the model only on OK. It starts as Scale, but
        /// InitializeDisplaySetting overwrites it from TableManager while the Display tab is built.
        /// </summary>
        private TableManager.DisplayType m_selectedDisplaySetting = TableManager.DisplayType.Scale;
        /// <summary>
        /// Tab headers in display order; Language is the second entry, which Hide relies on when it
        /// indexes Items[1].
        /// </summary>
        string[] tabList = { StringLibrary.Display, StringLibrary.Language };

        public SettingsController()
        {
            m_currentLocale = LanguageManager.Instance.SelectedLocale;

            m_tabControl = new TabControl();
            m_tabControl.Height = TAB_CONTROL_HEIGHT; 
            // Content is chosen by matching the header text, so a header equal to neither string
            // yields a tab with no content.
            for (int n = 0; n < tabList.Length; ++n)
            {
                string tabBarName = tabList[n];

                TabItem tabItem = CreateTabItem(tabBarName);

                if (tabBarName == mivaVel.Resources.StringLibrary.Display)
                {
                    tabItem.Content = CreateDisplayTabContent();
                }
                else if (tabBarName == mivaVel.Resources.StringLibrary.Language)
                {
                    tabItem.Content = CreateLanguageTabContent();
                }

                m_tabControl.Items.Add(tabItem);
            }
            m_currentDialog = DialogFactory.CreateSimpleDialog();
            m_currentDialog.Contents.Children.Add(m_tabControl);

            m_currentDialog.AddButton(StringLibrary.OK, OnOkayClick);
            m_currentDialog.AddButton(StringLibrary.Cancel, OnCloseClick);
            // The title-bar close button shares the Cancel path, so closing also discards a
            // pending language choice.
            m_currentDialog.CloseButtonClicked += OnCloseClick;

            ActivityCenterModel.Instance.ViewChanged += OnActivityCenterViewChanged;

        }

        private TabItem CreateTabItem(string header)
        {
            TabItem tabItem = new TabItem();
            tabItem.MinHeight = TAB_MIN_HEIGHT;
            tabItem.MinWidth = TAB_MIN_WIDTH;
            TextBlock text = new TextBlock();
            text.FontSize = TAB_FONT_SIZE;
            text.Text = header;

            tabItem.Header = text;

            // A touch-down on the header selects its tab via OnTabTouch.
            TouchInputManager.AddTouchContactDownHandler(tabItem, OnTabTouch);

            return tabItem;
        }

        #region LanguageTabContent
        private TouchListBox CreateLanguageTabContent()
        {
            // Returns the list box owned by LanguageManager rather than building a new one, so
            // this tab shows the same instance the manager holds.
            TouchListBox stackPanel = LanguageManager.Instance.LanguageListBox;
            return stackPanel;
        }

        #endregion

        private DockPanel CreateDisplayTabContent()
        {
            DockPanel displayDockPanel = new DockPanel();

            m_displayText = new TextBlock();
            m_displayText.Text = StringLibrary.AspectRatioDisplaySetting;
            m_displayText.TextAlignment = TextAlignment.Center;
            m_displayText.TextWrapping = TextWrapping.Wrap;
            m_displayText.FontSize = FONT_SIZE;
            DockPanel.SetDock(m_displayText, Dock.Top);


            BitmapImage scaleImageBorder = new BitmapImage(Resources.ImageLibrary.DisplaySettings.ScaleIcon);
            BitmapImage scaleImage = new BitmapImage(Resources.ImageLibrary.DisplaySettings.ScaleIconHighlight);
            BitmapImage stretchImageBorder = new BitmapImage(Resources.ImageLibrary.DisplaySettings.StretchIcon);
            BitmapImage stretchImage = new BitmapImage(Resources.ImageLibrary.DisplaySettings.StretchIconHighlight);

            m_scaleButton = new TouchImageRadioButton(scaleImageBorder, scaleImage,
                scaleImageBorder.PixelWidth, scaleImageBorder.PixelHeight);
            // Mutual exclusion between the two image buttons is handled in
            // OnDisplayImageButtonClick.
            m_scaleButton.IsRadioToggle = false;
            m_scaleButton.Margin = new Thickness(IMAGE_BORDER, 0, IMAGE_BORDER, 0);
            Border scaleImageBorderContainer = new Border();
            scaleImageBorderContainer.Child = m_scaleButton;

            DockPanel.SetDock(scaleImageBorderContainer, Dock.Left);

            m_stretchButton = new TouchImageRadioButton(stretchImageBorder,
                stretchImage, stretchImageBorder.PixelWidth, stretchImageBorder.PixelHeight);
            m_stretchButton.IsRadioToggle = false;
            m_stretchButton.HorizontalAlignment = HorizontalAlignment.Center;
            m_stretchButton.Margin = new Thickness(IMAGE_BORDER, 0, IMAGE_BORDER, 0);
            Border stretchImageBorderContainer = new Border();
            stretchImageBorderContainer.Child = m_stretchButton;
            DockPanel.SetDock(stretchImageBorderContainer, Dock.Right);

            m_scaleButton.ButtonClickHandler += OnDisplayImageButtonClick;
            m_stretchButton.ButtonClickHandler += OnDisplayImageButtonClick;


            // Add order matters to DockPanel: the text docks top, the stretch image right, then
            // the scale image left. With LastChildFill off, the scale container keeps its own
            // width instead of filling the remaining gap.
            displayDockPanel.Children.Add(m_displayText);
            displayDockPanel.Children.Add(stretchImageBorderContainer);
            displayDockPanel.Children.Add(scaleImageBorderContainer);
            displayDockPanel.LastChildFill = false;

            // Called last because it sets IsSelected on both buttons, which exist only from this
            // point.
            InitializeDisplaySetting();

            return displayDockPanel;
        }
        private void InitializeDisplaySetting()
        {
            // Reads the live table setting so the dialog starts from the mode currently in use.
            m_selectedDisplaySetting = TableManager.StretchOrScale;
            if (m_selectedDisplaySetting == TableManager.DisplayType.Scale)
            {
                m_scaleButton.IsSelected = true;
                m_stretchButton.IsSelected = false;
            }
            else
            {
                m_scaleButton.IsSelected = false;
                m_stretchButton.IsSelected = true;
            }
        }

        private void OnDisplayImageButtonClick(object sender)
        {
            TouchImageRadioButton touchImageButton = sender as TouchImageRadioButton;
            // The other button is set to the opposite of the sender's state; for example, if scale
            // becomes selected, stretch is cleared, and the reverse.
            if (touchImageButton == m_scaleButton)
            {
                m_stretchButton.IsSelected = !m_scaleButton.IsSelected;
            }
            else if (touchImageButton == m_stretchButton)
            {
                m_scaleButton.IsSelected = !m_stretchButton.IsSelected;
            }


            // Scale is recorded only when the sender is the scale button and is now selected;
            // every other outcome records Stretch.
            if ((touchImageButton.IsSelected) && (touchImageButton == m_scaleButton))
            {
                m_selectedDisplaySetting = TableManager.DisplayType.Scale;
            }
            else
            {
                m_selectedDisplaySetting = TableManager.DisplayType.Stretch;
            }
        }

        public void Display()
        {

            // tabList is initialised with two entries, so this check passes and the dialog is
            // shown.
            if (tabList.Length > 0)
            {
                ActivityCenterController.Instance.ShowDialog(m_currentDialog);
            }
        }

        public void Hide()
        {
            m_currentDialog.Dismiss();

            // Clearing the Language tab's content detaches the shared LanguageListBox. A WPF
            // element can have only one logical parent, so it must be released before it can be
            // placed elsewhere.
            TabItem tabItem = (TabItem)m_tabControl.Items[1];
            tabItem.Content = null;
        }

        private void OnTabTouch(object sender, TouchContactEventArgs e)
        {
            TabItem tab = sender as TabItem;
            tab.IsSelected = true;
        }

        private void OnCloseClick(object sender, RoutedEventArgs e)
        {
            // Reverts whatever the user picked in the language list before closing.
            LanguageManager.Instance.CancelLocaleSelection();
            Hide();
        }

        private void OnOkayClick(object sender, RoutedEventArgs e)
        {
            // Only a real locale change updates the table locale and shows the EULA dialog, while
            // the display mode is written on every OK, even when unchanged.
            if (LanguageManager.Instance.SelectedLocale != m_currentLocale)
            {
                LanguageManager.Instance.UpdateTableLocale();
                LanguageAndEulaController languageController = new LanguageAndEulaController();
                languageController.ShowEULADialog(true);
            }
            ActivityCenterModel.Instance.TableDisplayMode = m_selectedDisplaySetting;
            Hide();
        }

        private void OnActivityCenterViewChanged(object sender, mivaVel.Table.Utilities.DataEventArgs<ActivityCenterViewType> e)
        {
            // Switching to student view closes the dialog without cancelling the language
            // selection.
            if (e.Data == ActivityCenterViewType.StudentView)
            {
                Hide();
            }
        }
    }
}
