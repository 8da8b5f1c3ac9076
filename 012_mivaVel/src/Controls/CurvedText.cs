/*
 * Produces a bitmap of a text label bent along a curve, drawn twice with the second copy upside
 * down beneath the first. RenderCurvedText drives the pipeline: RenderText draws the label into a
 * width×height bitmap, and RenderCurve passes that through CurvedEffect. The curved bitmap is then
 * placed twice with a drop shadow in a width×(2·height) image. The size, font and colour fields
 * set through the properties are read by every stage.
 */
using System.Windows.Media;

namespace mivaVel.Controls
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media.Effects;
    using System.Windows.Media.Imaging;
    using mivaVel.Effects;
    using mivaVel.Extensions;

    public class CurvedText
    {
        #region Local variables

        private double m_fontSize = 25.0;
        private int m_shadowSize = 100;
        private int m_width = 256;
        private int m_height = 128;

        private Color m_fontColor = Colors.White;
        private Color m_shadowColor = Colors.Black;

        #endregion Local variables

        #region Local setters / properties

        public int ShadowSize { get { return m_shadowSize; } set { m_shadowSize = value; } }
        /// <summary>
        /// The stored value is double the public one, so FontSize = 20 draws text at 40, and the
        /// default field value of 25 reads back as 12.5.
        /// </summary>
        public double FontSize { get { return m_fontSize / 2; } set { m_fontSize = value * 2; } }
        public Color FontColor { get { return m_fontColor; } set { m_fontColor = value; } }
        public Color ShadowColor{ get { return m_shadowColor; } set { m_shadowColor = value; } }

        /// <summary>
        /// Height is always half the width, by integer division: Size = 256 gives 256×128, and Size
        /// = 255 gives 255×127.
        /// </summary>
        public int Size
        {
            get { return m_width; }
            set
            {
                m_width = value;
                m_height = value / 2;
            }
        }

        #endregion

        #region Private methods I

        protected BitmapSource RenderText(string label_text)
        {
            TextBlock text = new TextBlock();
            text.Text = label_text;
            text.FontSize = m_fontSize;
            text.Foreground = new SolidColorBrush(m_fontColor);

            double width = text.GetProbableWidth();
            double height = text.GetProbableHeight()+2;

            //Center the text in the middle of the space
			TranslateTransform translate = new TranslateTransform();
            // With the default 256×128 canvas and text measuring 100×30 (32 after the +2 above), X
            // = (256-100)/2 = 78 and Y = 128-32-1 = 95. The text is centred horizontally and sits
            // just above the bottom edge.
            translate.X = (m_width - width) / 2;
            translate.Y = m_height - height - 1;

            var scale = new ScaleTransform();
            scale.ScaleY = 2;

            TransformGroup transform = new TransformGroup();
            transform.Children.Add(scale);
            transform.Children.Add(translate);

            text.RenderTransform = translate;

            return text.GetBitmap((int)m_width, (int)m_height, translate);
        }

        protected BitmapSource RenderCurve(BitmapSource bmpIn)
        {
            // The curve is applied by CurvedEffect on an Image sized to the canvas, and that
            // Image, effect included, is what GetBitmap receives.
            CurvedEffect fx = new CurvedEffect();

            Image img = new Image();
            img.Width = m_width;
            img.Height = m_height;
            img.Effect = fx;
            img.Source = bmpIn;

            return img.GetBitmap((int)m_width, (int)m_height);
        }

        #endregion Private methods I

        #region Public methods

        public BitmapSource RenderCurvedText(string label_text)
        {
            BitmapSource textBmp = RenderText(label_text);
            BitmapSource curveBmp = RenderCurve(textBmp);

            // Rotating 180 degrees about (width/2, height), the bottom centre of the first copy,
            // puts the second copy upside down directly below it. At 256×128 it spans y 128 to
            // 256, the lower half of the 256×256 result.
            RotateTransform rotate = new RotateTransform();
            rotate.Angle = 180;
            rotate.CenterX = m_width / 2;
            rotate.CenterY = m_height;

            // BlurRadius is always 12 here, whatever ShadowSize held, and the field keeps 12
            // afterwards.
            m_shadowSize = 12;       // Using default drop shadow approach
            DropShadowEffect drop_shadow = new DropShadowEffect();
            // Direction and depth 0 keep the shadow centred under the glyphs, so it shows as an
            // even halo around the text; one effect instance serves both copies.
            drop_shadow.Direction = 0;
            drop_shadow.ShadowDepth = 0;
            drop_shadow.BlurRadius = m_shadowSize;
            drop_shadow.Color = m_shadowColor;
            drop_shadow.Opacity = 0.99;

            Image img1 = new Image();
            img1.Width = m_width;
            img1.Height = m_height;
            img1.Source = curveBmp;
            img1.Effect = drop_shadow;

            Image img2 = new Image();
            img2.Width = m_width;
            img2.Height = m_height;
            img2.Source = curveBmp;
            img2.Effect = drop_shadow;
            img2.RenderTransform = rotate;

            // The grid is twice as tall as one copy so that the rotated copy has room below the
            // first.
            Grid grid = new Grid();
            grid.Width = m_width;
            grid.Height = (m_height * 2);

            RowDefinition rd1 = new RowDefinition();
            RowDefinition rd2 = new RowDefinition();
            rd1.Height = GridLength.Auto;
            rd2.Height = GridLength.Auto;

            grid.Children.Add(img1);
            grid.Children.Add(img2);

            Grid.SetColumn(img1, 0);
            Grid.SetColumn(img2, 1);

            grid.RowDefinitions.Add(rd1);
            grid.RowDefinitions.Add(rd2);
            
            return grid.GetBitmap(m_width, (m_height * 2));
        }
    
        #endregion Public methods
    }
}
