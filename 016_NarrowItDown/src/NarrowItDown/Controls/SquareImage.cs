/*
 * Fits a bitmap inside a square of side m_Size, keeping its aspect ratio, and centres it with two
 * equal spacer controls stacked before and after it. SetImage and SetSize both recompute the
 * layout. The panel orientation follows the image's shape: wide images stack vertically with
 * spacers above and below, while tall or square ones stack horizontally with spacers left and
 * right. SetSize needs an image set first, because the recalculation reads the bitmap's pixel
 * size.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Media.Effects;
using System.Windows.Media.Animation;
using System.Timers;

using mivaVel.Input;
using mivaVel.Extensions;
using mivaVel.Table;
using mivaVel.Testing;

namespace NarrowItDown.Controls
{
    class SquareImage : StackPanel
    {
        /// <summary>
        /// Every layout computed in Recalculate fills exactly this side length along both axes.
        /// </summary>
        private double m_Size;   // 1 <= Size <= width (or height) of the Stage

        // Position of Picture within the square...
        // Controls that are always size m_Size/2
        private UserControl m_Margin1;
        private UserControl m_Margin2;
        // For reading and setting image data
        private BitmapSource m_BmpSource;
        private Image m_Image;

        public SquareImage(double size)
            : base()
        {
            m_Size = size;


            m_Margin1 = new UserControl();
            Children.Add(m_Margin1);

            m_Image = new Image();
            Children.Add(m_Image);

            m_Margin2 = new UserControl();
            Children.Add(m_Margin2);

            m_BmpSource = null;
        }

        public void SetImage(BitmapSource bitmapSource)
        {
            m_BmpSource = bitmapSource;
            m_Image.Source = m_BmpSource;

            Recalculate();
        }

        public bool HasImage
        {
            get { return m_BmpSource != null; }
        }

        public void SetSize(double size)
        {
            m_Size = size;
            Recalculate();
        }

        private void Recalculate()
        {
            // Uses pixel dimensions, so an 800×400 bitmap gives a ratio of 2.
            double aspectRatio = (double)m_BmpSource.PixelWidth / (double)m_BmpSource.PixelHeight;

            double width = 0;
            double height = 0;
            double marginWidth = 0;
            double marginHeight = 0;

            // For a wide image with size 200 and ratio 2, the image is 200×100 and each spacer is
            // 200 wide and 50 high, so 50 + 100 + 50 = 200.
            if (aspectRatio > 1)
            {
                base.Orientation = Orientation.Vertical;

                width = m_Size;
                height = m_Size / aspectRatio;

                marginWidth = m_Size;
                marginHeight = (m_Size - height) / 2;
            }
            else
            {
                // A square image (ratio 1) takes this branch, which gives zero-width spacers and a
                // full-size image.
                base.Orientation = Orientation.Horizontal;

                height = m_Size;
                width = m_Size * aspectRatio;

                marginWidth = (m_Size - width) / 2;
                marginHeight = m_Size;
            }

            m_Image.Source = m_BmpSource;
            m_Image.Width = width;
            m_Image.Height = height;

            m_Margin1.Width = marginWidth;
            m_Margin1.Height = marginHeight;

            m_Margin2.Width = marginWidth;
            m_Margin2.Height = marginHeight;
        }
    }
}
