namespace ActivityCenter.DialogUI
{
    using System;
    using mivaVel.Input;
    using mivaVel.Table;
    using mivaVel.Table.Utilities;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Class for the numeric keyboard dialog.
    /// </summary>
    public class NumericKeyboardDialog : DialogBase
    {
        /// <summary>
        /// Diology Width .
        /// </summary>
        private const double WIDTH = 180d;

        /// <summary>
        /// Dialog Height.
        /// </summary>
        private const double HEIGHT = 180d;

        /// <summary>
        /// The numeric keyboard popup shown by this dialog.
        /// </summary>
        private NumericKeyboardPopup m_popup;

        /// <summary>
        /// Horizontal Recovery distance from the orignal layout settings.
        /// </summary>
        private double m_HorizontalRecovery;

        /// <summary>
        /// Vertical Recovery distance from the orignal layout settings.
        /// </summary>
        private double m_VerticalRecovery;

        /// <summary>
        /// Retrieves the Entry Point Position sending from the number input box (EntryPoint).
        /// </summary>
        private Point m_Position = new Point(0, 0);

        /// <summary>
        /// To store the entry point as UIElement to get the entry position.
        /// </summary>
        private UIElement m_EntryPoint;

        /// <summary>
        /// Initializes a new instance of the <see cref="NumericKeyboardDialog"/> class.
        /// </summary>
        /// <param name="enterPoint">Information about where numeric keyboard is called from.</param>
        public NumericKeyboardDialog(UIElement enterPoint)
        {
            this.Width = WIDTH;
            this.Height = HEIGHT;
            // Makes up for stretching when the screen differs from the 1024 x 768 layout.
            this.m_HorizontalRecovery = Display.GetHorizontalStretchRecovery(Display.GetScreenWidth(), 1024d, Display.GetScreenHeight(), 768d);
            this.m_VerticalRecovery = Display.GetVerticalStretchRecovery(Display.GetScreenWidth(), 1024d, Display.GetScreenHeight(), 768d);

            // The standard dialog frame is hidden; only the keypad popup is shown on the canvas.
            this.Dialogwindow.Visibility = System.Windows.Visibility.Hidden;

            this.m_popup = new NumericKeyboardPopup(enterPoint);
            this.m_popup.OkayClicked += new System.Windows.RoutedEventHandler(this.popup_OkayClicked);

            this.DialogCanvas.Children.Add(this.m_popup);

            this.m_EntryPoint = enterPoint;
            // Pushes the dialog visuals behind the popup so the keypad stays on top.
            Canvas.SetZIndex(this.Visuals, -99);
            this.SizeChanged += new SizeChangedEventHandler(NumericKeyboardDialog_SizeChanged);
        }

        // Event for Reporting Closing
        /// <summary>
        /// Numeric keyboard dialog okay event.
        /// </summary>
        public event RoutedEventHandler OkayClicked;
          
        /// <summary>
        /// Raised when the dialog is dismissed by a touch outside the keyboard.
        /// </summary>
        public event RoutedEventHandler NumDialogAborted;

        /// <summary>
        /// Gets the Popup of the numeric keyboard. (Could be used to retrieved the numeric input value).
        /// </summary>
        public NumericKeyboardPopup Popup
        {
            get
            {
                return this.m_popup;
            }
        }

        /// <summary>
        /// Event that capture the ActualHeight and ActualWidth every time the dialog size changed.
        /// </summary>
        /// <param name="sender">Object generate the event.</param>
        /// <param name="e">The Size Changed event.</param>
        private void NumericKeyboardDialog_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Assumes the entry point is a TextBox; any other element throws here.
            double halfOfBoxWidth = (this.m_EntryPoint as TextBox).ActualWidth / 2;
            Point entryPosition = this.m_EntryPoint.TranslatePoint(new Point(0, 0), this.DialogCanvas);

            // Place the popup above the entry box, centered on it
            entryPosition.X = (entryPosition.X - this.Popup.Width / 2) + halfOfBoxWidth;
            entryPosition.Y = entryPosition.Y - this.Popup.Height;

            Canvas.SetLeft(this.m_popup, entryPosition.X);
            Canvas.SetTop(this.m_popup, entryPosition.Y);
            // Saved so hit testing uses the same spot the popup was placed at.
            this.m_Position = entryPosition;
        }

        /// <summary>
        /// Respond to the Touch Okay Down. (Need to be Okay Click event).
        /// </summary>
        /// <param name="sender">Object generate the event.</param>
        /// <param name="e">Insignificant args in this case but is the standard for event handlers.</param>
        public void popup_OkayClicked(object sender, RoutedEventArgs e)
        {
            // Dismissed before OkayClicked is raised, so handlers run after the dialog has closed.
            this.Dismiss();
            if (this.OkayClicked != null)
            {
                this.OkayClicked(this, new RoutedEventArgs());
            }
        }

        // This function hit test will return whether the keyboard is hit.
        public bool HitTestWithPopup(Point touchPoint)
        {
            // On a flipped table the touch X is mirrored so it matches the screen layout.
            if (TouchInputManager.IsFlipHorizontalCoords)
            {
                touchPoint.X = TableManager.RootControl.ActualWidth - touchPoint.X;
            }

            Rect keyboard;
            // Tested against the dialog's own WIDTH and HEIGHT at the saved position, not against
            // the popup's real size.
            keyboard = new Rect(this.m_Position, new Size(this.Width, this.Height));

            Point p;
            p = Visuals.TranslatePoint(touchPoint, this.DialogCanvas);

            return keyboard.Contains(p);
        }


        public void OnNumDialogTouch(object sender, TouchContactEventArgs e)
        {
            Point touchPoint;
            touchPoint = e.TouchContact.Position;

            // Only a touch outside the keyboard aborts; touches inside it are left to the popup.
            if (this.HitTestWithPopup(touchPoint) == false)
            {
                if (this.NumDialogAborted != null)
                {
                    // The abort is raised before Dismiss, unlike the okay path.
                    this.NumDialogAborted(this, new RoutedEventArgs());
                }
                this.Dismiss();
            }
        }
    }
}
