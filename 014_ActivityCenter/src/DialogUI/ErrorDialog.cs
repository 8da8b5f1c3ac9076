using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using mivaVel.Input;
using mivaVel.Resources;
using System.Reflection;
using System;
using ActivityCenter.DialogDomain;

namespace ActivityCenter.DialogUI
{
    /// <summary>
    /// Dialog that displays the error icons: shutdown and connectivity.
    /// </summary>
    public class ErrorDialog : IconDialogBase, IShutdownDialog
    {
        /// <summary>
        /// The error icon.
        /// </summary>
        private Image m_icon;

        /// <summary>
        /// The title text block.
        /// </summary>
        private TextBlock m_title;

        /// <summary>
        /// The description text block.
        /// </summary>
        private TextBlock m_desc;

        /// <summary>
        /// The system shutdown countdown display.
        /// </summary>
        private TextBlock m_countdown;

        /// <summary>
        /// The connection to activity center and model.
        /// </summary>
        private ShutdownDialogController m_controller;

        /// <summary>
        /// Initializes a new instance of the <see cref="ErrorDialog"/> 
        /// class.
        /// </summary>
        /// <param name="model">The dialog content model.</param>
        public ErrorDialog(IconDialogContentModel model)
            :base(model)
        {
            // The controls must exist before the controller is created, because the controller may
            // call UpdateShutdownTimer on this dialog.
            UpdateUI();
            m_controller = new ShutdownDialogController(this);
            Loaded += new RoutedEventHandler(ErrorDialog_Loaded);
        }

        /// <summary>
        /// Called when [load].
        /// </summary>
        void ErrorDialog_Loaded(object sender, RoutedEventArgs e)
        {            
        }

        /// <summary>
        /// Updates the shutdown timer.
        /// </summary>
        /// <param name="time">The current time.</param>
        public void UpdateShutdownTimer(int time)
        {
            // Zero and negative values leave the last countdown text in place, so the display
            // stops at 1 rather than showing 0.
            if (time > 0)
            {                
                // The "#" placeholder in the localized string receives the seconds. For example,
                // 30 gives "...30...".
                m_countdown.Text = 
                    StringLibrary.ShutDownWillBegin1.Replace("#",
                                                             time.ToString());
            }
        }

        #region IErrorDialog Members

        /// <summary>
        /// Gets the dialog for this error.
        /// </summary>
        /// <value>The dialog.</value>
        DialogBase IShutdownDialog.Dialog
        {
            get 
            {
                return this; 
            }
        }

        #endregion

        /// <summary>
        /// Updates the UI for an error dialog.
        /// </summary>
        private void UpdateUI()
        {           
            // Error dialogs hide every close button, so the user can leave only through the okay
            // button. Test mode brings back the bottom-left button for developers.
            HideCloseButtons();

            if (ActivityCenterModel.Instance.TestMode)
            {
                IsBottomLeftCloseButtonVisible = true;
            }

            m_icon = new Image();
            m_icon.Width = 200;
            m_icon.Height = 200;
            ContentPanel.Children.Add(m_icon);

            m_title = new TextBlock();
            m_title.TextAlignment = TextAlignment.Center;
            m_title.TextWrapping = TextWrapping.Wrap;
            m_title.FontSize = 38;
            m_title.Foreground = Brushes.White;
            m_title.Margin = new Thickness(0,0,0,50);
            ContentPanel.Children.Add(m_title);

            m_desc = new TextBlock();
            m_desc.TextAlignment = TextAlignment.Center;
            m_desc.TextWrapping = TextWrapping.Wrap;
            m_desc.FontSize = 30;
            m_desc.Foreground = Brushes.White;
            ContentPanel.Children.Add(m_desc);
            m_desc.Margin = new Thickness(0, 0, 0, 30);

            
            m_countdown = new TextBlock();
            m_countdown.TextAlignment = TextAlignment.Center;
            m_countdown.TextWrapping = TextWrapping.Wrap;
            m_countdown.FontSize = 30;
            m_countdown.Foreground = Brushes.White;
            ContentPanel.Children.Add(m_countdown);
            m_countdown.Margin = new Thickness(0,0,0,15);

            // The fixed 90-pixel height reserves room for the button row.
            WrapPanel panel = new WrapPanel();
            panel.Height = 90;
            panel.HorizontalAlignment = HorizontalAlignment.Center;
            panel.VerticalAlignment = VerticalAlignment.Top;
            ContentPanel.Children.Add(panel);

            OkayUserControl okayButton = new OkayUserControl();
            okayButton.Text = 
                Model.ButtonText;
            // The click handler goes to the model, and this dialog does not close itself.
            okayButton.OkayButton.Click += Model.ButtonClicked;
            panel.Children.Add(okayButton);

            //set the ACAssembly since this is not in the main dll
            Application.ResourceAssembly = Assembly.GetExecutingAssembly();

            // This must run after ResourceAssembly is set above, because the icon URI is resolved
            // against that assembly.
            m_icon.Source = new BitmapImage(Icon);
            m_title.Text = Title;
            m_desc.Text = Message;
        }        
    }
}
