#region -- Using directives ---------------------------------------------------

using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;

#endregion // Using directives

namespace mivaVel
{
    /// <summary>
    /// <see cref="TransformableObject"/> is a <see cref="DependencyObject"/> 
    /// wrapper around a <see cref="UIElement"/> that gives easy access to transform
    /// properties and wraps up animations.  Normally, UIElements need to have
    /// their transforms attached in XAML, but when generating interactive objects
    /// on demand from code, this becomes difficult.  This class exists to make that easier.
    /// </summary>
    public class TransformableObject  : DependencyObject
    {
        #region -- Inner Types --------------------------------------------------

        #endregion // Private Inner Types

        #region -- Public Members -----------------------------------------------

        #region TransformableObject () ----------------------------------
        /// <summary>
        /// Initializes a new instance of the TransformableObject class.
        /// </summary>
        /// <param name="element">
        /// The UIElement for this dependency object.
        /// </param>
        public TransformableObject (UIElement element)
        {
            m_element = element;

            TransformGroup interactiveTransform = new TransformGroup();
            // Children are added in the order rotate, scale, translate, and that order must match
            // the indexes in the ROTATE_ANGLE, SCALE_X, SCALE_Y, TRANSLATE_X and TRANSLATE_Y path
            // constants. Reordering these three lines would point every animation at the wrong
            // transform or at a property it does not have.
            interactiveTransform.Children.Add (m_rotateTransform);
            interactiveTransform.Children.Add (m_scaleTransform);
            interactiveTransform.Children.Add (m_translateTransform);
            // This must be set before any Animate or Build method runs. Every animation targets
            // this object through the "InteractiveTransform.Children[n]" path, not the UIElement,
            // so the group stored here is what gets animated. It also replaces the shared default
            // TransformGroup from the property metadata with one owned by this instance.
            InteractiveTransform = interactiveTransform;

            // The element renders through the same group instance that the animations resolve
            // through InteractiveTransform, so animated values show up on screen directly.
            m_element.RenderTransform = interactiveTransform;
            // Rotation and scale pivot around the element's centre, not its top-left corner. For a
            // 200 by 100 element the pivot is at (100, 50) in its own coordinates, so turning or
            // resizing leaves the centre in place.
            m_element.RenderTransformOrigin = new Point (0.5f, 0.5f);
        }
        #endregion // TransformableObject ()

        #region Public Properties -------------------------------------------

        #region UIElement ------------------------------------------------
        /// <summary>
        /// Gets the UIElement.
        /// </summary>
        /// <value>
        /// UIElement from this transformable object.
        /// </value>
        public UIElement UIElement
        {
            get
            {
                return m_element;
            }
        }
        #endregion // UIElement 

        #region RotateTransform --------------------------------------
        /// <summary>
        /// Gets the rotate transform.
        /// </summary>
        /// <value>
        /// A RotateTransform object.
        /// </value>
        public RotateTransform RotateTransform
        {
            get
            {
                return m_rotateTransform;
            }
        }
        #endregion // RotateTransform 

        #region ScaleTransform ---------------------------------------
        /// <summary>
        /// Gets the scale transform.
        /// </summary>
        /// <value>
        /// A ScaleTransform object.
        /// </value>
        public ScaleTransform ScaleTransform
        {
            get
            {
                return m_scaleTransform;
            }
        }
        #endregion // ScaleTransform 

        #region TranslateTransform -----------------------------------
        /// <summary>
        /// Gets or sets the translate transform.
        /// </summary>
        /// <value>
        /// A TranslateTransform object.
        /// </value>
        public TranslateTransform TranslateTransform
        {
            get
            {
                return m_translateTransform;
            }
            set
            {
                m_translateTransform = value;
                InteractiveTransform.Children[2] = value;
            }
        }
        #endregion // TranslateTransform 

        #region IsAnimating ------------------------------------------
        /// <summary>
        /// Gets a value indicating whether this object is animating.
        /// </summary>
        /// <value>
        /// <c>true</c> if this object is animating; otherwise, <c>false</c>.
        /// </value>
        public bool IsAnimating
        {
            get
            {
                // Only the most recently started Animate call is tracked, because each one clears
                // the list before adding its storyboard. The count is therefore 0 or 1, and this
                // reports whether that latest storyboard is still running.
                if (m_activeStoryboards.Count == 0)
                {
                    return false;
                }

                return true;
            }
        }
        #endregion // IsAnimating 

        #endregion // Public Properties 

        #region Public Events ----------------------------------------------

        #region RestPositionReached ------------------------------------------
        /// <summary>
        ///  Occurs when RestPositionReached is signaled
        /// </summary>
        public event EventHandler RestPositionReached;
        #endregion // RestPositionReached

        #region RotateTransformUpdated ---------------------------------------
        /// <summary>
        /// RotateTransformUpdated is sent when the rotate transform angle property is changed.
        /// </summary>
        public event EventHandler RotateTransformUpdated;
        #endregion // RotateTransformUpdated

        #region ScaleTransformUpdated ----------------------------------------
        /// <summary>
        /// ScaleTransformUpdated is sent when the scale transform X or Y scale is updated.
        /// </summary>
        public event EventHandler ScaleTransformUpdated;
        #endregion // ScaleTransformUpdated

        #region TranslateTransformUpdated ------------------------------------
        /// <summary>
        /// TranslateTransformUpdated is sent when the translate transform (X,Y) coordinates are updated.
        /// </summary>
        public event EventHandler TranslateTransformUpdated;
        #endregion // TranslateTransformUpdated

