/*
 * A draggable, flickable label that shows a model's text, image or both above a backdrop of four
 * stacked rounded rectangles. The constructor only creates the elements; they are arranged and
 * filled when the control's Loaded event fires, and the image arrives through a ContentManager.
 * Reset marks the label unanswered and animates it to the model's Start point. Lock marks it
 * answered and snaps it to End. For image labels the backdrop is hidden at rest and shown while
 * touched, through SetBackDropColour and RemoveBackdrops, which the manager calls.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using mivaVel.Content;
using mivaVel.Controls;
using mivaVel.Input;
using mivaVel.Resources;
using JalriLia;

namespace HotSpots
{
    public class LabelControl : DraggableBorder
    {
        /// <summary>
        /// ACCELERATION, DECELERATION and DURATION (in milliseconds) feed the single
        /// AnimateTranslate call in Reset.
        /// </summary>
        private const double ACCELERATION = 0.1;
        private const double DECELERATION = 0.9;
        private const int DURATION = 500;
        private const double UNLOCKED_OPACITY = 1.0;
        private const double LOCKED_OPACITY = 0.7;

        private const int TEXT_BLOCK_FONT_SIZE = 30;
        private const int TEXT_BLOCK_MARGIN_LEFT = 10;
        private const int TEXT_BLOCK_MARGIN_TOP = 0;
        private const int TEXT_BLOCK_MARGIN_RIGHT = 10;
        private const int TEXT_BLOCK_MARGIN_BOTTOM = 0;
        /// <summary>
        /// Negative margins let each rectangle extend past the label content. The outer layers are
        /// wider and fainter, from 10 units out at 0.06 opacity to 3 units out at full opacity.
        /// </summary>
        private const int RECTANGLE_1_MARGIN = -10;
        private const int RECTANGLE_1_RADIUS = 12;
        private const double RECTANGLE_1_OPACITY = 0.06;
        private const int RECTANGLE_2_MARGIN = -7;
        private const int RECTANGLE_2_RADIUS = 9;
        private const double RECTANGLE_2_OPACITY = 0.1;
        private const int RECTANGLE_3_MARGIN = -5;
        private const int RECTANGLE_3_RADIUS = 7;
        private const double RECTANGLE_3_OPACITY = 0.2;
        private const int RECTANGLE_4_MARGIN = -3;
        private const int RECTANGLE_4_RADIUS = 5;
        private const double RECTANGLE_4_OPACITY = 1.0;
        private const int BACKDROP_MARGIN = -3;

        private Grid m_Grid;
        private Grid m_BlockBackdrop;
        private TextBlock m_TextBlock;
        private TableImage m_Image;
        private Rectangle m_Rectangle1;
        private Rectangle m_Rectangle2;
        private Rectangle m_Rectangle3;
        private Rectangle m_Rectangle4;
            
        public LabelModel Model { get; private set; }

        private bool m_Locked;

        public bool Locked
        {
            get { return m_Locked; }
        }

        /// <summary>
        /// Converts between the label's midpoint and its translate offset: with X = 100 and
        /// ActualWidth 80, the centre X is 140. Before layout, ActualWidth and ActualHeight are 0,
        /// so the centre equals the top-left corner.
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

        public void SetScaleTransform(double scaleX, double scaleY)
        {
            ScaleTransform.ScaleX = scaleX;
            ScaleTransform.ScaleY = scaleY;
        }

        public LabelControl(LabelModel model)
        {
            Model = model;
            m_Locked = false;

            IsFlickEnabled = true;
            IsRadialOrientEnabled = true;
            IsScaleEnabled = false;
            IsRNTEnabled = false;
            m_Grid = new Grid();
            Child = m_Grid;

            m_BlockBackdrop = new Grid();

            m_Rectangle1 = new Rectangle();
            m_Rectangle2 = new Rectangle();
            m_Rectangle3 = new Rectangle();
            m_Rectangle4 = new Rectangle();

            m_Image = new TableImage();
            m_TextBlock = new TextBlock();

            this.Loaded += LabelControl_Loaded;
        }

        private void LabelControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Child order sets the drawing order: the backdrop is behind the image, and the text
            // is drawn over both.
            m_Grid.Children.Add(m_BlockBackdrop);
            m_Grid.Children.Add(m_Image);
            m_Grid.Children.Add(m_TextBlock);

            // The backdrop can be built before the image arrives because its colours depend only
            // on whether Model.Image is set.
            Backdrop_Loaded();
            if (Model.Image != null)
            {
                var cm = new ContentManager();
                cm.Loaded += Image_Loaded;
                cm.LoadImage(Model.Image);
            }
            if (Model.Text != null)
            {
                Text_Loaded();
            }

            AudioMode = Model.AudioMode;
            AudioContent = Model.AudioContent;
        }

        private void Backdrop_Loaded()
        {
            m_Rectangle1.Margin = new Thickness(RECTANGLE_1_MARGIN);
            m_Rectangle1.Fill = new SolidColorBrush(Colors.Black);
            m_Rectangle1.RadiusX = RECTANGLE_1_RADIUS;
            m_Rectangle1.RadiusY = RECTANGLE_1_RADIUS;
            m_Rectangle1.Opacity = RECTANGLE_1_OPACITY;
            m_BlockBackdrop.Children.Add(m_Rectangle1);

            m_Rectangle2.Margin = new Thickness(RECTANGLE_2_MARGIN);
            m_Rectangle2.Fill = new SolidColorBrush(Colors.Black);
            m_Rectangle2.RadiusX = RECTANGLE_2_RADIUS;
            m_Rectangle2.RadiusY = RECTANGLE_2_RADIUS;
            m_Rectangle2.Opacity = RECTANGLE_2_OPACITY;
            m_BlockBackdrop.Children.Add(m_Rectangle2);

            m_Rectangle3.Margin = new Thickness(RECTANGLE_3_MARGIN);
            m_Rectangle3.Fill = new SolidColorBrush(Colors.Black);
            m_Rectangle3.RadiusX = RECTANGLE_3_RADIUS;
            m_Rectangle3.RadiusY = RECTANGLE_3_RADIUS;
            m_Rectangle3.Opacity = RECTANGLE_3_OPACITY;
            m_BlockBackdrop.Children.Add(m_Rectangle3);

            m_Rectangle4.Margin = new Thickness(RECTANGLE_4_MARGIN);
            m_Rectangle4.Fill = new SolidColorBrush(Colors.Gray);
            m_Rectangle4.RadiusX = RECTANGLE_4_RADIUS;
            m_Rectangle4.RadiusY = RECTANGLE_4_RADIUS;
            m_Rectangle4.Opacity = RECTANGLE_4_OPACITY;
            m_Rectangle4.Stroke = new SolidColorBrush(Color.FromArgb(255, 128, 128, 128));
            m_BlockBackdrop.Children.Add(m_Rectangle4);

            // Replaces the fills set above. Image labels start with a transparent backdrop, though
            // rectangle 4 keeps its grey stroke, while text labels keep black layers under a grey
            // top layer.
            if (Model.Image != null)
            {
                m_Rectangle1.Fill = new SolidColorBrush(Colors.Transparent);
                m_Rectangle2.Fill = new SolidColorBrush(Colors.Transparent);
                m_Rectangle3.Fill = new SolidColorBrush(Colors.Transparent);
                m_Rectangle4.Fill = new SolidColorBrush(Colors.Transparent);
            }
            else
            {
                m_Rectangle1.Fill = new SolidColorBrush(Colors.Black);
                m_Rectangle2.Fill = new SolidColorBrush(Colors.Black);
                m_Rectangle3.Fill = new SolidColorBrush(Colors.Black);
                m_Rectangle4.Fill = new SolidColorBrush(Colors.Gray);
                m_Rectangle4.Stroke = new SolidColorBrush(Color.FromArgb(255, 128, 128, 128));
            }

            // This margin adds to each rectangle's own margin, so the outermost rectangle reaches
            // 13 units beyond the label content.
            m_BlockBackdrop.Margin = new Thickness(BACKDROP_MARGIN);
        }

        private void Text_Loaded()
        {
            m_TextBlock.Text = Model.Text;
            m_TextBlock.Foreground = new SolidColorBrush(Colors.White);
            m_TextBlock.FontSize = TEXT_BLOCK_FONT_SIZE;
            m_TextBlock.Margin = new Thickness(TEXT_BLOCK_MARGIN_LEFT, TEXT_BLOCK_MARGIN_TOP,
                TEXT_BLOCK_MARGIN_RIGHT, TEXT_BLOCK_MARGIN_BOTTOM);
        }

        private void Image_Loaded(object sender, ContentEventArgs e)
        {
            // Content that is not a BitmapImage is replaced by the shared unsupported-content
            // image. If that is also missing, the label shows no image.
            var image = e.Content as System.Windows.Media.Imaging.BitmapImage;
            if (image == null)
            {
                image = ResourceHelper.UnsupportedContentImage;
                if (image == null)
                {
                    return;
                }
            }

            m_Image.Source = image;
            m_Image.Stretch = Stretch.Uniform;
            // The image is sized to its pixel dimensions, so the label's size follows the picture.
            m_Image.Height = image.PixelHeight;
            m_Image.Width = image.PixelWidth;
        }

        public void SetBackDropColour()
        {
            // Only image labels change here; text labels keep their backdrop at all times.
            if (Model.Image != null)
            {
                m_Rectangle1.Fill = new SolidColorBrush(Colors.Black);
                m_Rectangle2.Fill = new SolidColorBrush(Colors.Black);
                m_Rectangle3.Fill = new SolidColorBrush(Colors.Black);
                m_Rectangle4.Stroke = new SolidColorBrush(Color.FromArgb(255, 128, 128, 128));
                m_Rectangle4.Fill = new SolidColorBrush(Colors.Gray);
            }
        }

        public void RemoveBackdrops()
        {
            // Also clears rectangle 4's stroke, which SetBackDropColour puts back.
            if (Model.Image != null)
            {
                m_Rectangle1.Fill = new SolidColorBrush(Colors.Transparent);
                m_Rectangle2.Fill = new SolidColorBrush(Colors.Transparent);
                m_Rectangle3.Fill = new SolidColorBrush(Colors.Transparent);
                m_Rectangle4.Fill = new SolidColorBrush(Colors.Transparent);
                m_Rectangle4.Stroke = new SolidColorBrush(Colors.Transparent);
            }
        }

        public void Lock()
        {
            // The orange top layer marks the label as answered.
            m_Rectangle4.Fill = new SolidColorBrush(Colors.Orange);
            Opacity = LOCKED_OPACITY;
            m_Locked = true;
            // Turning off hit testing stops further drags, so a locked label stays where Lock
            // places it.
            IsHitTestVisible = false;
            ResetZIndex();
            // Snapping to End puts the label exactly over its anchor, even when it came to rest up
            // to 60 units away.
            Center = Model.End;
        }

        public void Reset()
        {
            // Reverses Lock by restoring hit testing, the locked flag, full opacity and the grey
            // top layer. The hidden or shown state of an image label's other backdrop layers is
            // left as it is.
            IsHitTestVisible = true;
            m_Locked = false;
            Opacity = UNLOCKED_OPACITY;
            m_Rectangle4.Fill = new SolidColorBrush(Colors.Gray);
            AssignNextZIndex();

            // The target is the top-left corner that centres the label on Start: for Start (300,
            // 200) and a 100 by 40 label, the label animates to (250, 180) over 500 ms.
            double toX = Model.Start.X - ActualWidth / 2;
            double toY = Model.Start.Y - ActualHeight / 2;

            AnimateTranslate(
                toX,
                toY,
                ACCELERATION,
                DECELERATION,
                TimeSpan.FromMilliseconds(DURATION));
        }
    }
}
