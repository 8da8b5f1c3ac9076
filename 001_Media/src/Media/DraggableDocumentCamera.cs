/*
 * A touch-draggable panel that shows live frames from a document camera between two rows of
 * capture, zoom and close buttons. The caller first calls UpdateCamera to pull the latest frame
 * from the shared DocumentCameraWrapper into a byte buffer. It then calls UpdateUI to turn that
 * buffer into the displayed picture and resize the panel around it. Those two methods and the
 * capture handler all share the buffer, and each takes lock(this) around it. Holding a zoom button
 * repeats a zoom step on a timer, and releasing it schedules one auto-focus two seconds later.
 * Captured frames and close requests go out through the two events.
 */
using mivaVel.Controls;
using mivaVel.Extensions;
using Media.Resources;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Threading;

namespace Media
{
    public class DraggableDocumentCamera : DraggableBorder
    {
        #region Member Variables

        private const double CAPTURE_WIDTH = 21.35;
        private const double ZOOM_IN_WIDTH = 20.71;
        private const double ZOOM_OUT_WIDTH = 20.71;
        private const double CLOSE_WIDTH = 21.35;
        private const double BUTTON_HEIGHT = 22;

        /// <summary>
        /// Both values are in milliseconds: zoom steps repeat every 250 while a zoom button is
        /// held, and auto-focus fires once 2000 after the button is released.
        /// </summary>
        private const int ZOOM_CHECK_DELAY = 250;
        private const int AUTO_FOCUS_DELAY = 2000;

        private DispatcherTimer m_ZoomingIn;
        private DispatcherTimer m_ZoomingOut;
        private DispatcherTimer m_AutoFocus;

        /// <summary>
        /// Zero means no camera is open. UpdateCamera sets it to the wrapper's id and resets it to
        /// zero when a frame cannot be read.
        /// </summary>
        int m_iCameraID;
        Size m_TargetSize;
        Point m_PicturePosition;

        /// <summary>
        /// Holds the latest raw frame from UpdateCamera. It is empty before the first read and null
        /// when there is no camera or no frame. It is always accessed under lock(this).
        /// </summary>
        byte[] m_image = new byte[0];

        DocumentCameraWrapper m_DocCam;

        Grid m_Grid;
        RowDefinition m_TopRow;
        RowDefinition m_MiddleRow;
        RowDefinition m_BottomRow;

        StackPanel m_TopButtons;
        StackPanel m_BottomButtons;

        Rectangle m_Picture;

        #endregion

        #region Optional Eventing

        public delegate void ImageCaptureHandler(BitmapImage img);
        public event ImageCaptureHandler OnImageCaptured;

        public delegate void DocumentCameraClose();
        public event DocumentCameraClose OnClosedDocumentCamera;

        #endregion

        #region Properties