        #region InteractiveTransformAnimated ---------------------------------
        /// <summary>
        /// InteractiveTransformAnimated is sent whenever any of the rotation, scale, or translation
        /// transforms has been modified.
        /// </summary>
        public event EventHandler InteractiveTransformAnimated;
        #endregion // InteractiveTransformAnimated

        #endregion // Public Events

        #region Public Methods ---------------------------------------------

        #region NotifyRotateTransformUpdated() ------------------------------
        /// <summary>
        /// Sends the rotate transform updated event.
        /// </summary>
        public void NotifyRotateTransformUpdated()
        {
            if (RotateTransformUpdated != null)
            {
                // Raised on the thread that calls this; from the Completed handlers below that is
                // the thread that owns the animation clock.
                RotateTransformUpdated (this, new EventArgs());
            }
        }
        #endregion // NotifyRotateTransformUpdated()

        #region NotifyScaleTransformUpdated() --------------------------------
        /// <summary>
        /// Sends the scale transform updated event.
        /// </summary>
        public void NotifyScaleTransformUpdated()
        {
            if (ScaleTransformUpdated != null)
            {
                ScaleTransformUpdated (this, new EventArgs());
            }
        }
        #endregion // NotifyScaleTransformUpdated()

        #region NotifyTranslateTransformUpdated() ----------------------------
        /// <summary>
        /// Sends the translative transform updated event.
        /// </summary>
        public void NotifyTranslateTransformUpdated()
        {
            if (TranslateTransformUpdated != null)
            {
                TranslateTransformUpdated (this, new EventArgs());
            }
        }
        #endregion // NotifyTranslateTransformUpdated()

        #region NotifyInteractiveTransformAnimated() -------------------------

        /// <summary>
        ///  Notifies the interactive transform animated.
        /// </summary>
        public void NotifyInteractiveTransformAnimated()
        {
            // RestPositionReached depends on the completion handlers removing their storyboard
            // before calling this. When the last tracked storyboard finishes, the list is empty
            // and the event fires. If this is called while a storyboard is still tracked, only
            // InteractiveTransformAnimated is raised.
            if (RestPositionReached != null && IsAnimating == false)
            {
                RestPositionReached(this, new EventArgs());
            }

            if (InteractiveTransformAnimated != null)
            {
                InteractiveTransformAnimated(this, new EventArgs());
            }
        }
        #endregion // NotifyInteractiveTransformAnimated()

        #region AnimateRotate () --------------------------------------
        /// <summary>
        /// Animates a rotate transform to the target angle.
        /// </summary>
        /// <param name="angle">
        /// Target destination angle (in degrees).
        /// </param>
        /// <param name="deceleration">
        /// Deceleration multiplier (0 - 1).
        /// </param>
        /// <param name="duration">
        /// Animation duration.
        /// </param>
        public void AnimateRotate (
            double angle, 
            double acceleration, 
            double deceleration, 
            TimeSpan duration)
        {
            // All Animate methods follow one pattern. A storyboard animates the transform
            // properties through InteractiveTransform with FillBehavior.Stop. When it completes,
            // the target values are written into the transforms themselves, the storyboard is
            // dropped from the active list, and the update events are raised.
            DoubleAnimation animation = new DoubleAnimation();
            Storyboard storyboard = new Storyboard();

            animation.To = angle;
            animation.Duration = duration;
            // WPF requires AccelerationRatio and DecelerationRatio each to lie between 0 and 1,
            // with a sum no greater than 1, or the animation throws. For example, 0.2 and 0.5 over
            // a 2 second duration speed up during the first 0.4 s, run at constant speed, and slow
            // down over the last 1 s.
            animation.AccelerationRatio = acceleration;
            animation.DecelerationRatio = deceleration;
            // With Stop, the animated value is released when the storyboard ends and the property
            // falls back to its base value. That is why the Completed handler writes the target
            // into the transform itself; without that write the item would snap back to where it
            // started.
            storyboard.FillBehavior = FillBehavior.Stop;

            Storyboard.SetTarget (animation, this);
            Storyboard.SetTargetProperty (animation, new PropertyPath (ROTATE_ANGLE));
            storyboard.Children.Add (animation);

            storyboard.Completed += (sender, e) =>
            {
                // FillBehavior is set to Stop above and nothing here changes it, so within this
                // method this branch always runs.
                if (FillBehavior.Stop == storyboard.FillBehavior)
                {
                    m_rotateTransform.Angle = angle;
                }
                // Removal comes before the notifications so that IsAnimating is already false when
                // NotifyInteractiveTransformAnimated decides whether to raise RestPositionReached.
                // If the list was cleared by a later Animate call, this Remove finds nothing and
                // leaves the newer entry alone.
                m_activeStoryboards.Remove (storyboard);
                NotifyInteractiveTransformAnimated();
                NotifyRotateTransformUpdated();
            };

            // Begin runs before Clear and Add. Any earlier tracked storyboard is dropped from the
            // list here, so its own completion no longer affects IsAnimating; only this storyboard
            // counts from now on.
            storyboard.Begin();
            m_activeStoryboards.Clear();
            m_activeStoryboards.Add (storyboard);
        }
        #endregion // AnimateRotate ()

