/*
 * Lays out children of a panel along its four edges, each centered on its edge and rotated so it
 * faces outward from that edge. Measuring gives each child the full available size. Arranging
 * first stores the panel's final size on each child, then reads the child's dock, and works out
 * the child's place from its desired size. It then sets a render transform that rotates the child
 * about its center and applies the static scale that every panel shares. Finally it adds the
 * child's own offset. Scale and offset changes only take effect at an arrange; the offset setter
 * requests one, the scale setter does not.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace mivaVel.Controls
{
    public class EdgeDockPanel : Panel
    {
        public const int EDGE_DOCK_COUNT = 4;

        /// <summary>
        /// Children with no dock set get BottomEdge, so they sit bottom-centered with no rotation.
        /// </summary>
        public static readonly DependencyProperty EdgeDockProperty =
           DependencyProperty.RegisterAttached("EdgeDock", typeof(EdgeDock), typeof(EdgeDockPanel),
           new PropertyMetadata(EdgeDock.BottomEdge));

        /// <summary>
        /// ArrangeElement is static and gets the panel size through this private attached value,
        /// which ArrangeOverride writes before each call.
        /// </summary>
        private static readonly DependencyProperty PanelSizeProperty =
           DependencyProperty.RegisterAttached("PanelSize",
           typeof(Size), typeof(EdgeDockPanel), new PropertyMetadata(new Size()));

        /// <summary>
        /// Private attached offset of one docked element, added to its place on the edge.
        /// </summary>
        private static readonly DependencyProperty EdgeDockTranslateOffsetProperty =
           DependencyProperty.RegisterAttached("EdgeDockTranslateOffset",
           typeof(Vector), typeof(EdgeDockPanel), new PropertyMetadata(new Vector()));

        /// <summary>
        /// Scale applied to every docked element of every panel, in screen axes (e.g. to recover
        /// from a stretched display); taken up at the next arrange.
        /// </summary>
        private static double s_scaleX = 1.0;
        private static double s_scaleY = 1.0;

        public static void SetScaleTransform(double scaleX, double scaleY)
        {
            s_scaleX = scaleX;
            s_scaleY = scaleY;
        }

        /// <summary>
        /// Moves the element by (x, y) from its place on the edge; taken up at the next arrange.
        /// </summary>
        public static void SetEdgeDockTranslateOffset(UIElement element, double x, double y)
        {
            element.SetValue(EdgeDockTranslateOffsetProperty, new Vector(x, y));
            // If the element has no visual parent yet, only the offset is stored; it is used when
            // the element is first arranged.
            UIElement panel = VisualTreeHelper.GetParent(element) as UIElement;
            if (panel != null)
            {
                panel.InvalidateArrange();
            }
        }

        public static void SetEdgeDock(UIElement element, EdgeDock dock)
        {
            element.SetValue(EdgeDockPanel.EdgeDockProperty, dock);
        }
        public static EdgeDock GetEdgeDock(UIElement element)
        {
            return (EdgeDock)element.GetValue(EdgeDockPanel.EdgeDockProperty);
        }

        /// <summary>
        /// A render transform does not change layout, so the rect passed to Arrange is the
        /// unrotated desired size; each case picks a point whose center, after rotating about that
        /// center, lands against the right edge.
        /// </summary>
        private static void ArrangeElement(UIElement element, EdgeDock dock)
        {
            Size desiredSize = element.DesiredSize;
            Size size = (Size)element.GetValue(PanelSizeProperty);
            Point point = new Point();

            RotateTransform transform = new RotateTransform();

            // Need to rotate about center.
            transform.CenterX = desiredSize.Width / 2;
            transform.CenterY = desiredSize.Height / 2;

            switch (dock)
            {
                case EdgeDock.LeftEdge:
                    transform.Angle = 90;
                    // Rotating by 90 swaps the footprint to H by W around the same center, so the
                    // center must sit H/2 from the left: with W=200, H=40, X is -80, the center is
                    // at 20 and the rotated text spans 0 to 40.
                    point.X = -desiredSize.Width / 2 + desiredSize.Height / 2;
                    point.Y = size.Height / 2 - desiredSize.Height / 2;
                    break;
                case EdgeDock.BottomEdge:
                    transform.Angle = 0;
                    point.X = size.Width / 2 - desiredSize.Width / 2;
                    point.Y = size.Height - desiredSize.Height;
                    break;
                case EdgeDock.RightEdge:
                    transform.Angle = 270;
                    // Mirrors the left case: the center lands H/2 inside the right edge, so with
                    // panel width 1000, W=200, H=40, X is 880 and the rotated text spans 960 to
                    // 1000.
                    point.X = size.Width - desiredSize.Width / 2 - desiredSize.Height / 2;
                    point.Y = size.Height / 2 - desiredSize.Height / 2;
                    break;
                case EdgeDock.TopEdge:
                    transform.Angle = 180;
                    point.X = size.Width / 2 - desiredSize.Width / 2;
                    // A 180 degree turn about the center keeps the same box, so only the vertical
                    // place changes from the bottom case.
                    point.Y = 0;
                    break;
            }

            TransformGroup group = new TransformGroup();
            group.Children.Add(transform);
            // Scaling about the same center as the rotation keeps the element's center, and so its
            // docked place, fixed.
            group.Children.Add(new ScaleTransform(s_scaleX, s_scaleY, transform.CenterX, transform.CenterY));
            element.RenderTransform = group;

            Rect rect = new Rect(point + (Vector)element.GetValue(EdgeDockTranslateOffsetProperty), desiredSize);

            element.Arrange(rect);
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            foreach (UIElement item in Children)
            {
                item.Measure(availableSize);
            }
            return base.MeasureOverride(availableSize);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            foreach (UIElement item in Children)
            {
                // Must run before ArrangeElement, which reads this value for the element's
                // position.
                item.SetValue(PanelSizeProperty, finalSize);
                EdgeDock dock = EdgeDockPanel.GetEdgeDock(item);
                EdgeDockPanel.ArrangeElement(item, dock);
            }
            return finalSize;
        }

        /// <summary>
        /// Returns the same angles ArrangeElement uses, so callers can match an element's rotation;
        /// unknown values give 0.
        /// </summary>
        public static double GetRotation(EdgeDock dock)
        {
            switch (dock)
            {
                case EdgeDock.BottomEdge:
                    return 0;
                case EdgeDock.RightEdge:
                    return 270;
                case EdgeDock.TopEdge:
                    return 180;
                case EdgeDock.LeftEdge:
                    return 90;
                default:
                    return 0;
            }
        }
    }
}
