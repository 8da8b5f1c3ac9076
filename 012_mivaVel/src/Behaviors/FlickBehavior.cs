/*
 * Turns the last step of a touch drag or rotation into a short eased follow-through animation when
 * the finger lifts. The associated object's rotate and translate update events feed two five-slot
 * ring buffers. Each update also stores the difference from the previously recorded value as the
 * pending flick angle or flick vector. A finished interactive animation clears both buffers and
 * both flick values. On touch up, unless more than one contact is captured, the stored deltas are
 * scaled, checked against minimum sizes and the enable flags, optionally clamped to screen or
 * parent bounds, and passed to the object's animate methods.
 */
using System;
using System.Windows;
using System.Windows.Interactivity;
using mivaVel.Extensions;
using mivaVel.Input;
using mivaVel.Table.Utilities;

namespace mivaVel.Behaviors
{
    /// <summary>
    /// Attach to an InteractiveFrameworkElement; the behavior reads its transforms and contact
    /// dictionary, and it moves the element only by calling the element's animate methods.
    /// </summary>
    public class FlickBehavior : Behavior<InteractiveFrameworkElement>
    {
        #region constants
        /// <summary>
        /// Shared timing for every flick animation: 10% of the 400 ms is spent accelerating and 90%
        /// decelerating.
        /// </summary>
        private const double AccelerationRatio = 0.1;
        private const double DecelerationRatio = 0.9;
        private const double FlickDuration = 400;   // milliseconds
        /// <summary>
        /// A last rotation step under 5 degrees, or a last translation step shorter than 10 units,
        /// is not continued.
        /// </summary>
        private const double MinFlickAngle = 5;
        private const double MinFlickVectorLength = 10;
        /// <summary>
        /// Slot counts of the two ring buffers; when a buffer is full, its oldest slot is
        /// overwritten.
        /// </summary>
        private const int MaxRotateHistorySize = 5;
        private const int MaxTranslateHistorySize = 5;
        /// <summary>
        /// Multipliers applied to the last step: a 7 degree step rotates a further 35 degrees, and
        /// a (6, 8) step translates a further (36, 48).
        /// </summary>
        private const double RotateSpeed = 5;
        private const double TranslateSpeed = 6;
        #endregion

        #region member variables
        /// <summary>
        /// Enable flags read on touch up; radial orientation and bounds clamping are off by
        /// default.
        /// </summary>
        private bool m_bIsRotateEnabled = true;
        private bool m_bIsRadialOrientEnabled = false;
        private bool m_bIsStayInBoundsEnabled = false;
        private bool m_bIsTranslateEnabled = true;
        /// <summary>
        /// Chooses the clamp rectangle in FixTranslateForBounds: the screen rectangle when true
        /// (the default), otherwise the parent's bounding rectangle.
        /// </summary>
        private bool m_boundToScreenNotParent = true;

        /// <summary>
        /// Cached at attach time, so OnDetaching removes the touch handler from the same element it
        /// was added to.
        /// </summary>
        private FrameworkElement m_element;

        /// <summary>
        /// Taken from the associated object on attach; touch up checks its count and skips the
        /// flick while it holds more than one contact.
        /// </summary>
        private System.Collections.Generic.Dictionary<int,TouchContact> m_capturedTouchContacts;

        /// <summary>
        /// Ring buffer of recorded angles: front indexes the newest entry and rear the oldest, and
        /// -1 in both means empty.
        /// </summary>
        private double[] m_aRotateHistory;
        private int m_iRotateHistoryFront;
        private int m_iRotateHistoryRear;
        /// <summary>
        /// Difference between the two most recent recorded angles; null until a second angle
        /// arrives after attach or after a reset.
        /// </summary>
        private double? m_dFlickAngle;

        /// <summary>
        /// Same ring buffer scheme as the rotation history, holding translate X and Y as points.
        /// </summary>
        private Point[] m_aTranslateHistory;
        private int m_iTranslateHistoryFront;
        private int m_iTranslateHistoryRear;
        /// <summary>
        /// Last translation step, kept as two nullables that are set and cleared together.
        /// </summary>
        private double? m_dFlickVectorX;
        private double? m_dFlickVectorY;
        #endregion

