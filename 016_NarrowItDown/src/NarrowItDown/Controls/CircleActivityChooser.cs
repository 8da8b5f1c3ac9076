/*
 * Arranges one round image button per label evenly around a circle and reports the picked position
 * through the base class's OnItemSelected. SetData rebuilds the canvas and the button array from
 * the images and labels. Each click is mapped back to its index by searching that array. Show,
 * Hide, IsVisible and the size members all act on the single canvas that Control returns.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using mivaVel.Controls;
using mivaVel.Input;
using NarrowItDown.Resources;


namespace NarrowItDown.Controls
{
    public class CircleActivityChooser : ActivityChooserBase
    {
        Canvas mCanvas;
        BitmapImage[] mImages;
        string[] mLabels;

        RoundImageButton[] mButtons;

        bool mbUserSimpleTouchButton;

        /// <summary>
        /// The first instance created makes this brush, and all instances share it.
        /// </summary>
        static Brush labelForeground;

        public CircleActivityChooser(bool bUseSimpleTouchButton)
        {
            mCanvas = new Canvas();

            mCanvas.Width = Params.sParams.CircleActivityChooserSize;
            mCanvas.Height = Params.sParams.CircleActivityChooserSize;

            mbUserSimpleTouchButton = bUseSimpleTouchButton;

            if (labelForeground == null)
            {
                labelForeground = new SolidColorBrush(Params.sParams.ActivityChooserLabelColor);
            }

            
        }

        public override UIElement Control
        {
            get { return mCanvas; }
        }

        public override void SetData(BitmapImage[] images, string[] labels)
        {
            mCanvas.Children.Clear();

            mImages = images;
            mLabels = labels;

            // The label count sets the number of buttons, so images needs at least as many entries
            // as labels.
            mButtons = new RoundImageButton[mLabels.Length];

            double currentAngle = 0;
            // The buttons are spaced at equal angles; 4 labels give π/2, which places buttons at
            // the top, right, bottom and left.
            double angle = (2 * Math.PI) / mLabels.Length;
            Point pCenter = new Point(Params.sParams.CircleActivityChooserSize / 2, Params.sParams.CircleActivityChooserSize / 2);

            for (int i = 0; i < mLabels.Length; i++)
            {
                RoundImageButton button = new RoundImageButton();

                BitmapSource bs = mImages[i];
                // A missing image falls back to the library's default icon.
                if (bs == null) bs = new BitmapImage(ImageLibrary.DefaultIcon);
                
                button.Text = mLabels[i];
                button.Source = bs;
                button.Width = Params.sParams.ActivityChooserItemWidth;
                button.Height = Params.sParams.ActivityChooserItemWidth;
                button.Click += new TouchContactEventHandler(ActivityButton_Click);

                mCanvas.Children.Add(button);

                mButtons[i] = button;

                Point pPos = new Point();
                // Angle 0 points straight up and angles grow clockwise on screen, because y is
                // negated and screen y grows downward; the radius is half the canvas size.
                pPos.X = Math.Sin(currentAngle) * Params.sParams.CircleActivityChooserSize * 0.5;
                pPos.Y = -Math.Cos(currentAngle) * Params.sParams.CircleActivityChooserSize * 0.5;
                // Shifting by half the item width puts the button's centre, not its corner, on the
                // circle.
                pPos.X += pCenter.X - Params.sParams.ActivityChooserItemWidth / 2;
                pPos.Y += pCenter.Y - Params.sParams.ActivityChooserItemWidth / 2;

                Canvas.SetLeft(button, pPos.X);
                Canvas.SetTop(button, pPos.Y);
                currentAngle += angle;
            }

        }

        void ActivityButton_Click(object sender, TouchContactEventArgs e)
        {
            for (int i = 0; i < mButtons.Length; i++)
            {
                // Compares by reference to find which button raised the click.
                if (mButtons[i] == sender)
                {
                    OnItemSelected(i);
                    break;
                }
            }
        }

        public override void Show()
        {
            mCanvas.Visibility = Visibility.Visible;
        }

        public override void Hide()
        {
            mCanvas.Visibility = Visibility.Collapsed;
        }

        public override bool IsVisible
        {
            get { return mCanvas.Visibility == Visibility.Visible; }
        }

        public override double Width()
        {
            return mCanvas.Width;
        }

        public override double Height()
        {
            return mCanvas.Height;
        }

    }
}
