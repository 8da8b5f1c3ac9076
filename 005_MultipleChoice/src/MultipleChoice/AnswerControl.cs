/*
 * A touch-draggable answer tile that shows an image with centered text over it and can fly back to
 * a stored resting point. The constructor only stores the id, model and color and creates an empty
 * grid. The child controls, the image, the text and the audio are all set up in the Loaded
 * handler. The image loads asynchronously, and a gumdrop image chosen by color is used when none
 * arrives. The owner places the tile through Center and Origin, and Reset animates it to Origin.
 * Those positions depend on ActualWidth and ActualHeight, so they are only meaningful once layout
 * has given the tile a size.
 */
using System;
using System.Windows;
using System.Windows.Media;
using mivaVel.Table;
using JalriLia;
using mivaVel.Controls;
using System.Windows.Controls;
using mivaVel.Content;
using System.Windows.Media.Imaging;
using static MultipleChoice.Resources.ImageLibrary;
using System.Windows.Media.Effects;

namespace MultipleChoice
{
    public class AnswerControl : DraggableBorder
    {
        #region Constants
        /// <summary>
        /// Pixel size of a floating tile, applied in Image_Loaded unless m_IsDocked is set. WIDTH
        /// is also the width limit that switches the text to the small font.
        /// </summary>
        protected int WIDTH = 128;
        protected int HEIGHT = 128;
        protected double ANSWERTEXT_MARGIN = 10;
        protected double ANSWERTEXT_FONT_SIZE_LARGE = 18;
        protected double ANSWERTEXT_FONT_SIZE_SMALL = 16;

        /// <summary>
        /// Acceleration and deceleration ratios and the duration in milliseconds passed to
        /// AnimateTranslate when Reset sends the tile home.
        /// </summary>
        private const double ACCELERATION = 0.1;
        private const double DECELERATION = 0.9;
        private const int DURATION = 500;
        /// <summary>
        /// Number of gumdrop fallback images. Color is taken modulo this, so colors 0 and 6 both
        /// give the first drop.
        /// </summary>
        private const int DROP_IMAGE_COUNT = 6;
        #endregion

        #region Fields
        //properties
        protected bool m_IsDocked;
        /// <summary>
        /// Identifier given by the owner. MultipleChoiceManager numbers tiles across all learners
        /// and uses the id to space them around a circle.
        /// </summary>
        private int m_ID;
        private AnswerModel m_Model;
        /// <summary>
        /// Index that selects the fallback gumdrop image. MultipleChoiceManager passes the answer's
        /// position in the shuffled answer list.
        /// </summary>
        private int m_Color;

        //resting origin
        private Point m_Origin;

        //image control
        private BitmapImage m_Image;
        private TableImage m_ImageControl;

        // text block that displays text
        private TextBlock m_TextBlock;

        // root element for content
        private Grid m_LayoutRoot;
        #endregion

        #region Constructor
        /// <summary>
        /// Keeps the model and settings and disables scaling and rotation. Building the UI waits
        /// until Loaded, so Image, Center and Origin are not usable before then.
        /// </summary>
        public AnswerControl(int id, AnswerModel model, int color)
        {
            m_ID = id;
            m_Model = model;
            m_Color = color;

            //initial settings
            IsScaleEnabled = false;
            IsRotateEnabled = false;
            IsTouchBounceEnabled = true;
            IsRadialOrientEnabled = true;

            // layout properties
            m_LayoutRoot = new Grid();
            Content = m_LayoutRoot;

            // The text block and image control are created in AnswerControl_Loaded, not here, so
            // Image_Loaded and Text_Loaded rely on that handler running first.
            Loaded += new RoutedEventHandler(AnswerControl_Loaded);
        }

        private void AnswerControl_Loaded(object sender, RoutedEventArgs e)
        {
            // This must run before Text_Loaded and before any image result, because both write
            // into the controls it creates.
            AddTextAndImageControlsInUI();

            //setup images
            ContentManager imageManager = new ContentManager();
            imageManager.Loaded += new ContentEventHandler(Image_Loaded);

            // A null image name becomes an empty string so LoadImage always receives a string.
            // Image_Loaded handles whatever content comes back.
            string imageFilename = (m_Model.Image == null) ? String.Empty : m_Model.Image;
            imageManager.LoadImage(imageFilename);

            //setup text
            Text_Loaded();

            //set audio
            AudioMode = m_Model.AudioMode;
            AudioContent = m_Model.AudioContent;
        }
      