        #region AnimateScale () ---------------------------------------
        /// <summary>
        /// Animates a scale transform to the target scale.
        /// </summary>
        /// <param name="scaleX">
        /// Target X scale factor
        /// </param>
        /// <param name="scaleY">
        /// Target Y scale factor
        /// </param>
        /// <param name="deceleration">
        /// Deceleration ratio
        /// </param>
        /// <param name="duration">
        /// Animation duration
        /// </param>
        public void AnimateScale (
            double scaleX, 
            double scaleY, 
            double acceleration,
            double deceleration, 
            TimeSpan duration)
        {
            DoubleAnimation animationScaleX = new DoubleAnimation();
            DoubleAnimation animationScaleY = new DoubleAnimation();
            Storyboard storyboard = new Storyboard();

            animationScaleX.To = scaleX;
            animationScaleY.To = scaleY;
            animationScaleX.Duration = duration;
            animationScaleY.Duration = duration;
            animationScaleX.AccelerationRatio = acceleration;
            animationScaleX.DecelerationRatio = deceleration;
            animationScaleY.AccelerationRatio = acceleration;
            animationScaleY.DecelerationRatio = deceleration;
            // FillBehavior.Stop with the base-value write in Completed keeps the final scale once
            // the storyboard releases the properties; see the notes in AnimateRotate.
            storyboard.FillBehavior = FillBehavior.Stop;

            Storyboard.SetTarget (animationScaleX, this);
            Storyboard.SetTarget (animationScaleY, this);
            Storyboard.SetTargetProperty (animationScaleX, new PropertyPath (SCALE_X));
            Storyboard.SetTargetProperty (animationScaleY, new PropertyPath (SCALE_Y));

            storyboard.Children.Add (animationScaleX);
            storyboard.Children.Add (animationScaleY);

            storyboard.Completed += (sender, e) =>
            {
                // Both axes are written together; the item keeps scaleX and scaleY after the
                // animation clock lets go of them.
                if (FillBehavior.Stop == storyboard.FillBehavior)
                {
                    m_scaleTransform.ScaleX = scaleX;
                    m_scaleTransform.ScaleY = scaleY;
                }
                m_activeStoryboards.Remove (storyboard);
                NotifyInteractiveTransformAnimated();
                NotifyScaleTransformUpdated();
            };

            // The same Begin, Clear, Add order as AnimateRotate: this storyboard becomes the only
            // one IsAnimating considers.
            storyboard.Begin();
            m_activeStoryboards.Clear();
            m_activeStoryboards.Add (storyboard);
        }
        #endregion // AnimateScale ()

        #region AnimateTranslate () -----------------------------------
        /// <summary>
        /// Animates a translate transform from the current position to the target position.
        /// </summary>
        /// <param name="translateX">
        /// Center X-coordinate of destination point.
        /// </param>
        /// <param name="translateY">
        /// Center Y-coordinate of destination point.
        /// </param>
        /// <param name="deceleration">
        /// Deceleration ratio.
        /// </param>
        /// <param name="duration">
        /// Animation duration.
        /// </param>
        public void AnimateTranslate (
            double translateX, 
            double translateY, 
            double acceleration,
            double deceleration, 
            TimeSpan duration)
        {
            DoubleAnimation destX = new DoubleAnimation();
            DoubleAnimation destY = new DoubleAnimation();
            Storyboard storyboard = new Storyboard();

            destX.To = translateX;
            destY.To = translateY;
            destX.Duration = duration;
            destY.Duration = duration;
            destX.AccelerationRatio = acceleration;
            destX.DecelerationRatio = deceleration;
            destY.AccelerationRatio = acceleration;
            destY.DecelerationRatio = deceleration;
            // The translate offsets are animated, not an absolute position. The values move the
            // element relative to where its layout put it.
            storyboard.FillBehavior = FillBehavior.Stop;

            Storyboard.SetTarget (destX, this);
            Storyboard.SetTarget (destY, this);

            Storyboard.SetTargetProperty (destX, new PropertyPath (TRANSLATE_X));
            Storyboard.SetTargetProperty (destY, new PropertyPath (TRANSLATE_Y));

            storyboard.Children.Add (destX);
            storyboard.Children.Add (destY);

            storyboard.Completed += (sender, e) =>
            {
                if (storyboard != m_translateStoryboard)
                {
                    return;
                }
                if (FillBehavior.Stop == storyboard.FillBehavior)
                {
                    // These writes hold the final offsets after FillBehavior.Stop releases the
                    // animated X and Y.
                    m_translateTransform.X = translateX;
                    m_translateTransform.Y = translateY;
                }
                m_activeStoryboards.Remove (storyboard);
                NotifyInteractiveTransformAnimated();
                NotifyTranslateTransformUpdated();
            };

            m_translateStoryboard = storyboard;
            storyboard.Begin();
            m_activeStoryboards.Clear();
            m_activeStoryboards.Add (storyboard);
        }
        #endregion // AnimateTranslate ()

