using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;

using mivaVel.Table.Utilities;
using mivaVel.Controls;

namespace ActivityCenter.DialogUI
{
    /// <summary>
    /// Interaction logic for WizardDialog.xaml
    /// </summary>
    public partial class WizardDialog : UserControl
    {
        private Panel _parent;
        private bool _isCloseButtonEnabled;

        public Object Tag;

        public WizardDialog()
        {
            InitializeComponent();
            _isCloseButtonEnabled = true;
            m_timer = new System.Windows.Threading.DispatcherTimer();
            // Slideshow advances every 10 seconds while shown.
            m_timer.Interval = TimeSpan.FromSeconds(10.0);
            m_timer.Tick += new EventHandler(m_timer_Tick);
            m_isShowing = false;
        }

        private void m_timer_Tick(object sender, EventArgs e)
        {
            // Passes no event args, which ShowNextImage ignores.
            ShowNextImage(sender, null);
        }

        System.Windows.Threading.DispatcherTimer m_timer;


        /// <summary>
        /// Determines if the dialog is currently being shown.
        /// </summary>
        public bool IsShowing
        {
            get { return m_isShowing; }
        }

        /// <summary>
        /// This method is called when the dialog is shown.
        /// </summary>
        /// <param name="parentControl">The control in which the dialog
        /// is being shown. Intended to be the main canvas object. </param>
        public void Show(Panel parentControl)
        {
            // Uses the shared angle, so all dialogs open facing the last direction chosen with
            // rotateButton.
            this.DialogCanvasTransform.Angle = DialogBase.angle;
            // A fade-out still running leaves this control attached to its old parent.
            if (m_fDismissing && _parent != null)
                _parent.Children.Remove(this);
            m_fDismissing = false;
            _parent = parentControl;
            // Adding without checking IsShowing would throw if this dialog is already a child.
            // Callers check IsShowing first.
            _parent.Children.Add(this);
            // initialize the opacity to 0
            this.Opacity = 0;
            // We are extending our diaog to fade in
            DoubleAnimation opacityAnimation = mivaVel.Table.Utilities.Utilities.GetDefaultAnimation(0.0, m_FinalOpacity);
            opacityAnimation.Completed += new System.EventHandler(opacityAnimation_Completed);
            this.BeginAnimation(OpacityProperty, opacityAnimation);

            // Start the page slideshow.
            wizardPage = pageImages.Length - 1;
            ShowNextImage(null, null);
            m_timer.Start();

            m_isShowing = true;

            // We need to do the unstretcher transform.
            double ratiox = 1.0;
            double ratioy = 1.0;
            // Scales against a 1024x768 design size to undo the display's stretch.
            ratiox = Display.GetHorizontalStretchRecovery(Display.GetScreenWidth(), 1024.0, Display.GetScreenHeight(), 768.0);
            ratioy = Display.GetVerticalStretchRecovery(Display.GetScreenWidth(), 1024.0, Display.GetScreenHeight(), 768.0);

            this.DialogCanvasScaleTransform.ScaleX = ratiox;
            this.DialogCanvasScaleTransform.ScaleY = ratioy;
        }

        /// <summary>
        /// Raised when the closeButton is clicked.
        /// </summary>
        public event RoutedEventHandler CloseButtonClicked;

        /// <summary>
        /// Stop the slideshow, send the CloseButtonClicked event and hide the dialog.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void closeButton_MouseLeftButtonUp(object sender, RoutedEventArgs e)
        {
            // The timer stops even when closing is disabled, so the slideshow freezes but the
            // dialog stays.
            m_timer.Stop();
            if (_isCloseButtonEnabled)
            {
                if (CloseButtonClicked != null)
                {
                    CloseButtonClicked(this, new RoutedEventArgs());
                }
                this.Dismiss();

            }

        }

        private double m_FinalOpacity = 1.0;

        private void opacityAnimation_Completed(object sender, EventArgs e)
        {
            // Pins the final value so it stays after the animation ends.
            this.Opacity = m_FinalOpacity;
        }


        private bool m_isShowing;
        private bool m_fDismissing;
        /// <summary>
        /// Ignores repeat calls while the fade-out runs. IsShowing turns false at once, before
        /// removal, so a Show during the fade would add the same control twice.
        /// </summary>
        public void Dismiss()
        {
            if (m_fDismissing)
                return;
            m_isShowing = false;
            m_fDismissing = true;
            DoubleAnimation opacityAnimation = mivaVel.Table.Utilities.Utilities.GetDefaultAnimation(m_FinalOpacity, 0.0);
            opacityAnimation.Completed += new System.EventHandler(d_Completed);
            this.BeginAnimation(OpacityProperty, opacityAnimation);
        }


        public event RoutedEventHandler Disposed;

        /// <summary>
        /// Removes the control only after the fade-out ends. The slideshow timer keeps running
        /// unless the close button stopped it.
        /// </summary>
        private void d_Completed(object sender, EventArgs e)
        {
            // Shown again before the fade-out finished.
            if (m_isShowing)
                return;
            if (Disposed != null)
            {
                Disposed(this, new RoutedEventArgs());
            }

            _parent.Children.Remove(this);
            _parent.InvalidateVisual();
            m_fDismissing = false;
        }


        public Panel dialogContent
        {
            get
            {
                return Contents;
            }
        }

        // Flips the dialog box upside down
        private void rotateButton_MouseLeftButtonUp(object sender, RoutedEventArgs e)
        {
            DoubleAnimation anim = new DoubleAnimation();
            anim.AccelerationRatio = .2;
            anim.DecelerationRatio = .1;
            anim.Duration = new Duration(TimeSpan.FromSeconds(.5));
            anim.From = DialogBase.angle;
            // Flips between 0 and 180. For example, 180 + 180 = 360, and 360 % 360 = 0.
            DialogBase.angle = (DialogBase.angle + 180) % 360;
            anim.To = DialogBase.angle;
            this.DialogCanvasTransform.BeginAnimation(RotateTransform.AngleProperty, anim);
            this.Focus();
        }

        public Uri[] pageImages;
        private int wizardPage;

        private void ShowNextImage(object sender, RoutedEventArgs e)
        {
            // Wraps around, for example (2 + 1) % 3 = 0.
            wizardPage = (wizardPage + 1) % pageImages.Length;
            Image MessageImage = (Image)this.FindName("MessageImage");
            MessageImage.Source = new System.Windows.Media.Imaging.BitmapImage(pageImages[wizardPage]);

        }

    }
}
