/*
 * A face-down card whose picture or text stays hidden until it is revealed. The constructor
 * switches off the inherited drag behaviours, paints the card-back brush and builds a hidden
 * child. Reveal and Hide swap between that brush and a white background while toggling the child's
 * visibility. Place flattens the card and runs a ScaleY storyboard. StartRevealing followed by
 * repeated Reveal(position) calls turns a sliding gesture into a flip: the card narrows to zero at
 * half the slide width, then shows its face and widens again. TurnBack ends the gesture and
 * restores the back.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Controls;

using mivaVel.Table;
using mivaVel.Extensions;
using mivaVel.Input;
using mivaVel.Controls;

using NarrowItDown.Resources;

namespace NarrowItDown.Controls
{
    /// <summary>
    /// SecretCard class.
    /// </summary>
    public class SecretCard : DraggableBorder
    {
        /// <summary>
        /// True between StartRevealing and TurnBack; Reveal(double) ignores positions outside that
        /// window.
        /// </summary>
        private bool bIsRevealing;
        private double mOriginalPosition;
        private double mSlideWidth;
        private Brush mCardBrush;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="bitmap">The bitmap of card (will be displayed if revealed).</param>
        /// <param name="label">The text of card (will be displayed if revealed).</param>
        public SecretCard(ImageSource bitmap, string label)
        {
            // Created first because Reveal and Hide compare Background against this exact
            // instance.
            mWhiteBrush = new SolidColorBrush(Colors.White);
            // from DraggableBorder
            this.IsRotateEnabled = false;
            // The card's scale is driven by Place, TurnBack and Reveal(double) instead of these
            // inherited manipulations.
            this.IsScaleEnabled = false;
            this.IsRNTEnabled = false;
            this.IsTranslateEnabled = false;
            this.IsRSTEnabled = false;
            this.IsFlickEnabled = false;
            this.IsRadialOrientEnabled = false;
            this.IsStayInboundsEnabled = false;
            this.IsTouchBounceEnabled = false;
            this.IsPresentationScalingEnabled = false;
            this.IsMoveToTopOnTouchEnabled = false;
            this.IsSnapZoomBackEnabled = false;

            this.Width = Params.sParams.SecretCardSize;
            this.Height = Params.sParams.SecretCardSize;
            // Kept in a field so Hide can restore it and compare against it by reference.
            mCardBrush = ImageLibrary.CardBlackBlueSmall.BrushFromBitmap();
            this.Background = mCardBrush;
            this.BuildContent(bitmap, label);

            bIsRevealing = false;
        }

        private Brush mWhiteBrush;

        /// <summary>
        /// Build content of card.
        /// </summary>
        /// <param name="bitmap">The bitmap of card (will be displayed if revealed).</param>
        /// <param name="label">The text of card (will be displayed if revealed).</param>
        private void BuildContent(ImageSource bitmap, string label)
        {
            // A null bitmap selects the text face; otherwise the label is not shown at all.
            if (bitmap == null)
            {
                BuildLabelContent(label);
            }
            else
            {
                this.BuildImageContent(bitmap);
            }


            // Whichever face was built starts hidden until Reveal makes it visible.
            this.Child.Visibility = System.Windows.Visibility.Hidden;
        }

        /// <summary>
        /// Build text content of card.
        /// </summary>
        /// <param name="label">The text of card (will be displayed if revealed).</param>
        private void BuildLabelContent(string label)
        {
            TextBlock text = new TextBlock();
            text.Width = Params.sParams.SecretCardSize;
            text.FontSize = Params.sParams.SecretCardFontSize;
            text.FontWeight = FontWeights.Bold;
            text.TextAlignment = TextAlignment.Center;
            text.Text = label;
            text.TextWrapping = TextWrapping.Wrap;
            this.Child = text;

            text.Visibility = System.Windows.Visibility.Hidden;
        }

        /// <summary>
        /// Build image content of card.
        /// </summary>
        /// <param name="bitmap">The bitmap of card (will be displayed if revealed).</param>
        private void BuildImageContent(ImageSource bitmap)
        {
            SquareImage image = new SquareImage(Params.sParams.SecretCardSize);
            // The white image background matches the white brush that Reveal paints, so the
            // revealed face looks uniform.
            image.Background = new SolidColorBrush(Colors.White);
            // The source is cast with as, so an image that is not a BitmapSource reaches SetImage
            // as null.
            image.SetImage(bitmap as System.Windows.Media.Imaging.BitmapSource);
            this.Child = image;
        }

        /// <summary>
        /// Place card on the boarder.
        /// </summary>
        public void Place()
        {
            Storyboard LandStory = new Storyboard();

            this.InteractiveUIElement.ScaleTransform.ScaleX = Params.sParams.SinkShrinkTarget;
            // With ScaleY at 0 the card has no height before the storyboard runs.
            this.InteractiveUIElement.ScaleTransform.ScaleY = 0;

            this.BuildScaleYAnimation(LandStory,
                this.InteractiveUIElement.ScaleTransform.ScaleX,
                Params.sParams.SinkFlipTime,
                0);
            LandStory.Begin();
        }

        /// <summary>
        /// Reveal (see) card.
        /// </summary>
        public void Reveal()
        {
            // The reference check makes repeated calls do nothing; only the first call after a
            // Hide changes anything.
            if (this.Background != mWhiteBrush)
            {
                this.Background = mWhiteBrush;
                this.Child.Visibility = System.Windows.Visibility.Visible;
            }
        }

        /// <summary>
        /// Hide (unsee) card.
        /// </summary>
        public void Hide()
        {
            if (this.Background != mCardBrush)
            {
                this.Background = mCardBrush;
                this.Child.Visibility = System.Windows.Visibility.Hidden;
            }
        }

        public void TurnBack()
        {
            // Restores the resting width scale, so a card left mid-flip appears whole again.
            this.InteractiveUIElement.ScaleTransform.ScaleX = Params.sParams.SinkShrinkTarget;
            this.Hide();
            bIsRevealing = false;
        }

        public void StartRevealing(double position, double slideWidth)
        {
            bIsRevealing = true;
            mOriginalPosition = position;
            // slideWidth is the divisor in Reveal(double), so it should be nonzero.
            mSlideWidth = slideWidth;
        }

        public void Reveal(double position)
        {
            if (bIsRevealing)
            {
                double diff = position - mOriginalPosition;
                // Example with slideWidth 200: diff 50 gives 0.5 (back, half width), diff 150
                // gives -0.5 (face, half width), and diff 300 gives -2, which is clamped to 1
                // below; diff 0 gives 1, the full resting width. Moving left or right has the same
                // effect.
                double scale = 1 - Math.Abs(2 * diff / mSlideWidth);
                // The value turns negative once the slide passes half the width in either
                // direction, and that crossing is where the face is swapped in.
                if (scale < 0)
                {
                    this.Reveal();
                }
                else
                {
                    this.Hide();
                }
                
                scale = Math.Abs(scale);
                if (scale > 1)
                {
                    scale = 1;
                }
                // SinkShrinkTarget acts as the full width, so the card never grows past its
                // resting scale.
                this.InteractiveUIElement.ScaleTransform.ScaleX = Math.Abs(scale)*Params.sParams.SinkShrinkTarget;
            }
        }
    }
}
