/*
 * Lets one finger rotate and drag an InteractiveFrameworkElement. On attach it borrows the
 * element's rotate, scale and translate transforms and its dictionary of captured contacts, then
 * listens for touch move and capture-lost events. The first move captures the element and starts
 * tracking one contact. Later moves from that contact, while it is the only captured one, compare
 * the previous and current finger positions in the parent's coordinates: a finger far from the
 * centre turns the element about its centre, and one near the centre drags it. Losing capture
 * forgets the contact and its last position, so the next move starts over.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Interactivity;
using mivaVel.Input;
using System.Windows;
using System.Windows.Media;
using mivaVel.Controls;

namespace mivaVel.Behaviors
{
    public class RNTBehavior : Behavior<InteractiveFrameworkElement>
    {
        /// <summary>
        /// The one contact this behavior follows; null while no finger is tracked, and set by the
        /// first move that captures the element.
        /// </summary>
        private TouchContact m_touchContact = null;
        private bool m_bIsRotateEnabled = true;
        private bool m_bIsTranslateEnabled = true;
        /// <summary>
        /// Last finger position in the parent's coordinates; null until a move has been recorded,
        /// and no transform changes until both hold values.
        /// </summary>
        private double? m_dPreviousPositionX = null;
        private double? m_dPreviousPositionY = null;
        /// <summary>
        /// Parent in which the previous position was measured, used to notice the element being
        /// moved to another parent in the middle of a gesture.
        /// </summary>
        private UIElement m_previousParent = null;

        public bool IsRotateEnabled
        {
            get
            {
                return m_bIsRotateEnabled;
            }
            set 
            {
                m_bIsRotateEnabled = value;
            }
        }

        public bool IsTranslateEnabled
        {
            get
            {
                return m_bIsTranslateEnabled;
            }
            set
            {
                m_bIsTranslateEnabled = value;
            }
        }

        #region Attach/Detach
        private FrameworkElement m_element;
        /// <summary>
        /// Owned by the associated object rather than this behavior, so entries added or removed
        /// here are visible to anything else using that dictionary; its count decides whether the
        /// one-finger gesture is still running.
        /// </summary>
        private Dictionary<int, TouchContact> m_capturedTouchContacts;
        private RotateTransform m_rotateTransform;
        private ScaleTransform m_scaleTransform;
        private TranslateTransform m_translateTransform;

        protected override void OnAttached()
        {
            base.OnAttached();

            // Cached once; OnDetaching needs m_element to remove the same handlers that are added
            // below.
            m_element = AssociatedObject.FrameworkElement;
            m_rotateTransform = AssociatedObject.RotateTransform;
            m_scaleTransform = AssociatedObject.ScaleTransform;
            m_translateTransform = AssociatedObject.TranslateTransform;
            m_capturedTouchContacts = AssociatedObject.CapturedTouchContacts;

            TouchInputManager.AddTouchContactMoveHandler(m_element, FrameworkElement_TouchContactMove);
            TouchInputManager.AddTouchContactCaptureLostHandler(m_element, FrameworkElement_TouchContactCaptureLost);
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            TouchInputManager.RemoveTouchContactMoveHandler(m_element, FrameworkElement_TouchContactMove);
            TouchInputManager.RemoveTouchContactCaptureLostHandler(m_element, FrameworkElement_TouchContactCaptureLost);
        }
        #endregion

        private void FrameworkElement_TouchContactMove(object sender, TouchContactEventArgs e)
        {
            // First move of a gesture: take or check capture and start tracking, with no transform
            // change on this call.
            if (null == m_touchContact)
            {
                //capture the element so the drag can continue even if the finger moves out of the element's bounds
                if (null == e.TouchContact.CapturedElement)
                {
                    e.TouchContact.Capture(m_element as UIElement);
                }

                //make sure this only applies to the element we attached to, no sense in propogating
                if (e.TouchContact.CapturedElement != m_element)
                {
                    return;
                }

                // A contact that is already recorded is not added a second time.
                if (false == m_capturedTouchContacts.ContainsKey(e.TouchContact.ID))
                {
                    m_capturedTouchContacts.Add(e.TouchContact.ID, e.TouchContact);
                }

                m_touchContact = e.TouchContact;
                m_dPreviousPositionX = null;
                m_dPreviousPositionY = null;

                m_previousParent = null;
            }
            else
            {
                // With two or more fingers captured, the one-finger gesture pauses, and it resumes
                // once the count is back to one.
                if (1 != m_capturedTouchContacts.Count)
                {
                    return;
                }

                if (m_touchContact.ID != e.TouchContact.ID)
                {
                    return;
                }

                UIElement uiParent = m_element.Parent as UIElement;

                // After a reparent, one event is skipped and the previous position cleared,
                // because positions in the old and new parent are not comparable.
                if (null != m_previousParent)
                {
                    if (uiParent != m_previousParent)
                    {
                        m_previousParent = uiParent;
                        m_dPreviousPositionX = null;
                        m_dPreviousPositionY = null;
                        uiParent = null;
                    }
                }
                else
                {
                    m_previousParent = uiParent;
                }

                // Also stops when the element's parent is not a UIElement, because GetPosition
                // needs one.
                if (null == uiParent)
                {
                    return;
                }

                Point currentPoint = e.TouchContact.GetPosition(uiParent);

                // Needs a previous point, so the second move after capture only records a position
                // and the third is the first to move the element.
                if (m_dPreviousPositionX.HasValue && m_dPreviousPositionY.HasValue)
                {
                    Point center = new Point();
                    center.X = m_element.ActualWidth / 2;
                    center.Y = m_element.ActualHeight / 2;
                    center = m_element.TranslatePoint(center, uiParent);

                    // Both vectors run from the element's centre; after dividing by their lengths,
                    // dot is the cosine of the turn and the sign of cross gives its direction.
                    // Example: from (60,0) to (0,60) gives dot 0, so 90 degrees, and cross 1, so
                    // the angle grows by 90, clockwise on screen because y points down.
                    double fromVectorX = m_dPreviousPositionX.Value - center.X;
                    double fromVectorY = m_dPreviousPositionY.Value - center.Y;
                    double toVectorX = currentPoint.X - center.X;
                    double toVectorY = currentPoint.Y - center.Y;

                    double fromLength = Math.Sqrt(fromVectorX * fromVectorX + fromVectorY * fromVectorY);
                    double toLength = Math.Sqrt(toVectorX * toVectorX + toVectorY * toVectorY);

                    fromVectorX /= fromLength;
                    fromVectorY /= fromLength;

                    toVectorX /= toLength;
                    toVectorY /= toLength;

                    double cross = fromVectorX * toVectorY - toVectorX * fromVectorY;
                    double dot = fromVectorX * toVectorX + fromVectorY * toVectorY;

                    double AngleChange = Math.Acos(dot) * 180 / Math.PI;

                    // Rotation zone is beyond 45% of the smaller scaled side. For a 200x100
                    // element at scale 1 that is min(90, 45) = 45, so a finger 60 units from the
                    // centre rotates and one 30 units away only drags.
                    double minDim = Math.Min(m_element.ActualWidth * m_scaleTransform.ScaleX * 0.45, m_element.ActualHeight * m_scaleTransform.ScaleY * 0.45);

                    if (m_bIsRotateEnabled && toLength > minDim)
                    {
                        // A turn of zero, or NaN from Acos, fails this test, and then neither
                        // rotation nor the radial move happens for this event.
                        if (AngleChange > 0 && AngleChange <= 180)
                        {
                            if (cross > 0)
                            {
                                m_rotateTransform.Angle += AngleChange;
                            }
                            else
                            {
                                m_rotateTransform.Angle -= AngleChange;
                            }

                            AssociatedObject.NotifyRotateTransformUpdated();

                            if (m_bIsTranslateEnabled)
                            {
                                // While rotating, the element also follows the finger along the
                                // radius: moving 10 units away from the centre shifts it 10 units
                                // along the current centre-to-finger direction.
                                double deltaLength = toLength - fromLength;
                                m_translateTransform.X += toVectorX * deltaLength;
                                m_translateTransform.Y += toVectorY * deltaLength;

                                AssociatedObject.NotifyTranslateTransformUpdated();
                            }

                        }
                    }
                    else if (m_bIsTranslateEnabled)
                    {
                        // Plain drag by the finger's change in parent coordinates.
                        m_translateTransform.X += (currentPoint.X - m_dPreviousPositionX.Value);
                        m_translateTransform.Y += (currentPoint.Y - m_dPreviousPositionY.Value);

                        AssociatedObject.NotifyTranslateTransformUpdated();
                    }

                }

                // Stored even when no transform changed, so the next move measures from here.
                m_dPreviousPositionX = currentPoint.X;
                m_dPreviousPositionY = currentPoint.Y;
            }
        }

        private void FrameworkElement_TouchContactCaptureLost(object sender, TouchContactEventArgs e)
        {
            // Removes the contact whether or not it is the tracked one, keeping the shared count
            // right for the one-finger test.
            if (m_capturedTouchContacts.ContainsKey(e.TouchContact.ID))
            {
                m_capturedTouchContacts.Remove(e.TouchContact.ID);
            }

            if (null != m_touchContact)
            {
                if (e.TouchContact.ID == m_touchContact.ID)
                {
                    m_touchContact = null;
                }
            }

            // Cleared on any capture loss, so a tracked contact that keeps going must record a
            // fresh point before it moves the element again.
            m_dPreviousPositionX = null;
            m_dPreviousPositionY = null;

            m_previousParent = null;
        }
    }
}