        #region public properties
        /// <summary>
        /// Only has an effect while IsStayInBoundsEnabled is true.
        /// </summary>
        public void SetBoundToScreenNotParent(bool val)
        {
            m_boundToScreenNotParent = val;
        }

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

        public bool IsRadialOrientEnabled
        {
            get
            {
                return m_bIsRadialOrientEnabled;
            }
            set
            {
                m_bIsRadialOrientEnabled = value;
            }
        }

        /// <summary>
        /// When true, flick targets pass through FixTranslateForBounds before animating.
        /// </summary>
        public bool IsStayInBoundsEnabled
        {
            get
            {
                return m_bIsStayInBoundsEnabled;
            }
            set
            {
                m_bIsStayInBoundsEnabled = value;
            }
        }
        #endregion
        #region methods
        /// <summary>
        /// Everything the handlers use is set up before the handlers are subscribed, so the first
        /// update already finds empty buffers.
        /// </summary>
        protected override void OnAttached()
        {
            base.OnAttached();

            m_element = this.AssociatedObject.FrameworkElement;

            m_capturedTouchContacts = this.AssociatedObject.CapturedTouchContacts;

            m_aRotateHistory = new double[MaxRotateHistorySize];
            // Indices of -1 mark both queues empty, so the first update records a value without
            // computing a delta.
            m_iRotateHistoryFront = -1;
            m_iRotateHistoryRear = -1;
            m_dFlickAngle = null;

            m_aTranslateHistory = new Point[MaxTranslateHistorySize];
            m_iTranslateHistoryFront = -1;
            m_iTranslateHistoryRear = -1;
            m_dFlickVectorX = null;
            m_dFlickVectorY = null;

            // Transform updates fill the histories, a finished animation clears them, and touch up
            // consumes the deltas they produced.
            this.AssociatedObject.RotateTransformUpdated += InteractiveUIElement_RotateTransformInvalidated;
            this.AssociatedObject.TranslateTransformUpdated += InteractiveUIElement_TranslateTransformInvalidated;
            this.AssociatedObject.InteractiveTransformAnimated += InteractiveUIElement_InteractiveTransformAnimated;
            TouchInputManager.AddTouchContactUpHandler(m_element, UIElement_TouchContactUp);
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();

            this.AssociatedObject.RotateTransformUpdated -= InteractiveUIElement_RotateTransformInvalidated;
            this.AssociatedObject.TranslateTransformUpdated -= InteractiveUIElement_TranslateTransformInvalidated;
            this.AssociatedObject.InteractiveTransformAnimated -= InteractiveUIElement_InteractiveTransformAnimated;
            TouchInputManager.RemoveTouchContactUpHandler(m_element, UIElement_TouchContactUp);
        }

        /// <summary>
        /// Records the current angle and sets the flick angle to its difference from the newest
        /// recorded angle. Example: for angles 10, 13 and 20, the first only fills slot 0, the
        /// second gives a flick of 3, and the third a flick of 7.
        /// </summary>
        private void InteractiveUIElement_RotateTransformInvalidated(object sender, EventArgs e)
        {
            // add current angle to the rotation history queue
            double dAngle = this.AssociatedObject.RotateTransform.Angle;
            // do not update flick angle if rotate history contains only one value
            if (-1 != m_iRotateHistoryFront)
            {
                m_dFlickAngle = dAngle - m_aRotateHistory[m_iRotateHistoryFront];
            }
            // add current value to rotate history front of queue
            m_iRotateHistoryFront = (m_iRotateHistoryFront + 1) % MaxRotateHistorySize;
            // set rotate history rear of queue if empty
            if (-1 == m_iRotateHistoryRear)
            {
                // First entry: front and rear both become 0.
                m_iRotateHistoryRear = m_iRotateHistoryFront;
            }
            // do not update rotate history rear if rotate history front overwrites
            else if (m_iRotateHistoryFront == m_iRotateHistoryRear)
            {
                // After five entries front is 4 and rear is 0; the sixth moves front to 0, which
                // meets rear, so rear moves to 1 and slot 0 is overwritten.
                m_iRotateHistoryRear = (m_iRotateHistoryRear + 1) % MaxRotateHistorySize;
            }
            // Written only after the front has advanced, so the previous newest value, already
            // used for the delta, is kept.
            m_aRotateHistory[m_iRotateHistoryFront] = dAngle;
        }

