/*
 * Wraps a supplied MediaElement in a draggable, scalable control that shows a paused frame one
 * second into the video, with a translucent play overlay on top of it. Reset seeks to that frame
 * and then finishes on the UI thread through _ResetSleep and _ResetCallback. Touch-up events near
 * the centre toggle playback through the shared m_playing and m_stopped flags. The media callbacks
 * resize the control once the video opens, replace the overlay with a blocked image on failure,
 * and return to the thumbnail frame when playback ends.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Interop;
using mivaVel.Input;
using mivaVel.Input.DragAndDrop;
using System.Windows.Threading;
using System.Collections.Generic;
using System.Threading;
using mivaVel.Extensions;
using mivaVel.Resources;

namespace mivaVel.Controls
{
    /// <summary>
    /// Represents a DraggableElement implementation that encapsulates a video.
    /// </summary>
    public class DraggableVideo : DraggableBorder
    {
        /// <summary>
        /// Seconds into the video at which Reset parks the playhead, so that frame acts as the
        /// thumbnail.
        /// </summary>
        private const int THUMBNAIL_SECONDS = 1;

        private Ellipse m_ellipse;
        private Polygon m_PlayButton;
        private MediaElement m_element;
        /// <summary>
        /// True while the user has started playback. OnTouchUp reads it to choose between pausing
        /// and playing.
        /// </summary>
        private bool m_playing;
        private bool m_loaded;
        /// <summary>
        /// The same delegate instance is kept so OnMediaFailed can pass it to
        /// RemoveTouchContactUpHandler.
        /// </summary>
        private TouchContactEventHandler m_handler;

        /// <summary>
        /// Gets the MediaElement that this DraggableVideo is encapsulating.
        /// </summary>
        public MediaElement MediaElement
        {
            get { return m_element; }
        }
        /// <summary>
        /// Gets the value indicating whether a valid video has successfully been loaded.
        /// </summary>
        public bool IsVideoLoaded
        {
            get { return m_loaded; }
        }
        private Grid m_grid = new Grid();
        /// <summary>
        /// True from the end of each Reset until the next play. While it is set, OnTouchUp rewinds
        /// to zero before playing rather than resuming from the thumbnail frame.
        /// </summary>
        private bool m_stopped = true;

        /// <summary>
        /// Represents a DraggableElement implementation that encapsulates a video.
        /// </summary>
        /// <param name="position">The desired location for the DraggableVideo.</param>
        /// <param name="targetSize">The desired size for the DraggableVideo.</param>
        /// <param name="angle">The desired rotation angle for the DraggableVideo.</param>
        /// <param name="element">The MediaElement to encapsulate.</param>
        /// <param name="presentation">Indicates whether presentation scaling is to be used on the DraggableVideo.</param>
        /// <param name="minScale">The minimum scale for the DraggableVideo (only used when presentation is true).</param>
        /// <param name="maxScale">The maximum scale for the DraggableVideo (only used when presentation is true).</param>
        public DraggableVideo(Point position, Size targetSize, double angle, MediaElement element, bool presentation, double minScale, double maxScale)
        {
            this.IsMoveToTopOnTouchEnabled = true;
            this.IsRNTEnabled = true;
            this.IsRSTEnabled = true;
            this.IsFlickEnabled = true;
            this.IsPresentationScalingEnabled = presentation;

            this.MaxScale = maxScale;
            this.MinScale = minScale;
            // Equal limits are widened only under presentation scaling, so for example 1.0 and 1.0
            // become 1.0 and 1.2.
            if (this.MaxScale == this.MinScale && this.IsPresentationScalingEnabled)
                this.MaxScale = this.MinScale + 0.2;

            m_element = element;
            m_element.SetManualPlayback(true);
            m_element.MediaEnded += OnMediaEnded;
            m_element.MediaOpened += OnMediaOpened;

            m_element.MediaFailed += OnMediaFailed;
            m_grid.Children.Add(m_element);

            m_ellipse = new Ellipse();
            m_ellipse.Width = 50;
            m_ellipse.Height = 50;
            m_ellipse.MaxWidth = 120;
            m_ellipse.MaxHeight = 120;
            m_ellipse.Fill = new SolidColorBrush(Colors.Black);
            m_ellipse.Fill.Opacity = 0.5;
            m_ellipse.HorizontalAlignment = HorizontalAlignment.Center;
            m_ellipse.VerticalAlignment = VerticalAlignment.Center;
            m_ellipse.Visibility = Visibility.Visible;

            m_PlayButton = new Polygon();
            m_PlayButton.Points.Add(new Point(0, 0));
            m_PlayButton.Points.Add(new Point(0, 30));
            m_PlayButton.Points.Add(new Point(20, 15));
            m_PlayButton.Fill = new SolidColorBrush(Colors.White);
            m_PlayButton.Fill.Opacity = 0.5;
            m_PlayButton.Visibility = Visibility.Visible;
            m_PlayButton.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            m_PlayButton.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;

            m_grid.Children.Add(m_ellipse);
            m_grid.Children.Add(m_PlayButton);

            this.Content = m_grid;
            // The control stays hidden until OnMediaOpened or OnMediaFailed has run. This avoids
            // showing a wrongly sized frame before the video's natural size is known.
            this.Visibility = Visibility.Hidden;

            m_handler = new TouchContactEventHandler(OnTouchUp);
            TouchInputManager.AddTouchContactUpHandler(this, m_handler);

            // Example: a 640x480 element with a 300x300 target is wider than tall, so the factor
            // is 300/640 and the size is 300x225.
            Size scale = GetVideoScale(element.Width, element.Height, targetSize.Width, targetSize.Height);
            this.Width = scale.Width;
            this.Height = scale.Height;
            TranslateTransform.X = position.X;
            TranslateTransform.Y = position.Y;
            RotateTransform.Angle = angle;

            // Both axes are clamped together, to MinScale when either is below it and otherwise to
            // MaxScale when either is above it, which keeps the aspect ratio.
            if (this.ScaleTransform.ScaleX < this.MinScale || this.ScaleTransform.ScaleY < this.MinScale)
            {
                this.ScaleTransform.ScaleX = this.MinScale;
                this.ScaleTransform.ScaleY = this.MinScale;
            }
            else if (this.ScaleTransform.ScaleX > this.MaxScale || this.ScaleTransform.ScaleY > this.MaxScale)
            {
                this.ScaleTransform.ScaleX = this.MaxScale;
                this.ScaleTransform.ScaleY = this.MaxScale;
            }
            Reset();
        }

        private void OnMediaFailed(object sender, RoutedEventArgs e)
        {
            // The control is made visible at a fixed 200x150 with a dimmed backdrop and blocked
            // image in place of the play overlay. Removing the touch-up handler stops taps from
            // trying to play the failed media.
            m_loaded = false;
            Visibility = Visibility.Visible;
            Width = 200;
            Height = 150;
            Rectangle background = new Rectangle();
            background.Width = 200;
            background.Height = 150;
            background.Fill = new SolidColorBrush(Color.FromArgb(128, 0, 0, 0));
            m_grid.Children.Add(background);
            BitmapImage blocked = new BitmapImage(ImageLibrary.AccessBlocked);
            TouchImageButton image = new TouchImageButton(blocked, blocked.PixelWidth, blocked.PixelHeight);
            m_grid.Children.Add(image);
            m_grid.Children.Remove(m_PlayButton);
            m_grid.Children.Remove(m_ellipse);
            TouchInputManager.RemoveTouchContactUpHandler(this, m_handler);
        }

        private void OnMediaOpened(object sender, RoutedEventArgs e)
        {
            this.Visibility = Visibility.Visible;
            m_loaded = true;

            // The width is fixed at 200 and the height follows the natural aspect ratio, so a
            // 1280x720 video becomes 200x112.5.
            this.Width = 200;
            this.Height = 200.0 * m_element.NaturalVideoHeight / m_element.NaturalVideoWidth;
        }

        private void OnMediaEnded(object sender, RoutedEventArgs e)
        {
            // Ending playback returns the control to the paused thumbnail frame with the overlay
            // shown, and Reset's callback sets m_stopped so the next tap starts from zero.
            Reset();
        }

        private void Reset()
        {
            // Audio is muted while the element briefly plays to render the thumbnail frame, then
            // unmuted in _ResetCallback. The order is Stop, then Play, then the seek to
            // THUMBNAIL_SECONDS.
            m_ellipse.Visibility = Visibility.Visible;
            m_PlayButton.Visibility = Visibility.Visible;

            m_element.IsMuted = true;
            System.TimeSpan ts = System.TimeSpan.FromSeconds(THUMBNAIL_SECONDS);
            m_element.Stop();
            m_element.Play();
            m_element.Position = ts;

            // BeginInvoke on the delegate runs _ResetSleep off the UI thread, so the 10 ms wait
            // does not block the dispatcher.
            Action action = _ResetSleep;
            action.BeginInvoke(null, null);
        }

        private void _ResetSleep()
        {
            System.Threading.Thread.Sleep(10);
            // Pause and the flag changes must run on the element's dispatcher thread, so the work
            // is posted back to it rather than done here.
            m_element.Dispatcher.BeginInvoke(new Action(_ResetCallback));
        }

        private void _ResetCallback()
        {
            m_element.Pause();
            m_element.IsMuted = false;
            m_stopped = true;
            m_playing = false;
        }

        private void OnTouchUp(object sender, TouchContactEventArgs e)
        {
            // The radius of 25 matches half the overlay ellipse's 50-unit size. For example, a
            // touch at (110, 60) on a 200x112.5 control lies about 10.7 from the centre (100,
            // 56.25) and toggles playback.
            Point touchPoint = e.TouchContact.GetPosition((UIElement)sender);
            Point center = new Point(this.ActualWidth / 2, this.ActualHeight / 2);
            if (GetDistance(touchPoint, center) < 25)
            {
                if (m_playing == true)
                {
                    this.MediaElement.Pause();
                    m_playing = false;
                    m_ellipse.Visibility = Visibility.Visible;
                    m_PlayButton.Visibility = Visibility.Visible;
                    return;
                }

                // After a Reset the playhead sits at the thumbnail second, so the first play seeks
                // back to the start.
                if (m_stopped == true)
                {
                    m_stopped = false;
                    m_element.Position = new System.TimeSpan(0);
                }

                this.MediaElement.Play();
                m_playing = true;
                m_ellipse.Visibility = Visibility.Hidden;
                m_PlayButton.Visibility = Visibility.Hidden;
            }
        }

        private double GetDistance(Point pt1, Point pt2)
        {
            return Math.Sqrt(((pt1.X - pt2.X) * (pt1.X - pt2.X)) + ((pt1.Y - pt2.Y) * (pt1.Y - pt2.Y)));
        }

        /// <summary>
        /// The scale factor comes from the longer source side, with ties using width, and both
        /// sides are multiplied by it to keep the aspect ratio.
        /// </summary>
        private Size GetVideoScale(double srcWidth, double srcHeight, double targetWidth, double targetHeight)
        {
            double scaleFactor = 0;
            if (srcHeight > srcWidth)
                scaleFactor = targetHeight / srcHeight;
            else
                scaleFactor = targetWidth / srcWidth;

            return new Size(srcWidth * scaleFactor, srcHeight * scaleFactor);
        }

        public void SetScaleTransformForPresentation(double scaleX, double scaleY)
        {
            this.ScaleTransform.ScaleX = scaleX;
            this.ScaleTransform.ScaleY = scaleY;
            // The same values are recorded as the original scale on both behaviours, keeping them
            // in step with the transform just set.
            this.RSTBehavior.SetOriginalScaleTransform(scaleX, scaleY);
            this.M_PresentationBehavior.SetOriginalScaleTransform(scaleX, scaleY);
        }
    }
}
