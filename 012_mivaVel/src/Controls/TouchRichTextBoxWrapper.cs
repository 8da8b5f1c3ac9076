/*
 * Lays a nearly transparent Canvas over a read-only RichTextBox so that touch reaches the canvas,
 * which then scrolls the box. A contact on the rightmost 20-pixel band is treated as a touch on
 * the vertical scroll bar. The top and bottom 20 pixels of that band scroll by one line, and the
 * rest jumps to a proportional offset. Any other drag scrolls by the vertical movement divided by
 * 1.5. The direction is reversed when the summed rotation of the ancestors is not zero. TouchPoint
 * holds the last screen position, and (0, 0) means no contact is being tracked.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using mivaVel.Input;

namespace mivaVel.Controls
{
    public class TouchRichTextBoxWrapper : Grid
    {
        #region Constants
        /// <summary>
        /// Assumed width of the vertical scroll bar, and also the height of its line arrows.
        /// </summary>
        private const double SCROLLBAR_WIDTH = 20;
        #endregion

        #region Private Members
        private Canvas m_Canvas;
        #endregion

        #region Public Properties
        /// <summary>
        /// Last tracked screen position of the active contact; the value (0, 0) marks that no
        /// contact is tracked.
        /// </summary>
        public Point TouchPoint { get; set; }
        public RichTextBox RichTextBox { get; set; }
        #endregion

        #region Constructors
        public TouchRichTextBoxWrapper()
        {
            m_Canvas = new Canvas();
            // An alpha of 1 out of 255 keeps the canvas almost invisible but hit-testable, so it
            // takes the touches meant for the text box beneath it.
            m_Canvas.Background = new SolidColorBrush(Color.FromArgb(0x01, 0x00, 0x00, 0x00));

            TouchInputManager.AddTouchContactDownHandler(m_Canvas, TouchButton_TouchContactDown);
            TouchInputManager.AddTouchContactUpHandler(m_Canvas, TouchButton_TouchContactUp);
            TouchInputManager.AddTouchContactMoveHandler(m_Canvas, TouchButton_TouchContactMove);

            RichTextBox = new RichTextBox();
            RichTextBox.Visibility = System.Windows.Visibility.Visible;
            RichTextBox.VerticalScrollBarVisibility = ScrollBarVisibility.Visible;
            RichTextBox.IsDocumentEnabled = true;
            RichTextBox.IsReadOnly = true;

            // The canvas is added after the text box, so it sits on top in the Grid.
            Children.Add(RichTextBox);
            Children.Add(m_Canvas);

            Loaded += new RoutedEventHandler(TouchRichTextBoxWrapper_Loaded);
        }
        #endregion

        #region Event Handlers
        private void TouchRichTextBoxWrapper_Loaded(object sender, RoutedEventArgs e)
        {
            // Adds the children again only when both are missing from the Grid.
            if (!Children.Contains(RichTextBox) && !Children.Contains(m_Canvas))
            {
                Children.Add(RichTextBox);
                Children.Add(m_Canvas);
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Returns -1 for points left of the scroll-bar band; otherwise returns the point's Y in
        /// text-box coordinates, used as the offset along the bar.
        /// </summary>
        private double IsTouchPointOnScrollBar(Point touchPoint)
        {
            if (touchPoint.X < ActualWidth - SCROLLBAR_WIDTH)
                return -1;

            return touchPoint.Y;
        }

        private void TouchButton_TouchContactDown(object sender, TouchContactEventArgs e)
        {
            // A second contact is ignored while one is tracked, because TouchPoint is no longer
            // (0, 0).
            if (TouchPoint == new Point(0, 0))
            {
                e.TouchContact.Capture(m_Canvas);
                TouchPoint = e.TouchContact.Position;

                // The contact position is screen-based, so it is converted into text-box
                // coordinates before the scroll-bar test. A Y of exactly 0 on the bar is not
                // handled.
                double offset = IsTouchPointOnScrollBar(RichTextBox.PointFromScreen(TouchPoint));

                if (offset > 0)
                    HandleClickOnScrollBar(offset);
            }
        }

        /// <summary>
        /// Example: ActualHeight 440 and offset 220 give a track of 400 and an adjusted offset of
        /// 200. With an extent of 2000 and a viewport of 440 the box scrolls to 1560 * 200 / 400 =
        /// 780.
        /// </summary>
        private void HandleClickOnScrollBar(double offset)
        {
            //LineUp arrow
            if (offset < SCROLLBAR_WIDTH)
            {
                RichTextBox.LineUp();
                return;
            }

            //LineDown arrow
            if (offset > RichTextBox.ActualHeight - SCROLLBAR_WIDTH)
            {
                RichTextBox.LineDown();
                return;
            }

            //In order to call ScrollToVerticalOffset correctly, we need to vertically offset our touch point.
            double scrollBarHeight = RichTextBox.ActualHeight - (SCROLLBAR_WIDTH * 2);
            offset -= SCROLLBAR_WIDTH;

            RichTextBox.ScrollToVerticalOffset((RichTextBox.ExtentHeight - RichTextBox.ViewportHeight) * offset / scrollBarHeight);
        }

        /// <summary>
        /// Clearing TouchPoint back to (0, 0) lets the next contact-down start tracking.
        /// </summary>
        private void TouchButton_TouchContactUp(object sender, TouchContactEventArgs e)
        {
            if (e.TouchContact.CapturedElement == m_Canvas)
            {
                TouchPoint = new Point(0, 0);
                e.TouchContact.Release();
            }
        }

        private void TouchButton_TouchContactMove(object sender, TouchContactEventArgs e)
        {
            // Moves count only for the tracked contact that this canvas captured.
            if(e.TouchContact.CapturedElement == m_Canvas && TouchPoint != new Point(0,0))
            {
                double offset = IsTouchPointOnScrollBar(RichTextBox.PointFromScreen(e.TouchContact.Position));

                if (offset > 0)
                {
                    HandleClickOnScrollBar(offset);
                    // Only Y is updated so the next drag delta is measured from here.
                    TouchPoint = new Point(TouchPoint.X, e.TouchContact.Position.Y);
                    return;
                }

                // Screen-space movement: dragging up by 30 pixels gives a delta of 30, which
                // becomes 20 after the division below and scrolls the content down by 20.
                double delta = TouchPoint.Y - e.TouchContact.Position.Y;

                FrameworkElement element = this;
                double angle = 0;

                // Sums the angles of RotateTransforms found inside TransformGroup render
                // transforms from this control up through every FrameworkElement parent.
                while(element != null)
                {
                    if(element.RenderTransform is TransformGroup)
                    {
                        TransformGroup transfomGroup = element.RenderTransform as TransformGroup;

                        foreach (Transform transform in transfomGroup.Children)
                        {
                            if(transform is RotateTransform)
                            {
                                angle += (transform as RotateTransform).Angle;
                            }
                        }
                    }

                    element = element.Parent as FrameworkElement;
                }

                // Any nonzero total angle reverses the drag direction.
                if (angle != 0)
                    delta *= -1;

                delta = delta / 1.5;

                double verticalOffset = RichTextBox.VerticalOffset + delta;
                RichTextBox.ScrollToVerticalOffset(verticalOffset);

                TouchPoint = new Point(TouchPoint.X, e.TouchContact.Position.Y);
            }
        }
        #endregion
    }
}
