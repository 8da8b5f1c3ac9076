/*
 * Keeps an interactive element from being left outside a bounding area by animating its
 * translation back inside once a manipulation ends. OnAttached hooks two triggers, the element's
 * transform-animated event and touch-contact-up. Both lead to EnforceBounds, but only when no
 * animation is running. EnforceBounds picks the bounds, finds the element's center in parent
 * coordinates and lets Display correct the translation. It starts a 200 ms eased animation only if
 * the correction changed anything.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Interactivity;
using mivaVel.Extensions;
using mivaVel.Input;
using mivaVel.Table.Utilities;

namespace mivaVel.Behaviors
{
    public class StayInboundsBehavior : Behavior<InteractiveFrameworkElement>
    {
        const double AccelerationRatio = 0.1;
        const double DecelerationRatio = 0.9;
        const double AnimationDuration = 200; //ms

        /// <summary>
        /// Defaults to true, so the screen rectangle replaces the parent's rect unless
        /// SetBoundToScreenNotParent(false) is called.
        /// </summary>
        private bool m_boundToScreenNotParent = true;
        private FrameworkElement m_element;

        private Dictionary<int, TouchContact> m_capturedTouchContacts;

        public void SetBoundToScreenNotParent(bool val)
        {
            this.m_boundToScreenNotParent = val;
        }

        protected override void OnAttached()
        {
            base.OnAttached();
            m_element = AssociatedObject.FrameworkElement;
            // The touch-up handler reads this dictionary to tell whether other contacts still hold
            // the element.
            m_capturedTouchContacts = AssociatedObject.CapturedTouchContacts;
            AssociatedObject.InteractiveTransformAnimated += this.InteractiveFrameworkElement_InteractiveTransformAnimated;
            TouchInputManager.AddTouchContactUpHandler(m_element, FrameworkElement_TouchContactUp);
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.InteractiveTransformAnimated -= this.InteractiveFrameworkElement_InteractiveTransformAnimated;
            // Removal uses the element cached at attach time, the same one the handler was added
            // to.
            TouchInputManager.RemoveTouchContactUpHandler(m_element, FrameworkElement_TouchContactUp);
        }

        private void InteractiveFrameworkElement_InteractiveTransformAnimated(object sender, EventArgs e)
        {
            // Checks only when the element reports it is not animating, so EnforceBounds does not
            // start a correction on top of a running animation.
            if (!AssociatedObject.IsAnimating)
            {
                EnforceBounds();
            }
        }

        private void FrameworkElement_TouchContactUp(object sender, TouchContactEventArgs e)
        {
            // With more than one contact still captured nothing is checked; a later contact-up
            // with one or none captured does the check.
            if (m_capturedTouchContacts.Count > 1)
            {
                return;
            }
            if (!AssociatedObject.IsAnimating)
            {
                EnforceBounds();
            }
        }

        private void EnforceBounds()
        {
            FrameworkElement parent = m_element.Parent as FrameworkElement;
            // An element without a FrameworkElement parent has no parent coordinates to test in,
            // so it is left where it is.
            if (parent == null)
            {
                return;
            }

            Rect bounds = parent.GetBoundingRect();
            // The parent's rect is the fallback; the screen rect in background coordinates
            // overrides it while the flag is true.
            if (m_boundToScreenNotParent == true)
            {
                bounds = Display.GetScreenRectInBackgroundCoords();
            }

            Point center = new Point(m_element.ActualWidth / 2, m_element.ActualHeight / 2);
            // Only the element's center point is tested, mapped from its own coordinates into the
            // parent's.
            center = m_element.TranslatePoint(center, parent);

            double newX = AssociatedObject.TranslateTransform.X;
            double newY = AssociatedObject.TranslateTransform.Y;
            // Display adjusts newX and newY in place from the center and the bounds; the
            // comparison below detects whether it changed them.
            Display.FixTranslateForClipRect(ref newX, ref newY, center, bounds);
            if (newX != AssociatedObject.TranslateTransform.X || newY != AssociatedObject.TranslateTransform.Y)
            {
                // Eases over 200 ms, accelerating for the first 10% and decelerating for the last
                // 90%. An unchanged translation starts no animation, so repeated calls stop once
                // the element is inside.
                AssociatedObject.AnimateTranslate(newX, newY, AccelerationRatio, DecelerationRatio, TimeSpan.FromMilliseconds(AnimationDuration));
            }
        }
    }
}
