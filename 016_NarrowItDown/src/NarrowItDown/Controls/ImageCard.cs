/*
 * Draggable square card that shows an image, a label, or both, over a stack of rounded shadow
 * rectangles sized from Params.sParams. The constructor builds the layers and hooks the touch and
 * rest events. Touching scales the shadow margins and radii by ShadowRectExpand, and lifting
 * restores them; reaching a rest position raises OnDropped with the card's centre, as long as the
 * card has a parent. GlowTarget recolours either the innermost shadow layer or every layer to mark
 * the card as a drop target. A static counter shared by all cards hands out rising z-indexes
 * through NextZIndex.
 */
using System;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows;
using mivaVel.Input;
using mivaVel.Controls;
using JalriLia;
using mivaVel.Extensions;
using System.Windows.Shapes;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace NarrowItDown.Controls
{
    public class ImageCard : DraggableBorder
    {
        /// <summary>
        /// First value NextZIndex returns; because the counter is static, values keep rising across
        /// all cards.
        /// </summary>
        private const int kStartImageCardZOrder = 1000;
        private static int mZOrderIndex = kStartImageCardZOrder; //Should be overkill
        public delegate void CardDropped(object sender, Point pt);
        public event CardDropped OnDropped;

        private bool m_bIsShadowExpandOnTouchEnabled;

        public bool IsShadowExpandOnTouchEnabled
        {
            get { return m_bIsShadowExpandOnTouchEnabled; }
            set { m_bIsShadowExpandOnTouchEnabled = value; }
        }

        private int mID;

        public int ID
        {
            get { return mID; }
        }

        private System.Windows.Media.ImageSource m_Bmp;
        private string m_LabelText;
        private Rectangle[] m_shadow;

        private static Brush mBlackBrush = new SolidColorBrush(Colors.Black);
        private static Brush mWhiteBrush = new SolidColorBrush(Colors.White);
        /// <summary>
        /// Created by the first card that is built, then shared by every later card.
        /// </summary>
        private static Brush mGlowBrush;
        private Brush mFillBrush;

        public string Label
        {
            get { return m_LabelText; }
        }

        /// <summary>
        /// True for a null or empty label, so a card showing only a picture counts as image-only.
        /// </summary>
        public bool IsImageOnly
        {
            get { return String.IsNullOrEmpty(Label); }
        }

        public System.Windows.Media.ImageSource Image
        {
            get { return m_Bmp; }
        }

        /// <summary>
        /// Each read advances the shared counter: two reads from the start give 1000, then 1001.
        /// </summary>
        public int NextZIndex
        {
            get { return mZOrderIndex++; }
        }

        /// <summary>
        /// Last value passed to GlowTarget, so repeated calls with the same value can return early.
        /// </summary>
        private bool mbGlowing;

        /// <summary>
        /// Builds a card of ImageCardSize: the shadow layers of ShadowRects (outer ones may reach
        /// outside the card), a face of the fill brush and, on top, the image (with the label
        /// twice when there is one) or, for a null image, the label alone. The card is placed at
        /// (x, y) turned by angle.
        /// </summary>
        public ImageCard(ImageSource bitmap, string label, int id, double x, double y, double angle)
        {
            mID = id;
            m_LabelText = label;

            if (mGlowBrush == null)
                mGlowBrush = new SolidColorBrush(Colors.Green);
            mFillBrush = mWhiteBrush;

            Width = Params.sParams.ImageCardSize;
            Height = Params.sParams.ImageCardSize;

            Grid grid = new Grid();
            // ImageCardShadowGradient sets the number of layers; ShadowRects must hold at least
            // that many entries.
            m_shadow = new Rectangle[Params.sParams.ImageCardShadowGradient];
            for (int i = 0; i < m_shadow.Length; ++i)
            {
                Params.ShadowRect rect = Params.sParams.ShadowRects[i];
                m_shadow[i] = new Rectangle();
                m_shadow[i].Margin = new Thickness(rect.Thickness);
                m_shadow[i].RadiusX = rect.Radius;
                m_shadow[i].RadiusY = rect.Radius;
                // Outer layers are faint and add up towards the card; the last layer is the card's
                // own edge.
                m_shadow[i].Opacity = (i == m_shadow.Length - 1) ? 1.0 : 1.0 / m_shadow.Length;
                m_shadow[i].Fill = mBlackBrush;
                grid.Children.Add(m_shadow[i]);
            }
            // With the inner drop indicator on, the card's edge layer is white, so GlowTarget can
            // show the glow on that layer alone.
            if (Params.sParams.UseInnerDropIndicator)
                m_shadow[m_shadow.Length - 1].Fill = mWhiteBrush;

            // The face sits half the image margin inside the innermost shadow layer; for example,
            // a thickness of 4 and an image margin of 10 give a face margin of 9.
            Params.ShadowRect inner = Params.sParams.ShadowRects[m_shadow.Length - 1];
            Rectangle face = new Rectangle();
            face.Fill = mFillBrush;
            face.Margin = new Thickness(inner.Thickness + Params.sParams.ImageCardImageMargin / 2);
            face.RadiusX = inner.Radius;
            face.RadiusY = inner.Radius;
            grid.Children.Add(face);

            if (bitmap != null)
                BuildImageCard(grid, bitmap, label);
            else
                BuildTextCard(grid, label);
            this.Child = grid;

            TranslateTransform.X = x;
            TranslateTransform.Y = y;
            RotateTransform.Angle = angle;

            // Shadow expansion is on by default; callers may turn it off through the property.
            IsShadowExpandOnTouchEnabled = true;
            TouchDown += ImageCard_TouchDown;
            TouchUp += ImageCard_TouchUp;
            RestPositionReached += ImageCard_RestPositionReached;
        }

        /// <summary>
        /// Stores the bitmap for the Image property and adds the image with its margin; for a
        /// non-empty label, it adds the label at the top and at the bottom. The text comes from
        /// m_LabelText, which the constructor sets before this runs.
        /// </summary>
        private void BuildImageCard( Grid grid, ImageSource bitmap, String labelText ) {
            

            m_Bmp = bitmap;

            TableImage image = new TableImage();
            image.Source = m_Bmp;
            image.Margin = new Thickness(Params.sParams.ImageCardImageMargin);
            image.HorizontalAlignment = HorizontalAlignment.Center;
            image.VerticalAlignment = VerticalAlignment.Center;
            image.Stretch = Stretch.Uniform;

            // For a portrait picture, for example 300 by 400 pixels, the image height is fixed to
            // ImageCardSize before the Uniform stretch scales it.
            BitmapSource bs = bitmap as BitmapSource;
            if (bs.PixelHeight > bs.PixelWidth) {
                image.Height = Params.sParams.ImageCardSize;
            }

            grid.Children.Add(image);
            
            if (!String.IsNullOrEmpty(m_LabelText))
            {
                TextBlock labelTop = new TextBlock();
                labelTop.Text = m_LabelText;
                labelTop.FontSize = Params.sParams.LabelFontSize;
                labelTop.TextAlignment = TextAlignment.Center;
                labelTop.HorizontalAlignment = HorizontalAlignment.Center;
                labelTop.VerticalAlignment = VerticalAlignment.Top;
                // Only the top label gets the size handler that turns it 180 degrees, so the two
                // copies face opposite ways.
                labelTop.SizeChanged += new SizeChangedEventHandler(label_SizeChanged);
                grid.Children.Add(labelTop);

                TextBlock labelBtm = new TextBlock();
                labelBtm.Text = m_LabelText;
                labelBtm.FontSize = Params.sParams.LabelFontSize;
                labelBtm.TextAlignment = TextAlignment.Center;
                labelBtm.HorizontalAlignment = HorizontalAlignment.Center;
                labelBtm.VerticalAlignment = VerticalAlignment.Bottom;
                grid.Children.Add(labelBtm);
            }
        }

        /// <summary>
        /// Splits the card height into two label bands around a spacer: with a size of 200 and a
        /// spacer fraction of 0.2, each label is 200 × 0.8 / 2 = 80 high and the spacer is 40.
        /// </summary>
        private void BuildTextCard( Grid grid, String labelText ) {
            m_Bmp = null;

            StackPanel panel = new StackPanel();
            panel.Orientation = Orientation.Vertical;
            Double labelHeight = Params.sParams.ImageCardSize * (1 - Params.sParams.TextOnlyCardSpacerSize) / 2;

            TextBlock labelTop = new TextBlock();
            labelTop.Text = m_LabelText;
            labelTop.FontSize = Params.sParams.TextCardFontSize;
            labelTop.TextWrapping = TextWrapping.Wrap;
            labelTop.FontWeight = Params.sParams.TextCardFontWeight;
            labelTop.TextAlignment = TextAlignment.Center;
            labelTop.HorizontalAlignment = HorizontalAlignment.Center;
            labelTop.Height = labelHeight;
            // As on image cards, only the top label is turned 180 degrees.
            labelTop.SizeChanged += new SizeChangedEventHandler(label_SizeChanged);
            panel.Children.Add(labelTop);

            Canvas spacer = new Canvas();
            spacer.Height = Params.sParams.ImageCardSize * Params.sParams.TextOnlyCardSpacerSize;
            panel.Children.Add(spacer);

            TextBlock labelBtm = new TextBlock();
            labelBtm.Text = m_LabelText;
            labelBtm.FontSize = Params.sParams.TextCardFontSize;
            labelBtm.TextWrapping = TextWrapping.Wrap;
            labelBtm.FontWeight = Params.sParams.TextCardFontWeight;
            labelBtm.TextAlignment = TextAlignment.Center;
            labelBtm.HorizontalAlignment = HorizontalAlignment.Center;
            labelBtm.Height = labelHeight;
            panel.Children.Add(labelBtm);

            grid.Children.Add(panel);
        }

        /// <summary>
        /// Multiplies each layer's margin and corner radius by ShadowRectExpand; for example, a
        /// thickness of 6 with a factor of 1.5 gives 9. TouchUp restores the base values from
        /// ShadowRects.
        /// </summary>
        private void ImageCard_TouchDown(object sender, TouchContactEventArgs e)
        {
            if (IsShadowExpandOnTouchEnabled)
            {
                for (int i = 0; i < Params.sParams.ImageCardShadowGradient; ++i)
                {
                    Params.ShadowRect rect = Params.sParams.ShadowRects[i];
                    m_shadow[i].Margin = new Thickness(rect.Thickness * Params.sParams.ShadowRectExpand);

                    m_shadow[i].RadiusX = rect.Radius * Params.sParams.ShadowRectExpand;
                    m_shadow[i].RadiusY = rect.Radius * Params.sParams.ShadowRectExpand;
                }
            }
        }

        private void ImageCard_TouchUp(object sender, TouchContactEventArgs e)
        {
            if (IsShadowExpandOnTouchEnabled)
            {
                for (int i = 0; i < Params.sParams.ImageCardShadowGradient; ++i)
                {
                    Params.ShadowRect rect = Params.sParams.ShadowRects[i];
                    m_shadow[i].Margin = new Thickness(rect.Thickness);

                    m_shadow[i].RadiusX = rect.Radius;
                    m_shadow[i].RadiusY = rect.Radius;
                }
            }
        }

        /// <summary>
        /// Rebuilt on every size change so the 180-degree turn stays centred on the block's current
        /// size.
        /// </summary>
        private void label_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            TextBlock block = sender as TextBlock;
            RotateTransform rotate180 = new RotateTransform();
            rotate180.Angle = 180;
            rotate180.CenterX = block.ActualWidth / 2;
            rotate180.CenterY = block.ActualHeight / 2;
            block.RenderTransform = rotate180;
        }

        /// <summary>
        /// Skips the event when the card is not attached to a parent.
        /// </summary>
        private void ImageCard_RestPositionReached(object sender, EventArgs e)
        {
            if( OnDropped != null && this.Parent != null ) {
                OnDropped(this, Center); // this = ImageCard
            }
        }

        /// <summary>
        /// Centre in the card's own coordinates, taken from Width and Height rather than its
        /// position; a size of 200 gives (100, 100).
        /// </summary>
        public Point Center
        {
            get
            {
                return new Point(this.Width / 2, this.Height / 2);
            }
        }

        /// <summary>
        /// Glow on paints green. Glow off restores white for the inner indicator or black
        /// otherwise, matching the fills the constructor set. With the inner indicator, only the
        /// last layer changes; without it, every layer changes.
        /// </summary>
        public void GlowTarget(bool bGlow)
        {
            if (mbGlowing == bGlow)
                return;

            Brush brush = null;

            if (bGlow == true)
            {
                brush = mGlowBrush;
            }
            else
            {
                if (Params.sParams.UseInnerDropIndicator)
                {
                    brush = mWhiteBrush;
                }
                else
                {
                    brush = mBlackBrush;
                }
            }

            if (Params.sParams.UseInnerDropIndicator)
            {
                m_shadow[Params.sParams.ImageCardShadowGradient - 1].Fill = brush;
            }
            else
            {
                foreach (Rectangle rec in m_shadow)
                {
                    rec.Fill = brush;
                }
            }

            mbGlowing = bGlow;
        }
    }
}