        #region AnimateRotateScale () ---------------------------------
        /// <summary>
        /// Animates the rotate and scale transforms
        /// </summary>
        /// 
        /// <param name="angle"> Angle to rotate (degrees) </param>
        /// <param name="scaleX"> Scale in the x direction </param>
        /// <param name="scaleY"> Scale in the y direction </param>
        /// <param name="deceleration"> Deceleration ratio </param>
        /// <param name="duration"> Animation duration </param>
        public void AnimateRotateScale (
            double angle, 
            double scaleX, 
            double scaleY, 
            double acceleration,
            double deceleration, 
            TimeSpan duration)
        {
            DoubleAnimation destAngle = new DoubleAnimation();
            DoubleAnimation destScaleX = new DoubleAnimation();
            DoubleAnimation destScaleY = new DoubleAnimation();
            Storyboard storyboard = new Storyboard();

            destAngle.To = angle;
            destScaleX.To = scaleX;
            destScaleY.To = scaleY;
            destAngle.Duration = duration;
            destScaleX.Duration = duration;
            destScaleY.Duration = duration;

            destAngle.AccelerationRatio = acceleration;
            destAngle.DecelerationRatio = deceleration;
            destScaleX.AccelerationRatio = acceleration;
            destScaleX.DecelerationRatio = deceleration;
            destScaleY.AccelerationRatio = acceleration;
            destScaleY.DecelerationRatio = deceleration;
            storyboard.FillBehavior = FillBehavior.Stop;

            Storyboard.SetTarget (destAngle, this);
            Storyboard.SetTarget (destScaleX, this);
            Storyboard.SetTarget (destScaleY, this);

            Storyboard.SetTargetProperty (destAngle, new PropertyPath (ROTATE_ANGLE));
            Storyboard.SetTargetProperty (destScaleX, new PropertyPath (SCALE_X));
            Storyboard.SetTargetProperty (destScaleY, new PropertyPath (SCALE_Y));

            storyboard.Children.Add (destAngle);
            storyboard.Children.Add (destScaleX);
            storyboard.Children.Add (destScaleY);

            storyboard.Completed += (sender, e) =>
            {
                if (FillBehavior.Stop == storyboard.FillBehavior)
                {
                    m_rotateTransform.Angle = angle;
                    m_scaleTransform.ScaleX = scaleX;
                    m_scaleTransform.ScaleY = scaleY;
                }
                m_activeStoryboards.Remove (storyboard);
                NotifyInteractiveTransformAnimated();
                // This method raises rotate, scale and translate update events on completion, not
                // only the two it animates.
                NotifyRotateTransformUpdated();
                NotifyScaleTransformUpdated();
                NotifyTranslateTransformUpdated();
            };

            storyboard.Begin();
            m_activeStoryboards.Clear();
            m_activeStoryboards.Add (storyboard);
        }
        #endregion // AnimateRotateScale ()

        #region AnimateScaleTranslate () ------------------------------
        /// <summary>
        /// Animates the scale and translate transforms
        /// </summary>
        /// 
        /// <param name="scaleX"> Scale in the x direction </param>
        /// <param name="scaleY"> Scale in the y direction </param>
        /// <param name="translateX"> Center x coordinate of destination point. </param>
        /// <param name="translateY"> Center y coordinate of destination point. </param>
        /// <param name="deceleration"> Deceleration ratio. </param>
        /// <param name="duration"> Animation duration. </param>
        public void AnimateScaleTranslate (
            double scaleX, 
            double scaleY, 
            double translateX, 
            double translateY,
            double acceleration, 
            double deceleration, 
            TimeSpan duration)
        {
            DoubleAnimation destScaleX = new DoubleAnimation();
            DoubleAnimation destScaleY = new DoubleAnimation();
            DoubleAnimation destTranslateX = new DoubleAnimation();
            DoubleAnimation destTranslateY = new DoubleAnimation();
            Storyboard storyboard = new Storyboard();

            destScaleX.To = scaleX;
            destScaleY.To = scaleY;
            destTranslateX.To = translateX;
            destTranslateY.To = translateY;
            destScaleX.Duration = duration;
            destScaleY.Duration = duration;
            destTranslateX.Duration = duration;
            destTranslateY.Duration = duration;

            destScaleX.AccelerationRatio = acceleration;
            destScaleX.DecelerationRatio = deceleration;
            destScaleY.AccelerationRatio = acceleration;
            destScaleY.DecelerationRatio = deceleration;
            destTranslateX.AccelerationRatio = acceleration;
            destTranslateX.DecelerationRatio = deceleration;
            destTranslateY.AccelerationRatio = acceleration;
            destTranslateY.DecelerationRatio = deceleration;
            storyboard.FillBehavior = FillBehavior.Stop;

            Storyboard.SetTarget (destScaleX, this);
            Storyboard.SetTarget (destScaleY, this);
            Storyboard.SetTarget (destTranslateX, this);
            Storyboard.SetTarget (destTranslateY, this);

            Storyboard.SetTargetProperty (destScaleX, new PropertyPath (SCALE_X));
            Storyboard.SetTargetProperty (destScaleY, new PropertyPath (SCALE_Y));
            Storyboard.SetTargetProperty (destTranslateX, new PropertyPath (TRANSLATE_X));
            Storyboard.SetTargetProperty (destTranslateY, new PropertyPath (TRANSLATE_Y));

            storyboard.Children.Add (destScaleX);
            storyboard.Children.Add (destScaleY);
            storyboard.Children.Add (destTranslateX);
            storyboard.Children.Add (destTranslateY);

            storyboard.Completed += (sender, e) =>
            {
                if (FillBehavior.Stop == storyboard.FillBehavior)
                {
                    m_scaleTransform.ScaleX = scaleX;
                    m_scaleTransform.ScaleY = scaleY;
                    m_translateTransform.X = translateX;
                    m_translateTransform.Y = translateY;
                }
                m_activeStoryboards.Remove (storyboard);
                NotifyInteractiveTransformAnimated();
                // This method raises the rotate update event as well as the scale and translate
                // ones, so rotate listeners are called even though the angle was not animated.
                NotifyRotateTransformUpdated();
                NotifyScaleTransformUpdated();
                NotifyTranslateTransformUpdated();
            };

            storyboard.Begin();
            m_activeStoryboards.Clear();
            m_activeStoryboards.Add (storyboard);
        }
        #endregion // AnimateScaleTranslate ()

