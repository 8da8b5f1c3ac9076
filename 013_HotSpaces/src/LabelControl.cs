/*
 * A draggable, flickable label that shows its model's text, image, or both above a backdrop of
 * four stacked rounded rectangles. The visual tree is built in the Loaded handler rather than the
 * constructor, and the image is set when its content loader reports back. The manager drives its
 * look through InRegion, OverRegion, SetBackDropColour and RemoveBackdrops: placed labels turn
 * semi-transparent, and the innermost rectangle turns orange while over a region. Text-only labels
 * keep a dark backdrop at all times, whereas image labels show one only while being handled.
 * Center converts between the label's middle and its translate offset.
 */
using mivaVel.Controls;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows;
using mivaVel.Content;
using System.Windows.Media.Imaging;
using mivaVel.Input;
using System;
using mivaVel.Resources;
using HotSpaces.Resources;
using JalriLia;
using System.Windows.Shapes;

namespace HotSpaces
{
    public class LabelControl : DraggableBorder
    {
        /// <summary>
        /// Passed with DURATION in milliseconds to AnimateTranslate when Reset sends the label to
        /// its model position.
        /// </summary>
        private const double ACCELERATION = 0.1;
        private const double DECELERATION = 0.9;
        private const int DURATION = 500;


        private const double NOT_IN_REGION_OPACITY = 1.0;
        private const double IN_REGION_OPACITY = 0.7;
        
        private const int TEXT_BLOCK_FONT_SIZE = 30;
        private const int TEXT_BLOCK_MARGIN_LEFT = 10;
        private const int TEXT_BLOCK_MARGIN_TOP = 0;
        private const int TEXT_BLOCK_MARGIN_RIGHT = 10;
        private const int TEXT_BLOCK_MARGIN_BOTTOM = 0;

        /// <summary>
        /// Negative margins push each rectangle past the backdrop grid; rectangle 1 is outermost
        /// and faintest, rectangle 4 innermost and opaque. With BACKDROP_MARGIN also -3, rectangle
        /// 1 reaches 13 units beyond the label's content grid.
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

        Rectangle m_Rectangle1;
        Rectangle m_Rectangle2;
        Rectangle m_Rectangle3;
        Rectangle m_Rectangle4;

        private LabelModel m_Model;

        /// <summary>
        /// True when the label rests inside at least one region; drives opacity in Update.
        /// </summary>
        private bool m_InRegion;
        /// <summary>
        /// True while the label is over a region during a drag; drives the innermost rectangle's
        /// orange fill.
        /// </summary>
        private bool m_OverRegion;

        public LabelModel Model
        {
            get { return m_Model; }
        }

        public bool InRegion
        {
            get { return m_InRegion; }
            // The setters refresh opacity and the text-label fill at once through Update.
            set { m_InRegion = value; Update(); }
        }

        public bool OverRegion
        {
            get { return m_OverRegion; }
            set { m_OverRegion = value; Update(); }
        }

        public Point Center
        {
            // The translate offset marks the top-left corner. Example: offset (100, 50) on a 120
            // by 40 label gives a center of (160, 70), and setting that center restores the
            // offset.
            get { return new Point(TranslateTransform.X + ActualWidth / 2, TranslateTransform.Y + ActualHeight / 2); }
            set { TranslateTransform.X = value.X - ActualWidth / 2; TranslateTransform.Y = value.Y - ActualHeight / 2; }
        }

        public LabelControl(LabelModel model)
        {
            m_Model = model;
            m_InRegion = false;
            m_OverRegion = false;

            // Flick and radial orientation are on; scaling is off.
            this.IsFlickEnabled = true;
            this.IsRadialOrientEnabled = true;
            this.IsScaleEnabled = false;
            this.IsRNTEnabled = false;
            
            m_Grid = new Grid();
            this.Child = m_Grid;

            m_BlockBackdrop = new Grid();
            m_Rectangle1 = new Rectangle();
            m_Rectangle2 = new Rectangle();
            m_Rectangle3 = new Rectangle();
            m_Rectangle4 = new Rectangle();

            m_Image = new TableImage();
            m_TextBlock = new TextBlock();

            this.Loaded += new RoutedEventHandler(LabelControl_Loaded);
        }

        private void LabelControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Backdrop goes first in the grid, then image, then text, so later children draw over
            // the backdrop.
            m_Grid.Children.Add(m_BlockBackdrop);
            m_Grid.Children.Add(m_Image);
            m_Grid.Children.Add(m_TextBlock);

            //Set the backdrop & colour
            Backdrop_Loaded();

            // if the label has an image, load it
            if (m_Model.Image != null)
            {
                ContentManager loader = new ContentManager();
                loader.Loaded += new ContentEventHandler(Image_Loaded);
                // Image_Loaded sets the picture once the loader raises Loaded.
                loader.LoadImage(m_Model.Image);
            }

            // if the label has text, load it
            if (m_Model.Text != null)
            {
                Text_Loaded();
            }

            // The model's audio settings are copied onto the base control.
            this.AudioMode = m_Model.AudioMode;
            this.AudioContent = m_Model.AudioContent;
        }
   
