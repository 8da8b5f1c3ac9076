using System;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using mivaVel.Controls;
using NarrowItDown.Resources;

namespace NarrowItDown.Controls
{
    /// <summary>
    /// The reward shown over the revealed secret card: one lit star for each life the chooser kept,
    /// spaced evenly on a ring inside the control. Position, scale and spin come from the
    /// interactive transforms of the base class.
    /// </summary>
    public class StarsReward : InteractiveBorder
    {
        private Canvas mCanvas;

        public StarsReward()
        {
            mCanvas = new Canvas();
            this.Child = mCanvas;
        }

        /// <summary>
        /// Width and Height must be set first: the ring is fitted inside them. The first star sits
        /// at the top and the others follow clockwise.
        /// </summary>
        public void PlaceStars(int numStars)
        {
            mCanvas.Children.Clear();

            BitmapImage lit = new BitmapImage(ImageLibrary.Star.Lit);
            double starSize = Params.sParams.StarSize * Params.sParams.StarsScale;
            double radius = (Math.Min(Width, Height) - starSize) / 2;

            for (int i = 0; i < numStars; i++)
            {
                double angle = 2 * Math.PI * i / numStars;
                Image star = new Image();
                star.Source = lit;
                star.Width = starSize;
                star.Height = starSize;
                Canvas.SetLeft(star, Width / 2 + Math.Sin(angle) * radius - starSize / 2);
                Canvas.SetTop(star, Height / 2 - Math.Cos(angle) * radius - starSize / 2);
                mCanvas.Children.Add(star);
            }
        }
    }
}
