/*
 * Puts a WPF UserControl in front of an InteractiveFrameworkElement built for this control, and
 * hands it touch tracking, transforms, z-order, behaviors and animations. The constructor
 * subscribes to each event of that element, and each handler raises the matching event of this
 * control with the control itself as sender, so listeners never see the inner element. Nearly
 * every public member forwards to that same element, so the control and the element share one set
 * of transforms, scale limits and captured contacts. Audio is handled by one AudioBehavior, which
 * is attached or detached whenever AudioMode is set.
 */
using mivaVel.Behaviors;
using mivaVel.Input;
using mivaVel.Overlay;
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Interactivity;
using System.Windows.Media;

namespace mivaVel.Controls
{
    public class InteractiveControl : UserControl, IInteractiveFrameworkElement, IInteractiveUIElement
    {
        /// <summary>
        /// The setter stores the mode on the behavior before calling Attach or Detach, so the
        /// behavior already holds its mode when it is attached. None detaches it and any other
        /// value attaches it.
        /// </summary>
        public AudioMode AudioMode
        {
            get
            {
                return m_AudioBehavior.AudioMode;
            }
            set
            {
                m_AudioBehavior.AudioMode = value;
                if (value == AudioMode.None)
                {
                    Detach(m_AudioBehavior);
                }
                else
                {
                    Attach(m_AudioBehavior);
                }
            }
        }

        /// <summary>
        /// This only stores the content on the behavior. Unlike AudioMode, it neither attaches nor
        /// detaches anything.
        /// </summary>
        public string AudioContent
        {
            get
            {
                return m_AudioBehavior.AudioContent;
            }
            set
            {
                m_AudioBehavior.AudioContent = value;
            }
        }

        /// <summary>
        /// This element is created once in the constructor with this control as its target, and no
        /// other code assigns it.
        /// </summary>
        private InteractiveFrameworkElement m_element;
        /// <summary>
        /// The behavior is created in the constructor but is attached to the element only once
        /// AudioMode is set to a value other than None.
        /// </summary>
        private AudioBehavior m_AudioBehavior;

        #region Constructors

        public InteractiveControl()
        {
            // The subscriptions must follow the element's creation. Only the events subscribed
            // here are re-raised by this control.
            m_element = new InteractiveFrameworkElement(this);
            m_element.TouchDown += InteractiveFrameworkElement_TouchDown;
            m_element.TouchMove += InteractiveFrameworkElement_TouchMove;
            m_element.TouchUp += InteractiveFrameworkElement_TouchUp;
            m_element.RestPositionReached += InteractiveFrameworkElement_RestPositionReached;
            m_element.RotateTransformUpdated += InteractiveFrameworkElement_RotateTransformUpdated;
            m_element.ScaleTransformUpdated += InteractiveFrameworkElement_ScaleTransformUpdated;
            m_element.TranslateTransformUpdated += InteractiveFrameworkElement_TranslateTransformUpdated;
            m_element.InteractiveTransformAnimated += InteractiveFrameworkElement_InteractiveTransformAnimated;

            m_AudioBehavior = new AudioBehavior();
        }

        /// <summary>
        /// Releases the touch captures that this element has.
        /// </summary>
        public void ReleaseTouchCapture()
        {
            // Forwards to the element, which owns the contacts that CapturedTouchContacts exposes.
            m_element.ReleaseTouchCaptures();
        }

        #endregion

        #region Touch Event Handlers

        /// <summary>
        /// Re-raises the event with this control as sender and the original arguments unchanged.
        /// With no subscribers the event is dropped. Every handler below follows the same pattern.
        /// </summary>
        private void InteractiveFrameworkElement_TouchDown(object sender, TouchContactEventArgs e)
        {
            if (TouchDown != null)
            {
                TouchDown(this, e);
            }
        }

        private void InteractiveFrameworkElement_TouchMove(object sender, TouchContactEventArgs e)
        {
            if (TouchMove != null)
            {
                TouchMove(this, e);
            }
        }

        private void InteractiveFrameworkElement_TouchUp(object sender, TouchContactEventArgs e)
        {
            if (TouchUp != null)
            {
                TouchUp(this, e);
            }
        }

        #endregion

        #region Interactive Event Handlers

        /// <summary>
        /// The rest and transform notifications of the element are forwarded in the same way as the
        /// touch events.
        /// </summary>
        private void InteractiveFrameworkElement_RestPositionReached(object sender, EventArgs e)
        {
            if (RestPositionReached != null)
            {
                RestPositionReached(this, e);
            }
        }