        private void Backdrop_Loaded()
        {
            m_Rectangle1.Margin = new Thickness(RECTANGLE_1_MARGIN);
            m_Rectangle1.RadiusX = RECTANGLE_1_RADIUS;
            m_Rectangle1.RadiusY = RECTANGLE_1_RADIUS;
            m_Rectangle1.Opacity = RECTANGLE_1_OPACITY;
            m_BlockBackdrop.Children.Add(m_Rectangle1);

            m_Rectangle2.Margin = new Thickness(RECTANGLE_2_MARGIN);
            m_Rectangle2.RadiusX = RECTANGLE_2_RADIUS;
            m_Rectangle2.RadiusY = RECTANGLE_2_RADIUS;
            m_Rectangle2.Opacity = RECTANGLE_2_OPACITY;
            m_BlockBackdrop.Children.Add(m_Rectangle2);

            m_Rectangle3.Margin = new Thickness(RECTANGLE_3_MARGIN);
            m_Rectangle3.RadiusX = RECTANGLE_3_RADIUS;
            m_Rectangle3.RadiusY = RECTANGLE_3_RADIUS;
            m_Rectangle3.Opacity = RECTANGLE_3_OPACITY;
            m_BlockBackdrop.Children.Add(m_Rectangle3);

            m_Rectangle4.Margin = new Thickness(RECTANGLE_4_MARGIN);
            m_Rectangle4.RadiusX = RECTANGLE_4_RADIUS;
            m_Rectangle4.RadiusY = RECTANGLE_4_RADIUS;
            m_Rectangle4.Opacity = RECTANGLE_4_OPACITY;
            m_BlockBackdrop.Children.Add(m_Rectangle4);

            // Image labels start with a fully transparent backdrop so only the picture shows; text
            // labels get three black halo layers and a gray, gray-edged inner rectangle.
            if (m_Model.Image != null)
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

            m_BlockBackdrop.Margin = new Thickness(BACKDROP_MARGIN);
        }

        private void Text_Loaded()
        {
            m_TextBlock.Text = m_Model.Text;
            m_TextBlock.Foreground = new SolidColorBrush(Colors.White);
            m_TextBlock.FontSize = TEXT_BLOCK_FONT_SIZE;
            m_TextBlock.Margin = new Thickness(TEXT_BLOCK_MARGIN_LEFT,
                TEXT_BLOCK_MARGIN_TOP,
                TEXT_BLOCK_MARGIN_RIGHT,
                TEXT_BLOCK_MARGIN_BOTTOM);
        }
        
        private void Image_Loaded(object sender, ContentEventArgs e)
        {
            // This local shadows the m_Image field, so this.m_Image below is the TableImage.
            // Content that is not a BitmapImage is replaced by the unsupported-content image, and
            // nothing is set if that is also null.
            BitmapImage m_Image = e.Content as BitmapImage;
            if (m_Image == null)
            {
                m_Image = ResourceHelper.UnsupportedContentImage;
                if (m_Image == null)
                {
                    return;
                }
            }
            this.m_Image.Source = m_Image;
        }

        /// <summary>
        /// Acts only on image labels, giving them a dark backdrop while held and choosing orange or
        /// gray by OverRegion; for text labels Update handles the fill, so this does nothing.
        /// </summary>
        public void SetBackDropColour()
        {
            if (m_Model.Image != null)
            {
                m_Rectangle1.Fill = new SolidColorBrush(Colors.Black);
                m_Rectangle2.Fill = new SolidColorBrush(Colors.Black);
                m_Rectangle3.Fill = new SolidColorBrush(Colors.Black);

                m_Rectangle4.Stroke = new SolidColorBrush(Color.FromArgb(255, 128, 128, 128));


                // if it's over a region (m_OverRegion = true), change colour to orange
                if (m_OverRegion)
                {
                    m_Rectangle4.Fill = new SolidColorBrush(Colors.Orange);
                }
                else
                {
                    m_Rectangle4.Fill = new SolidColorBrush(Colors.Gray);
                }
            }
        }

        /// <summary>
        /// Only image labels are cleared, returning them to the look they load with; text labels
        /// keep their backdrop.
        /// </summary>
        public void RemoveBackdrops()
        {
            if (m_Model.Image != null)
            {
                m_Rectangle1.Fill = new SolidColorBrush(Colors.Transparent);
                m_Rectangle2.Fill = new SolidColorBrush(Colors.Transparent);
                m_Rectangle3.Fill = new SolidColorBrush(Colors.Transparent);
                m_Rectangle4.Fill = new SolidColorBrush(Colors.Transparent);

                m_Rectangle4.Stroke = new SolidColorBrush(Colors.Transparent);
            }
        }

        /// <summary>
        /// The fields are set directly so Update runs once for both flags. The target offset puts
        /// the label's middle at the model Position. Example: position (300, 200) with a 120 by 40
        /// label animates the offset to (240, 180).
        /// </summary>
        public void Reset()
        {
            m_InRegion = false;
            m_OverRegion = false;
            Update();

            AssignNextZIndex();

            double x = m_Model.Position.X - ActualWidth / 2;
            double y = m_Model.Position.Y - ActualHeight / 2;

            AnimateTranslate(x, y, ACCELERATION, DECELERATION, TimeSpan.FromMilliseconds(DURATION));
        }

        /// <summary>
        /// Example: InRegion true and OverRegion false on a text label give opacity 0.7 and a gray
        /// inner rectangle; image labels get only the opacity, their fill being left to
        /// SetBackDropColour.
        /// </summary>
        private void Update()
        {
            if (m_InRegion)
            {
                Opacity = IN_REGION_OPACITY;
            }
            else
            {
                Opacity = NOT_IN_REGION_OPACITY;
            }

            if (m_OverRegion)
            {
                if (m_Model.Image == null)
                {
                    m_Rectangle4.Fill = new SolidColorBrush(Colors.Orange);
                }
            }
            else
            {
                if (m_Model.Image == null)
                {
                    m_Rectangle4.Fill = new SolidColorBrush(Colors.Gray);
                }
            }
        }

        // Recovery Scale
        public void SetScaleTransform(double scaleX, double scaleY)
        {
            ScaleTransform.ScaleX = scaleX;
            ScaleTransform.ScaleY = scaleY;
            
        }
    }
}
