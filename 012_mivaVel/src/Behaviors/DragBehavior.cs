/*
 * Drags an interactive element by adding each touch move's change in position to the element's
 * TranslateTransform. OnAttached takes the element, its transform and its CapturedTouchContacts
 * dictionary from the associated object, then subscribes to touch move and capture-lost events;
 * OnDetaching unsubscribes. The first move from an unclaimed contact captures, records and claims
 * that contact, and only later moves from that same contact shift the transform. Losing capture
 * clears the claimed contact and the stored positions, so the next drag starts with no jump.
 */
namespace mivaVel.Behaviors
{
    using System.Collections.Generic;

    using System.Windows;
    using System.Windows.Media;
    using System.Windows.Interactivity;

    using Controls;

    /// <summary>
    /// Enables an interactive framework element to be dragged when the touch contacts are to the framework element
    /// through a touch contact move event.  
    /// When a TouchContactMove event fires on this framework element, it will move by the change in the 
    /// touch contact's position since the previous move.
    /// </summary>
    public class DragBehavior : Behavior<InteractiveFrameworkElement>
    {
        //Private variables for internal processing
        private Input.TouchContact m_touchContact;
        private UIElement m_previousParent;
        private FrameworkElement m_element;
        /// <summary>
        /// Taken from the associated object's CapturedTouchContacts; its count decides whether
        /// moves translate the element.
        /// </summary>
        private Dictionary<int, Input.TouchContact> m_capturedTouchContacts;
        private TranslateTransform m_dragTransform;

        protected override void OnAttached()
        {
            base.OnAttached();

            m_element = this.AssociatedObject.FrameworkElement;

            m_dragTransform = this.AssociatedObject.TranslateTransform;
            
            m_capturedTouchContacts = this.AssociatedObject.CapturedTouchContacts;

            mivaVel.Input.TouchInputManager.AddTouchContactMoveHandler(m_element, FrameworkElement_TouchContactMove);
            mivaVel.Input.TouchInputManager.AddTouchContactCaptureLostHandler(m_element, FrameworkElement_TouchContactCaptureLost);
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();

            mivaVel.Input.TouchInputManager.RemoveTouchContactMoveHandler(m_element, FrameworkElement_TouchContactMove);
            mivaVel.Input.TouchInputManager.RemoveTouchContactCaptureLostHandler(m_element, FrameworkElement_TouchContactCaptureLost);

        }

        /// <summary>
        /// Previous touch position in the parent's coordinates; while either value is null, the
        /// next move only records a position and moves nothing.
        /// </summary>
        private double? m_dPreviousPositionX = null;
        private double? m_dPreviousPositionY = null;

        private void FrameworkElement_TouchContactMove(object sender, Input.TouchContactEventArgs e)
        {
            
            // The claiming event moves nothing; it just captures the contact, adds it to the
            // dictionary if absent and resets the stored position and parent.
            if (null == m_touchContact)
            {
                if (e.TouchContact.CapturedElement != m_element)
                {
                    e.TouchContact.Release();
                    e.TouchContact.Capture(m_element);
                }

                if (!m_capturedTouchContacts.ContainsKey(e.TouchContact.ID))
                {
                    m_capturedTouchContacts.Add(e.TouchContact.ID, e.TouchContact);
                }

                m_touchContact = e.TouchContact;

                m_dPreviousPositionX = null;
                m_dPreviousPositionY = null;

                m_previousParent = null;
            }
            
            else if (1 == m_capturedTouchContacts.Count && e.TouchContact == m_touchContact)
            {
                // Only reached when exactly one contact is captured and it is the claimed one, so
                // a second touch pauses dragging until a capture is lost.
                UIElement parent = m_element.Parent as UIElement;

                // After a reparent, one event is skipped and the previous position cleared,
                // because positions in the old and new parent are not comparable.
                if (null != m_previousParent && parent != m_previousParent)
                {
                    m_previousParent = parent;
                    m_dPreviousPositionX = null;
                    m_dPreviousPositionY = null;
                    parent = null;
                }
                else
                {
                    m_previousParent = parent;
                }

                // Also returns when the element has no UIElement parent, leaving the stored
                // positions unchanged.
                if (null == parent)
                {
                    return;
                }

                // Example: a previous position of (10, 20) and a current one of (15, 18) add 5 to
                // X and -2 to Y.
                Point currentTouchPosition = e.TouchContact.GetPosition(parent);
                if (m_dPreviousPositionX != null && m_dPreviousPositionY != null)
                {
                    m_dragTransform.X += ( currentTouchPosition.X - (double) m_dPreviousPositionX );
                    m_dragTransform.Y += ( currentTouchPosition.Y - (double) m_dPreviousPositionY );
                    this.AssociatedObject.NotifyTranslateTransformUpdated();
                }
                // Stored on every accepted move, including the first, so each later delta is
                // measured from the last event rather than from the drag's start.
                m_dPreviousPositionX = currentTouchPosition.X;
                m_dPreviousPositionY = currentTouchPosition.Y;
            }
        }

        /// <summary>
        /// Any contact losing capture clears the stored positions, even an unclaimed one, so the
        /// claimed contact's next move records a position without moving.
        /// </summary>
        private void FrameworkElement_TouchContactCaptureLost(object sender, Input.TouchContactEventArgs e)
        {
            if (m_capturedTouchContacts.ContainsKey(e.TouchContact.ID))
            {
                m_capturedTouchContacts.Remove(e.TouchContact.ID);
            }

            if (e.TouchContact == m_touchContact) 
            {
                m_touchContact = null;
            }

            m_dPreviousPositionX = null;
            m_dPreviousPositionY = null;
            
            m_previousParent = null;
        }
    }
}//end namespace
