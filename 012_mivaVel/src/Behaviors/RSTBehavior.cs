using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Interactivity;
using mivaVel.Input;

namespace mivaVel.Behaviors
{
    /// <summary>
    /// Two-finger rotate, scale and translate: the first two contacts held on the element turn it
    /// by the change of angle between them, scale it by the change of their distance (within the
    /// element's MinScale and MaxScale) and move it with their midpoint. One finger is left to
    /// the RNT and drag behaviours.
    /// </summary>
    public class RSTBehavior : Behavior<InteractiveFrameworkElement>
    {
        private const double SnapBackDeceleration = 0.9;
        private const double SnapBackDuration = 300; //ms

        private bool m_bIsRotateEnabled = true;
        private bool m_bIsScaleEnabled = true;
        private bool m_bIsTranslateEnabled = true;
        private bool m_bIsZoomSnapBackEnabled = false;
        private Point m_originalScale = new Point(1.0, 1.0);

        private FrameworkElement m_element;
        private Dictionary<int, TouchContact> m_capturedTouchContacts;
        private Dictionary<int, Point> m_lastPositions = new Dictionary<int, Point>();

        public bool IsRotateEnabled
        {
            get { return m_bIsRotateEnabled; }
            set { m_bIsRotateEnabled = value; }
        }

        public bool IsScaleEnabled
        {
            get { return m_bIsScaleEnabled; }
            set { m_bIsScaleEnabled = value; }
        }

        public bool IsTranslateEnabled
        {
            get { return m_bIsTranslateEnabled; }
            set { m_bIsTranslateEnabled = value; }
        }

        /// <summary>
        /// When set, an element left smaller than its original scale grows back to it once the
        /// last finger lifts.
        /// </summary>
        public bool IsZoomSnapBackEnabled
        {
            get { return m_bIsZoomSnapBackEnabled; }
            set { m_bIsZoomSnapBackEnabled = value; }
        }

        /// <summary>
        /// The scale the element was given for display, which the zoom snap-back returns to.
        /// </summary>
        public void SetOriginalScaleTransform(double scaleX, double scaleY)
        {
            m_originalScale.X = scaleX;
            m_originalScale.Y = scaleY;
        }

        protected override void OnAttached()
        {
            base.OnAttached();

            m_element = AssociatedObject.FrameworkElement;
            m_capturedTouchContacts = AssociatedObject.CapturedTouchContacts;

            TouchInputManager.AddTouchContactDownHandler(m_element, FrameworkElement_TouchContactDown);
            TouchInputManager.AddTouchContactMoveHandler(m_element, FrameworkElement_TouchContactMove);
            TouchInputManager.AddTouchContactCaptureLostHandler(m_element, FrameworkElement_TouchContactCaptureLost);
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            TouchInputManager.RemoveTouchContactDownHandler(m_element, FrameworkElement_TouchContactDown);
            TouchInputManager.RemoveTouchContactMoveHandler(m_element, FrameworkElement_TouchContactMove);
            TouchInputManager.RemoveTouchContactCaptureLostHandler(m_element, FrameworkElement_TouchContactCaptureLost);
            m_lastPositions.Clear();
        }

        private void FrameworkElement_TouchContactDown(object sender, TouchContactEventArgs e)
        {
            Capture(e.TouchContact);
        }

        /// <summary>
        /// Captures the contact for the element (unless another element holds it) so the gesture
        /// continues outside the element's bounds.
        /// </summary>
        private bool Capture(TouchContact contact)
        {
            if (null == contact.CapturedElement)
            {
                contact.Capture(m_element);
            }

            if (contact.CapturedElement != m_element)
            {
                return false;
            }

            if (!m_capturedTouchContacts.ContainsKey(contact.ID))
            {
                m_capturedTouchContacts.Add(contact.ID, contact);
            }
            return true;
        }

        private void FrameworkElement_TouchContactMove(object sender, TouchContactEventArgs e)
        {
            if (!Capture(e.TouchContact))
            {
                return;
            }

            UIElement parent = m_element.Parent as UIElement;
            if (null == parent)
            {
                return;
            }

            Point current = e.TouchContact.GetPosition(parent);
            List<int> pair = m_capturedTouchContacts.Keys.Take(2).ToList();

            // Only the first two contacts steer; any other just keeps its last position.
            if (pair.Count == 2 && pair.Contains(e.TouchContact.ID))
            {
                int otherID = pair[0] == e.TouchContact.ID ? pair[1] : pair[0];
                Point previous;
                Point other;
                if (m_lastPositions.TryGetValue(e.TouchContact.ID, out previous) && m_lastPositions.TryGetValue(otherID, out other))
                {
                    Manipulate(previous, current, other);
                }
            }

            m_lastPositions[e.TouchContact.ID] = current;
        }

        /// <summary>
        /// One finger moved from previous to current while the other stayed at other.
        /// </summary>
        private void Manipulate(Point previous, Point current, Point other)
        {
            Vector before = previous - other;
            Vector after = current - other;

            if (m_bIsRotateEnabled)
            {
                AssociatedObject.RotateTransform.Angle += Vector.AngleBetween(before, after);
                AssociatedObject.NotifyRotateTransformUpdated();
            }

            if (m_bIsScaleEnabled && before.Length > 0)
            {
                double ratio = after.Length / before.Length;
                double scaleX = Clamp(AssociatedObject.ScaleTransform.ScaleX * ratio);
                double scaleY = Clamp(AssociatedObject.ScaleTransform.ScaleY * ratio);
                AssociatedObject.ScaleTransform.ScaleX = scaleX;
                AssociatedObject.ScaleTransform.ScaleY = scaleY;
                AssociatedObject.NotifyScaleTransformUpdated();
            }

            if (m_bIsTranslateEnabled)
            {
                // The midpoint of the two fingers moves by half the moving finger's step.
                Vector step = (current - previous) / 2;
                AssociatedObject.TranslateTransform.X += step.X;
                AssociatedObject.TranslateTransform.Y += step.Y;
                AssociatedObject.NotifyTranslateTransformUpdated();
            }
        }

        private double Clamp(double scale)
        {
            return Math.Max(AssociatedObject.MinScale, Math.Min(AssociatedObject.MaxScale, scale));
        }

        private void FrameworkElement_TouchContactCaptureLost(object sender, TouchContactEventArgs e)
        {
            m_capturedTouchContacts.Remove(e.TouchContact.ID);
            m_lastPositions.Remove(e.TouchContact.ID);

            if (m_bIsZoomSnapBackEnabled && m_capturedTouchContacts.Count == 0 &&
                (AssociatedObject.ScaleTransform.ScaleX < m_originalScale.X || AssociatedObject.ScaleTransform.ScaleY < m_originalScale.Y))
            {
                AssociatedObject.AnimateScale(m_originalScale.X, m_originalScale.Y, 0, SnapBackDeceleration, TimeSpan.FromMilliseconds(SnapBackDuration));
            }
        }
    }
}
