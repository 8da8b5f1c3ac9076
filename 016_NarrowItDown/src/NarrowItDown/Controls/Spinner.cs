/*
 * A touch-driven spinning arrow that picks a player index. Dragging rotates the arrow by the angle
 * swept around the control's centre, while a Speedometer tracks degrees per second. Releasing fast
 * enough starts a 1.5 s animation that ends on the slot angle of a result chosen in advance, not
 * where the flick would land. On completion the arrow is set to that angle, a milestone is
 * reported, SpinnerStopped delivers the index, and a new result unlike the last is drawn. Hit
 * testing is turned off for a spin and comes back on only when a Show fade-in completes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;

using mivaVel.Extensions;
using mivaVel.Input;
using mivaVel.Table;
using mivaVel.Testing;

using NarrowItDown.Properties;
using NarrowItDown.Resources;

namespace NarrowItDown.Controls
{
    public class Spinner : UserControl
    {
        // Delegate to call external function on selected 
        public delegate void SpinnerStoppedHandler(Object sender, int iValue);
        public event SpinnerStoppedHandler SpinnerStopped;

        #region Private Variables

        // Predefined positions of arrow
        #region Predefined Positions
        private double[] Slots2 = new double[] { 0, 180 };
        /// <summary>
        /// Each table holds one arrow angle in degrees per player index. AssignSlots picks the
        /// table whose length matches MaxNumPlayers.
        /// </summary>
        private double[] Slots3 = new double[] { 0, 90, 180 };
        private double[] Slots4 = new double[] { 0, 90, 180, 270 };
        private double[] Slots5 = new double[] { -30, 30, 90, 180, 270 };
        private double[] Slots6 = new double[] { -30, 30, 90, 150, 210, 270 };
        private double[] Slots7 = new double[] { -30, 30, 60, 120, 150, 210, 270 };
        private double[] Slots8 = new double[] { -30, 30, 60, 120, 150, 210, 240, 300 };
        #endregion

        // Primary container
        private Canvas          mCanvas;

        // Objects for rotation and animation
        private RotateTransform mRotateTransform;
        private Storyboard      _SpinAnimation;

        private DoubleAnimation _AngleAnimation;

        // Arrow
        private BitmapImage     mArrowBmp;
        private BitmapImage     mBlurredArrowBmp;
        private Image           mArrow;

        // Animation objects for animations
        private Storyboard _ShowAnimation;
        private Storyboard _HideAnimation;

        // Result of Spin
        private int iResult;

        // Final angle of the arrow after spin
        private double FinalAngle
        {
            // For example, with 4 players and result 1 this is 180 + 90 = 270 degrees.
            get
            {
                // Arrow animated to [index of new selected player] + Resting angle of the arrow in whatever case
                return 180 + Slots[iResult];
            }
        }

        // Array of locations for the 'invisible' slots.
        // Decided the number of slots by the number of players.
        private double[] Slots;

        private double[] AssignSlots()
        {
            // Player counts outside 2 to 8 return null, leaving FinalAngle with no table to read.
            switch (Params.sParams.MaxNumPlayers)
            {
                case 2:
                    return Slots2;
                case 3:
                    return Slots3;
                case 4:
                    return Slots4;
                case 5:
                    return Slots5;
                case 6:
                    return Slots6;
                case 7:
                    return Slots7;
                case 8:
                    return Slots8;
            }
            return null;
        }

        // The last angle (rotation) of the spinner
        private double _fLastAngle;
        /// <summary>
        /// The speedometer is fed degree deltas, so CurrentSpeed is in degrees per second. The
        /// radian value given to Reset only seeds LastValue, which the speed does not use.
        /// </summary>
        private Speedometer _angleSpeedometer;
        #endregion

        #region Construction
        public Spinner()
        {
            // The slot table must exist before NewResult and before any FinalAngle read.
            Slots = AssignSlots();

            mCanvas = new Canvas();
            mCanvas.Background = ImageLibrary.Spinner.Background.BrushFromBitmap();
            mCanvas.SizeChanged += mCanvas_SizeChanged;
            Content = mCanvas;

            mArrowBmp = new BitmapImage(ImageLibrary.Spinner.Arrow);
            mArrow = new Image();
            mArrow.Source = mArrowBmp;
            mArrow.IsHitTestVisible = false;

            mBlurredArrowBmp = new BitmapImage(ImageLibrary.Spinner.ArrowBlur);

            mRotateTransform = new RotateTransform();
            mRotateTransform.Angle = 0;
            mArrow.RenderTransform = mRotateTransform;

            mCanvas.Children.Add(mArrow);
            Canvas.SetLeft(mArrow, 0);
            Canvas.SetTop(mArrow, 0);

            // Starting at -1 means the first draw can never match a previous result, so it is
            // never bumped.
            iResult = -1;
            NewResult();

            TouchInputManager.AddTouchContactDownHandler(this, ContactDown);
            TouchInputManager.AddTouchContactMoveHandler(this, ContactMove);
            TouchInputManager.AddTouchContactUpHandler(this, ContactUp);

            // Initialize animations
            BuildAnimations();

            _angleSpeedometer = new Speedometer();
        }

        // Resize when appropriate
        private void mCanvas_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The arrow fills the canvas, so rotating about the canvas centre turns it in place.
            mArrow.Width = e.NewSize.Width;
            mArrow.Height = e.NewSize.Height;
        }

        // Build the animations for the object
        private void BuildAnimations()
        {
            // Build standard show/hide animations with faster fade in and a slower fade out
            _ShowAnimation = Params.sParams.SpinnerFadeInTime.BuildFadeInStoryboard(mCanvas, Show_Completed);
            _HideAnimation = Params.sParams.SpinnerFadeOutTime.BuildFadeOutStoryboard(mCanvas, Dissolve_Completed);

            _SpinAnimation = new Storyboard();
            _AngleAnimation = new DoubleAnimation();

            _AngleAnimation.From = 0;
            _AngleAnimation.Duration = new Duration(TimeSpan.FromSeconds(1.5));
            // With FillBehavior.Stop the angle reverts when the animation ends, which is why the
            // completion handler sets the final angle explicitly.
            _AngleAnimation.FillBehavior = FillBehavior.Stop;

            Storyboard.SetTarget(_AngleAnimation, mArrow);
            Storyboard.SetTargetProperty(_AngleAnimation, new PropertyPath("(UIElement.RenderTransform).Angle"));

            _SpinAnimation.Children.Add(_AngleAnimation);
            _SpinAnimation.Completed += storyboard_Completed;
        }
        #endregion

        #region Event Handlers

        private void ContactDown(object sender, TouchContactEventArgs e)
        {
            // The pivot is refreshed from the actual size on every touch, so resizing between
            // touches is followed.
            mRotateTransform.CenterX = mCanvas.ActualWidth / 2;
            mRotateTransform.CenterY = mCanvas.ActualHeight / 2;

            e.TouchContact.Capture(this);
            Point p = e.TouchContact.GetPosition(mCanvas);
            // Angle of the touch around the centre, in radians; ContactMove measures its deltas
            // from this value.
            _fLastAngle = System.Math.Atan2(p.Y - Height/2, p.X - Width/2);

            _angleSpeedometer.Reset(_fLastAngle);
        }

        private void ContactUp(object sender, TouchContactEventArgs e)
        {
            // Only the contact captured in ContactDown may release the spinner and launch a spin.
            if (e.TouchContact.CapturedElement == this)
            {
                e.TouchContact.Release();

                // The sign of the speed carries direction, so the threshold is checked on its
                // absolute value.
                if( _angleSpeedometer.SpeedDefined && System.Math.Abs(_angleSpeedometer.CurrentSpeed) > Params.sParams.MinimumSpinnerSpeed)
                    Spin(_angleSpeedometer.CurrentSpeed);
            }
        }

        private void ContactMove(object sender, TouchContactEventArgs e)
        {
            // Rotate arrow with our contact
            if (e.TouchContact.CapturedElement == this)
            {
                Point p = e.TouchContact.GetPosition(mCanvas);

                double fCurrentAngle    = System.Math.Atan2(p.Y - Height / 2, p.X - Width / 2);
                // The delta is wrapped into −180..180 so crossing the Atan2 seam doesn't jump. For
                // example, moving from 179° to −179° gives −358, which becomes +2.
                double fDeltaAngle      = (fCurrentAngle - _fLastAngle).Rad2Deg();

                if( fDeltaAngle > 180)
                    fDeltaAngle -= 360;
                else if( fDeltaAngle < -180 )
                    fDeltaAngle += 360;

                // Calculate speed
                _angleSpeedometer.UpdateIncrement(fDeltaAngle);

                // Keeps the displayed angle within 0 to 360 degrees while dragging.
                double fNewAngle    = mRotateTransform.Angle + fDeltaAngle; 

                if( fNewAngle < 0)
                    fNewAngle += 360;
                else if( fNewAngle > 360)
                    fNewAngle -= 360;

                mRotateTransform.Angle = fNewAngle;

                p = e.TouchContact.GetPosition(mCanvas);
                // The new touch angle becomes the base for the next move's delta.
                _fLastAngle = System.Math.Atan2(p.Y - Height / 2, p.X - Width / 2);
            }
        }
        #endregion

        #region Spinning 
        private void Spin(double fSpeed)
        {
            // Above this speed the blurred arrow is shown until the spin completes.
            if (System.Math.Abs(fSpeed) > Params.sParams.SpinnerBlurThreshold)
                mArrow.Source = mBlurredArrowBmp; 

            this.IsHitTestVisible = false;

            double fCurrentAngle = mRotateTransform.Angle;

            // Brings the start angle into the range −360 to 360 so the animation doesn't replay
            // extra turns carried over from dragging.
            while (fCurrentAngle > 360)
                fCurrentAngle -= 360;

            while (fCurrentAngle < -360)
                fCurrentAngle += 360; 

            _AngleAnimation.From = fCurrentAngle;
            // Full turns are the degrees covered in 1.5 s divided by 360, then rounded. For
            // example, 800°/s gives 1200/360 ≈ 3.33, so 3 turns; with FinalAngle 270 the end is
            // 1350.
            double iFullSpins   = System.Math.Round(fSpeed * _AngleAnimation.Duration.TimeSpan.TotalSeconds / 360);
            double fEndAngle  = iFullSpins * 360 + FinalAngle;

            // A negative speed rounds to negative turns, and one more turn back is taken so the
            // arrow still moves backwards to the slot.
            if( fSpeed < 0 )
                fEndAngle -= 360;

            _AngleAnimation.To = fEndAngle;

            // Begin spin
            _SpinAnimation.Begin();
        }

        // Figure out who should be next
        private void NewResult()
        {
            // Pick a number at random
            int iNewIndex = TableManager.Random.Next(Params.sParams.MaxNumPlayers);

            // Make sure it's not the same as last one
            if (iNewIndex == iResult)
                iNewIndex = (iNewIndex + 1) % Params.sParams.MaxNumPlayers;

            iResult = iNewIndex;
        }

        private void storyboard_Completed(object sender, EventArgs e)
        {
            // The sharp arrow comes back even if the blurred one was shown for a fast spin.
            mArrow.Source = mArrowBmp; 

            // At finish, set angle
            mRotateTransform.Angle = FinalAngle;

            var spinnerResultMilestone = new Milestone("Spinner-Result");
            // FinalAngle is read before NewResult changes iResult, so the milestone and the event
            // both report the slot the arrow landed on.
            spinnerResultMilestone.Attach(new MilestoneProperty("Final-Angle", FinalAngle, 0));

            TableManager.TestManager.ProcessMilestone(spinnerResultMilestone);

            // Call outside function! 
            // Selected!
            if (SpinnerStopped != null)
                SpinnerStopped(this, iResult);

            // Set new player to be
            NewResult();
        }
        #endregion

        #region Visibility
        public void Hide()
        {
            // Input is disabled before fading, and the canvas is collapsed only when the fade-out
            // finishes.
            IsHitTestVisible = false;
            _HideAnimation.Begin();
        }

        private void Dissolve_Completed(object sender, EventArgs e)
        {
            Visibility = Visibility.Collapsed;
        }

        public void Show()
        {
            // Made visible at once so the fade-in can be seen; input is enabled only in
            // Show_Completed.
            _ShowAnimation.Begin();
            Visibility = Visibility.Visible;
        }

        private void Show_Completed(object sender, EventArgs e)
        {
            IsHitTestVisible = true;
        }
        public void Stop()
        {
            // Stopping the storyboard drops the animated angle, and the arrow is then reset to 0
            // with its sharp image.
            _SpinAnimation.Stop();

            mArrow.Source = mArrowBmp;
            mRotateTransform.Angle = 0;
        }
        #endregion
    }
}
