/*
 * Touch button that shows one of two bitmaps as the image brush background of a Border: the off
 * image when deselected and the on image when selected. A touch lift toggles or sets the selection
 * according to IsRadioToggle, then calls the registered handler. Changing the selection, or the
 * image for the current state, also resizes the Border to that image's pixel size.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using mivaVel.Input;
using System.Windows.Media.Imaging;
using mivaVel.Table.Utilities;

namespace mivaVel.Controls
{
    public class TouchImageRadioButton : UserControl {
        #region Delegates

        public delegate void TouchImageRadioButtonHandler(object source);
        #endregion


        #region Member Variables
        private bool m_radioToggle = true;

        /// <summary>
        /// Selection state; the border shows m_imageOn when true and m_imageOff when false.
        /// </summary>
        private bool m_selected;
        private Border m_border;
        private ImageBrush m_brush;
        private BitmapImage m_imageOn;
        private BitmapImage m_imageOff;
        private RotateTransform m_rotation;
        #endregion

        #region Events

        protected event TouchImageRadioButtonHandler m_buttonUpHandler;

        #endregion

        #region Constructors

        public TouchImageRadioButton() {
            Initialize();
        }

        /// <summary>
        /// Create a new TouchImageRadioButton with on-off images and fixed width/height
        /// </summary>
        public TouchImageRadioButton(BitmapImage off, BitmapImage on, double width, double height) {
            // Initialize must run first because the image setters write to m_brush and m_border.
            Initialize();
            OffImage = off;
            OnImage = on;
            // The fixed size overwrites the pixel size set by OffImage, but a later IsSelected
            // change resizes the border to the image again; the control's own Width and Height
            // stay as set here.
            m_border.Width = width;
            m_border.Height = height;

            this.Width = width;
            this.Height = height;
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// Both this and ButtonUpHandler read and write m_buttonUpHandler, so assigning either one
        /// replaces whatever the other set.
        /// </summary>
        public TouchImageRadioButtonHandler ButtonClickHandler {
            get { return m_buttonUpHandler; }
            set { m_buttonUpHandler = value; }
        }

        public TouchImageRadioButtonHandler ButtonUpHandler
        {
            get { return m_buttonUpHandler; }
            set { m_buttonUpHandler = value; }
        }

        /// <summary>
        /// If true, each touch toggles it on/off; if false, a touch only turns it on
        /// </summary>
        public bool IsRadioToggle {
            get {
                return m_radioToggle;
            }
            set {
                m_radioToggle = value;
            }
        }

        public bool IsSelected {
            get {
                return m_selected;
            }
            set {
                // The image for the new state must already be set, since its PixelWidth and
                // PixelHeight are read; with a null image this throws a NullReferenceException.
                m_selected = value;

                if (!m_selected) {
                    m_brush.ImageSource = m_imageOff;
                    // Example: an off image of 64 by 48 pixels sizes the border to 64 by 48,
                    // whatever size a constructor gave it.
                    m_border.Width = m_imageOff.PixelWidth;
                    m_border.Height = m_imageOff.PixelHeight;
                    m_border.Background = m_brush;
                } else {
                    m_brush.ImageSource = m_imageOn;
                    m_border.Width = m_imageOn.PixelWidth;
                    m_border.Height = m_imageOn.PixelHeight;
                    m_border.Background = m_brush;
                }
            }
        }

        public BitmapImage OffImage {
            get {
                return m_imageOff;
            }
            set {
                m_imageOff = value;
                // Only updates the display while deselected; while selected, the new off image
                // shows at the next deselection.
                if (!m_selected) {
                    m_brush.ImageSource = m_imageOff;
                    m_border.Width = m_imageOff.PixelWidth;
                    m_border.Height = m_imageOff.PixelHeight;
                    m_border.Background = m_brush;
                }
            }
        }

        public BitmapImage OnImage {
            get {
                return m_imageOn;
            }
            set {
                m_imageOn = value;
                // Only updates the display while selected; otherwise the new on image waits for
                // the next selection.
                if (m_selected) {
                    m_brush.ImageSource = m_imageOn;
                    m_border.Width = m_imageOn.PixelWidth;
                    m_border.Height = m_imageOn.PixelHeight;
                    m_border.Background = m_brush;
                }
            }
        }

        public BitmapImage ImageSource {
            get {
                // Returns null until an image has been shown.
                return (BitmapImage)m_brush.ImageSource;
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Create a new TouchImageRadioButton with on-off images and default width/height to the images' size
        /// </summary>
        public TouchImageRadioButton(BitmapImage off, BitmapImage on) {
            // The border starts at the off image's size because the button starts deselected.
            Initialize();

            OffImage = off;
            OnImage = on;
            m_border.Width = m_imageOff.PixelWidth;
            m_border.Height = m_imageOff.PixelHeight;
        }

        #endregion


        #region Protected Methods

        /// <summary>
        /// Creates the border and brush that every property setter relies on, and makes the border
        /// the control's content.
        /// </summary>
        protected void Initialize() {
            m_rotation = new RotateTransform();
            m_brush = new ImageBrush();
            m_border = new Border();

            this.Content = m_border;

            // Only the up runs the toggle, so one full touch flips the selection once.
            TouchInputManager.AddTouchContactUpHandler(this, TouchImageRadioButton_TouchContactUp);
        }

        #endregion

        private void TouchImageRadioButton_TouchContactUp(object sender, TouchContactEventArgs e) {
            // Toggle mode flips the selection on every lift; otherwise a deselected button turns
            // on and a selected one stays on.
            if (m_radioToggle || (!m_radioToggle && !m_selected))
            {
                IsSelected = !IsSelected;
            }
            // The handler is called after every lift, even when the selection did not change.
            if (m_buttonUpHandler != null) {
                m_buttonUpHandler(this);
            }
        }

        /// <summary>
        /// Replaces the border's render transform with a new scale on each call. Because it is a
        /// render transform on the inner border, it changes drawing but not the control's layout
        /// size.
        /// </summary>
        public void SetScaleTransform(double scaleX, double scaleY)
        {
            ScaleTransform transform = new ScaleTransform();
            transform.ScaleX = scaleX;
            transform.ScaleY = scaleY;

            this.m_border.RenderTransform = transform;
        }
    }
}
