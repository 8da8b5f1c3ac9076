using System;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Media;
using System.Windows;
using mivaVel.Input;

namespace mivaVel.Controls
{
    /// <summary>
    /// A simple Button for Touch input. A Touch Gesture down on the button sets a
    /// rectangle drawn with the PressedBrush color and opacity. Moving the gesture off
    /// of the button removes the rectangle. When the input is ended, the Click event is
    /// raised.
    /// </summary>
    public class SimpleTouchButton : Canvas
    {
        public delegate void ClickHandler(object sender, EventArgs e);

        /// <summary>
        /// Occurs when the button receives a touch gesture down event followed by a touch gesture up event
        /// </summary>
        public event ClickHandler Click;

        Rectangle pressedShape;
        /// <summary>
        /// One static brush is shared by every instance and is created by the first constructor; it
        /// is a light grey at half opacity.
        /// </summary>
        static Brush pressedBrush;

        /// <summary>
        /// Constructor
        /// </summary>
        public SimpleTouchButton()
        {
            if (pressedBrush == null)
            {
                pressedBrush = new SolidColorBrush(Color.FromArgb(128, 192, 192, 192));
            }
            pressedShape = new Rectangle();
            pressedShape.Fill = pressedBrush;

            TouchInputManager.AddTouchContactDownHandler(this, TouchContactDown);
            TouchInputManager.AddTouchContactUpHandler(this, TouchContactUp);
        }

        void TouchContactDown(object sender, TouchContactEventArgs e)
        {
            e.TouchContact.Capture(this);

            // Adding the rectangle again without removing it first would throw, for example when a
            // second contact goes down without releasing.
            if (!Children.Contains(pressedShape))
            {
                Children.Add(pressedShape);
            }
            // These private properties hide the base ones, so inside this class they also resize
            // the overlay.
            pressedShape.Width = Width;
            pressedShape.Height = Height;
            SetLeft(pressedShape, 0);
            SetTop(pressedShape, 0);
        }
        void TouchContactUp(object sender, TouchContactEventArgs e)
        {
            if (e.TouchContact.CapturedElement == this)
            {
                // The overlay is removed before Click fires, so handlers already see the button in
                // its released look.
                Children.Remove(pressedShape);

                OnClick();

                e.TouchContact.Release();
            }
        }

        protected void OnClick()
        {
            if (Click != null)
            {
                Click(this, new EventArgs());
            }
        }

        double Width
        {
            get
            {
                return base.Width;
            }
            set
            {
                pressedShape.Width = value;
                base.Width = value;
            }
        }
        double Height
        {
            get
            {
                return base.Height;
            }
            set
            {
                pressedShape.Height = value;
                base.Height = value;
            }
        }
    }
}
