/*
 * Draws a translucent white ellipse under each finger as visual feedback. The constructor records
 * the newest instance in the static Instance and makes the canvas invisible to hit testing, so it
 * never takes touches itself. It also hooks preview down, move and up handlers on
 * TouchInputManager.RootControl, so that root must already exist when the canvas is built.
 * Ellipses are keyed by contact ID: a down adds one, a move repositions it and an up removes it.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using mivaVel.Input;

namespace mivaVel.Controls
{
    public class TouchEffectCanvas : Canvas
    {
        public static TouchEffectCanvas Instance
        {
            get;
            private set;
        }

        private Dictionary<int, Ellipse> m_ellipses = new Dictionary<int, Ellipse>();

        private const double EllipseMinSize = 20;
        private const double EllipseSizeScale = 1.5;

        public TouchEffectCanvas()
        {
            Instance = this;

            IsHitTestVisible = false;

            Background = new SolidColorBrush(Colors.Transparent);
            TouchInputManager.AddPreviewTouchContactDownHandler(TouchInputManager.RootControl, RootControl_TouchContactDown);
            TouchInputManager.AddPreviewTouchContactMoveHandler(TouchInputManager.RootControl, RootControl_TouchContactMove);
            TouchInputManager.AddPreviewTouchContactUpHandler(TouchInputManager.RootControl, RootControl_TouchContactUp);
        }

        private void RootControl_TouchContactDown(object sender, TouchContactEventArgs e)
        {
            Ellipse ellipse = new Ellipse();
            ellipse.Fill = new SolidColorBrush(Color.FromArgb(200, 255, 255, 255));
            ellipse.RenderTransformOrigin = new Point(0.5, 0.5);

            SetupEllipse(ellipse, e.TouchContact);

            // A repeated down for an ID already shown keeps the existing ellipse, and the newly
            // built one is dropped.
            if (false == m_ellipses.ContainsKey(e.TouchContact.ID))
            {
                m_ellipses.Add(e.TouchContact.ID, ellipse);
                Children.Add(ellipse);
            }
        }

        private void SetupEllipse(Ellipse ellipse, TouchContact touchContact)
        {
            // Devices that report no contact size get a fixed 20-unit circle.
            if (0 == touchContact.Size.Width || 0 == touchContact.Size.Height)
            {
                ellipse.Width = EllipseMinSize;
                ellipse.Height = EllipseMinSize;
            }
            else
            {
                ellipse.Width = touchContact.Size.Width * EllipseSizeScale;
                ellipse.Height = touchContact.Size.Height * EllipseSizeScale;
            }

            TransformGroup transformGroup = new TransformGroup();

            RotateTransform rotateTransform = new RotateTransform();
            TranslateTransform translateTransform = new TranslateTransform();

            // The rotation is about the ellipse's centre (origin 0.5, 0.5) and comes before the
            // translate, which puts that centre on the contact. Example: a 10x14 contact becomes
            // 15x21, and at (100,100) it is moved by (92.5, 89.5).
            rotateTransform.Angle = 90 - touchContact.Angle;

            Point position = touchContact.GetPosition(this);
            translateTransform.X = position.X - ellipse.Width / 2;
            translateTransform.Y = position.Y - ellipse.Height / 2;

            transformGroup.Children.Add(rotateTransform);
            transformGroup.Children.Add(translateTransform);

            ellipse.RenderTransform = transformGroup;
        }

        private void RootControl_TouchContactMove(object sender, TouchContactEventArgs e)
        {
            if (m_ellipses.ContainsKey(e.TouchContact.ID))
            {
                Ellipse ellipse = m_ellipses[e.TouchContact.ID];
                // Each move builds a new transform group instead of editing the old one.
                SetupEllipse(ellipse, e.TouchContact);
            }
        }

        private void RootControl_TouchContactUp(object sender, TouchContactEventArgs e)
        {
            if (m_ellipses.ContainsKey(e.TouchContact.ID))
            {
                Children.Remove(m_ellipses[e.TouchContact.ID]);
                m_ellipses.Remove(e.TouchContact.ID);
            }
        }
    }
}
