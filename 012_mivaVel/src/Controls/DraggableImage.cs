/*
 * Builds a draggable image tile. The constructor switches on the base class's touch features, fits
 * the bitmap into a target box, places and rotates it, and clamps its starting scale into the
 * min–max range. SetScaleTransformForPresentation applies a new scale and passes it on as the
 * original scale of RSTBehavior and M_PresentationBehavior.
 */
using mivaVel.Input;
using mivaVel.Behaviors;
using System.Windows.Media.Imaging;
using System.Windows.Controls;
using System.Windows.Interactivity;
using System.Windows;
using Microsoft.Win32;
using System.Windows.Media;
using System.Windows.Threading;
using mivaVel.Content;
using System.Xml.Linq;

namespace mivaVel.Controls
{
    public class DraggableImage : DraggableBorder
    {
        #region Constructor
        public DraggableImage(Point position, Size targetSize, double angle, BitmapImage bmpImg, bool presentation, double minScale, double maxScale)
            : base()
        {
            IsMoveToTopOnTouchEnabled = true;

            IsRNTEnabled = true;
            IsRSTEnabled = true;
            IsFlickEnabled = true;
            IsPresentationScalingEnabled = presentation;
            MaxScale = maxScale;
            MinScale = minScale;
            // With presentation scaling on, equal limits would leave no room to grow, so the
            // maximum is widened by 0.2; for example 1.0 and 1.0 become 1.0 and 1.2.
            if (MaxScale == MinScale && IsPresentationScalingEnabled == true)
            {
                MaxScale = MinScale + 0.2;
            }

            Image image = new Image();
            image.Source = bmpImg;

            Content = image;


            Size imageSize = GetImageScale(bmpImg.PixelWidth, bmpImg.PixelHeight, targetSize.Width, targetSize.Height);

            Width = imageSize.Width;
            Height = imageSize.Height;

            TranslateTransform.X = position.X;
            TranslateTransform.Y = position.Y;

            RotateTransform.Angle = angle;

            // Both axes get the same clamped value, so a non-uniform start scale becomes uniform;
            // the lower limit is checked first.
            if (ScaleTransform.ScaleX < MinScale || ScaleTransform.ScaleY < MinScale)
            {
                ScaleTransform.ScaleX = MinScale;
                ScaleTransform.ScaleY = MinScale;
            }
            else if (ScaleTransform.ScaleX > MaxScale || ScaleTransform.ScaleY > MaxScale)
            {
                ScaleTransform.ScaleX = MaxScale;
                ScaleTransform.ScaleY = MaxScale;
            }
        }
        #endregion

        #region Resizing

        private Size GetImageScale(double srcWidth, double srcHeight, double targetWidth, double targetHeight)
        {
            double scaleFactor = 0;
            // Scales by the longer side so the image fits inside the target without distortion.
            // For example, 800x600 into 400x400 uses 400/800 = 0.5 and gives 400x300; a square
            // source takes the width branch.
            if (srcHeight > srcWidth)
            {
                scaleFactor = targetHeight / srcHeight;
            }
            else
            {
                scaleFactor = targetWidth / srcWidth;
            }

            return new Size(srcWidth * scaleFactor, srcHeight * scaleFactor);
        }


        /// <summary>
        /// Both behaviors receive the same values as their original scale, so whatever they later
        /// restore to is this presentation scale.
        /// </summary>
        public void SetScaleTransformForPresentation(double scaleX, double scaleY)
        {
            ScaleTransform.ScaleX = scaleX;
            ScaleTransform.ScaleY = scaleY;
            RSTBehavior.SetOriginalScaleTransform(scaleX, scaleY);
            M_PresentationBehavior.SetOriginalScaleTransform(scaleX, scaleY);
        }
        #endregion
    }
}
