using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using mivaVel.Input;

namespace ActivityCenter.Controls
{
    /// <summary>
    /// Interaction logic for SearchToolbarButton.xaml
    /// </summary>
    public partial class SearchToolbarButton : UserControl
    {
        #region Properties
        public string Text
        {
            get { return this.ButtonText.Text; }
            set { this.ButtonText.Text = value; }
        }

        public ImageSource IconSource
        {
            get { return this.ButtonImage.Source; }
            set { this.ButtonImage.Source = value; }
        }
        #endregion
        /// <summary>
        /// Click event
        /// </summary>
        public event EventHandler Click;

        public SearchToolbarButton()
        {
            InitializeComponent();

            IsEnabledChanged += OnIsEnabledChanged;
            // Press and release are handled on the border, which fills the whole control, so
            // touches on the icon or text count as presses too.
            TouchInputManager.AddTouchContactDownHandler(this.ButtonBorder, OnButtonDown);
            TouchInputManager.AddTouchContactUpHandler(this.ButtonBorder, OnButtonUp);

            this.ButtonBorder.Background = Brushes.Transparent;
        }

        private void OnIsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            bool newEnabled = (bool)e.NewValue;

            //fade out when disabled
            this.ButtonImage.Opacity = newEnabled ? 1.0 : 0.3;
            this.ButtonText.Opacity = newEnabled ? 1.0 : 0.3;
        }

        private void OnButtonDown(object sender, mivaVel.Input.TouchContactEventArgs e)
        {
            //don't react or capture on disabled
            if (this.IsEnabled)
            {
                //change back to look /appear pressed
                this.ButtonBorder.Background = (Brush)this.ButtonBorder.Resources["SelectedBackgroundBrush"];
                this.ButtonBorder.BorderBrush = Brushes.Gray;

                //capture touch contacts
                e.TouchContact.Capture(this.ButtonBorder);
            }
        }

        /// <summary>
        /// A click fires only for a contact captured on press, so a touch that started elsewhere or
        /// while disabled does nothing. A lift outside the button still counts as a click.
        /// </summary>
        private void OnButtonUp(object sender, mivaVel.Input.TouchContactEventArgs e)
        {
            //handle if this contact has been captured by this button
            if (e.TouchContact.CapturedElement == this.ButtonBorder)
            {
                //release touch capture
                e.TouchContact.Release();

                //change back to look un-pressed
                this.ButtonBorder.Background = Brushes.Transparent;
                this.ButtonBorder.BorderBrush = Brushes.Transparent;

                //notify of click
                if (Click != null)
                {
                    // Passes the border as the sender, not this control.
                    Click(sender, e);
                }
            }
        }

    }
}