        /// <summary>
        /// The top-left of the picture area as last computed by UpdateUI, in the same coordinates
        /// as TranslateTransform. It keeps its default until a frame has been shown.
        /// </summary>
        public Point PicturePosition
        {
            get
            {
                return m_PicturePosition;
            }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the Media.DraggableDocumentCamera class
        /// </summary>
        /// <param name="position">Position of the Draggable Document Camera on the screen</param>
        /// <param name="targetSize">How large the image in the document camera needs to be</param>
        public DraggableDocumentCamera(Point position, Size targetSize, double angle, bool presentation, double minScale, double maxScale)
        {
            this.IsMoveToTopOnTouchEnabled = true;
            this.IsRNTEnabled = true;
            this.IsRSTEnabled = true;
            this.IsFlickEnabled = true;

            this.IsPresentationScalingEnabled = presentation;
            this.MaxScale = maxScale;
            this.MinScale = minScale;

            // The grid has three rows: top buttons, picture, bottom buttons. The two outer rows
            // are never shorter than one button.
            m_Grid = new Grid();
            this.Child = m_Grid;

            m_TopRow = new RowDefinition();
            m_TopRow.MinHeight = BUTTON_HEIGHT;
            m_Grid.RowDefinitions.Add(m_TopRow);

            m_MiddleRow = new RowDefinition();
            m_Grid.RowDefinitions.Add(m_MiddleRow);

            m_BottomRow = new RowDefinition();
            m_BottomRow.MinHeight = BUTTON_HEIGHT;
            m_Grid.RowDefinitions.Add(m_BottomRow);

            m_TopButtons = new StackPanel();
            m_TopButtons.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            m_TopButtons.VerticalAlignment = VerticalAlignment.Top;

            // The top row is rotated 180 degrees, so it reads the other way up from the bottom
            // row, which is not rotated.
            BuildButtons(m_TopButtons, 180);

            m_Grid.Children.Add(m_TopButtons);
            Grid.SetRow(m_TopButtons, 0);

            m_Picture = new Rectangle();
            m_Grid.Children.Add(m_Picture);
            Grid.SetRow(m_Picture, 1);

            m_BottomButtons = new StackPanel();
            m_BottomButtons.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            m_BottomButtons.VerticalAlignment = VerticalAlignment.Bottom;

            BuildButtons(m_BottomButtons, 0);

            m_Grid.Children.Add(m_BottomButtons);
            Grid.SetRow(m_BottomButtons, 2); 

            // GetInstance supplies the shared wrapper. Every handler below checks it for null
            // before use.
            m_DocCam = DocumentCameraWrapper.GetInstance();

            m_ZoomingIn = new DispatcherTimer();
            m_ZoomingIn.Interval = TimeSpan.FromMilliseconds(ZOOM_CHECK_DELAY);
            m_ZoomingIn.Tick += new EventHandler(ZoomingIn_Tick);

            m_ZoomingOut = new DispatcherTimer();
            m_ZoomingOut.Interval = TimeSpan.FromMilliseconds(ZOOM_CHECK_DELAY);
            m_ZoomingOut.Tick += new EventHandler(ZoomingOut_Tick);

            m_AutoFocus = new DispatcherTimer();
            m_AutoFocus.Interval = TimeSpan.FromMilliseconds(AUTO_FOCUS_DELAY);
            m_AutoFocus.Tick += new EventHandler(AutoFocus_Tick);

            // The panel starts at the full target box. UpdateUI later replaces this with the
            // fitted picture size plus the heights of both button rows.
            m_TargetSize = targetSize;
            this.Width = targetSize.Width;
            this.Height = targetSize.Height;
            
            this.TranslateTransform.X = position.X;
            this.TranslateTransform.Y = position.Y;
            this.RotateTransform.Angle = angle;

            // Brings the starting scale into the range MinScale to MaxScale and sets both axes
            // together. For example, with MinScale 1.5 and an initial scale of 1, both axes become
            // 1.5. The lower bound is checked first, so when MinScale exceeds MaxScale the result
            // is MinScale.
            if (this.ScaleTransform.ScaleX < this.MinScale || this.ScaleTransform.ScaleY < this.MinScale)
            {
                this.ScaleTransform.ScaleX = MinScale;
                this.ScaleTransform.ScaleY = MinScale;
            }
            else if (this.ScaleTransform.ScaleX > this.MaxScale || this.ScaleTransform.ScaleY > this.MaxScale)
            {
                this.ScaleTransform.ScaleX = MaxScale;
                this.ScaleTransform.ScaleY = MaxScale;
            }
        }

        #endregion

        #region UI

        /// <summary>
        /// Fills a horizontal row with the capture, zoom-in, zoom-out and close buttons in that
        /// order, wires their handlers, and sets the row to 80% opacity.
        /// </summary>
        private void BuildButtons(StackPanel panel, double angle)
        {
            panel.Orientation = Orientation.Horizontal;

            BitmapImage captureUp = new BitmapImage(ImageLibrary.DocumentCamera.Accept);
            BitmapImage captureDown = new BitmapImage(ImageLibrary.DocumentCamera.AcceptActive);
            TouchImageButton btnCaptureButton = new TouchImageButton(captureUp, captureDown, CAPTURE_WIDTH, BUTTON_HEIGHT);
            btnCaptureButton.Click += OnCaptureImage;
            panel.Children.Add(btnCaptureButton);

            BitmapImage zoomInUp = new BitmapImage(ImageLibrary.DocumentCamera.ZoomIn);
            BitmapImage zoomInDown = new BitmapImage(ImageLibrary.DocumentCamera.ZoomInActive);
            TouchImageButton zoomInButton = new TouchImageButton(zoomInUp, zoomInDown, ZOOM_IN_WIDTH, BUTTON_HEIGHT);

            zoomInButton.ButtonDown += OnZoomInDown;
            zoomInButton.ButtonUp += OnZoomInUp;
            panel.Children.Add(zoomInButton);

            BitmapImage zoomOutUp = new BitmapImage(ImageLibrary.DocumentCamera.ZoomOut);
            BitmapImage zoomOutDown = new BitmapImage(ImageLibrary.DocumentCamera.ZoomOutActive);
            TouchImageButton zoomOutButton = new TouchImageButton(zoomOutUp, zoomOutDown, ZOOM_OUT_WIDTH, BUTTON_HEIGHT);

            zoomOutButton.ButtonDown += OnZoomOutDown;
            zoomOutButton.ButtonUp += OnZoomOutUp;
            panel.Children.Add(zoomOutButton);

            BitmapImage closeUp = new BitmapImage(ImageLibrary.DocumentCamera.Decline);
            BitmapImage closeDown = new BitmapImage(ImageLibrary.DocumentCamera.DeclineActive);
            TouchImageButton btnCloseButton = new TouchImageButton(closeUp, closeDown, CLOSE_WIDTH, BUTTON_HEIGHT);
            btnCloseButton.Click += OnCloseControl;
            panel.Children.Add(btnCloseButton);

            BitmapImage tailBitmap = new BitmapImage(ImageLibrary.DocumentCamera.Tail);
            TouchImageButton btnTail = new TouchImageButton(tailBitmap, 12.0, 8.0);

            panel.Opacity = 0.8;
            // The rotation centre is the middle of the row. The widths add up to 21.35 + 20.71 +
            // 20.71 + 21.35 = 84.12, half of which is 42.06, and 11 is half the 22 button height.
            panel.RenderTransform = new RotateTransform(angle, 42.06, 11);
        }

        /// <summary>
        /// Returns true only after UpdateCamera has opened a camera with a positive id and has not
        /// since reset it after a failed read.
        /// </summary>
        public bool CheckCamera()
        {
            if (m_DocCam != null && m_iCameraID > 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Asks the wrapper for the current camera id, opens that camera when the id differs from
        /// the stored one, then copies the latest frame into m_image. A null frame closes the
        /// camera and zeroes the id, so the next call reopens it. When there is no wrapper, or the
        /// id is zero or less, the buffer is cleared. Returns true only when a frame was read.
        /// </summary>
        public bool UpdateCamera()
        {
            if (m_DocCam != null)
            {
                int iCameraID = m_DocCam.GetID();
                if (iCameraID > 0)
                {
                    if (iCameraID != m_iCameraID)
                    {
                        m_iCameraID = iCameraID;
                        m_DocCam.Open(m_iCameraID);
                    }
                    lock (this)
                    {
                        m_image = m_DocCam.GetImage();
                    }

                    if (m_image == null)
                    {
                        m_DocCam.Close();
                        m_iCameraID = 0;
                        return false;
                    }
                    return true;
                }
            }
            lock (this)
            {
                m_image = null;
            }

            return false;
        }

        /// <summary>
        /// Builds a bitmap from the buffered frame, paints it as the picture's fill, sets the
        /// middle row to the fitted height, and sizes the panel to that height plus both button
        /// rows. Returns false and changes nothing when no frame is buffered. The button rows'
        /// ActualWidth and ActualHeight stay zero until the panel has been laid out.
        /// </summary>
        public bool UpdateUI()
        {
            lock (this)
            {

                if (m_image != null && m_image.Length > 0)
                {
                    BitmapImage img = new BitmapImage();
                    img.SetSource(m_image);
                                            
                    Image visibleImage = new Image();
                    visibleImage.Source = img;

                    Size newSize = GetImageScale(img.PixelWidth, img.PixelHeight, m_TargetSize.Width, m_TargetSize.Height);

                    ImageBrush brush = new ImageBrush(img);
                    m_Picture.Fill = brush;


                    m_MiddleRow.Height = new GridLength(newSize.Height);

                    this.Width = Math.Min(newSize.Width, newSize.Width + m_TopButtons.ActualWidth);
                    this.Height = newSize.Height + m_TopButtons.ActualHeight + m_BottomButtons.ActualHeight;

                    // The picture origin is the panel's translation, moved down past the top
                    // button row.
                    m_PicturePosition = new Point(this.TranslateTransform.X + (this.Width - newSize.Width), this.TranslateTransform.Y + m_TopButtons.ActualHeight);
                    return true;
                }
                
            }
            return false;
        }

        #endregion

        #region Default Handlers

        /// <summary>
        /// Starts repeated zoom-in steps and cancels any zoom-out or pending auto-focus. Without a
        /// wrapper, all three timers are stopped.
        /// </summary>
        public void OnZoomInDown(object sender, EventArgs args)
        {
            if (m_DocCam != null)
            {
                m_ZoomingIn.Start();

                m_ZoomingOut.Stop();
                m_AutoFocus.Stop();
            }
            else
            {
                m_ZoomingIn.Stop();
                m_ZoomingOut.Stop();
                m_AutoFocus.Stop();
            }
        }

        /// <summary>
        /// Releasing the button ends zooming and starts the auto-focus delay. Because each press
        /// stops that timer, several quick presses end in a single auto-focus 2000 ms after the
        /// last release.
        /// </summary>
        public void OnZoomInUp(object sender, EventArgs args)
        {
            m_ZoomingIn.Stop();
            m_AutoFocus.Start();
        }

        public void OnZoomOutDown(object sender, EventArgs args)
        {
            if (m_DocCam != null)
            {
                m_ZoomingIn.Stop();
                m_ZoomingOut.Start();
                m_AutoFocus.Stop();
            }
            else
            {
                m_ZoomingIn.Stop();
                m_ZoomingOut.Stop();
                m_AutoFocus.Stop();
            }
        }

        public void OnZoomOutUp(object sender, EventArgs args)
        {
            m_ZoomingOut.Stop();
            m_AutoFocus.Start();
        }

        private void ZoomingIn_Tick(object sender, EventArgs e)
        {
            if (m_DocCam != null)
            {
                m_DocCam.ZoomIn();
            }
        }

        private void ZoomingOut_Tick(object sender, EventArgs e)
        {
            if (m_DocCam != null)
            {
                m_DocCam.ZoomOut();
            }
        }

        /// <summary>
        /// The timer stops itself after its first tick, so auto-focus runs once per release.
        /// </summary>
        private void AutoFocus_Tick(object sender, EventArgs e)
        {
            if (m_DocCam != null)
            {
                m_DocCam.AutoFocus();
            }
            m_AutoFocus.Stop();
        }

        /// <summary>
        /// Under the lock, builds a new bitmap from the buffered frame and hands it to
        /// OnImageCaptured subscribers. Nothing happens when there is no wrapper or no buffered
        /// frame.
        /// </summary>
        public void OnCaptureImage(object sender, EventArgs args)
        {
            if (m_DocCam != null)
            {
                lock (this) 
                {
                    if (m_image != null && m_image.Length > 0)
                    {
                        BitmapImage img = new BitmapImage();
                        img.SetSource(m_image);
                        if (OnImageCaptured != null)
                        {
                            OnImageCaptured(img);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only raises OnClosedDocumentCamera. The panel and its timers are left as they are, and
        /// the subscriber decides what closing means.
        /// </summary>
        public void OnCloseControl(object sender, EventArgs args)
        {
            this.OnClosedDocumentCamera();
        }

        #endregion

        #region Handler Definitions

        /// <summary>
        /// Fits the source into the target by its longer side: portrait images match targetHeight,
        /// while landscape and square images match targetWidth. For example, 640x480 into 320x240
        /// gives a factor of 0.5 and a size of 320x240. 480x640 into the same box gives 240/640 =
        /// 0.375 and a size of 180x240.
        /// </summary>
        private Size GetImageScale(double srcWidth, double srcHeight, double targetWidth, double targetHeight)
        {
            double transform = 0;
            if (srcHeight > srcWidth)
            {
                transform = targetHeight / srcHeight;
            }
            else
            {
                transform = targetWidth / srcWidth;
            }

            return new Size(srcWidth * transform, srcHeight * transform);
        }

        #endregion

        /// <summary>
        /// Sets the scale for presentation mode and stores the same values as the original scale in
        /// both the RST and presentation behaviours, keeping all three in step.
        /// </summary>
        public void SetScaleTransformForPresentation(double scaleX, double scaleY)
        {
            this.ScaleTransform.ScaleX = scaleX;
            this.ScaleTransform.ScaleY = scaleY;
            this.RSTBehavior.SetOriginalScaleTransform(scaleX, scaleY);
            this.M_PresentationBehavior.SetOriginalScaleTransform(scaleX, scaleY);

        }
    }
}