        /// <summary>
        /// Mirrors the rotation handler for the translate transform, keeping the X and Y deltas
        /// together in one point history.
        /// </summary>
        private void InteractiveUIElement_TranslateTransformInvalidated(object sender, EventArgs e)
        {
            // add current position to the translation history queue
            Point ptPosition = new Point();
            ptPosition.X = this.AssociatedObject.TranslateTransform.X;
            ptPosition.Y = this.AssociatedObject.TranslateTransform.Y;
            // do not update flick vector if translate history contains only one value
            if (-1 != m_iTranslateHistoryFront)
            {

                // Example: a previous position of (100, 50) and a current one of (106, 58) give a
                // flick vector of (6, 8), whose length is 10.
                m_dFlickVectorX = ptPosition.X - m_aTranslateHistory[m_iTranslateHistoryFront].X;
                m_dFlickVectorY = ptPosition.Y - m_aTranslateHistory[m_iTranslateHistoryFront].Y;
            }
            // add current position to translate history front of queue
            m_iTranslateHistoryFront = (m_iTranslateHistoryFront + 1) % MaxTranslateHistorySize;
            // set translate history rear of queue if empty
            if (-1 == m_iTranslateHistoryRear)
            {
                m_iTranslateHistoryRear = m_iTranslateHistoryFront;
            }
            // do not update translate history rear if translate history front overwrites
            else if (m_iTranslateHistoryFront == m_iTranslateHistoryRear)
            {
                // Full queue: the rear advances so the oldest position is the one overwritten.
                m_iTranslateHistoryRear = (m_iTranslateHistoryRear + 1) % MaxTranslateHistorySize;
            }
            m_aTranslateHistory[m_iTranslateHistoryFront] = ptPosition;
        }

        /// <summary>
        /// Clears both flick values and marks both queues empty, so a flick needs fresh transform
        /// updates after an animation. The arrays keep their values, but the -1 indices stop old
        /// slots from being read.
        /// </summary>
        private void InteractiveUIElement_InteractiveTransformAnimated(object sender, EventArgs e)
        {
            m_iRotateHistoryFront = -1;
            m_iRotateHistoryRear = -1;
            m_dFlickAngle = null;

            m_iTranslateHistoryFront = -1;
            m_iTranslateHistoryRear = -1;
            m_dFlickVectorX = null;
            m_dFlickVectorY = null;
        }

    
        
        /// <summary>
        /// Adjusts a proposed flick target through Display.FixTranslateForClipRect when bounds
        /// clamping is on, and leaves it unchanged otherwise. It is only called once both flick
        /// vector components have values, which the Value reads below need.
        /// </summary>
        private void FixTranslateForBounds(ref double translateX, ref double translateY)
        {
            FrameworkElement feParent = m_element.Parent as FrameworkElement;
            if (m_bIsStayInBoundsEnabled)
            {
                // The element's centre is mapped into parent coordinates and moved by the same
                // scaled flick offset as the target, so the clamp sees where the centre would end
                // up.
                Point ptCenter = new Point(
                    m_element.ActualWidth / 2, 
                    m_element.ActualHeight / 2);
                ptCenter = m_element.TranslatePoint(ptCenter, feParent);
                ptCenter.X += m_dFlickVectorX.Value * TranslateSpeed;
                ptCenter.Y += m_dFlickVectorY.Value * TranslateSpeed;

                // The parent's rectangle is read first and then replaced by the screen rectangle
                // in background coordinates when m_boundToScreenNotParent is set.
                Rect rect = feParent.GetBoundingRect();
                if (m_boundToScreenNotParent)
                {
                    rect = Display.GetScreenRectInBackgroundCoords();
                }
                // Both translate arguments are passed by reference and may be changed in place.
                Display.FixTranslateForClipRect(ref translateX, ref translateY, ptCenter, rect);
            }
        }

