using System.Windows;
using System.Windows.Shapes;
using System.Windows.Controls;

namespace HotSpaces
{
    /// <summary>
    /// The UI side of a rectangle region.
    /// </summary>
    public class RectangleRegionControl : RegionControl
    {
		/// <summary>
		/// Kept as the concrete model type so Size is available; the base Model property only
		/// exposes IRegionModel.
		/// </summary>
		RectangleRegionModel m_Model;

        public RectangleRegionControl(RectangleRegionModel model)
            : base(model)
        {
            m_Model = model;

            m_Outline = CreateRegion();
            m_OutlineBackground = CreateRegion();
            m_GlowShape = CreateRegion();
        }

        /// <summary>
        /// Returns the center point of the rectangle
        /// </summary>
        public Point Center { get { return new Point(Model.Position.X + ActualWidth / 2.0, Model.Position.Y + ActualHeight / 2.0); } }

        /// <summary>
        /// This determines whether the given label belongs in the rectangle
        /// region.
        /// </summary>
        /// <param name="control">The label to be tested.</param>
        /// <returns>True if the label's center is within the region, false
        /// otherwise.</returns>
        public override bool PointInRegion(LabelControl control)
        {
                // Comparisons are strict, so a label centre exactly on an edge counts as outside.
                RectangleRegionModel model = m_Model;
                return (control.Center.X > model.Position.X && control.Center.X < (model.Position.X + model.Size.Width)
                    && control.Center.Y > model.Position.Y && control.Center.Y < (model.Position.Y + model.Size.Height));
        }

        /// <summary>
        /// Generates the shape data for this control as a rectangle.
        /// </summary>
        /// <returns>The specified shape to be drawn as the white dotted line.</returns>
        private Shape CreateRegion()
        {
            // All three shapes are built the same way; RegionControl styles them differently once
            // loaded.
            Shape shape = new Rectangle();
            shape.Width = m_Model.Size.Width;
            shape.Height = m_Model.Size.Height;
            return shape;
        }
    }
}
