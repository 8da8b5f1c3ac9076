/*
 * Turns the element while one captured contact drags around its centre. The move handler claims
 * the first contact it can capture, then ignores every other contact until capture-lost for that
 * one clears the claim. Each later move adds the angle swept between the previous and current
 * positions, measured from the element's centre in its parent's coordinates.
 */
using System.Windows;
using System.Windows.Interactivity;
using mivaVel.Input;

namespace mivaVel.Behaviors
{
    /// <summary>
    /// One-finger turning about the element's centre: a dragged contact turns the element by the
    /// angle it sweeps around the centre; the element does not move.
    /// </summary>
    public class RotateAroundCenterBehavior : Behavior<InteractiveFrameworkElement>
    {
        private FrameworkElement m_element;
        private TouchContact m_touchContact;
        /// <summary>
        /// This stays null until the held contact has moved once, so the first move after a claim
        /// only records a position.
        /// </summary>
        private Point? m_previousPosition;

        protected override void OnAttached()
        {
            base.OnAttached();

            m_element = AssociatedObject.FrameworkElement;

            TouchInputManager.AddTouchContactMoveHandler(m_element, FrameworkElement_TouchContactMove);
            TouchInputManager.AddTouchContactCaptureLostHandler(m_element, FrameworkElement_TouchContactCaptureLost);
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            TouchInputManager.RemoveTouchContactMoveHandler(m_element, FrameworkElement_TouchContactMove);
            TouchInputManager.RemoveTouchContactCaptureLostHandler(m_element, FrameworkElement_TouchContactCaptureLost);
        }

        private void FrameworkElement_TouchContactMove(object sender, TouchContactEventArgs e)
        {
            if (null == m_touchContact)
            {
                if (null == e.TouchContact.CapturedElement)
                {
                    e.TouchContact.Capture(m_element);
                }
                if (e.TouchContact.CapturedElement != m_element)
                {
                    return;
                }
                m_touchContact = e.TouchContact;
                m_previousPosition = null;
            }

            // While one contact is held, the moves of any other contact are ignored.
            if (m_touchContact.ID != e.TouchContact.ID)
            {
                return;
            }

            UIElement parent = m_element.Parent as UIElement;
            if (null == parent)
            {
                return;
            }

            Point current = e.TouchContact.GetPosition(parent);
            // The centre is recomputed on each move from the element's current size and placement.
            Point center = m_element.TranslatePoint(new Point(m_element.ActualWidth / 2, m_element.ActualHeight / 2), parent);

            if (m_previousPosition.HasValue)
            {
                Vector before = m_previousPosition.Value - center;
                Vector after = current - center;
                // A position exactly on the centre has no direction, so that step is skipped. For
                // example, before (10, 0) and after (0, 10) adds 90 degrees.
                if (before.Length > 0 && after.Length > 0)
                {
                    AssociatedObject.RotateTransform.Angle += Vector.AngleBetween(before, after);
                    AssociatedObject.NotifyRotateTransformUpdated();
                }
            }

            m_previousPosition = current;
        }

        private void FrameworkElement_TouchContactCaptureLost(object sender, TouchContactEventArgs e)
        {
            // Only the loss of the held contact clears the claim; losing another contact changes
            // nothing.
            if (null != m_touchContact && e.TouchContact.ID == m_touchContact.ID)
            {
                m_touchContact = null;
                m_previousPosition = null;
            }
        }
    }
}
