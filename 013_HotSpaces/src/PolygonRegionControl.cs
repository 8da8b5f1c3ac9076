using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Controls;

namespace HotSpaces
{
    /// <summary>
    /// The UI side of a polygon region.
    /// </summary>
    public class PolygonRegionControl : RegionControl
    {
        private const int MIN_NUMBER_OF_POINTS = 3;
        private PolygonRegionModel m_Model;

        public PolygonRegionControl(PolygonRegionModel model)
            : base(model)
        {
            m_Model = model;

            m_Outline = CreateRegion();
            m_OutlineBackground = CreateRegion();
            m_GlowShape = CreateRegion();
        }

        /// <summary>
        /// This determines whether the given label belongs in the polygon
        /// region.  This method implements a Point In Polygon (PIP) algorithm based on the
        /// Jordan Curve Theorem.
        /// </summary>
        /// <param name="control">The label to be tested.</param>
        /// <returns>True if the label's center is within the region, false
        /// otherwise.</returns>
        public override bool PointInRegion(LabelControl control)
        {
            bool inRegion = false;
            PolygonRegionModel model = m_Model;
            for (int i = 0; i < model.Points.Count; i++)
            {
                // Points are stored relative to the bounding-box corner, so Position is added back
                // to compare in the same space as the label centre.
                Point p1 = new Point(model.Points[i].X + model.Position.X, model.Points[i].Y + model.Position.Y);
                // The modulo wraps the last vertex back to the first so the closing edge is
                // tested.
                Point p2 = new Point(model.Points[(i + 1) % model.Points.Count].X + model.Position.X, model.Points[(i + 1) % model.Points.Count].Y + model.Position.Y);
                bool y1Comp = control.Center.Y >= p1.Y;
                bool y2Comp = control.Center.Y >= p2.Y;
                // Only edges that straddle the label's horizontal line can be crossed by a ray
                // from it; each crossing toggles inside/outside, so an odd count means inside.
                if (y1Comp != y2Comp)
                {
                    double firstEvaluate = (p2.Y - control.Center.Y) * (p1.X - p2.X);
                    double secondEvaluate = (p2.X - control.Center.X) * (p1.Y - p2.Y);
                    if ((firstEvaluate >= secondEvaluate) == y2Comp)
                        inRegion = !inRegion;
                }
            }
            return inRegion;
        }

        /// <summary>
        /// Generates the shape data for this control from the list of coordinates.
        /// </summary>
        /// <returns>The specified shape to be drawn as the white dotted outline.</returns>
        private Shape CreateRegion()
        {
            // With fewer than three points no shape is made, and RegionControl_Loaded then skips
            // setting up the region.
            if (m_Model.Points.Count < MIN_NUMBER_OF_POINTS)
            {
                return null;
            }
            else
            {
                Path path = new Path();
                PathGeometry pathGemoetry = new PathGeometry();
                PathFigure pathFigure = new PathFigure();
                PolyLineSegment pathSegment = new PolyLineSegment();

                pathFigure.IsClosed = true;
                pathFigure.IsFilled = true;
                pathFigure.StartPoint = m_Model.Points[0];

                // The start point is added again in the segment list, giving a zero-length first
                // segment; IsClosed draws the closing edge.
                foreach (Point p in m_Model.Points)
                    pathSegment.Points.Add(p);

                pathFigure.Segments.Add(pathSegment);
                pathGemoetry.Figures.Add(pathFigure);

                path.Data = pathGemoetry;
                return path;
            }
        }
    }
}
