using System.Collections.Generic;
using System.Windows;
using System.Windows.Interactivity;
using mivaVel.Input;
using System.Windows.Media.Media3D;
using System.Linq;

namespace mivaVel
{
    /// <summary>
    /// An InteractiveUIElement is a wrapper for a UIElement and provides additional behavior.
    /// Properties like TouchDown, TouchMove and TouchUp are added to the wrapped UIElement
    /// as well as support for transformations and for the Attach and Detach methods
    /// 
    /// @date 01/22/2012
    /// </summary>
    public class InteractiveUIElement : TransformableObject
    {
        private double m_dMinScale;
        private TouchContactEventHandler m_touchDown;
        private TouchContactEventHandler m_touchMove;
        private TouchContactEventHandler m_touchUp;
        
        public event TouchContactEventHandler TouchDown
        {
            add
            {
                m_touchDown += value;
            }
            remove
            {
                m_touchDown -= value;
            }
        }

        public event TouchContactEventHandler TouchMove
        {
            add
            {
                m_touchMove += value;
            }
            remove
            {
                m_touchMove -= value;
            }
        }

        public event TouchContactEventHandler TouchUp
        {
            add
            {
                m_touchUp += value;
            }
            remove
            {
                m_touchUp -= value;
            }
        }

        /// <summary>
        /// Touch contacts currently captured by this element, keyed by contact ID. Entries are only
        /// removed here, when capture is lost; an element counts as at rest only when this is
        /// empty.
        /// </summary>
        private Dictionary<int, TouchContact> m_capturedTouchContacts = new Dictionary<int, TouchContact>();

        /// <summary>
        /// Defaults to no upper limit; MinScale has no initializer and so starts at 0.
        /// </summary>
        private double m_dMaxScale = double.MaxValue;

        /// <summary>
        /// Initializes a new instance of the <see cref="InteractiveUIElement"/> class for an UIElement
        /// </summary>
        /// <param name="element">The <see cref="UIElement"/> that this <see cref="InteractiveUIElement"/> should track.</param>
        public InteractiveUIElement(UIElement element)
            : base(element)
        {
            // Handlers are registered on the wrapped UIElement, so its touch input is re-raised
            // with this wrapper as the sender.
            TouchInputManager.AddTouchContactDownHandler(UIElement, UIElement_TouchContactDown);
            TouchInputManager.AddTouchContactMoveHandler(UIElement, UIElement_TouchContactMove);
            TouchInputManager.AddTouchContactUpHandler(UIElement, UIElement_TouchContactUp);
            TouchInputManager.AddTouchContactCaptureLostHandler(UIElement, UIElement_TouchContactCaptureLost);
        }

        /// <summary>
        /// Attaches behavior to the InteractiveUIElement.
        /// </summary>
        /// <param name="behavior">The behavior to attach to the InteractiveUIElement.</param>
        public void Attach(Behavior<InteractiveUIElement> behavior)
        {
            behavior.Attach(this);
        }

        /// <summary>
        /// Detaches behavior from the InteractiveUIElement.
        /// </summary>
        /// <param name="behavior">The behavior to detach from the InteractiveUIElement.</param>
        public void Detach(Behavior<InteractiveUIElement> behavior)
        {
            
            behavior.Detach();
        }

        /// <summary>
        /// Gets a dictionary of the captured touch contacts associated with this InteractiveUIElement.
        /// </summary>
        /// <value>A <see cref="Dictionary"/> of the captured touch contacts associated with this
        /// <see cref="InteractiveUIElement"/></value>
        public Dictionary<int, TouchContact> CapturedTouchContacts { get { return m_capturedTouchContacts; } }
        public double MinScale
        {
            get { return m_dMinScale; }
            set
            {
                m_dMinScale = value;                
            }
        }

        public double MaxScale
        {
            get { return m_dMaxScale; }
            set 
            {
                m_dMaxScale = value;
            }
        }

        #region touch events
        /// <summary>
        /// Re-raises the contact with this wrapper as sender rather than the raw UIElement. The
        /// same pattern is used for move and up.
        /// </summary>
        void UIElement_TouchContactDown(object sender, TouchContactEventArgs e)
        {
            if (this.m_touchDown != null)
            {
                m_touchDown(this, e);
            }
        }

        void UIElement_TouchContactMove(object sender, TouchContactEventArgs e)
        {
            if (this.m_touchMove != null)
            {
                m_touchMove(this, e);
            }
        }

        void UIElement_TouchContactUp(object sender, TouchContactEventArgs e)
        {
            if (this.m_touchUp != null)
            {
                m_touchUp(this, e);
            }

            // Lifting a finger counts as coming to rest only when no other contact is still
            // captured and no animation is running. With two fingers down, the first lift does not
            // trigger it.
            if (m_capturedTouchContacts.Count == 0 && !IsAnimating)
            {
                OnRestPositionReached();
            }
        }

        /// <summary>
        /// Removal is by contact ID, so a capture-lost event for an unknown contact only leaves the
        /// dictionary as it was. The rest check still runs.
        /// </summary>
        void UIElement_TouchContactCaptureLost(object sender, TouchContactEventArgs e)
        {
            if (m_capturedTouchContacts.ContainsKey(e.TouchContact.ID))
            {
                m_capturedTouchContacts.Remove(e.TouchContact.ID);
            }
            if (m_capturedTouchContacts.Count == 0 && !IsAnimating)
            {
                OnRestPositionReached();
            }
        }

        public void ReleaseTouchCaptures()
        {
            // Copied to an array first. Releasing a contact can raise capture-lost, which removes
            // it from the dictionary, and that would break a live enumeration.
            KeyValuePair<int, TouchContact>[] contactCapturePairs = m_capturedTouchContacts.ToArray();
            foreach (KeyValuePair<int, TouchContact> contactCapturePair in contactCapturePairs)
            {
                contactCapturePair.Value.Release();
            }
        }
        #endregion
    }
}