        /// <summary>
        /// Sets the tile width, then uses the loaded bitmap, or a gumdrop picked from m_Color when
        /// the content is not a BitmapImage. Uniform stretch keeps the image's aspect ratio inside
        /// the control.
        /// </summary>
        private void Image_Loaded(object sender, ContentEventArgs e)
        {
            Width = WIDTH;

            m_Image = e.Content as BitmapImage;
            //load drop image reflecting color
            if (m_Image == null)
            {
                // Example: a color of 7 gives 7 % 6 = 1, which selects Drop2. Color 0 falls to the
                // default branch and selects Drop1.
                int imgId = m_Color % DROP_IMAGE_COUNT;
                switch (imgId)
                {
                    case 1:
                        m_Image = new BitmapImage(Gumdrops.Drop2);
                        break;
                    case 2:
                        m_Image = new BitmapImage(Gumdrops.Drop3);
                        break;
                    case 3:
                        m_Image = new BitmapImage(Gumdrops.Drop4);
                        break;
                    case 4:
                        m_Image = new BitmapImage(Gumdrops.Drop5);
                        break;
                    case 5:
                        m_Image = new BitmapImage(Gumdrops.Drop6);
                        break;
                    default:
                        m_Image = new BitmapImage(Gumdrops.Drop1);
                        break;
                }
            }
            //if docked the answer is resized at a later point
            if (!m_IsDocked)
            {
                // A docked tile skips this fixed 128 by 128 sizing, so a container can size it
                // instead.
                m_ImageControl.Height = HEIGHT;
                m_ImageControl.Width = WIDTH;
            }  

            m_ImageControl.Source = m_Image;
            m_ImageControl.Stretch = Stretch.Uniform;
        }

        private void Text_Loaded()
        {
            if (m_Model.Text != null)
            {
                m_TextBlock.Text = m_Model.Text;
            }
        }

        /// <summary>
        /// Layers the image and the text in the same grid cell, so the text sits over the center of
        /// the image. The text stays hidden until ShowText runs.
        /// </summary>
        private void AddTextAndImageControlsInUI()
        {
            // Adding Image to the UI
            m_ImageControl = new TableImage();
            m_LayoutRoot.Children.Add(m_ImageControl);

            // Adding Text block to the UI
            m_TextBlock = new TextBlock();
            m_TextBlock.Margin = new Thickness(ANSWERTEXT_MARGIN);
            m_TextBlock.Foreground = new SolidColorBrush(Colors.White);
            m_TextBlock.FontSize = ANSWERTEXT_FONT_SIZE_LARGE;
            m_TextBlock.TextAlignment = TextAlignment.Center;
            m_TextBlock.HorizontalAlignment = HorizontalAlignment.Center;
            m_TextBlock.VerticalAlignment = VerticalAlignment.Center;
            m_TextBlock.Effect = new DropShadowEffect();
            // The measure uses an unbounded size before wrapping is turned on, so
            // DesiredSize.Width is the single-line width that is compared against WIDTH.
            m_TextBlock.Measure(new Size(double.MaxValue, double.MaxValue));
            if (m_TextBlock.DesiredSize.Width > WIDTH) { m_TextBlock.FontSize = ANSWERTEXT_FONT_SIZE_SMALL;}
            m_TextBlock.TextWrapping = TextWrapping.Wrap;
            // Only Reset calls ShowText, so the text stays invisible until the tile is first sent
            // to its origin.
            m_TextBlock.Visibility = Visibility.Hidden;
            m_LayoutRoot.Children.Add(m_TextBlock);
        }

        protected void ShowText()
        {
            m_TextBlock.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Makes the tile visible with its text, raises it above other elements, and animates its
        /// translation back to the top-left corner stored in m_Origin.
        /// </summary>
        public void Reset()
        {
            ShowText();
            Visibility = Visibility.Visible;
            AssignNextZIndex();
            AnimateTranslate(m_Origin.X, m_Origin.Y, ACCELERATION, DECELERATION, TimeSpan.FromMilliseconds(DURATION));
        }
        #endregion
        #region Properties
        public int ID
        {
            get { return m_ID; }
        }

        public AnswerModel Model
        {
            get { return m_Model; }
        }

        public int Color
        {
            get { return m_Color; }
        }

        /// <summary>
        /// The translate transform positions the tile's top-left corner, so the center is the
        /// translation plus half the actual size. For example, a 128-wide tile translated to X 448
        /// has a center X of 512. The setter does the reverse.
        /// </summary>
        public Point Center
        {
            get
            {
                return new Point(
                    TranslateTransform.X + ActualWidth / 2,
                    TranslateTransform.Y + ActualHeight / 2);
            }
            set
            {
                TranslateTransform.X = value.X - ActualWidth / 2;
                TranslateTransform.Y = value.Y - ActualHeight / 2;
            }
        }
        public Point Origin
        {
            get { return m_Origin; }
            // Converts a desired center point into a top-left translation using the current actual
            // size. For example, a center of (307, 650) on a 128 by 128 tile is stored as (243,
            // 586), which Reset can pass straight to AnimateTranslate.
            set { m_Origin = new Point(value.X - ActualWidth / 2, value.Y - ActualHeight / 2); }
        }

        public BitmapImage Image
        {
            get { return m_Image; }
        }
        #endregion

        /// <summary>
        /// Applies the scale factors chosen by the owner, which passes the table's horizontal and
        /// vertical recovery values.
        /// </summary>
        public void SetScaleTransform(double scaleX, double scaleY) {
            ScaleTransform.ScaleX = scaleX;
            ScaleTransform.ScaleY = scaleY;
        }
    }
}
