/*
 * Keeps an interactive element turned so that its bottom points away from its parent's centre as
 * it is dragged. Each time the associated object reports a translate update, the handler finds the
 * element's centre in parent coordinates. It takes the direction from the parent's centre to that
 * point and turns the direction into an angle written to the object's RotateTransform. OnAttached
 * caches the element and subscribes, and OnDetaching unsubscribes.
 */
namespace mivaVel.Behaviors
{
    using System;
    using System.Collections.Generic;
    using mivaVel.Extensions;
    using mivaVel.Input;

    using System.Windows;
    using System.Windows.Interactivity;

    public class RadialOrientBehavior : Behavior<InteractiveFrameworkElement>
    {
        #region Override methods

        protected override void OnAttached()
        {
            base.OnAttached();

            m_element = AssociatedObject.FrameworkElement;
            m_capturedTouchContacts = AssociatedObject.CapturedTouchContacts;

            AssociatedObject.TranslateTransformUpdated +=
                    new EventHandler(InteractiveFrameworkElement_TranslateTransformUpdated);
        }
        
        protected override void OnDetaching()
        {
            base.OnDetaching();

            // A freshly built EventHandler still removes the earlier subscription, because
            // delegate removal matches on target and method, not on instance.
            AssociatedObject.TranslateTransformUpdated -=
                    new EventHandler(InteractiveFrameworkElement_TranslateTransformUpdated);
        }

        #endregion Override methods

        private FrameworkElement m_element;
        private Dictionary<int, TouchContact> m_capturedTouchContacts;

        #region Local Methods

        private void InteractiveFrameworkElement_TranslateTransformUpdated(object sender, EventArgs e)
        {
            FrameworkElement parentElement = m_element.Parent as FrameworkElement;
            if (parentElement == null)
            {
                return;
            }

            double elementWidth = m_element.GetProbableWidth();
            double elementHeight = m_element.GetProbableHeight();
            Point elementCenter = new Point(elementWidth/2, elementHeight/2);
            // The centre is computed in the element's own coordinates and then mapped into the
            // parent, so the element's current translation is included.
            elementCenter = m_element.TranslatePoint(elementCenter, parentElement);

            double xVector = elementCenter.X - parentElement.ActualWidth/2;
            double yVector = elementCenter.Y - parentElement.ActualHeight/2;
            // If the element sits exactly on the parent centre, magnitude is 0 and both components
            // become NaN; Math.Acos(NaN) is NaN, the range test below fails, and the rotation is
            // left unchanged.
            double magnitude = Math.Sqrt(xVector*xVector + yVector*yVector);
            xVector /= magnitude;
            yVector /= magnitude;

            // dot is the cosine of the angle to the +X axis, and det equals -yVector; its sign
            // tells which side of that axis the element is on, since screen Y grows downward.
            double dot = xVector * 1 + yVector * 0;
            double det = xVector * 0 - 1 * yVector;

            double angle = Math.Acos(dot) * 180 / Math.PI;
            if (angle >= 0 && angle <= 180)
            {
                // Worked cases: directly below the centre, (0,1) gives 90 with det -1, so the
                // angle is 0; to the right, (1,0) gives 0 with det 0, so -90; above, (0,-1) gives
                // -180; to the left, (-1,0) gives -270, the same as 90.
                if (det < 0)
                {
                    angle -= 90;
                }
                else
                {
                    angle = -angle - 90;
                }

                AssociatedObject.RotateTransform.Angle = angle;
            }
        }

        private const double AccelerationRatio = 0.1;
        private const double DecelerationRatio = 0.9;
        private const double AnimationDuration = 300.0;
        #endregion Local Methods
    }
}
