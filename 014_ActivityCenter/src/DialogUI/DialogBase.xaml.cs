/*
 * Provides the shared frame for the dialogs: a control laid out for a 1024x768 design surface,
 * which the constructor centers and scales to the real screen, with a resizable window, close and
 * rotate buttons, fade-in and fade-out, and 180-degree rotation. Show adds the control to a parent
 * panel, snaps it to the shared static angle, marks it active and fades it in. Dismiss, reached
 * directly or through a close button, starts one fade-out, and its completion handler removes the
 * control from the parent and raises Disposed, IsActiveChanged and OnDismissComplete in that
 * order. Show must come before Dismiss, since Dismiss does nothing while the dialog is inactive.
 */
namespace ActivityCenter.DialogUI
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using ActivityCenter.DialogDomain;
    using mivaVel.Controls;
    using Utilities = mivaVel.Table.Utilities;

    public partial class DialogBase : UserControl
    {
        /// <summary>
        /// Static, so it applies to all dialogs: when set, the next Dismiss flips the shared angle
        /// by 180 degrees and clears it. Every DialogBase constructor also resets it to false.
        /// </summary>
        public static bool IsForceRotateEnabled { get; set; }

        #region Local Variables
        private const int MIN_CANVAS_BORDER = 15;
        private Panel _parent;
        /// <summary>
        /// Static rotation in degrees shared by all dialogs. The rotate button and Dismiss step it
        /// by 180 modulo 360, so starting from 0 it alternates between 0 and 180. Show opens each
        /// new dialog at this angle, so a rotation chosen on one dialog carries over to the next.
        /// </summary>
        public static double angle;
        private bool m_IsActive;
        /// <summary>
        /// Public field separate from the inherited FrameworkElement.Tag property; code holding a
        /// DialogBase-typed reference reaches this field.
        /// </summary>
        public Object Tag;
        /// <summary>
        /// Target opacity of the fade-in and starting opacity of the fade-out.
        /// </summary>
        private double m_FinalOpacity = 1;
        private Canvas m_visuals;
        #endregion Local Variables

        #region Constructors
        public DialogBase()
        {
            InitializeComponent();
            IsForceRotateEnabled = false;

            // Centers the 1024x768 design canvas on the screen; on a 1920x1080 screen the offsets
            // are (1920-1024)/2 = 448 and (1080-768)/2 = 156.
            this.DialogCanvasTranslateTransform.X = (Utilities.Display.GetScreenWidth() - 1024) / 2;
            this.DialogCanvasTranslateTransform.Y = (Utilities.Display.GetScreenHeight() - 768) / 2;

            // Scales the main canvas by the ratio of the screen size to the 1024x768 design size;
            // Show applies the reciprocal of these ratios to Visuals.
            this.MainCanvasScaleTransform.ScaleX = Utilities.Display.GetScreenWidth() / 1024;
            this.MainCanvasScaleTransform.ScaleY = Utilities.Display.GetScreenHeight() / 768;
            
            m_visuals = new System.Windows.Controls.Canvas();
            // The Visuals getter returns m_visuals, so the canvas must be created on the line
            // above before it is added here.
            DialogCanvas.Children.Add(Visuals);

            // Right-to-left locales mirror the whole dialog, and the two rotate images are given
            // the same direction explicitly.
            this.FlowDirection = ActivityCenterModel.Instance.IsTableLocaleRightToLeft ? System.Windows.FlowDirection.RightToLeft : System.Windows.FlowDirection.LeftToRight;
            this.bottomRightRotateImage.FlowDirection = ActivityCenterModel.Instance.IsTableLocaleRightToLeft ? System.Windows.FlowDirection.RightToLeft : System.Windows.FlowDirection.LeftToRight;
            this.topLeftRotateImage.FlowDirection = ActivityCenterModel.Instance.IsTableLocaleRightToLeft ? System.Windows.FlowDirection.RightToLeft : System.Windows.FlowDirection.LeftToRight;
        }
        #endregion Constructors

        #region Properties
        public Canvas Visuals
        {
            get { return m_visuals; }
        }
        #endregion Properties

        #region Events
        public event System.EventHandler IsActiveChanged;
        public event System.EventHandler OnDismissComplete;
        #endregion Events

        #region Property Methods
        public double DialogWidth
        {
            get
            {
                return this.Dialogwindow.Width;
            }
            set
            {
                // The canvas only grows. When the window plus the 15-unit border does not fit, the
                // canvas widens to that size, is re-centered on the screen, and the main scale's
                // center moves to the canvas middle. Example: a value of 600 on a 1920-wide screen
                // gives a 615-wide canvas offset by (1920-615)/2 = 652.5.
                if (this.DialogCanvas.Width < value + MIN_CANVAS_BORDER)
                {
                    this.DialogCanvas.Width = value + MIN_CANVAS_BORDER;
                    this.DialogCanvasTranslateTransform.X = (Utilities.Display.GetScreenWidth() - (value + MIN_CANVAS_BORDER)) / 2;
                    this.MainCanvasScaleTransform.CenterX = (value + MIN_CANVAS_BORDER) / 2;
                }

                this.Dialogwindow.Width = value;
                // Centers the window in the canvas, e.g. (615-600)/2 = 7.5. It also puts the
                // rotate and scale centers at the window middle, so a rotation turns the dialog in
                // place.
                Canvas.SetLeft(this.Dialogwindow, (this.DialogCanvas.Width - value) / 2);
                this.DialogCanvasRotateTransform.CenterX = value / 2;
                this.DialogCanvasScaleTransform.CenterX = value / 2;

                // Right-edge buttons are re-anchored to the new width; e.g. a 600-wide window puts
                // a 50-wide button at 550.
                Canvas.SetLeft(this.topRightCloseButton, this.Dialogwindow.Width - this.topRightCloseButton.Width);
                Canvas.SetLeft(this.bottomRightRotateButton, this.Dialogwindow.Width - this.bottomRightRotateButton.Width);
                // Leaves a 54-unit margin on each side: 54 + (value - 108) + 54 = value.
                this.ContentPanel.Width = value - 108;
                Canvas.SetLeft(this.ContentPanel, 54); 
            }
        }

        public double DialogHeight
        {
            get
            {
                return this.Dialogwindow.Height;
            }
            set
            {
                // Same growth and re-centering as DialogWidth, applied vertically. The content
                // panel takes the full height, and its top position is not changed.
                if (this.DialogCanvas.Height < value + MIN_CANVAS_BORDER)
                {
                    this.DialogCanvas.Height = value + MIN_CANVAS_BORDER;
                    this.DialogCanvasTranslateTransform.Y = (Utilities.Display.GetScreenHeight() - (value + MIN_CANVAS_BORDER)) / 2;
                    this.MainCanvasScaleTransform.CenterY = (value + MIN_CANVAS_BORDER) / 2;
                }

                this.Dialogwindow.Height = value;
                Canvas.SetTop(this.Dialogwindow, (this.DialogCanvas.Height - value) / 2);
                this.DialogCanvasRotateTransform.CenterY = value / 2;
                this.DialogCanvasScaleTransform.CenterY = value / 2;

                Canvas.SetTop(this.bottomLeftCloseButton, this.Dialogwindow.Height - this.bottomLeftCloseButton.Height);
                Canvas.SetTop(this.bottomRightRotateButton, this.Dialogwindow.Height - this.bottomRightRotateButton.Height);
                this.ContentPanel.Height = value;
            }
        }
        #endregion Property Methods
        #region Button Visibility Methods

        public bool IsTopRightCloseButtonVisible
        {
            get
            {
                // Hidden keeps the button's layout space. The getter is true only for Visible, so
                // a button collapsed elsewhere also reads false.
                return this.topRightCloseButton.Visibility == System.Windows.Visibility.Visible;
            }
            set
            {
                if (value)
                    this.topRightCloseButton.Visibility = System.Windows.Visibility.Visible;
                else
                    this.topRightCloseButton.Visibility = System.Windows.Visibility.Hidden;
            }
        }

        public bool IsBottomLeftCloseButtonVisible
        {
            get
            {
                return this.bottomLeftCloseButton.Visibility == System.Windows.Visibility.Visible;
            }
            set
            {
                if (value)
                    this.bottomLeftCloseButton.Visibility = System.Windows.Visibility.Visible;
                else
                    this.bottomLeftCloseButton.Visibility = System.Windows.Visibility.Hidden;
            }
        }

        public bool IsTopLeftRotateButtonVisible
        {
            get
            {
                return this.topLeftRotateButton.Visibility == System.Windows.Visibility.Visible;
            }
            set
            {
                if (value)
                    this.topLeftRotateButton.Visibility = System.Windows.Visibility.Visible;
                else
                    this.topLeftRotateButton.Visibility = System.Windows.Visibility.Hidden;
            }
        }

        public bool IsBottomRightRotateButtonVisible
        {
            get
            {
                return this.bottomRightRotateButton.Visibility == System.Windows.Visibility.Visible;
            }
            set
            {
                if (value)
                    this.bottomRightRotateButton.Visibility = System.Windows.Visibility.Visible;
                else
                    this.bottomRightRotateButton.Visibility = System.Windows.Visibility.Hidden;
            }
        }

        public void HideCloseButtons()
        {
            IsTopRightCloseButtonVisible = false;
            IsBottomLeftCloseButtonVisible = false;
        }

        public void HideRotateButtons()
        {
            IsTopLeftRotateButtonVisible = false;
            IsBottomRightRotateButtonVisible = false;
        }
        #endregion

        #region Methods
        public void Show(Panel parentControl)
        {
            // Locks on the instance, the same lock Dismiss takes, so showing and the start of a
            // fade-out do not interleave across threads.
            lock (this)
            {
                // Stored for OnDismissAnimationComplete, which removes the dialog from this same
                // panel.
                _parent = parentControl;
                _parent.Children.Add(this);

                DoubleAnimation rotateAnimation = new DoubleAnimation();
                // A near-zero duration snaps the rotation to the shared angle. An animation is
                // used because a finished animation on Angle keeps holding its end value, so a
                // plain assignment would not override an earlier rotation.
                rotateAnimation.Duration = TimeSpan.FromSeconds(0.0001);
                rotateAnimation.From = DialogCanvasRotateTransform.Angle;
                rotateAnimation.To = angle;
                DialogCanvasRotateTransform.BeginAnimation(RotateTransform.AngleProperty, rotateAnimation);

                // Active is set before the fade starts, so Dismiss already works during the
                // fade-in.
                m_IsActive = true;
                if (IsActiveChanged != null)
                {
                    IsActiveChanged(this, new EventArgs());
                }

                // Opacity starts at 0 and the animation fades it to m_FinalOpacity. Its completion
                // handler then focuses the dialog.
                this.Opacity = 0;

                DoubleAnimation opacityAnimation = Utilities.Utilities.GetDefaultAnimation(0, m_FinalOpacity);
                opacityAnimation.Completed += new EventHandler(opacityAnimation_Completed);
                BeginAnimation(Panel.OpacityProperty, opacityAnimation);

                double hRecovery = 1.0, vRecovery = 1.0;

                // horizontal recovery
                hRecovery = Utilities.Display.GetHorizontalStretchRecovery(Utilities.Display.GetScreenWidth(), Utilities.Display.TEMPLATE_SCREEN_WIDTH, Utilities.Display.GetScreenHeight(), Utilities.Display.TEMPLATE_SCREEN_HEIGHT);

                // vertical recovery
                vRecovery = Utilities.Display.GetVerticalStretchRecovery(Utilities.Display.GetScreenWidth(), Utilities.Display.TEMPLATE_SCREEN_WIDTH, Utilities.Display.GetScreenHeight(), Utilities.Display.TEMPLATE_SCREEN_HEIGHT);

                // The stretch-recovery factors for the screen against the template size scale the
                // dialog canvas about the centers the size setters place at the window middle.
                DialogCanvasScaleTransform.ScaleX = hRecovery;
                DialogCanvasScaleTransform.ScaleY = vRecovery;

                double screenRtoTableR = Utilities.Display.GetScreenWidth() / 1024;
                double screenBtoTableB = Utilities.Display.GetScreenHeight() / 768;

                (this.Visuals.RenderTransform) = new ScaleTransform(1 / screenRtoTableR, 1 / screenBtoTableB);
            }
        }

        private void opacityAnimation_Completed(object sender, EventArgs e)
        {
            // Focus is taken only once the fade-in has finished.
            this.Focus();
            this.Opacity = m_FinalOpacity;
        }

        #region Animation
        /// <summary>
        /// Set by the first Dismiss and cleared when the fade-out completes, so repeated Dismiss
        /// calls during the fade start only one animation.
        /// </summary>
        private bool m_fDismissing = false;

        public bool IsActive
        {
            get { return m_IsActive; }
        }

        public void Dismiss()
        {
            // An inactive dialog is either not yet shown or already removed. Returning here also
            // guarantees that Show has set _parent before the completion handler uses it.
            if (!IsActive)
            {
                return;
            }

            lock (this)
            {
                if (!m_fDismissing)
                {
                    m_fDismissing = true;

                    DoubleAnimation da = Utilities.Utilities.GetDefaultAnimation(m_FinalOpacity, 0);
                    da.Completed += new EventHandler(OnDismissAnimationComplete);
                    this.BeginAnimation(Panel.OpacityProperty, da);

                    // A forced rotation flips the shared angle once, e.g. 180 becomes (180+180) %
                    // 360 = 0, and clears the flag. This affects the next dialog shown rather than
                    // this one.
                    if (DialogBase.IsForceRotateEnabled)
                    {
                        DialogBase.angle = (DialogBase.angle + 180) % 360;
                        DialogBase.IsForceRotateEnabled = false;
                    }
                }
            }
        }
        #endregion Animation

        #region Close Button Action
        public event RoutedEventHandler CloseButtonClicked;
        /// <summary>
        /// Wired to the close buttons and, in WarningDialog, to its popups' close events. Listeners
        /// receive this dialog as sender and a new RoutedEventArgs, not the click's own, before the
        /// fade-out starts.
        /// </summary>
        protected void OnCloseButtonClick(object sender, RoutedEventArgs e)
        {
            if (CloseButtonClicked != null)
            {
                CloseButtonClicked(this, new RoutedEventArgs());
            }
            Dismiss();
        }
        #endregion Close Button Action

        #region Dispose and Teardown Activity
        public event RoutedEventHandler Disposed;

        private void OnDismissAnimationComplete(object sender, EventArgs e)
        {
            // The order matters. Disposed fires while the dialog is still in its parent.
            // IsActiveChanged fires after removal, with IsActive already false. OnDismissComplete
            // fires last, after m_fDismissing is cleared, so a handler may show and dismiss the
            // dialog again.
            if (Disposed != null)
            {
                Disposed(this, new RoutedEventArgs());
            }

            _parent.Children.Remove(this);
            m_IsActive = false;

            if (IsActiveChanged != null)
            {
                IsActiveChanged(this, new EventArgs());
            }
            _parent.InvalidateVisual();

            m_fDismissing = false;
            if (OnDismissComplete != null)
            {
                OnDismissComplete(this, new EventArgs());
            }
        }
        #endregion Dispose and Teardown Activity

        #region Rotation
        private void OnRotateButtonClick(object sender, RoutedEventArgs e)
        {
            // Eases over 500 ms from the shared angle to the angle 180 degrees on, e.g. 0 to 180,
            // then 180 back to 0. The static angle is updated before the animation runs, so Show
            // and other dialogs see the new orientation at once.
            DoubleAnimation a = new DoubleAnimation();
            a.AccelerationRatio = 0.2;
            a.DecelerationRatio = 0.1;
            a.Duration = new TimeSpan(TimeSpan.TicksPerMillisecond * 500);
            a.From = angle;
            angle = (angle + 180) % 360;
            a.To = angle;
            DialogCanvasRotateTransform.BeginAnimation(RotateTransform.AngleProperty, a);
            
            this.Focus();
        }
        #endregion Rotation
        #endregion Methods
    }
}
