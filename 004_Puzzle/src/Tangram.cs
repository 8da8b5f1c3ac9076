/*
 * Shows one draggable tangram piece as a polygon drawn from its model's type, placed at the
 * model's start position and angle. The constructor copies that start pose into the model's
 * current values, so the model and the transforms agree from the first frame. Update picks the
 * brushes and hit testing from the model's Locked flag and must be called again after that flag
 * changes. The brushes come from TangramSkin when Update runs, so a piece keeps its old look until
 * Update is called again.
 */
using mivaVel.Controls;
using System.Windows.Shapes;
using mivaVel.Table;
using System.Windows.Controls;
using System.Xml.Linq;
using System.Windows;
using System.Windows.Media.Effects;
using mivaVel.Input;
using System.Windows.Media;

namespace Puzzle
{
    public class Tangram : DraggableBorder
    {
        private TangramModel m_Model;
        public TangramModel Model { get { return m_Model; } }

        private Polygon m_Polygon;

        public Tangram(TangramModel model)
        {            
            m_Model = model;

            // The start pose goes onto the transforms first and is then read back into the current
            // values.
            TranslateTransform.X = m_Model.StartX;
            TranslateTransform.Y = m_Model.StartY;
            RotateTransform.Angle = m_Model.StartAngle;
            m_Model.CurrentX = TranslateTransform.X;
            m_Model.CurrentY = TranslateTransform.Y;
            m_Model.CurrentAngle = RotateTransform.Angle;

            // Pieces can be moved, rotated and flicked but never resized, and they are kept within
            // bounds.
            IsScaleEnabled = false;
            IsStayInboundsEnabled = true;
            IsFlickEnabled = true;
            IsMoveToTopOnTouchEnabled = true;

            m_Polygon = new Polygon();
            m_Polygon.StrokeThickness = 3;

            this.Content = m_Polygon;

            // Points are in piece-local units. The large triangle has its 300-long side on the
            // left edge, the small triangle is the same shape at half size, and the medium
            // triangle has two 150 legs. A type with no case here leaves the polygon empty.
            switch (m_Model.TangramType)
            {
                case TangramType.LargeTriangle:
                    m_Polygon.Points.Add(new Point(0, 0));
                    m_Polygon.Points.Add(new Point(0, 300));
                    m_Polygon.Points.Add(new Point(150, 150));
                    break;
                case TangramType.SmallTriangle:
                    m_Polygon.Points.Add(new Point(0, 0));
                    m_Polygon.Points.Add(new Point(0, 150));
                    m_Polygon.Points.Add(new Point(75, 75));
                    break;
                case TangramType.MediumTriangle:
                    m_Polygon.Points.Add(new Point(0, 0));
                    m_Polygon.Points.Add(new Point(0, 150));
                    m_Polygon.Points.Add(new Point(150, 0));
                    break;
                case TangramType.Parallelogram:
                    m_Polygon.Points.Add(new Point(0, 0));
                    m_Polygon.Points.Add(new Point(75, 75));
                    m_Polygon.Points.Add(new Point(225, 75));
                    m_Polygon.Points.Add(new Point(150, 0));
                    break;
                case TangramType.Square:
                    m_Polygon.Points.Add(new Point(0, 0));
                    m_Polygon.Points.Add(new Point(0, 103));
                    m_Polygon.Points.Add(new Point(103, 103));
                    m_Polygon.Points.Add(new Point(103, 0));

                    break;
            }

            // Applies the brushes and lock state for the first time; until then the polygon has no
            // fill or stroke.
            Update();

        }

        /// <summary>
        /// A locked piece ignores touch and moves to z-index -1, behind unlocked pieces. Unlocking
        /// does not reset the z-index.
        /// </summary>
        public void Update()
        {
            if (!m_Model.Locked)
            {
                IsHitTestVisible = true;
                
                m_Polygon.Fill = TangramSkin.Fill;
                m_Polygon.Stroke = TangramSkin.Stroke;
            }
            else
            {
                IsHitTestVisible = false;
                Panel.SetZIndex(this, -1);

                m_Polygon.Fill = TangramSkin.CompletedFill;
                m_Polygon.Stroke = TangramSkin.CompletedStroke;
            }
        }
    }
}