        #region AnimateRotateTranslate () -----------------------------
        /// <summary>
        /// Animates the rotate and translate transforms
        /// </summary>
        /// 
        /// <param name="angle"> Rotate angle in degrees. </param>
        /// <param name="translateX"> Center x coordinate of the destination point. </param>
        /// <param name="translateY"> Center y coordinate of the destination point. </param>
        /// <param name="deceleration"> Deceleration ratio. </param>
        /// <param name="duration"> Animation duration. </param>
        /// <param name="delay"> Animation delay. </param>
        public void AnimateRotateTranslate (
            double angle, 
            double translateX, 
            double translateY,
            double acceleration, 
            double deceleration, 
            TimeSpan duration, 
            TimeSpan delay)
        {
            DoubleAnimation destAngle = new DoubleAnimation();
            DoubleAnimation destTranslateX = new DoubleAnimation();
            DoubleAnimation destTranslateY = new DoubleAnimation();
            Storyboard storyboard = new Storyboard();

            destAngle.To = angle;
            destTranslateX.To = translateX;
            destTranslateY.To = translateY;
            destAngle.Duration = duration;
            destTranslateX.Duration = duration;
            destTranslateY.Duration = duration;
            destAngle.AccelerationRatio = acceleration;
            destTranslateX.AccelerationRatio = acceleration;
            destTranslateY.AccelerationRatio = acceleration;

            // BeginTime is set on each child, so nothing moves until the delay has passed. The
            // storyboard completes at delay plus duration; for example, 0.5 s plus 1 s completes
            // after 1.5 s. Meanwhile IsAnimating is already true.
            destAngle.BeginTime = delay;
            destTranslateX.BeginTime = delay;
            destTranslateY.BeginTime = delay;

            destAngle.DecelerationRatio = deceleration;
            destTranslateX.DecelerationRatio = deceleration;
            destTranslateY.DecelerationRatio = deceleration;
            // The acceleration and deceleration ratios apply to the duration only, not to the
            // delay.
            storyboard.FillBehavior = FillBehavior.Stop;

            Storyboard.SetTarget (destAngle, this);
            Storyboard.SetTarget (destTranslateX, this);
            Storyboard.SetTarget (destTranslateY, this);

            Storyboard.SetTargetProperty (destAngle, new PropertyPath (ROTATE_ANGLE));
            Storyboard.SetTargetProperty (destTranslateX, new PropertyPath (TRANSLATE_X));
            Storyboard.SetTargetProperty (destTranslateY, new PropertyPath (TRANSLATE_Y));

            storyboard.Children.Add (destAngle);
            storyboard.Children.Add (destTranslateX);
            storyboard.Children.Add (destTranslateY);

            storyboard.Completed += (sender, e) =>
            {
                if (FillBehavior.Stop == storyboard.FillBehavior)
                {
                    m_rotateTransform.Angle = angle;
                    m_translateTransform.X = translateX;
                    m_translateTransform.Y = translateY;
                }
                m_activeStoryboards.Remove (storyboard);
                NotifyInteractiveTransformAnimated();
                NotifyRotateTransformUpdated();
                NotifyTranslateTransformUpdated();
            };

            // The same Begin, Clear, Add order as the other Animate methods; only this storyboard
            // is tracked afterwards.
            storyboard.Begin();
            m_activeStoryboards.Clear();
            m_activeStoryboards.Add (storyboard);
        }
        #endregion // AnimateRotateTranslate ()

        #region BuildRotationAnimation () -----------------------------
        /// <summary>
        /// Adds a Rotation animation to the specified storyboard. Rotation values are in degrees.
        /// </summary>
        /// <param name="storyboard">
        /// Storyboard to add animation to.
        /// </param>
        /// <param name="angle">
        /// Angle to rotate to, in degrees.
        /// </param>
        /// <param name="duration">
        /// Amount of time for rotation.
        /// </param>
        /// <param name="delay">
        /// Amount of time to wait before rotating.
        /// </param>
        public void BuildRotationAnimation (Storyboard storyboard, double angle, double duration, double delay)
        {
            // The Build methods only add animations to a storyboard the caller owns. The caller
            // decides its FillBehavior, starts it, and tracks it. These methods neither touch the
            // active list nor raise any event. Duration and delay are in seconds: a duration of
            // 0.25 with a delay of 1 runs from 1 s to 1.25 s after Begin.
            DoubleAnimation animation = new DoubleAnimation();

            animation.To = angle;
            animation.Duration = new Duration (TimeSpan.FromSeconds (duration));
            animation.BeginTime = TimeSpan.FromSeconds (delay);

            Storyboard.SetTarget (animation, this);
            Storyboard.SetTargetProperty (animation, new PropertyPath (ROTATE_ANGLE));

            storyboard.Children.Add (animation);

            // The handler is attached to the animation, not the storyboard, so it fires when this
            // child finishes even if other children are still running. The final angle is written
            // to the base value only when the caller's storyboard uses FillBehavior.Stop. With
            // HoldEnd the animation keeps holding the value instead.
            animation.Completed += (sender, e) =>
            {
                // FillBehavior is read when the animation completes, not when this method runs, so
                // the caller may set it after calling.
                if (storyboard.FillBehavior == FillBehavior.Stop)
                {
                    m_rotateTransform.Angle = angle;
                }
            };
        }
        #endregion // BuildRotationAnimation ()

