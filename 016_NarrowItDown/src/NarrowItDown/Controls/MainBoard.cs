/*
 * Builds a board surface: the constructor adds a Canvas to the given layout collection and puts
 * the spinner on it, and the other methods place and animate the activity chooser, image cards,
 * bank words and the end-of-game display on that canvas. Cards are supplied through SetCards and
 * reach the canvas by shuffling, by tossing from a parking control, or by adding at points. A
 * counter tracks those additions and removals and is exposed as CardsLeft. A chosen card is sunk
 * into a player panel's well, then a timer creates a secret card there, and RevealSecretCard later
 * grows an EOG element from that well to the canvas center, with an optional star reward.
 * SetActivityChooser has to run before the canvas first resizes, because TransformCanvas
 * dereferences the chooser.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using mivaVel.Controls;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using System.Windows.Ink;
using System.Windows.Media.Imaging;
using NarrowItDown.Controls;
using NarrowItDown.Resources;
using mivaVel.Extensions;
using mivaVel.Table;

namespace NarrowItDown.Controls
{
    public class MainBoard
    {
        #region Constants

        private const double kPhyllotacticAngle = 137.5; // The golden angle, used in pinecones, sunflowers, etc. It spreads a number of points placed around a center
        /// <summary>
        /// Half of each size, divided by 1.05 and reduced by CardDropRadius, gives the horizontal
        /// and vertical reach of the toss spiral; for example a CardDropRadius of 20 gives 320 /
        /// 1.05 - 20 ≈ 284.8 horizontally.
        /// </summary>
        private const double kTossAreaWidth = 640.0;
        private const double kTossAreaHeight = 480.0;

        #endregion Constants

        #region Fields
        /// <summary>
        /// The board's own surface; everything the board shows is a direct child of it, and
        /// Contains and RemoveCard look only at these children.
        /// </summary>
        private Canvas mCanvas;
        /// <summary>
        /// Cards given to SetCards, addressed by index in AddItems, TossCard and
        /// AnimateSecretImage; null until SetCards, which RemoveAllCards checks, while
        /// ShuffleCards, AddItems and the tossing and shrinking methods need it set.
        /// </summary>
        private ImageCard[] mCards;
        private Spinner mSpinner;
        private ActivityChooserBase m_activityChooser;
        private StarsReward m_reward;
        /// <summary>
        /// Scale factors stored by SetRecovery and read each time a method lays something out,
        /// applied to the spinner, chooser, cards, EOG and reward; the default of 1 leaves sizes
        /// unchanged.
        /// </summary>
        private double m_HorizontalRecovery = 1.0;
        private double m_VerticalRecovery = 1.0;
        /// <summary>
        /// Words created by the last CreateBankWords call, kept so RemoveBankWords can zoom them
        /// out and take them off the canvas.
        /// </summary>
        private BankWord[] m_BankWords;
        /// <summary>
        /// Held in a field so StopSinking can stop the running sink animation; each SinkCard call
        /// replaces it.
        /// </summary>
        private Storyboard mSinkStoryboard;
        /// <summary>
        /// The pending secret-card timer, replaced by each CreateSecretCard call and stopped by
        /// StopSinking.
        /// </summary>
        private DispatcherTimer mCreateSecretCardTimer;
        /// <summary>
        /// Re-enables touches on the EOG after EOGTouchDelay; HideEOG stops it if it has not fired
        /// yet.
        /// </summary>
        private DispatcherTimer mEnableEOGtimer;
        private EOG mEndOfGame;
        /// <summary>
        /// Cards added minus cards removed through this class's methods, not a count of canvas
        /// children; ShuffleCards resets it to the array length.
        /// </summary>
        private int iCardCount;


        /// <summary>
        /// Occurs when the spinner has finished spinning.
        /// </summary>
        public event Spinner.SpinnerStoppedHandler SpinnerStopped;

        /// <summary>
        /// Occurs when the End of Game grid is pressed.
        /// </summary>
        public event EndOfGameHandler EndOfGamePressed;

        #endregion Fields

        #region Methods

        /// <summary>
        /// Initializes a new instance of the MainBoard class.
        /// </summary>
        /// <param name="layout">Canvas to be used as a layout surface.</param>
        public MainBoard(UIElementCollection layout)
        {
            mCanvas = new Canvas();
            // Every layout size change re-centers the spinner and the activity chooser for the new
            // size.
            mCanvas.SizeChanged += (sender, e) => TransformCanvas(e.NewSize);
            layout.Add(mCanvas);

            // Fill with default values.
            mCards = null;

            // The spinner is added to the canvas once and starts collapsed; ShowSpinner and
            // HideSpinner only toggle it, and its stop event is relayed through
            // mSpinner_SpinnerStopped.
            mSpinner = new Spinner();
            mSpinner.SpinnerStopped += mSpinner_SpinnerStopped;
            mSpinner.Visibility = Visibility.Collapsed;
            iCardCount = 0;
            mCanvas.Children.Add(mSpinner);
        }

        /// <summary>
        /// Centers the spinner and the chooser in newSize with one scale transform shared by both;
        /// that transform scales about each element's top-left corner, so the offsets use the
        /// scaled width and height. For 1024x768 with factors of 1, the spinner side is 768 * 0.8 =
        /// 614.4, its left is (1024 - 614.4) / 2 = 204.8 and its top is (768 - 614.4) / 2 = 76.8.
        /// </summary>
        public void TransformCanvas(Size newSize)
        {
            // Scale transform for the pending recoveries
            ScaleTransform mainScale = new ScaleTransform();
            mainScale.ScaleX = m_HorizontalRecovery;
            mainScale.ScaleY = m_VerticalRecovery;

            // Scale the spinner
            var spinnerSize = Math.Min(newSize.Width, newSize.Height) * 0.8;
            mSpinner.Width = spinnerSize;
            mSpinner.Height = spinnerSize;
            mSpinner.RenderTransform = mainScale;
            Canvas.SetLeft(mSpinner, (newSize.Width - mSpinner.Width * m_HorizontalRecovery) / 2);
            Canvas.SetTop(mSpinner, (newSize.Height - mSpinner.Height * m_VerticalRecovery) / 2);

            // Position the activity chooser
            m_activityChooser.Control.RenderTransform = mainScale;
            // The chooser's size comes from its Width() and Height() methods, not from the
            // control's rendered size.
            Canvas.SetLeft(m_activityChooser.Control, (newSize.Width - m_activityChooser.Width() * m_HorizontalRecovery) / 2);
            Canvas.SetTop(m_activityChooser.Control, (newSize.Height - m_activityChooser.Height() * m_VerticalRecovery) / 2);
        }

        /// <summary>
        /// Gives the host the canvas, the only element through which the board appears in the
        /// layout.
        /// </summary>
        public UIElement UIElement
        {
            get { return mCanvas; }
        }

        /// <summary>
        /// When the spinner has completed its rotation.
        /// </summary>
        /// <param name="sender">Spinner who called the event.</param>
        
        private void mSpinner_SpinnerStopped(object sender, int iValue)
        {
            // The spinner is hidden before the event is forwarded, so subscribers already see it
            // gone; iValue is passed on unchanged.
            mSpinner.Hide();

            // forward the event to those who are interested
            if (SpinnerStopped != null)
                SpinnerStopped(this, iValue);
        }
        
        #region Card handling.
        /// <summary>
        /// True only for direct children of the canvas.
        /// </summary>
        public bool Contains(ImageCard card)
        {
            return mCanvas.Children.Contains(card);
        }

        /// <summary>
        /// Converts sourcePoint from source's coordinates into the canvas's, so the card appears at
        /// the same on-screen spot it was dropped on.
        /// </summary>
        public void AddCardAt(ImageCard card, UIElement source, Point sourcePoint)
        {
            GeneralTransform uiConversion = source.TransformToVisual(mCanvas);
            Point boardPoint = uiConversion.Transform(sourcePoint);
            AddCardAt(card, boardPoint);
        }
        /// <summary>
        /// Offsets by half of DisplaySize so the card is centered on the point: a point of (500,
        /// 400) with a DisplaySize of 100 gives a translation of (450, 350). The card must not
        /// already be on the canvas, and the counter is always incremented.
        /// </summary>
        private void AddCardAt(ImageCard card, Point boardPoint)
        {
            card.TranslateTransform.X = boardPoint.X - Params.sParams.DisplaySize / 2;
            card.TranslateTransform.Y = boardPoint.Y - Params.sParams.DisplaySize / 2;

            mCanvas.Children.Add(card);
            iCardCount++;
        }
        /// <summary>
        /// Keeps the card's current transforms; like AddCardAt, it expects a card not yet on the
        /// canvas.
        /// </summary>
        public void AddCard(ImageCard card)
        {
            mCanvas.Children.Add(card);
            iCardCount++;
        }
        public void RemoveCard(ImageCard card)
        {
            // The count only drops when the card really was a child, so removing the same card
            // twice does not skew CardsLeft.
            if (mCanvas.Children.Contains(card))
            {
                mCanvas.Children.Remove(card);
                iCardCount--;
            }
        }
        /// <summary>
        /// Scatters the given cards over a fixed 1024x768 area, whatever the canvas size. Because
        /// cardSize equals DisplaySize, X is Random(1024 - 2 * cardSize) and ranges from 0 to
        /// usefulWidth - 1; with a DisplaySize of 100 that is 0 to 823. The angle is a whole number
        /// of degrees from 0 to 359.
        /// </summary>
        public void AddItems(int[] discardedItems)
        {
            double width = 1024;
            double height = 768;
            double cardSize = Params.sParams.DisplaySize;
            int usefulWidth = (int)(width - 2 * cardSize);
            int usefulHeight = (int)(height - 2 * cardSize);
            // Each value is used as an index into mCards, and that card must not already be on the
            // canvas.
            foreach (int discardedItem in discardedItems)
            {
                mCards[discardedItem].TranslateTransform.X = TableManager.Random.Next(usefulWidth) + cardSize - Params.sParams.DisplaySize;
                mCards[discardedItem].TranslateTransform.Y = TableManager.Random.Next(usefulHeight) + cardSize - Params.sParams.DisplaySize;
                mCards[discardedItem].RotateTransform.Angle = TableManager.Random.Next(360);
                mCanvas.Children.Add(mCards[discardedItem]);
                iCardCount++;
            }
        }
        public int CardsLeft
        {
            get
            {
                // Reports the counter, so it is only right as long as every card enters and leaves
                // the canvas through this class.
                return iCardCount;
            }
        }

        public void RemoveAllCards()
        {
            // Lets this run before SetCards; RemoveCard skips cards that are not on the canvas, so
            // the counter drops only for those actually removed.
            if (mCards == null) 
            {
                return;
            }
            foreach (ImageCard c in mCards)
            {
                RemoveCard(c);
            }
        }
        #endregion

        // Not used
        void AnimateSecretImage(int iSelectedItem)
        {
            ImageCard card = mCards[iSelectedItem];
            RemoveCard(card);
        }

        public void ShowSpinner()
        {
            mSpinner.Show();
        }
        public void HideSpinner()
        {
            mSpinner.Visibility = Visibility.Collapsed;
        }

        // Shows a new bank word at random position, and toss it away.
        public void ShowBankWord(string bankWord)
        {
            // Not hit-testable, so touches pass through the passing word to the cards beneath.
            TextBlock label = new TextBlock();
            label.IsHitTestVisible = false;
            label.Text = bankWord;
            label.Foreground = new SolidColorBrush(Colors.White);
            label.Opacity = Params.sParams.BankWordOpacity;
            label.FontSize = Params.sParams.BankWordSize;

            RotateTransform rotateTransform = new RotateTransform();
            rotateTransform.Angle = TableManager.Random.NextDouble() * 360.0;
            label.RenderTransform = rotateTransform;

            Storyboard storyboard = new Storyboard();

            // The word's left edge slides from 0 to 1024 while its top moves between two random
            // heights within 768, both over the same duration, so it crosses the area on a slanted
            // path.
            DoubleAnimation left = new DoubleAnimation();
            left.From = 0;
            left.To = 1024;
            left.Duration = new Duration(TimeSpan.FromSeconds(Params.sParams.BankWordAnimationDuration));

            DoubleAnimation top = new DoubleAnimation();
            top.From = TableManager.Random.NextDouble() * 768;
            top.To = TableManager.Random.NextDouble() * 768;
            top.Duration = new Duration(TimeSpan.FromSeconds(Params.sParams.BankWordAnimationDuration));

            // No field keeps the label, so the Completed handler below is the only place that
            // removes it.
            mCanvas.Children.Add(label);

            Storyboard.SetTarget(left, label);
            Storyboard.SetTargetProperty(left, new PropertyPath("(Canvas.Left)"));
            storyboard.Children.Add(left);

            Storyboard.SetTarget(top, label);
            Storyboard.SetTargetProperty(top, new PropertyPath("(Canvas.Top)"));
            storyboard.Children.Add(top);

            storyboard.Completed += (sender, e) =>
            {
                mCanvas.Children.Remove(label);
            };

            storyboard.Begin();
        }

        /// <summary>
        /// Resets every card, gathers all of them at the screen center, and then tosses them one
        /// after another onto a spiral around the canvas center. Card k starts after a delay of k *
        /// CardShuffleDelay, and touches stay off until the whole shuffle is over.
        /// </summary>
        public void ShuffleCards()
        {
            double delay = 0;
            iCardCount = mCards.Length;
            double theta = 0;
            double radius = 1;
            double centerX = mCanvas.ActualWidth/2;                        // Center coordinates
            double centerY = mCanvas.ActualHeight/2;
            foreach (var card in mCards)
            {
                // Turns off IsRSTEnabled and resets scale, position and angle, so every shuffle
                // starts from the same state whatever was done to the cards before.
                card.IsRSTEnabled = false;
                card.ScaleTransform.ScaleX = m_HorizontalRecovery;
                card.ScaleTransform.ScaleY = m_VerticalRecovery;
                card.TranslateTransform.X = (Params.sParams.ScreenWidth - card.Width) / 2;            // The cards start at the center of the screen
                card.TranslateTransform.Y = (Params.sParams.ScreenHeight - card.Height) / 2;
                card.RotateTransform.Angle = 0;
                // Only cards not already on the canvas are added, which avoids adding one twice;
                // those cards get the next Z index.
                if (!mCanvas.Children.Contains(card))
                {
                    mCanvas.Children.Add(card);
                    card.SetZIndex(card.NextZIndex);
                }
                // Each card has a CardShuffleZReorderProbability chance of moving to a fresh Z
                // index, which mixes the stacking order.
                if (TableManager.Random.NextDouble() < Params.sParams.CardShuffleZReorderProbability)
                {
                    card.AssignNextZIndex();
                }

                var target = new Point();
                // The distance factor is sqrt(radius / count), and radius runs from 1 to count, so
                // the last card reaches the full reach. With 4 cards the factors are 0.5, 0.707,
                // 0.866 and 1. Half the card size is subtracted so the card's center sits on the
                // spiral point.
                target.X = Math.Sin(theta) * Math.Sqrt(radius / iCardCount) * (kTossAreaWidth / 2 / 1.05 - Params.sParams.CardDropRadius) + centerX - card.Width / 2;
                target.Y = Math.Cos(theta) * Math.Sqrt(radius / iCardCount) * (kTossAreaHeight / 2 / 1.05 - Params.sParams.CardDropRadius) + centerY - card.Height / 2;
                theta += kPhyllotacticAngle;
                radius++;

                TossCard(delay, target, card);
                // The delay grows after each toss, so the first card has no delay.
                delay += Params.sParams.CardShuffleDelay;
                card.IsHitTestVisible = false;

                // Allow touches back after the shuffling.
                if (card == mCards.Last())
                {
                    DispatcherTimer wait = new DispatcherTimer();
                    wait.Interval = TimeSpan.FromSeconds(delay + Params.sParams.CardShuffleTime);
                    wait.Tick += ((object s, EventArgs e) =>
                    {
                        DispatcherTimer waitTimer = s as DispatcherTimer;
                        // The timer stops itself on its first tick, so touches are re-enabled
                        // once.
                        waitTimer.Stop();
                        foreach (var wcard in mCards)
                        {
                            wcard.IsHitTestVisible = true;
                        }
                    });
                    wait.Start();
                }
            }
        }

        /// <summary>
        /// Gives the card a random rotation from -180 up to 180 degrees on its way to the target;
        /// delay postpones the start, and CardShuffleTime is passed as the duration.
        /// </summary>
        private void TossCard(double delay, Point targetLocation, ImageCard card)
        {
            double rotate = TableManager.Random.NextDouble() * 360.0 - 180.0;

            card.AnimateRotateTranslate(rotate, targetLocation.X, targetLocation.Y, 0, 0, TimeSpan.FromSeconds(Params.sParams.CardShuffleTime), TimeSpan.FromSeconds(delay));
        }

        /// <summary>
        /// Passing null, as RevealSecretCard does, shrinks every card. FillBehavior.Stop makes the
        /// scale return to its base value when the storyboard ends, and releasing touch capture
        /// stops a held card from receiving further input.
        /// </summary>
        public void ShrinkRemainigCards(ImageCard chosenCard)
        {
            foreach (var card in mCards)
            {
                if (card != chosenCard)
                {
                    card.ReleaseTouchCapture();
                    Storyboard storyBoard = new Storyboard();
                    storyBoard.FillBehavior = FillBehavior.Stop;
                    card.BuildScaleAnimation(storyBoard, 0, Params.sParams.CardShrinkTime, 0);
                    card.IsHitTestVisible = false;
                    storyBoard.Begin();
                }
            }
        }

        public void SinkCard(ImageCard card, PlayerPanel panel, double panelOrientation)
        {
            Well well = panel.Well;

            mSinkStoryboard = new Storyboard();
            mSinkStoryboard.FillBehavior = FillBehavior.Stop;

            // After normalizing the card's angle, the target is moved by 360 when the gap exceeds
            // 180 degrees, so the card turns the shorter way. A card at 10 with a panel at 350
            // gives a gap of 340, so the target becomes -10 and the card turns 20 degrees instead
            // of 340.
            card.NormalizeRotation();
            double rotationDiff = panelOrientation - card.RotateTransform.Angle;
            if (rotationDiff > 180)
            {
                panelOrientation -= 360;
            }
            else if (rotationDiff < -180)
            {
                panelOrientation += 360;
            }

            card.BuildRotationAnimation(mSinkStoryboard, panelOrientation, Params.sParams.SinkRotationTime, 0);

            // The well center is converted into canvas coordinates and moved by half the card
            // size, so the card ends centered on the well.
            Point cardTarget = panel.WellCenter(mCanvas);
            cardTarget.X -= card.Width / 2;
            cardTarget.Y -= card.Height / 2;
            card.BuildTranslateAnimation(mSinkStoryboard, cardTarget, Params.sParams.SinkRotationTime, 0);

            // The three phases run in sequence: rotation and translation from 0, the shrink after
            // SinkRotationTime, and the flip after the rotation and shrink times together.
            card.BuildScaleAnimation(mSinkStoryboard, Params.sParams.SinkShrinkTarget, Params.sParams.SinkShrinkTime, Params.sParams.SinkRotationTime);

            bool isFlippable = false;
            // Abs covers orientations shifted by 360 above; within 1 degree of ±90 or ±270 the
            // card flips on X, otherwise on Y.
            if (Math.Abs(Math.Abs(panelOrientation) - 90) < 1)
            {
                isFlippable = true;
            }
            else if (Math.Abs(Math.Abs(panelOrientation) - 270) < 1)
            {
                isFlippable = true;
            }

            if (isFlippable)
            {
                card.BuildScaleXAnimation(mSinkStoryboard, 0, Params.sParams.SinkFlipTime, Params.sParams.SinkShrinkTime + Params.sParams.SinkRotationTime);
            }
            else
            {
                card.BuildScaleYAnimation(mSinkStoryboard, 0, Params.sParams.SinkFlipTime, Params.sParams.SinkShrinkTime + Params.sParams.SinkRotationTime);
            }

            card.IsHitTestVisible = false;
            mSinkStoryboard.Begin();
            // The timer delay is the sum of the three phase times, so the secret card is created
            // when the flip has finished.
            CreateSecretCard(card.Image, card.Label, well, Params.sParams.SinkFlipTime + Params.sParams.SinkShrinkTime + Params.sParams.SinkRotationTime);
        }

        private void CreateSecretCard(ImageSource bitmapImage, String label, Well well, double delay)
        {
            // Replacing the field means StopSinking can only stop the most recent timer. The tick
            // stops the timer first, so it runs once, then builds the secret card, hands it to the
            // well and places it.
            mCreateSecretCardTimer = new DispatcherTimer();
            mCreateSecretCardTimer.Interval = TimeSpan.FromSeconds(delay);
            mCreateSecretCardTimer.Tick += ((object sender, EventArgs e) =>
            {
                mCreateSecretCardTimer.Stop();

                SecretCard secretCard = new SecretCard(bitmapImage, label);
                well.SetSecretCard(secretCard);

                secretCard.Place();
            });
            mCreateSecretCardTimer.Start();
        }

        public void RevealSecretCard(ImageSource bitmapImage, String label, PlayerPanel panel, double panelOrientation, int numStars)
        {
            // Shrinks every card, reveals the well and builds the EOG at the well center, rotated
            // to the panel. The EOG then moves to the canvas center, its scale grows once that
            // move is over, and it spins through 1800 degrees (five turns) from the start.
            ShrinkRemainigCards(null);

            panel.Well.Reveal();

            // Create the End of Game
            if (bitmapImage != null)
            {
                mEndOfGame = new EOG(String.Empty);
                mEndOfGame.Background = bitmapImage.BrushFromBitmap();
                mEndOfGame.OpacityMask = ImageLibrary.CircleMask.BrushFromBitmap();
            }
            else
            {
                mEndOfGame = new EOG(label);
            }
            mEndOfGame.Width = Params.sParams.ImageCardSize;
            mEndOfGame.Height = Params.sParams.ImageCardSize;

            // Shrinks the shorter side to keep the image's aspect. With an ImageCardSize of 200
            // and a 400x300 image, the height becomes 200 * 300 / 400 = 150 and the width stays
            // 200. The image is read as a BitmapSource here.
            if (bitmapImage != null)           // the label might have an empty image attached
            {
                BitmapSource bmpSource = bitmapImage as BitmapSource;
                if (bmpSource.PixelWidth > bmpSource.PixelHeight)
                {
                    mEndOfGame.Height *= ((double)bmpSource.PixelHeight / (double)bmpSource.PixelWidth);
                }
                else
                {
                    mEndOfGame.Width *= ((double)bmpSource.PixelWidth / (double)bmpSource.PixelHeight);
                }
            }

            mEndOfGame.RotateTransform.Angle = panelOrientation;

            Point cardTarget = panel.WellCenter(mCanvas);
            mEndOfGame.TranslateTransform.X = cardTarget.X - mEndOfGame.Width / 2;
            mEndOfGame.TranslateTransform.Y = cardTarget.Y - mEndOfGame.Height / 2;

            mCanvas.Children.Add(mEndOfGame);

            Storyboard storyBoard = new Storyboard();

            // The target centers the unscaled EOG on the canvas.
            mEndOfGame.BuildTranslateAnimation(storyBoard, new Point((mCanvas.ActualWidth - mEndOfGame.Width) / 2, (mCanvas.ActualHeight - mEndOfGame.Height) / 2),
                Params.sParams.RevealSecretCardTime, 0);
            
            // Both scale animations are delayed by RevealSecretCardTime, so they start once the
            // move ends; the recovery factors are included in the final scale.
            mEndOfGame.BuildScaleXAnimation(storyBoard, Params.sParams.RevealSecretCardScale * m_HorizontalRecovery, Params.sParams.RevealSecretCardScaleTime,
                Params.sParams.RevealSecretCardTime);
            
            mEndOfGame.BuildScaleYAnimation(storyBoard, Params.sParams.RevealSecretCardScale * m_VerticalRecovery, 
                Params.sParams.RevealSecretCardScaleTime, Params.sParams.RevealSecretCardTime);
            
            mEndOfGame.BuildRotationAnimation(storyBoard, 1800, 
                Params.sParams.RevealSecretCardRotationTime, 0);

            // Touches stay off until the timer fires after EOGTouchDelay; the timer then stops
            // itself.
            mEndOfGame.IsHitTestVisible = false;

            mEnableEOGtimer = new DispatcherTimer();
            mEnableEOGtimer.Interval = TimeSpan.FromSeconds(Params.sParams.EOGTouchDelay);
            mEnableEOGtimer.Tick += ((object sender, EventArgs e) =>
                    {
                        mEndOfGame.IsHitTestVisible = true;
                        mEnableEOGtimer.Stop();
                    }
                    );
            mEnableEOGtimer.Start();

            mEndOfGame.TouchDownEOG += endOfGame_TouchDown;
            // A reward is shown only for a positive star count. It is centered on the canvas,
            // starts transparent, fades in, and turns -1800 degrees, against the EOG's spin,
            // within the same storyboard.
            if (numStars > 0)
            {
                m_reward = new StarsReward();
                m_reward.IsHitTestVisible = false;
                m_reward.Width = Params.sParams.ImageCardSize * Params.sParams.StarsScale;
                m_reward.Height = Params.sParams.ImageCardSize * Params.sParams.StarsScale;
                m_reward.TranslateTransform.X = (mCanvas.ActualWidth - m_reward.Width) / 2;
                m_reward.TranslateTransform.Y = (mCanvas.ActualHeight - m_reward.Height) / 2;
                m_reward.ScaleTransform.ScaleX = m_HorizontalRecovery;
                m_reward.ScaleTransform.ScaleY = m_VerticalRecovery;
                m_reward.PlaceStars(numStars);
                m_reward.Opacity = 0;
                mCanvas.Children.Add(m_reward);

                DoubleAnimation opacityAnimator = new DoubleAnimation();
                opacityAnimator.From = 0.0;
                opacityAnimator.To = 1.0;
                opacityAnimator.Duration = TimeSpan.FromSeconds(Params.sParams.RevealSecretCardScale);
                Storyboard.SetTarget(opacityAnimator, m_reward);
                Storyboard.SetTargetProperty(opacityAnimator, new PropertyPath(UIElement.OpacityProperty));
                storyBoard.Children.Add(opacityAnimator);

                m_reward.BuildRotationAnimation(storyBoard, -1800, 
                    Params.sParams.RevealSecretCardRotationTime, 0);
            }
            
            storyBoard.Begin();
        }

        /// <summary>
        /// Removes the touched element and any reward, then raises EndOfGamePressed; the mEndOfGame
        /// field is left as is.
        /// </summary>
        private void endOfGame_TouchDown(object sender)
        {
            mCanvas.Children.Remove(sender as UIElement);
            if(m_reward != null)
            {
                mCanvas.Children.Remove(m_reward);
                m_reward = null;
            }
            if (EndOfGamePressed != null)
            {
                EndOfGamePressed(this);
            }
        }
        /// <summary>
        /// Converts cardPoint from the parking control's coordinates into the canvas's and then
        /// tosses the card at index from there.
        /// </summary>
        public void TossCard(Point cardPoint, CardParking parking, int index, double delay)
        {
            GeneralTransform uiConversion = parking.TransformToVisual(mCanvas);
            Point boardPoint = uiConversion.Transform(cardPoint);
            TossCard(boardPoint, index, delay);
        }
        /// <summary>
        /// The card at index starts at the converted point, scaled by the recovery factors, and is
        /// added to the canvas, so it must not be there already; the counter is incremented. Its
        /// target uses the index itself: index 0 lands at the center offset, and with 4 cards index
        /// 2 gets a distance factor of sqrt(0.5) ≈ 0.707.
        /// </summary>
        private void TossCard(Point boardPoint, int index, double delay)
        {
            double centerX = mCanvas.ActualWidth / 2;                        // Center coordinates
            double centerY = mCanvas.ActualHeight / 2;
            ImageCard card = mCards[index];
            card.TranslateTransform.X = boardPoint.X;
            card.TranslateTransform.Y = boardPoint.Y;
            card.ScaleTransform.ScaleX = m_HorizontalRecovery;
            card.ScaleTransform.ScaleY = m_VerticalRecovery;
            mCanvas.Children.Add(card);
            iCardCount++;

            Point target = new Point();
            target.X = Math.Sin(kPhyllotacticAngle * index) * Math.Sqrt((double)index / mCards.Length) * (kTossAreaWidth / 2 / 1.05 - Params.sParams.CardDropRadius) + centerX - card.Width / 2;
            target.Y = Math.Cos(kPhyllotacticAngle * index) * Math.Sqrt((double)index / mCards.Length) * (kTossAreaHeight / 2 / 1.05 - Params.sParams.CardDropRadius) + centerY - card.Height / 2;
            TossCard(delay, target, card);
        }
        
        /// <summary>
        /// Only replaces the array; cards from a previous array stay on the canvas and in the count
        /// unless they were removed first.
        /// </summary>
        public void SetCards(ImageCard[] cards)
        {
            mCards = cards;
        }

        /// <summary>
        /// Add activity chooser.
        /// </summary>
        /// <param name="activityChooser">The activity choose to add to the board.</param>
        public void SetActivityChooser(ActivityChooserBase activityChooser)
        {
            // Must run before the first TransformCanvas and before ShowActivityChooser,
            // HideActivityChooser or IsChoosingActivity, all of which dereference the chooser.
            m_activityChooser = activityChooser;
            mCanvas.Children.Add(m_activityChooser.Control);
        }

        /// <summary>
        /// Show activity chooser.
        /// </summary>
        public void ShowActivityChooser()
        {
            m_activityChooser.Show();
        }

        /// <summary>
        /// Hide activity chooser.
        /// </summary>
        public void HideActivityChooser()
        {
            m_activityChooser.Hide();
        }

        /// <summary>
        /// Is the activity chooser present on the board?
        /// </summary>
        /// <value>True if the activity chooser is visible.</value>
        public bool IsChoosingActivity
        {
            get { return m_activityChooser.IsVisible; }
        }

        /// <summary>
        /// EndOfGamePressed passes only the board as sender.
        /// </summary>
        public delegate void EndOfGameHandler(object sender);

        /// <summary>
        /// Places each word at its margin plus a random part of its range, with a random angle and
        /// zero scale, and then zooms all of them to full size in one storyboard. Z indices run
        /// from 100 upward in array order. The array is replaced, and words from an earlier call
        /// remain on the canvas.
        /// </summary>
        public void CreateBankWords(string[] bankWords)
        {
            m_BankWords = new BankWord[bankWords.Length];

            Storyboard storyboard = new Storyboard();

            for (int i = 0; i < bankWords.Length; ++i)
            {
                BankWord bankWord = new BankWord();
                bankWord.Text = bankWords[i];
                bankWord.TranslateTransform.X = Params.sParams.BankWordTossHMargin + TableManager.Random.NextDouble() * Params.sParams.BankWordTossHRange;
                bankWord.TranslateTransform.Y = Params.sParams.BankWordTossVMargin + TableManager.Random.NextDouble() * Params.sParams.BankWordTossVRange;
                bankWord.RotateTransform.Angle = TableManager.Random.NextDouble() * 360.0;
                bankWord.ScaleTransform.ScaleX = 0;
                bankWord.ScaleTransform.ScaleY = 0;
                mCanvas.Children.Add(bankWord);
                bankWord.SetZIndex(100 + i);

                bankWord.BuildScaleAnimation(storyboard, 1, Params.sParams.BankWordZoomInTime, 0);

                m_BankWords[i] = bankWord;
            }

            storyboard.Begin();
        }

        public void RemoveBankWords()
        {
            // Does nothing before CreateBankWords. Otherwise it zooms every word to zero together
            // and removes them from the canvas once that storyboard completes.
            if (m_BankWords != null)
            {
                Storyboard storyboard = new Storyboard();

                foreach (var bw in m_BankWords)
                {
                    bw.BuildScaleAnimation(storyboard, 0, Params.sParams.BankWordZoomOutTime, 0);
                }

                storyboard.Completed += ((object sender, EventArgs e) =>
                {
                    foreach (var bw in m_BankWords)
                    {
                        mCanvas.Children.Remove(bw);
                    }
                    storyboard = null;
                });

                storyboard.Begin();
            }
        }

        public void StopSpinner()
        {
            mSpinner.Stop();
        }
        /// <summary>
        /// Stops the latest sink storyboard, whose FillBehavior.Stop returns the card to its
        /// unanimated values, and the pending secret-card timer; a timer that has already fired is
        /// unaffected.
        /// </summary>
        public void StopSinking()
        {
            if (mSinkStoryboard != null)
            {
                mSinkStoryboard.Stop();
            }
            if (mCreateSecretCardTimer != null)
            {
                mCreateSecretCardTimer.Stop();
            }
        }

        public void HideEOG()
        {
            // Clearing the fields lets repeated calls do nothing; the touch-enable timer is
            // stopped, so it cannot act on a removed EOG.
            if (mEndOfGame != null)
            {
                mCanvas.Children.Remove(mEndOfGame);
                mEndOfGame = null;
            }
            if (m_reward != null)
            {
                mCanvas.Children.Remove(m_reward);
                m_reward = null;
            }
            if (mEnableEOGtimer != null)
            {
                mEnableEOGtimer.Stop();
            }
        }

        /// <summary>
        /// Scales the whole canvas about the point GameEngine.WIDTH / 2, GameEngine.HEIGHT / 2,
        /// replacing any earlier canvas transform; this is separate from the recovery factors.
        /// </summary>
        public void SetScaleTransform(double scalex, double scaley)
        {
            ScaleTransform st = new ScaleTransform();
            st.CenterX = GameEngine.WIDTH / 2;
            st.CenterY = GameEngine.HEIGHT / 2;
            st.ScaleX = scalex;
            st.ScaleY = scaley;
            mCanvas.RenderTransform = st;
        }

        /// <summary>
        /// Only stores the factors; they take effect when methods next read them, such as
        /// TransformCanvas on the next size change, or ShuffleCards, TossCard and RevealSecretCard.
        /// </summary>
        public void SetRecovery(double horiRecov, double vertRecov)
        {
            m_HorizontalRecovery = horiRecov;
            m_VerticalRecovery = vertRecov;
        }
        #endregion Methods
    }
}
