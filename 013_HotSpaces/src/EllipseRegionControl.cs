/*
 * Draws an ellipse region and decides whether a dragged label's center lies inside it, using the
 * model's width and height as the ellipse's full axes.
 */
using System;
using System.Windows;
using System.Windows.Shapes;
using System.Windows.Controls;
using mivaVel.Input;

namespace HotSpaces
{
    public class EllipseRegionControl : RegionControl
    {
        EllipseRegionModel m_Model;

        public EllipseRegionControl(EllipseRegionModel model) : base(model) 
        {
            m_Model = model;

            m_Outline = CreateRegion();
            m_OutlineBackground = CreateRegion();
            m_GlowShape = CreateRegion();
        }

        public Point Center
        {
            get
            {
                Point position = Model.Position;
                // The top-left Position plus half the laid-out size; before layout the actual size
                // is zero, so this equals Position.
                return new Point(position.X + ActualWidth / 2, Model.Position.Y + ActualHeight / 2);
            }
        }

        public override bool PointInRegion(LabelControl control)
        {
            EllipseRegionModel model = m_Model;

            // Standard ellipse equation: (dx/a)^2 + (dy/b)^2 <= 1
            double xTerm = Math.Pow(control.Center.X - Center.X, 2) / Math.Pow(model.Size.Width / 2, 2);
            double yTerm = Math.Pow(control.Center.Y - Center.Y, 2) / Math.Pow(model.Size.Height / 2, 2);
            // Example: a 200 by 100 region centered at (150, 100) and a label centered at (230,
            // 100) give 80²/100² = 0.64 plus 0, so the label is inside.
            double total = xTerm + yTerm;

            return total <= 1;
        }

        private Shape CreateRegion()
        {
            Ellipse ellipse = new Ellipse();
            ellipse.Width = m_Model.Size.Width;
            ellipse.Height = m_Model.Size.Height;
            return ellipse;
        }
    }
}