        #region BuildScaleAnimation () --------------------------------
        /// <summary>
        /// Adds a Uniform Scale animation to the Storyboard.
        /// </summary>
        /// <param name="storyboard">
        /// Storyboard to add animation to.
        /// </param>
        /// <param name="scale">
        /// Uniform scale to animate to.
        /// </param>
        /// <param name="duration">
        /// Amount of time to scale.
        /// </param>
        /// <param name="delay">
        /// Amount of time to wait before scaling.
        /// </param>
        public void BuildScaleAnimation (Storyboard storyboard, double scale, double duration, double delay)
        {
            DoubleAnimation scaleXAnimation = new DoubleAnimation();
            DoubleAnimation scaleYAnimation = new DoubleAnimation();

            // Both axes get the same target, so the scale is uniform, for example 1.5 on X and 1.5
            // on Y.
            scaleXAnimation.To = scale;
            scaleYAnimation.To = scale;
            scaleXAnimation.Duration = new Duration (TimeSpan.FromSeconds (duration));
            scaleYAnimation.Duration = new Duration (TimeSpan.FromSeconds (duration));
            scaleXAnimation.BeginTime = TimeSpan.FromSeconds (delay);
            scaleYAnimation.BeginTime = TimeSpan.FromSeconds (delay);

            Storyboard.SetTarget (scaleXAnimation, this);
            Storyboard.SetTarget (scaleYAnimation, this);
            Storyboard.SetTargetProperty (scaleXAnimation, new PropertyPath (SCALE_X));
            Storyboard.SetTargetProperty (scaleYAnimation, new PropertyPath (SCALE_Y));

            storyboard.Children.Add (scaleXAnimation);
            storyboard.Children.Add (scaleYAnimation);

            // Only the X animation carries a handler, and it writes both axes. The two animations
            // share duration and delay, so they finish together.
            scaleXAnimation.Completed += (sender, e) =>
            {
                if (storyboard.FillBehavior == FillBehavior.Stop)
                {
                    m_scaleTransform.ScaleX = scale;
                    m_scaleTransform.ScaleY = scale;
                }
            };
        }
        #endregion // BuildScaleAnimation ()

        #region BuildScaleXAnimation () -------------------------------
        /// <summary>
        /// Adds a Scale animation along the X axis to the Storyboard.
        /// </summary>
        /// <param name="storyboard">
        /// Storyboard to add animation to.
        /// </param>
        /// <param name="scaleX">
        /// Scale on the X axis to animate to.
        /// </param>
        /// <param name="duration">
        /// Amount of time to scale.
        /// </param>
        /// <param name="delay">
        /// Amount of time to wait before scaling.
        /// </param>
        public void BuildScaleXAnimation (Storyboard storyboard, double scaleX, double duration, double delay)
        {
            DoubleAnimation scaleAnimation = new DoubleAnimation();

            scaleAnimation.To = scaleX;
            scaleAnimation.Duration = new Duration (TimeSpan.FromSeconds (duration));
            scaleAnimation.BeginTime = TimeSpan.FromSeconds (delay);

            Storyboard.SetTarget (scaleAnimation, this);
            Storyboard.SetTargetProperty (scaleAnimation, new PropertyPath (SCALE_X));

            storyboard.Children.Add (scaleAnimation);

            // The handler writes only ScaleX, so BuildScaleYAnimation is needed to hold the other
            // axis after a Stop storyboard ends.
            scaleAnimation.Completed += (sender, e) =>
            {
                if (storyboard.FillBehavior == FillBehavior.Stop)
                {
                    m_scaleTransform.ScaleX = scaleX;
                }
            };
        }
        #endregion // BuildScaleXAnimation ()

        #region BuildScaleYAnimation () -------------------------------
        /// <summary>
        /// Adds a Scale animation along the Y axis to the Storyboard.
        /// </summary>
        /// <param name="storyboard">
        /// Storyboard to add animation to.
        /// </param>
        /// <param name="scaleY">
        /// Scale on the Y axis to animate to.
        /// </param>
        /// <param name="duration">
        /// Amount of time to scale.
        /// </param>
        /// <param name="delay">
        /// Amount of time to wait before scaling.
        /// </param>
        public void BuildScaleYAnimation (Storyboard storyboard, double scaleY, double duration, double delay)
        {
            DoubleAnimation scaleAnimation = new DoubleAnimation();

            scaleAnimation.To = scaleY;
            scaleAnimation.Duration = new Duration (TimeSpan.FromSeconds (duration));
            scaleAnimation.BeginTime = TimeSpan.FromSeconds (delay);

            Storyboard.SetTarget (scaleAnimation, this);
            Storyboard.SetTargetProperty (scaleAnimation, new PropertyPath (SCALE_Y));

            storyboard.Children.Add (scaleAnimation);

            scaleAnimation.Completed += (sender, e) =>
            {
                if (storyboard.FillBehavior == FillBehavior.Stop)
                {
                    m_scaleTransform.ScaleY = scaleY;
                }
            };
        }
        #endregion // BuildScaleYAnimation ()

