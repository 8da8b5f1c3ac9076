/*
 * Shows a row of star images, one lit star per remaining life, inside a rounded border. Reset must
 * run before LifeLost or LifeWon, because it builds the image array and fills every slot with a
 * lit star. Each loss or gain points one shared bounce storyboard at the affected star and starts
 * a timer that swaps that star's picture partway through the bounce. It then reports a milestone
 * with the remaining count to the test manager. Lives are lost from the right and regained from
 * the left, so iStarsOn is the index of the first dim star.
 */
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System;

using mivaVel.Extensions;
using mivaVel.Input;
using mivaVel.Table;
using mivaVel.Testing;

using NarrowItDown.Properties;
using NarrowItDown.Resources;

namespace NarrowItDown.Controls
{
    public class LifesLeft : UserControl
    {

        private BitmapImage             m_LifeOn;
        private BitmapImage             m_LifeOff;
        private Brush                   mBorderBrush;

        private int                     iTotalStars;
        private int                     iStarsOn;
        private Image[]                 mImages;

        DoubleAnimationUsingKeyFrames   xScaleAnimation;
        DoubleAnimationUsingKeyFrames   yScaleAnimation;
        Storyboard                      lifeAnimation; 
        private bool                    hasRan;

        private Canvas                  m_panel;
        private Border                  m_border; 

        public LifesLeft(int iNumOfTries)
        {
            //create pannel
            m_panel = new Canvas();
            // This is an initial width only; Reset recomputes it from the real life count.
            m_panel.Width = iNumOfTries * Params.sParams.StarSize;
            m_panel.Height = Params.sParams.StarSize;

            mBorderBrush = new SolidColorBrush(Params.sParams.LifesLeftBackgroundColor);

            // Add border
            m_border = new Border();
            m_border.Background = mBorderBrush;
            m_border.BorderBrush = mBorderBrush;
            m_border.BorderThickness = new Thickness(2);
            m_border.CornerRadius = new CornerRadius(10);

            m_border.Child = m_panel;


            //create image controllers
            m_LifeOn = new BitmapImage(ImageLibrary.Star.Lit);
            m_LifeOff = new BitmapImage(ImageLibrary.Star.Dim);

            iTotalStars = 0;
            iStarsOn = 0;

            Content = m_border; 


            // Create Animation objects
            var frames = new Extensions.KeyFramePair[Params.sParams.LifeStarBounceCount];
            // One key frame per bounce step: frame i takes its value from LifeStarSizeFrames[i] at
            // time i × LifeStarFrameLength × 1000, so that table needs at least
            // LifeStarBounceCount entries.
            for (int i = 0; i < frames.Length; i++)
            {
                frames[i] = new Extensions.KeyFramePair(Params.sParams.LifeStarSizeFrames[i], i * Params.sParams.LifeStarFrameLength * 1000);
            }
            
            // The last frame sits at (n − 1) × frame length, so this is half the animation. With 5
            // frames of 0.1 s it is 0.2 s, and the picture swaps at the middle of the bounce.
            var faceChangeDelay = Params.sParams.LifeStarFrameLength * (frames.Length - 1) / 2.0; 

            // The timer fires once per life change, because its tick handler stops it again.
            replaceFaceTimer = new DispatcherTimer();
            replaceFaceTimer.Interval = TimeSpan.FromSeconds(faceChangeDelay);
            replaceFaceTimer.Tick += replaceFaceTimer_Tick;

            xScaleAnimation = new DoubleAnimationUsingKeyFrames();
            yScaleAnimation = new DoubleAnimationUsingKeyFrames();

            // Both axes get the same frames, so the star scales evenly in width and height.
            xScaleAnimation.KeyFrames.BuildFrames<SplineDoubleKeyFrame>(frames);
            yScaleAnimation.KeyFrames.BuildFrames<SplineDoubleKeyFrame>(frames);

            lifeAnimation = new Storyboard();
            lifeAnimation.Children.Add(xScaleAnimation);
            lifeAnimation.Children.Add(yScaleAnimation);

            // Tracks whether the storyboard has ever begun, so Stop is only called on a storyboard
            // that was started.
            hasRan = false;
        }


        /// <summary>
        /// Applies the picture chosen by the last LifeLost or LifeWon to the star recorded then,
        /// then stops the timer.
        /// </summary>
        private void replaceFaceTimer_Tick(object sender, EventArgs e)
        {
            mImages[faceChanged].Source = mNewFace;
            (sender as DispatcherTimer).Stop(); 
        }

