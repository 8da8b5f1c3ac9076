using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using mivaVel.Input;
using mivaVel.Table.Utilities;

namespace mivaVel.Controls
{
    /// <summary>
    /// Provides a generic button inteface for displaying a button 
    /// (image or otherwise) that can be swiped to corners and pressed
    /// to perform certain tasks (ex. touch surface kill-los, options, etc.)
    /// </summary>
    public class CornerButton : UserControl
    {
        /// <summary>
        /// The width and height of the underlying button.
        /// </summary>
        private const int DEFAULT_SIZE = 64;

        /// <summary>
        /// The minimum number of clicks to set.
        /// </summary>
        private const int MIN_CLICKS = 1;
        
        /// <summary>
        /// The maximum number of clicks to set.
        /// </summary>
        private const int MAX_CLICKS = 4;

        /// <summary>
        /// The button itself.
        /// </summary>
        private Border m_border;

        /// <summary>
        /// The total number of clicks before performing the inteded action (usually 4).
        /// </summary>
        private int m_totalClicks;

        /// <summary>
        /// The number of remaining clicks.
        /// </summary>
        int m_remainingClicks;

        /// <summary>
        /// Advancement direction - 1 or 2 corners at a time
        /// </summary>
        int m_cornerIncrement;

        /// <summary>
        /// The direction to traverse the screen (counter-clockwise, or clockwise)
        /// </summary>
        CornerDockDirection m_direction;

        /// <summary>
        /// The timeout to reset the button.
        /// </summary>
        /// <remarks>
        /// If the user swipes the button multiple times in the same
        /// direction (implying that he greater than 2 counts), this flag is set,
        /// prompting the button to automatically return to its original position 
        /// if the user leaves it in a given corner for some timeout period.
        /// </remarks>
        DispatcherTimer m_ResetTimer;

        /// <summary>
        /// Called when the Corner Button has been swiped to the
        /// specified number of corners to close.
        /// </summary>
        /// <remarks>
        /// Swipe initially occurs on Contact Up (vs. Contact Down) in an attempt to filter accidental swipes.
        /// </remarks>
        public event EventHandler ClickComplete;

        /// <summary>
        /// What direction to emanate from.
        /// </summary>
        private CornerDock m_start = CornerDock.TopRightCorner;

        public CornerButton()
        {
            // Create the border
            m_border = new Border();
            m_border.Width = DEFAULT_SIZE;
            m_border.Height = DEFAULT_SIZE;
            this.Content = m_border;

            // create the reset timer
            m_ResetTimer = new DispatcherTimer();
            // The timeout is read once, at construction.
            m_ResetTimer.Interval = TimeSpan.FromSeconds(Registry.ResetCloseButtonTimeout);
            m_ResetTimer.Tick +=
                (sender, e) =>
                {
                    // Sends the button back to the starting corner and restores the full click
                    // count.
                    this.Reset();
                    m_ResetTimer.Stop();
                };

            TouchInputManager.AddTouchContactDownHandler(this, OnTouchContactDown);
            TouchInputManager.AddTouchContactUpHandler(this, OnTouchContactUp);

            // StartingDock is set before RequiredClicks because the RequiredClicks setter calls
            // Reset, which docks to m_start.
            this.StartingDock = CornerDock.TopRightCorner;
            this.RequiredClicks = MIN_CLICKS;
            this.Reset();

            // Places the button immediately, without animation.
            CornerDockPanel.SetCornerDock(this, CornerDock.TopRightCorner, false);
        }

        /// <summary>
        /// Gets or sets the number of clicks/corners the button must travel before the attached ClickComplete event
        /// is invoked.
        /// </summary>
        public int RequiredClicks
        {
            get { return m_totalClicks; }
            set
            {
                // Clamped to 1..4, so 0 becomes 1 and 7 becomes 4.
                m_totalClicks = Math.Max(MIN_CLICKS, Math.Min(MAX_CLICKS, value));

                // Two required clicks move two positions per swipe; every other count moves one.
                switch (m_totalClicks)
                {
                    case 1:  m_cornerIncrement = 1; break; // anywhere is a click
                    case 2:  m_cornerIncrement = 2; break; // adjacent corners are a click
                    default: m_cornerIncrement = 1; break; // directly to the next corner is a click
                }

                // Changing the count restarts progress from the starting corner.
                this.Reset();
            }
        }

        /// <summary>
        /// Gets or sets the number of remaining clicks or corners the button must
        /// travel before the ClickComplete event
        /// is invoked.
        /// </summary>
        public int RemainingClicks
        {
            get { return m_remainingClicks; }
            set
            {
                m_remainingClicks = value;
            }
        }

        /// <summary>
        /// Gets or sets the starting corner to begin counting from.
        /// </summary>
        public CornerDock StartingDock
        {
            get { return m_start; }
            set { m_start = value; }
        }