        #region BuildTranslateAnimation () ----------------------------
        /// <summary>
        /// Adds a Translation animation to the Storyboard.
        /// </summary>
        /// <param name="storyboard">
        /// Storyboard to add animation to.
        /// </param>
        /// <param name="targetPoint">
        /// Point to translate to.
        /// </param>
        /// <param name="duration">
        /// Amount of time to translate.
        /// </param>
        /// <param name="delay">
        /// Amount of time to wait before translating.
        /// </param>
        public void BuildTranslateAnimation (Storyboard storyboard, Point targetPoint, double duration, double delay)
        {
            DoubleAnimation transXAnimation = new DoubleAnimation();
            // X and Y are read from the Point at this call; the handler below writes the same
            // captured Point.
            transXAnimation.To = targetPoint.X;
            transXAnimation.Duration = new Duration (TimeSpan.FromSeconds (duration));
            transXAnimation.BeginTime = TimeSpan.FromSeconds (delay);

            DoubleAnimation transYAnimation = new DoubleAnimation();
            transYAnimation.To = targetPoint.Y;
            transYAnimation.Duration = new Duration (TimeSpan.FromSeconds (duration));
            transYAnimation.BeginTime = TimeSpan.FromSeconds (delay);

            Storyboard.SetTarget (transXAnimation, this);
            Storyboard.SetTargetProperty (transXAnimation, new PropertyPath (TRANSLATE_X));
            Storyboard.SetTarget (transYAnimation, this);
            Storyboard.SetTargetProperty (transYAnimation, new PropertyPath (TRANSLATE_Y));

            storyboard.Children.Add (transXAnimation);
            storyboard.Children.Add (transYAnimation);

            // Only the X animation has a handler, and it writes both offsets; both animations
            // share duration and delay.
            transXAnimation.Completed += (sender, e) =>
            {
                if (storyboard.FillBehavior == FillBehavior.Stop)
                {
                    m_translateTransform.X = targetPoint.X;
                    m_translateTransform.Y = targetPoint.Y;
                }
            };
        }
        #endregion // BuildTranslateAnimation ()

        #region AnimateRotateScaleTranslate () ----------------------------
        /// <summary>
        /// Animates all three types of interactive transforms at once with the specified animation duration.
        /// </summary>
        /// <param name="angle">
        /// Rotation in degrees to animate to.
        /// </param>
        /// <param name="scaleX">
        /// Scale along X axis to animate to.
        /// </param>
        /// <param name="scaleY">
        /// Scale along Y axis to animate to.
        /// </param>
        /// <param name="translateX">
        /// Center X coordinate to animate to.
        /// </param>
        /// <param name="translateY">
        /// Center Y coordinate to animate to.
        /// </param>
        /// <param name="deceleration">
        /// Deceleration ratio.
        /// </param>
        /// <param name="duration">
        /// Amount of time to animate.
        /// </param>
        public void AnimateRotateScaleTranslate (
            double angle, 
            double scaleX, 
            double scaleY, 
            double translateX, 
            double translateY, 
            double acceleration,
            double deceleration, 
            TimeSpan duration)
        {
            DoubleAnimation destAngle = new DoubleAnimation();
            DoubleAnimation destScaleX = new DoubleAnimation();
            DoubleAnimation destScaleY = new DoubleAnimation();
            DoubleAnimation destTranslateX = new DoubleAnimation();
            DoubleAnimation destTranslateY = new DoubleAnimation();
            Storyboard storyboard = new Storyboard();

            destAngle.To = angle;
            destScaleX.To = scaleX;
            destScaleY.To = scaleY;
            destTranslateX.To = translateX;
            destTranslateY.To = translateY;
            destAngle.Duration = duration;
            destScaleX.Duration = duration;
            destScaleY.Duration = duration;
            destTranslateX.Duration = duration;
            destTranslateY.Duration = duration;
            destAngle.AccelerationRatio = acceleration;
            destAngle.DecelerationRatio = deceleration;
            destScaleX.AccelerationRatio = acceleration;
            destScaleX.DecelerationRatio = deceleration;
            destScaleY.AccelerationRatio = acceleration;
            destScaleY.DecelerationRatio = deceleration;
            destTranslateX.AccelerationRatio = acceleration;
            destTranslateX.DecelerationRatio = deceleration;
            destTranslateY.AccelerationRatio = acceleration;
            destTranslateY.DecelerationRatio = deceleration;
            // The base-value writes in Completed keep all five final values once Stop releases the
            // animated properties.
            storyboard.FillBehavior = FillBehavior.Stop;

            Storyboard.SetTarget (destAngle, this);
            Storyboard.SetTarget (destScaleX, this);
            Storyboard.SetTarget (destScaleY, this);
            Storyboard.SetTarget (destTranslateX, this);
            Storyboard.SetTarget (destTranslateY, this);

            Storyboard.SetTargetProperty (destAngle, new PropertyPath (ROTATE_ANGLE));
            Storyboard.SetTargetProperty (destScaleX, new PropertyPath (SCALE_X));
            Storyboard.SetTargetProperty (destScaleY, new PropertyPath (SCALE_Y));
            Storyboard.SetTargetProperty (destTranslateX, new PropertyPath (TRANSLATE_X));
            Storyboard.SetTargetProperty (destTranslateY, new PropertyPath (TRANSLATE_Y));

            storyboard.Children.Add (destAngle);
            storyboard.Children.Add (destScaleX);
            storyboard.Children.Add (destScaleY);
            storyboard.Children.Add (destTranslateX);
            storyboard.Children.Add (destTranslateY);

            // All four events fire once per completed storyboard, after IsAnimating has already
            // been updated by the Remove below.
            storyboard.Completed += (sender, e) =>
            {
                if (FillBehavior.Stop == storyboard.FillBehavior)
                {
                    m_rotateTransform.Angle = angle;
                    m_scaleTransform.ScaleX = scaleX;
                    m_scaleTransform.ScaleY = scaleY;
                    m_translateTransform.X = translateX;
                    m_translateTransform.Y = translateY;
                }
                m_activeStoryboards.Remove (storyboard);
                NotifyInteractiveTransformAnimated();
                NotifyRotateTransformUpdated();
                NotifyScaleTransformUpdated();
                NotifyTranslateTransformUpdated();
            };

            // The same Begin, Clear, Add order as the other Animate methods; any earlier tracked
            // storyboard stops counting toward IsAnimating.
            storyboard.Begin();
            m_activeStoryboards.Clear();
            m_activeStoryboards.Add (storyboard);
        }
        #endregion // AnimateRotateScaleTranslate ()