        /// <summary>
        /// Set just before the timer starts. A second life change before the tick overwrites both
        /// fields, so only the latest pending swap is applied.
        /// </summary>
        private int faceChanged;
        private BitmapImage mNewFace;
        private DispatcherTimer replaceFaceTimer;

        /// <summary>
        /// Decrements first, so the animated star is the rightmost lit one. It expects at least one
        /// lit star, since the index is used without a range check.
        /// </summary>
        public void LifeLost()
        {
            iStarsOn--;

            // Stops the previous bounce before the shared storyboard is retargeted at another
            // star.
            if (hasRan)
                lifeAnimation.Stop();

            Image i = mImages[iStarsOn];
            Storyboard.SetTarget(xScaleAnimation, i);
            Storyboard.SetTarget(yScaleAnimation, i);

            // These paths reach the ScaleTransform that Reset puts on every star.
            Storyboard.SetTargetProperty(xScaleAnimation, new PropertyPath("(UIElement.RenderTransform).ScaleX"));
            Storyboard.SetTargetProperty(yScaleAnimation, new PropertyPath("(UIElement.RenderTransform).ScaleY"));

            faceChanged = iStarsOn;
            mNewFace = m_LifeOff;

            lifeAnimation.Begin();
            hasRan = true;
            replaceFaceTimer.Start();
            
			var LifeLostMilestone = new Milestone("Life-Lost");

            // Reports the count after the loss, e.g. 2 when one of three lives was just lost.
            LifeLostMilestone.Attach(new MilestoneProperty("Life-Left", iStarsOn));

            TableManager.TestManager.ProcessMilestone(LifeLostMilestone);
        }

        public void LifeWon()
        {
            // At full lives nothing animates, but the milestone below is still sent with the
            // unchanged count.
            if (iStarsOn < iTotalStars)
            {
                if (hasRan)
                    lifeAnimation.Stop();

                Image i = mImages[iStarsOn];
                Storyboard.SetTarget(xScaleAnimation, i);
                Storyboard.SetTarget(yScaleAnimation, i);

                Storyboard.SetTargetProperty(xScaleAnimation, new PropertyPath("(UIElement.RenderTransform).ScaleX"));
                Storyboard.SetTargetProperty(yScaleAnimation, new PropertyPath("(UIElement.RenderTransform).ScaleY"));

                faceChanged = iStarsOn;
                mNewFace = m_LifeOn;
                lifeAnimation.Begin();
                hasRan = true;
                replaceFaceTimer.Start();
                // Incremented after the animation setup, so the target was the first dim star. For
                // example, with 2 of 3 lit, mImages[2] bounces and the count becomes 3.
                iStarsOn++;
            }
			
            var LifeWonMilestone = new Milestone("Life-Won");

            LifeWonMilestone.Attach(new MilestoneProperty("Life-Left", iStarsOn));

            TableManager.TestManager.ProcessMilestone(LifeWonMilestone);
        }

        public int Lifes
        {
            get
            {
                return iStarsOn;
            }
        }

        /// <summary>
        /// Rebuilds every star image, so any earlier array, animation target or pending swap index
        /// refers to the old images.
        /// </summary>
        public void Reset(int iNumOfLifes)
        {
            m_panel.Children.Clear();
            mImages = new Image[iNumOfLifes];
            iTotalStars = iNumOfLifes;
            iStarsOn = iTotalStars;

            m_panel.Width = iNumOfLifes * Params.sParams.StarSize;

            for (int i = 0; i < iTotalStars; i++)
            {
                mImages[i] = new Image();
                mImages[i].Height = Params.sParams.StarSize;
                mImages[i].Source = m_LifeOn;

                var scale = new ScaleTransform();
                // Centres the scale on the star so the bounce grows and shrinks in place instead
                // of from its top-left corner.
                scale.CenterX = Params.sParams.StarSize / 2;
                scale.CenterY = Params.sParams.StarSize / 2;
                scale.ScaleX = 1;
                scale.ScaleY = 1;

                mImages[i].RenderTransform = scale;

                m_panel.Children.Add(mImages[i]);
                // Stars sit side by side, each StarSize wide, matching the panel width set above.
                Canvas.SetLeft(mImages[i], i * Params.sParams.StarSize);
                Canvas.SetTop(mImages[i], 0);
            }
        }

        public bool HasAllLifes()
        {
            return (iStarsOn == iTotalStars);
        }
    }
}