        /// <summary>
        /// Gets or sets the dock state of this control; setting it animates the change.
        /// </summary>
        public CornerDockState DockState
        {
            get { return CornerDockPanel.GetCornerDockState(this); }
            set { CornerDockPanel.SetCornerDockState(this, value, /* animate */ true); }
        }

        /// <summary>
        /// Gets or sets the direction to traverse the screen each button touch.
        /// </summary>
        public CornerDockDirection Direction
        {
            get { return m_direction; }
            set { m_direction = value; }
        }

        /// <summary>
        /// Sets the image of the button itself.
        /// </summary>
        /// <param name="bitmap">The image to set.</param>
        public void SetImage(BitmapImage bitmap)
        {
            ImageBrush brush = new ImageBrush();
            brush.ImageSource = bitmap;
            m_border.Background = brush;
        }

        /// <summary>
        /// Sets the brush of the button itself.  Use 
        /// this method instead of SetImage if you want to
        /// dynamically apply this button's ScaleTransform
        /// to the image instead of to the button itself
        /// </summary>
        ///  <param name="brush">The image to set.</param>
        public void SetImage(ImageBrush brush)
        {
            m_border.Background = brush;
        }

        /// <summary>
        /// Resets the state of this button back to starting corner.
        /// </summary>
        public void Reset()
        {
            m_remainingClicks = m_totalClicks;
            // The move back is animated. The reset timer is not stopped here.
            CornerDockPanel.SetCornerDock(this, m_start, /* animate */ true);
        }

        public void SetScaleTransform(double scaleX, double scaleY)
        {
            ScaleTransform scale = new ScaleTransform();
            scale.ScaleX = scaleX;
            scale.ScaleY = scaleY;
            // Replaces any earlier transform on the inner border. Being a render transform, it
            // leaves layout size unchanged.
            m_border.RenderTransform = scale;
        }

        /// <summary>
        /// Moves the corner button to the next corner, in the specified direction.
        /// </summary>
        private void AdvanceToNextCorner()
        { 
            // Get the current corner...
            int currentCorner = (int)CornerDockPanel.GetCornerDock(this);
            // Stopping here and starting again at the end makes the timeout count from the latest
            // swipe.
            m_ResetTimer.Stop(); // this forces them to continue to swipe instead of timing it

            // And move to the next corner
            switch (m_direction)
            {
                case CornerDockDirection.CounterClockwise:
                    {
                        // The +4 and second % keep the result in 0..3, which assumes the corner
                        // values run 0 to 3. For example, corner 3 plus 1 gives 0.
                        int newCorner = ((currentCorner + m_cornerIncrement) % 4 + 4) % 4;
                        CornerDockPanel.SetCornerDock(this, (CornerDock)newCorner, /* animate */ true);
                        break;
                    }

                case CornerDockDirection.Clockwise:
                    {
                        // For example, corner 0 minus 1 gives -1 % 4, which is -1 in C#; adding 4
                        // turns it into 3.
                        int newCorner = ((currentCorner - m_cornerIncrement) % 4 + 4) % 4;
                        CornerDockPanel.SetCornerDock(this, (CornerDock)newCorner, /* animate */ true);
                        break;
                    }
            }

            m_ResetTimer.Start();
        }

        /// <summary>
        /// Called when a TouchContact touches down on our button.
        /// </summary>
        /// <param name="sender">The object which sent the event.</param>
        /// <param name="e">The arguments for this event.</param>
        private void OnTouchContactDown(object sender, TouchContactEventArgs e)
        {
            // Capture this contact, we don't want anybody else getting those events.
            e.TouchContact.Capture(this);
        }

        /// <summary>
        /// Called when a TouchContact is lifted from our button.
        /// </summary>
        /// <param name="sender">The object which sent the event.</param>
        /// <param name="e">The arguments for this event.</param>
        private void OnTouchContactUp(object sender, TouchContactEventArgs e)
        {
            // Only contacts this button captured on Down are counted. A lift from a touch that
            // started elsewhere does nothing.
            if (this == e.TouchContact.CapturedElement)
            {
                // Lifts are not counted unless the dock state is Corners, but the capture is still
                // released below.
                CornerDockState state = CornerDockPanel.GetCornerDockState(this);

                // we only care about touches while the control is animated at the corners
                if (state == CornerDockState.CornerDockOpen)
                {
                    // Counts down once per lift. With RequiredClicks at 1, the first lift
                    // completes.
                    if (--m_remainingClicks <= 0)
                    {
                        // Handlers run before Reset, so they see RemainingClicks at zero or below.
                        if (ClickComplete != null)
                            ClickComplete(this, new EventArgs());

                        e.TouchContact.Release();
                        this.Reset();
                        return;
                    }
                    else
                    {
                        this.AdvanceToNextCorner();
                    }
                }

                // Runs on every captured lift that does not complete.
                e.TouchContact.Release();
            }
        }
    }
}
