using System;
using System.Windows;
using System.Windows.Controls;

namespace ActivityCenter
{
    public class RadialPanel : System.Windows.Controls.Panel
    {
        private UIElement m_centerElement;

        /// <summary>
        /// Children get infinite space so DesiredSize is their natural size, which ArrangeOverride
        /// uses to centre each one on its point.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            // Ignore the size of the children (space constrained to 0,0 with infinite max size)
            foreach (UIElement child in Children)
            {
                child.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            }
            return base.MeasureOverride(availableSize);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            if (Children.Count == 0)
            {
                return finalSize;
            }

            // We want to layout the elements around a circle and anchor them around the centre.
            // Firstly determine size of steps
            // Note that the center element is not included in the layout
            int layoutCount = Children.Count;
            if (m_centerElement != null)
            {
                // The centre element takes no slot on the ring, so the angular step divides only
                // among the others.
                layoutCount--;
            }
            
            double angle = 0.0;

            // If the only child is the centre element, layoutCount is 0 and step is infinity, but
            // no ring child ever uses it.
            double step = (Math.PI * 2) / (layoutCount);

            // Determine radius of elipse using the size of the panel
            double radiusX = finalSize.Width / 3.0;
            // A radius of a third of the size keeps ring items inside the panel; e.g. 600x300
            // gives an ellipse of 200 by 100.
            double radiusY = finalSize.Height / 3.0;

            foreach (UIElement child in Children)
            {
                Point offset;
                if (child == m_centerElement)
                {
                    offset = new Point(0.0, 0.0);
                }
                else
                {
                    // Angle 0 sits at the top and increases clockwise, because Y grows downward
                    // and the cosine is negated.
                    offset = new Point(Math.Sin(angle) * radiusX, -Math.Cos(angle) * radiusY);
                    angle += step;
                }
                
                // Find new 'middle point' offset for layout orientations
                Point frameOffset = new Point(0.0 + (finalSize.Width / 2.0) + (offset.X - (child.DesiredSize.Width / 2.0)),
                    0.0 + (finalSize.Height / 2.0) + (offset.Y - (child.DesiredSize.Height / 2.0)));
                // Each child is centred on its point: with a 600x300 panel and a 100x50 child at
                // the top, it lands at (250, 0).
                child.Arrange(new Rect(frameOffset.X, frameOffset.Y, child.DesiredSize.Width, child.DesiredSize.Height));
            }

            return finalSize;
        }

        /// <summary>
        /// The centre reference is cleared along with the children so it never points at a removed
        /// element.
        /// </summary>
        public void Clear()
        {
            Children.Clear();
            m_centerElement = null;
        }

        public UIElement CenterElement
        {
            get { return m_centerElement; }
            // Only accepted if the value is already a child; setting anything else, including
            // null, leaves no centre element.
            set
            {
                m_centerElement = null;
                foreach (UIElement child in Children)
                {
                    if (child == value)
                    {
                        m_centerElement = value;
                    }
                }
            }
        }
    }
}