        #region NormalizeRotation () ----------------------------------
        /// <summary>
        /// Normalizes the rotation, so that it's within the range of [-180, 180].
        /// </summary>
        public void NormalizeRotation()
        {
            // This reads and writes the base angle. For example, 540 becomes 180, 190 becomes
            // -170, and -190 becomes 170. Both ends are kept as they are, so 180 stays 180 and
            // -180 stays -180. The angle the item shows is unchanged, because each step is a full
            // turn.
            double adjustedAngle = m_rotateTransform.Angle;

            // Each pass removes one full turn, so an angle of 3600 takes ten passes; the cost
            // grows with the size of the angle.
            while (adjustedAngle > 180.0f)
            {
                adjustedAngle -= 360.0f;
            }

            while (adjustedAngle < -180.0f)
            {
                adjustedAngle += 360.0f;
            }

            // A running rotate animation overrides this value on screen until it releases the
            // property.
            m_rotateTransform.Angle = adjustedAngle;
        }
        #endregion // NormalizeRotation ()

        #region OnRestPositionReached ---------------------------------------
        /// <summary>
        /// Called when the rest position is reached.
        /// </summary>
        public void OnRestPositionReached()
        {
            // This raises the event unconditionally, unlike NotifyInteractiveTransformAnimated,
            // which first checks IsAnimating.
            if (RestPositionReached != null)
            {
                RestPositionReached(this, new EventArgs());
            }
        }
        #endregion // OnRestPositionReached

        #endregion // Public Methods 

        #endregion // Public Members

        #region -- Protected Members --------------------------------------------

        #endregion // Protected Members 

        #region -- Private Members ---------------------------------------------

        #region -- Constants ----------------------------------------------

        /// <summary>
        /// Path to the rotate transform angle
        /// </summary>
        private const string ROTATE_ANGLE = "InteractiveTransform.Children[0].Angle";

        /// <summary>
        /// Path to the scale transform X scale
        /// </summary>
        private const string SCALE_X = "InteractiveTransform.Children[1].ScaleX";

        /// <summary>
        /// Path to the scale transform Y scale
        /// </summary>
        private const string SCALE_Y = "InteractiveTransform.Children[1].ScaleY";

        /// <summary>
        /// Path to the translate transform X coordinate
        /// </summary>
        private const string TRANSLATE_X = "InteractiveTransform.Children[2].X";

        /// <summary>
        /// Path to the translate transform Y coordinate
        /// </summary>
        private const string TRANSLATE_Y = "InteractiveTransform.Children[2].Y";

        #endregion // Constants

        #region -- Members ------------------------------------------------

        #region InteractiveTransform--------------------------------------
        /// <summary>
        /// The interactive transform.
        /// </summary>
        public static readonly DependencyProperty InteractiveTransformProperty =
            DependencyProperty.Register (
                       "InteractiveTransform",
                       typeof (TransformGroup),
                       typeof (TransformableObject),
                       new PropertyMetadata (new TransformGroup()));
        /// <summary>
        /// Gets or sets the interactive transform.  This contains RotateTransform, ScaleTransform, and TranslateTransform
        /// </summary>
        /// <value>
        /// A TransformGroup object with the interactive transforms.
        /// </value>
        public TransformGroup InteractiveTransform
        {
            get
            {
                // After construction this always returns the group built in the constructor,
                // unless a caller assigns another group. Assigning another would break the link
                // between the animation paths and the private transform fields written in
                // Completed.
                return (TransformGroup)GetValue (InteractiveTransformProperty);
            }
            set
            {
                SetValue (InteractiveTransformProperty, value);
            }
        }
        #endregion // InteractiveTransform 

        private UIElement m_element;

        /// <summary>
        /// Rotate transform.
        /// </summary>
        private RotateTransform m_rotateTransform = new RotateTransform();

        /// <summary>
        /// Scale transform.
        /// </summary>
        private ScaleTransform m_scaleTransform = new ScaleTransform();

        /// <summary>
        /// Translate transform.
        /// </summary>
        private TranslateTransform m_translateTransform = new TranslateTransform();

        /// <summary>
        /// The active animation storyboards.
        /// </summary>
        private List<Storyboard> m_activeStoryboards = new List<Storyboard>();

        /// <summary>
        /// The most recently started AnimateTranslate storyboard.
        /// </summary>
        private Storyboard m_translateStoryboard;

        #endregion // Members

        #region -- Private Types ------------------------------------------------
        #endregion // Private Types

        #region -- Private Methods ------------------------------------------

        #endregion // Private Methods 

        #endregion // Private Members 

    } // class TransformableObject
} // namespace 
