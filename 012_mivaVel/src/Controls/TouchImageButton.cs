/*
 * Touchable button drawn by an ImageBrush on a Border that fills the control. Contact-down
 * captures the touch, marks the button pressed, raises ButtonDown and shows the down image if one
 * is set. Contact-up acts only if this button still holds the capture. It then clears the pressed
 * state, releases the contact, raises ButtonUp and then Click, and restores the up image. The
 * image setters change the brush only when the image matches the current pressed state.
 */
using System;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using mivaVel.Input;

namespace mivaVel.Controls
{
    /// <summary>
    /// Represents a basic touchable image button.  This control extends UserControl
    /// and allows the user to specify an Image that should be used when the button is not being touched,
    /// and when the button is being touched.  In addition, this control exposes properties that allow the
    /// developer to specify how the image should be stretched or scaled.
    /// </summary>
    public class TouchImageButton : UserControl
    {
        /// <summary>
        /// Raised on contact-up after ButtonUp, only when the contact was captured by this button.
        /// </summary>
        public event EventHandler Click;
        public event EventHandler ButtonUp;
        public event EventHandler ButtonDown;

        #region Member Variables
        /// <summary>
        /// Pressed state set on contact-down and cleared on a captured contact-up; UpImage and
        /// DownImage check it to decide whether to show the new image at once.
        /// </summary>
        private bool m_pressed;
        private Border m_border;

        private ImageBrush m_brush;
        private ImageSource m_imageUp;
        private ImageSource m_imageDown;
        private RotateTransform m_rotation;
        #endregion

        #region Constructors
        /// <summary>
        /// With no image the border has no background until UpImage is set.
        /// </summary>
        public TouchImageButton()
        {
            Initialize();
        }

        public TouchImageButton(BitmapImage image, double width, double height)
        {
            Initialize();
            // The UpImage setter copies Width and Height to the border while they are still unset.
            // The explicit size below then replaces them for both the border and the control.
            UpImage = image;
            
            m_border.Width = width;
            m_border.Height = height;

            this.Width = width;
            this.Height = height;
        }

        public TouchImageButton(BitmapImage up, BitmapImage down)
        {
            // Width and Height are not set here, so the border copies the control's unset size in
            // the setters.
            Initialize();
            UpImage = up;
            DownImage = down;
        }

        public TouchImageButton(BitmapImage up, BitmapImage down, double width, double height)
        {
            Initialize();
            UpImage = up;
            DownImage = down;

            m_border.Width = width;
            m_border.Height = height;

            this.Width = width;
            this.Height = height;
        }
        #endregion

        #region Initialization

        /// <summary>
        /// Every constructor runs this first, so the brush, the border and the touch handlers exist
        /// before any image setter touches them. The default stretch UniformToFill fills the border
        /// and may crop the image.
        /// </summary>
        protected void Initialize()
        {
            m_rotation = new RotateTransform();
            m_brush = new ImageBrush();
            m_brush.Stretch = Stretch.UniformToFill;

            m_border = new Border();
            Content = m_border;
                        
            TouchInputManager.AddTouchContactDownHandler(this, TouchImageButton_TouchContactDown);
            TouchInputManager.AddTouchContactUpHandler(this, TouchImageButton_TouchContactUp);
        }

        #endregion

        void TouchImageButton_TouchContactDown(object sender, TouchContactEventArgs e)
        {
            // Capture lets the up handler tell a press that began on this button from a contact
            // that merely ends over it.
            e.TouchContact.Capture(this);
            m_pressed = true;

            if (ButtonDown != null)
                ButtonDown(this, new EventArgs());

            // With no down image set, the up image stays shown while pressed.
            if (m_imageDown != null)
            {
                m_brush.ImageSource = m_imageDown;
            }
        }

        void TouchImageButton_TouchContactUp(object sender, TouchContactEventArgs e)
        {
            // A contact lifted here without being captured by this button is ignored, so no click
            // is raised.
            if (ReferenceEquals(this, e.TouchContact.CapturedElement))
            {
                m_pressed = false;
                e.TouchContact.Release();

                if (ButtonUp != null)
                    ButtonUp(this, new EventArgs());

                if (Click != null)
                    Click(this, new EventArgs());

                // The up image is restored after the Click handlers have run.
                m_brush.ImageSource = m_imageUp;
            }
        }

        #region Properties

        /// <summary>
        /// Setting this does not change the shown image; only the touch handlers and the image
        /// setters switch the brush.
        /// </summary>
        public bool IsPressed
        {
            get
            {
                return m_pressed;
            }
            set
            {
                m_pressed = value;
            }
        }

        public ImageSource UpImage
        {
            get
            {
                return m_imageUp;
            }
            set
            {
                m_imageUp = value;

                // While pressed, the new up image is only stored and appears on the next captured
                // release.
                if (!m_pressed)
                {
                    m_brush.ImageSource = m_imageUp;
                    m_border.Width = Width;
                    m_border.Height = Height;
                    m_border.Background = m_brush;
                }
            }
        }

        public ImageSource DownImage
        {
            get
            {
                return m_imageDown;
            }
            set
            {
                m_imageDown = value;

                // While not pressed, the new down image is only stored and appears on the next
                // contact-down.
                if (m_pressed)
                {
                    m_brush.ImageSource = m_imageDown;
                    m_border.Width = Width;
                    m_border.Height = Height;
                    m_border.Background = m_brush;
                }
            }
        }

        public Stretch Stretch
        {
            get
            {
                return m_brush.Stretch;
            }
            set
            {
                m_brush.Stretch = value;
            }
        }

        /// <summary>
        /// Replaces any earlier render transform on the border; scaling is about the border's
        /// top-left corner.
        /// </summary>
        public void SetScaleTransform(double scaleX,double scaleY)
        {
            ScaleTransform transform = new ScaleTransform();

            transform.ScaleX = scaleX;
            transform.ScaleY = scaleY;

            m_border.RenderTransform = transform;
        }
        #endregion                
    }
}