        private void InteractiveFrameworkElement_RotateTransformUpdated(object sender,
            EventArgs e)
        {
            if (RotateTransformUpdated != null)
            {
                RotateTransformUpdated(this, e);
            }
        }

        private void InteractiveFrameworkElement_ScaleTransformUpdated(object sender,
            EventArgs e)
        {
            if (ScaleTransformUpdated != null)
            {
                ScaleTransformUpdated(this, e);
            }
        }

        private void InteractiveFrameworkElement_TranslateTransformUpdated(object sender,
            EventArgs e)
        {
            if (TranslateTransformUpdated != null)
            {
                TranslateTransformUpdated(this, e);
            }
        }

        private void InteractiveFrameworkElement_InteractiveTransformAnimated(object sender,
            EventArgs e)
        {
            if (InteractiveTransformAnimated != null)
            {
                InteractiveTransformAnimated(this, e);
            }
        }

        #endregion

        #region Public Properties and Methods

        /// <summary>
        /// Returns the inner element itself, so callers can use the members this class does not
        /// forward.
        /// </summary>
        public InteractiveFrameworkElement InteractiveFrameworkElement
        {
            get { return m_element; }
        }

        /// <summary>
        /// This overload takes behaviors typed to InteractiveFrameworkElement. The overload in the
        /// wrapper region takes behaviors typed to InteractiveUIElement.
        /// </summary>
        public void Attach(Behavior<InteractiveFrameworkElement> behavior)
        {
            m_element.Attach(behavior);
        }

        public void Detach(Behavior<InteractiveFrameworkElement> behavior)
        {
            m_element.Detach(behavior);
        }

        public void AssignNextZIndex()
        {
            m_element.AssignNextZIndex();
        }

        /// <summary>
        /// Forwards to AssignZIndex on the element. AssignNextZIndex and ResetZIndex go to the
        /// element methods of the same names.
        /// </summary>
        public void SetZIndex(int zIndex)
        {
            m_element.AssignZIndex(zIndex);
        }

        public void ResetZIndex()
        {
            m_element.ResetZIndex();
        }

        #endregion

        #region Touch Events

        /// <summary>
        /// These events are raised only by the forwarding handlers above, in response to the
        /// element's own events.
        /// </summary>
        public event TouchContactEventHandler TouchDown;

        public event TouchContactEventHandler TouchMove;

        public event TouchContactEventHandler TouchUp;

        #endregion

        #region Interactive Events

        public event EventHandler RestPositionReached;

        public event EventHandler RotateTransformUpdated;

        public event EventHandler ScaleTransformUpdated;

        public event EventHandler TranslateTransformUpdated;

        public event EventHandler InteractiveTransformAnimated;

        #endregion

        #region InteractiveUIElement Wrappers

        /// <summary>
        /// Returns the same object as the InteractiveFrameworkElement property, typed as
        /// InteractiveUIElement.
        /// </summary>
        public InteractiveUIElement InteractiveUIElement
        {
            get { return m_element; }
        }

        public TransformGroup InteractiveTransform
        {
            get { return m_element.InteractiveTransform; }
        }

        public RotateTransform RotateTransform
        {
            get { return m_element.RotateTransform; }
        }

        public ScaleTransform ScaleTransform
        {
            get { return m_element.ScaleTransform; }
        }

        /// <summary>
        /// Unlike the rotate and scale transforms, the translate transform can be replaced through
        /// this setter.
        /// </summary>
        public TranslateTransform TranslateTransform
        {
            get { return m_element.TranslateTransform; }
            set { m_element.TranslateTransform = value; }
        }

        public Dictionary<int, TouchContact> CapturedTouchContacts
        {
            get { return m_element.CapturedTouchContacts; }
        }

        public bool IsAnimating
        {
            get { return m_element.IsAnimating; }
        }

        /// <summary>
        /// MinScale and MaxScale are stored only on the element. This control keeps no copy of
        /// them.
        /// </summary>
        public double MinScale
        {
            get { return m_element.MinScale; }
            set { m_element.MinScale = value; }
        }

        public double MaxScale
        {
            get { return m_element.MaxScale; }
            set { m_element.MaxScale = value; }
        }

        /// <summary>
        /// The cast makes the call bind to the InteractiveUIElement overload of Attach, so a
        /// behavior typed to that class is attached as such. Detach below does the same.
        /// </summary>
        public void Attach(Behavior<InteractiveUIElement> behavior)
        {
            ((InteractiveUIElement)m_element).Attach(behavior);
        }

        public void Detach(Behavior<InteractiveUIElement> behavior)
        {
            ((InteractiveUIElement)m_element).Detach(behavior);
        }

        #endregion

        #region Interactive Methods

