/*
 * Lays out one round image button per label, evenly spaced around a circle on a fixed-size canvas,
 * and raises ItemSelected with a button's index when it is clicked. SetData rebuilds the buttons,
 * AdjustSize scales the whole canvas to the background, and SetRecovery scales each button on its
 * own.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media.Imaging;
using mivaVel.Controls;
using mivaVel.Input;
using System.Windows.Media;

namespace Notebook.Controls
{
	public class CircleActivityChooser : ActivityChooserBase
	{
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

		/// <summary>
		/// Replaces the render transform of every round button with a scale of point.X horizontally
		/// and point.Y vertically; other children are left unchanged.
		/// </summary>
		public override void SetRecovery(Point point)
		{
			foreach (UIElement element in mCanvas.Children)
			{
				if (element is RoundImageButton)
				{
					RoundImageButton button = element as RoundImageButton;
					ScaleTransform s = new ScaleTransform();
					s.ScaleX = point.X;
					s.ScaleY = point.Y;
					button.RenderTransform = s;
				}
			}
		}

		/// <summary>
		/// Scales the canvas uniformly about its centre by the smaller background side divided by
		/// 768; for example, a 1920x1080 background gives 1080/768 = 1.40625.
		/// </summary>
		public override void AdjustSize(Point backgroundSize)
		{
			double size = Math.Min(backgroundSize.X, backgroundSize.Y);
			double scale = size / 768;

			ScaleTransform s = new ScaleTransform();
			s.ScaleX = scale;
			s.ScaleY = scale;
			s.CenterX = mCanvas.Width / 2.0;
			s.CenterY = mCanvas.Height / 2.0;
			mCanvas.RenderTransform = s;
		}

		public override FrameworkElement Control
		{
			get { return mCanvas; }
		}

		/// <summary>
		/// images must have at least as many entries as labels. A null entry falls back to a
		/// built-in image.
		/// </summary>
		public override void SetData(BitmapImage[] images, string[] labels)
		{
			mCanvas.Children.Clear();
			mImages = images;
			mLabels = labels;
			mButtons = new RoundImageButton[mLabels.Length];
			double angle = 0.0;
			// Angle 0 puts the first button at the top, and a growing angle moves it right, so the
			// buttons run clockwise. With a 500 canvas and 150 items, the first button's top-left
			// is (175, -75), which puts its centre on a circle of radius 250. With four labels,
			// the second button is at (425, 175).
			double delta = 2 * Math.PI / mLabels.Length;
			Point center = new Point();
			center.X = Params.sParams.CircleActivityChooserSize / 2.0;
			center.Y = center.X;

			for (int i = 0; i < mLabels.Length; i += 1)
			{
				// BUTTON
				RoundImageButton button = new RoundImageButton();
				BitmapSource image = mImages[i] ?? new BitmapImage(Notebook.Resources.ImageLibrary.Notebook_File);
				button.Text = mLabels[i];
				button.Source = image;
				button.Width = Params.sParams.ActivityChooserItemWidth;
				button.Height = Params.sParams.ActivityChooserItemWidth;
				button.Click += ActivityButton_Click;
				mCanvas.Children.Add(button);
				mButtons[i] = button;

				// POSITION
				Point offset = new Point();
				offset.X = Math.Sin(angle) * Params.sParams.CircleActivityChooserSize * 0.5;
				offset.Y = -Math.Cos(angle) * Params.sParams.CircleActivityChooserSize * 0.5;
				offset.X += center.X - Params.sParams.ActivityChooserItemWidth / 2.0;
				offset.Y += center.Y - Params.sParams.ActivityChooserItemWidth / 2.0;
				Canvas.SetLeft(button, offset.X);
				Canvas.SetTop(button, offset.Y);

				angle += delta;
			}
		}

		/// <summary>
		/// Finds the clicked button by reference; its index matches the order of the labels passed
		/// to SetData.
		/// </summary>
		void ActivityButton_Click(object sender, TouchContactEventArgs e)
		{
			for (int i = 0; i < mButtons.Length; i += 1)
			{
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


		private Canvas mCanvas;
		private BitmapImage[] mImages;
		private string[] mLabels;
		private RoundImageButton[] mButtons;

		private bool mbUserSimpleTouchButton;

        static Brush labelForeground = null;
	}
}
