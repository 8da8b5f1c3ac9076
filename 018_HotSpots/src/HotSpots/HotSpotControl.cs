/*
 * Draws the fixed-size anchor marker for one label, a yellow circle with a black outline. A
 * TranslateTransform centres it on the label model's End point, and a separate ScaleTransform on
 * the circle is set through SetScaleTransform.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using mivaVel.Controls;

namespace HotSpots
{
    public class HotSpotControl : UserControl
    {
        private const double TARGET_SIZE = 30;
        private Ellipse m_Ellipse;
        private TranslateTransform m_TranslateTransform;
        private ScaleTransform m_ScaleTransform;

        public LabelModel Model { get; private set; }

        public TranslateTransform TranslateTransform
        {
            get { return m_TranslateTransform; }
        }

        public void SetScaleTransform(double scaleX, double scaleY)
        {
            m_ScaleTransform.ScaleX = scaleX;
            m_ScaleTransform.ScaleY = scaleY;
        }

        public HotSpotControl(LabelModel model)
        {
            Model = model;
            Width = TARGET_SIZE;
            Height = TARGET_SIZE;

            m_Ellipse = new Ellipse();
            m_Ellipse.Stroke = new SolidColorBrush(Colors.Black);
            m_Ellipse.StrokeThickness = 2;
            m_Ellipse.Fill = new SolidColorBrush(Colors.Yellow);
            m_ScaleTransform = new ScaleTransform();
            Content = m_Ellipse;
            m_Ellipse.RenderTransform = m_ScaleTransform;

            m_TranslateTransform = new TranslateTransform();
            // Offsetting by half the size centres the 30-unit circle on End: for End (200, 100)
            // the control's top-left corner goes to (185, 85).
            m_TranslateTransform.X = model.End.X - TARGET_SIZE / 2;
            m_TranslateTransform.Y = model.End.Y - TARGET_SIZE / 2;
            RenderTransform = m_TranslateTransform;

            // The highest z-index keeps the anchor above the labels until the manager lowers it
            // once its label is matched.
            Panel.SetZIndex(this, short.MaxValue);
        }
    }
}