        /// <summary>
        /// Set the inertia parameters and start the response.
        /// </summary>
        private void UIElement_TouchContactUp(object sender, TouchContactEventArgs e)
        {
            // A lift while the associated object still holds more than one captured contact starts
            // no flick.
            if (m_capturedTouchContacts.Count > 1)
                return;

            // When the element has a FrameworkElement parent, radial orientation takes over the
            // whole response: it either animates rotation plus translation or returns without
            // reaching the ordinary branches. Without such a parent it falls through to them.
            if (m_bIsRadialOrientEnabled)
            {
                var element = m_element;
                if (element != null)
                {
                    var parent = element.Parent as FrameworkElement;
                    if (parent != null)
                    {
                        // With no flick vector, a vector shorter than MinFlickVectorLength, or
                        // translation disabled, nothing is animated, not even rotation.
                        if (!m_dFlickVectorX.HasValue || !m_dFlickVectorY.HasValue)
                            return;

                        double length = Math.Sqrt(m_dFlickVectorX.Value * m_dFlickVectorX.Value +
                            m_dFlickVectorY.Value * m_dFlickVectorY.Value);
                        if (!m_bIsTranslateEnabled || length < MinFlickVectorLength)
                            return;

                        // Projected landing point of the element's centre, in parent coordinates,
                        // after the scaled flick offset.
                        Point ptCenter = new Point(element.ActualWidth / 2, element.ActualHeight / 2);
                        ptCenter = element.TranslatePoint(ptCenter, parent);
                        ptCenter.X += m_dFlickVectorX.Value * TranslateSpeed;
                        ptCenter.Y += m_dFlickVectorY.Value * TranslateSpeed;

                        // Unit vector from the parent's centre towards that landing point.
                        double x = ptCenter.X - parent.ActualWidth / 2;
                        double y = ptCenter.Y - parent.ActualHeight / 2;
                        double magnitude = Math.Sqrt(x * x + y * y);
                        x /= magnitude;
                        y /= magnitude;
                        // The dot product with the unit X axis (1, 0) is just x. The cross term
                        // reduces to -y, so its sign only tells whether the point lies below (y >
                        // 0) or above the parent's centre.
                        double dDot = x * 1 + y * 0;
                        double dCross = x * 0 - 1 * y;
                        // z = length(v1) * length(v2) * sin(theta), where theta is the angle of deflection
                        double dAngle = Math.Acos(dDot) * (180.0 / Math.PI);

                        // get result from top-left quadrant
                        if (dAngle < 0 || dAngle > 180)
                            return;
                        if (dCross < 0)
                        {
                            // Below the centre: a point straight below gives acos(0) = 90, and
                            // minus 90 gives 0.
                            dAngle -= 90;
                        }
                        else
                        {
                            // Above or level: straight above gives 90 and becomes -180, straight
                            // right gives 0 and becomes -90, and straight left gives 180 and
                            // becomes -270. In each case the element's local downward direction
                            // ends up pointing away from the parent's centre.
                            dAngle = -dAngle - 90;
                        }

                        // The computed angle is passed as it is, not added to the current
                        // rotation, while the translate target is the current offset plus the
                        // scaled flick vector.
                        double translateX = this.AssociatedObject.TranslateTransform.X + m_dFlickVectorX.Value * TranslateSpeed;
                        double translateY = this.AssociatedObject.TranslateTransform.Y + m_dFlickVectorY.Value * TranslateSpeed;
                        FixTranslateForBounds(ref translateX, ref translateY);
                        this.AssociatedObject.AnimateRotateTranslate(
                            dAngle,
                            translateX,
                            translateY,
                            AccelerationRatio,
                            DecelerationRatio,
                            TimeSpan.FromMilliseconds(FlickDuration),
                            TimeSpan.FromSeconds(0));
                        return;
                    }
                }
            }

            // The ordinary branches pick a response by which flick values exist: angle only,
            // vector only, or both. With neither, nothing happens.
            if (m_dFlickAngle.HasValue && !m_dFlickVectorX.HasValue && !m_dFlickVectorY.HasValue)
            {
                if (m_bIsRotateEnabled)
                {
                    // Angle steps of at least MinFlickAngle in either direction are continued.
                    if (Math.Abs(m_dFlickAngle.Value) >= MinFlickAngle)
                    {
                        // The target is the current angle plus five times the last step: a -8
                        // degree step from 30 animates to -10.
                        double dAngle = this.AssociatedObject.RotateTransform.Angle + m_dFlickAngle.Value * RotateSpeed;
                        this.AssociatedObject.AnimateRotate(
                            dAngle,
                            AccelerationRatio,
                            DecelerationRatio,
                            TimeSpan.FromMilliseconds(FlickDuration));
                    }
                }
            }
            else if (!m_dFlickAngle.HasValue && m_dFlickVectorX.HasValue && m_dFlickVectorY.HasValue)
            {
                double dLength = Math.Sqrt(m_dFlickVectorX.Value * m_dFlickVectorX.Value +
                    m_dFlickVectorY.Value * m_dFlickVectorY.Value);
                // Example: a (3, 4) step has length 5, below 10, so nothing moves; a (6, 8) step
                // has length 10 and passes.
                if (m_bIsTranslateEnabled && dLength >= MinFlickVectorLength)
                {
                    double dTranslateX = this.AssociatedObject.TranslateTransform.X + m_dFlickVectorX.Value * TranslateSpeed;
                    double dTranslateY = this.AssociatedObject.TranslateTransform.Y + m_dFlickVectorY.Value * TranslateSpeed;
                    FixTranslateForBounds(ref dTranslateX, ref dTranslateY);

                    this.AssociatedObject.AnimateTranslate(
                        dTranslateX,
                        dTranslateY,
                        AccelerationRatio,
                        DecelerationRatio,
                        TimeSpan.FromMilliseconds(FlickDuration));
                }
            }
            else if (m_dFlickAngle.HasValue && m_dFlickVectorX.HasValue && m_dFlickVectorY.HasValue)
            {
                // Rotation is checked first. If it passes, translation is added only when it also
                // passes; otherwise rotation runs alone.
                if (m_bIsRotateEnabled && Math.Abs(m_dFlickAngle.Value) >= MinFlickAngle)
                {
                    double dLength = Math.Sqrt(m_dFlickVectorX.Value * m_dFlickVectorX.Value +
                        m_dFlickVectorY.Value * m_dFlickVectorY.Value);
                    if (m_bIsTranslateEnabled && dLength >= MinFlickVectorLength)
                    {
                        double dAngle = this.AssociatedObject.RotateTransform.Angle + m_dFlickAngle.Value * RotateSpeed;
                        double dTranslateX = this.AssociatedObject.TranslateTransform.X + m_dFlickVectorX.Value * TranslateSpeed;
                        double dTranslateY = this.AssociatedObject.TranslateTransform.Y + m_dFlickVectorY.Value * TranslateSpeed;
                        FixTranslateForBounds(ref dTranslateX, ref dTranslateY);

                        this.AssociatedObject.AnimateRotateTranslate(
                            dAngle,
                            dTranslateX,
                            dTranslateY,
                            AccelerationRatio,
                            DecelerationRatio,
                            TimeSpan.FromMilliseconds(FlickDuration),
                            TimeSpan.FromSeconds(0));
                    }
                    else
                    {
                        double dAngle = this.AssociatedObject.RotateTransform.Angle + m_dFlickAngle.Value * RotateSpeed;
                        this.AssociatedObject.AnimateRotate(
                            dAngle,
                            AccelerationRatio,
                            DecelerationRatio,
                            TimeSpan.FromMilliseconds(FlickDuration));
                    }
                }
                else
                {
                    // Rotation failed its checks or is disabled, but translation may still run on
                    // its own under the same flag and length checks.
                    double dLength = Math.Sqrt(m_dFlickVectorX.Value * m_dFlickVectorX.Value +
                        m_dFlickVectorY.Value * m_dFlickVectorY.Value);
                    if (m_bIsTranslateEnabled && dLength >= MinFlickVectorLength)
                    {
                        double dTranslateX = this.AssociatedObject.TranslateTransform.X + m_dFlickVectorX.Value * TranslateSpeed;
                        double dTranslateY = this.AssociatedObject.TranslateTransform.Y + m_dFlickVectorY.Value * TranslateSpeed;
                        FixTranslateForBounds(ref dTranslateX, ref dTranslateY);

                        this.AssociatedObject.AnimateTranslate(
                            dTranslateX,
                            dTranslateY,
                            AccelerationRatio,
                            DecelerationRatio,
                            TimeSpan.FromMilliseconds(FlickDuration));
                    }
                }
            }
        }
        #endregion
    }
}