        /// <summary>
        /// The notify methods forward to the element. Any events it raises in turn reach this
        /// control's subscribers through the handlers above.
        /// </summary>
        public void NotifyRotateTransformUpdated()
        {
            m_element.NotifyRotateTransformUpdated();
        }

        public void NotifyScaleTransformUpdated()
        {
            m_element.NotifyScaleTransformUpdated();
        }

        public void NotifyTranslateTransformUpdated()
        {
            m_element.NotifyTranslateTransformUpdated();
        }

        /// <summary>
        /// Notifies this element that the animation has been complete and its associated
        /// events/behaviors should be executed.
        /// </summary>
        public void NotifyInteractiveTransformAnimated()
        {
            m_element.NotifyInteractiveTransformAnimated();
        }

        #endregion

        #region Animations

        /// <summary>
        /// Each Animate method passes its target values, acceleration, deceleration and duration
        /// unchanged to the element method of the same name.
        /// </summary>
        public void AnimateRotate(double angle, double acceleration, double deceleration, TimeSpan duration)
        {
            m_element.AnimateRotate(angle, acceleration, deceleration, duration);
        }

        public void AnimateScale(double scaleX, double scaleY, double acceleration, double deceleration,
            TimeSpan duration)
        {
            m_element.AnimateScale(scaleX, scaleY, acceleration, deceleration, duration);
        }

        public void AnimateTranslate(double translateX, double translateY, double acceleration,
            double deceleration, TimeSpan duration)
        {
            m_element.AnimateTranslate(translateX, translateY, acceleration, deceleration, duration);
        }

        public void AnimateRotateScale(double angle, double scaleX, double scaleY, double acceleration,
            double deceleration, TimeSpan duration)
        {
            m_element.AnimateRotateScale(angle, scaleX, scaleY, acceleration, deceleration, duration);
        }

        public void AnimateScaleTranslate(double scaleX, double scaleY, double translateX,
            double translateY, double acceleration, double deceleration, TimeSpan duration)
        {
            m_element.AnimateScaleTranslate(scaleX, scaleY, translateX, translateY, acceleration,
                deceleration, duration);
        }

        /// <summary>
        /// Calls the overload below with a delay of TimeSpan.FromSeconds(0).
        /// </summary>
        public void AnimateRotateTranslate(double angle, double translateX, double translateY,
            double acceleration, double deceleration, TimeSpan duration)
        {
            AnimateRotateTranslate(angle, translateX, translateY, acceleration, deceleration, duration, TimeSpan.FromSeconds(0));
        }

        public void AnimateRotateTranslate(double angle, double translateX, double translateY, double acceleration, double deceleration, TimeSpan duration, TimeSpan delay)
        {
            m_element.AnimateRotateTranslate(angle, translateX, translateY, acceleration, deceleration, duration, delay);
        }

        public void AnimateRotateScaleTranslate(double angle, double scaleX, double scaleY,
            double translateX, double translateY, double acceleration, double deceleration,
            TimeSpan duration)
        {
            m_element.AnimateRotateScaleTranslate(angle, scaleX, scaleY, translateX, translateY,
                acceleration, deceleration, duration);
        }

        /// <summary>
        /// The Build methods pass the caller's storyboard and values to the element. They take
        /// duration and delay as plain doubles, where the Animate methods take TimeSpan.
        /// </summary>
        public void BuildRotationAnimation(System.Windows.Media.Animation.Storyboard storyboard,
            double angle, double duration, double delay)
        {
            m_element.BuildRotationAnimation(storyboard, angle, duration, delay);
        }

        public void BuildScaleAnimation(System.Windows.Media.Animation.Storyboard storyboard,
            double scale, double duration, double delay)
        {
            m_element.BuildScaleAnimation(storyboard, scale, duration, delay);
        }

        public void BuildScaleXAnimation(System.Windows.Media.Animation.Storyboard storyboard,
            double scaleX, double duration, double delay)
        {
            m_element.BuildScaleXAnimation(storyboard, scaleX, duration, delay);
        }

        public void BuildScaleYAnimation(System.Windows.Media.Animation.Storyboard storyboard,
            double scaleY, double duration, double delay)
        {
            m_element.BuildScaleYAnimation(storyboard, scaleY, duration, delay);
        }

        public void BuildTranslateAnimation(System.Windows.Media.Animation.Storyboard storyboard,
            System.Windows.Point targetPoint, double duration, double delay)
        {
            m_element.BuildTranslateAnimation(storyboard, targetPoint, duration, delay);
        }

        public void NormalizeRotation()
        {
            m_element.NormalizeRotation();
        }

        #endregion
    }
}
