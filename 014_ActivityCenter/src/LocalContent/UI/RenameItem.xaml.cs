/*
 * A rename dialog: the title bar close button and Cancel both raise OnClose, OK raises OnOK, and
 * OK is enabled only while the text box holds a title with at least one non-whitespace character.
 * Raising these events does not close the dialog; the subscribers decide what to do.
 */
using System;
using mivaVel.Input;
using System.Net.Mail;

namespace ActivityCenter.LocalContent.UI
{
    /// <summary>
    /// Interaction logic for RenameItem.xaml
    /// </summary>
    public partial class RenameItem
    {
        public event EventHandler OnClose;
        public event EventHandler OnOK;

        public RenameItem()
        {
            InitializeComponent();

            mTitle.Content = mivaVel.Resources.StringLibrary.Rename;
            mOKButton.Content = mivaVel.Resources.StringLibrary.OK;
            mCancelButton.Content = mivaVel.Resources.StringLibrary.Cancel;

            // The close button is wired through touch contact-down rather than a click, so it
            // reacts as soon as it is touched.
            TouchInputManager.AddTouchContactDownHandler(m_CloseButton, OnCloseClick);
        }

        private void OnCloseClick(object sender, TouchContactEventArgs e)
        {
            if (OnClose != null)
            {
                OnClose(this, new EventArgs());
            }
        }

        private void OnOKPressed(object sender, System.Windows.RoutedEventArgs e)
        {
            if (OnOK != null)
            {
                OnOK(this, new EventArgs());
            }
        }

        private void OnCancel(object sender, System.Windows.RoutedEventArgs e)
        {
            if (OnClose != null)
            {
                OnClose(this, new EventArgs());
            }
        }

        private void OnContentChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // Runs on every text change, so the OK state always matches the current text.
            mOKButton.IsEnabled = IsValidTitle(mContent.Text);
        }

        private bool IsValidTitle(string title)
        {
            if (string.IsNullOrEmpty(title))
            {
                return false;
            }

            // Example: "   " is not empty, but it trims to length 0, so it is rejected.
            if (title.Trim().Length == 0)
            {
                return false;
            }

            return true;
        }
    }
}
