/*
 * Draws a round touch button on a canvas, layered from bottom to top as outer glow ring, image,
 * glass overlay, a bitmap of curved text and an optional center text block. Touching the image
 * captures the contact and swaps the glow and glass brushes to their pressed versions. Releasing
 * it restores them, plays a yellow outer-glow flash, raises Click and frees the contact. Child
 * positions are recomputed from the control's size in the SizeChanged handler. The curved label is
 * rendered only once the control has loaded, and a flag remembers any change made before that.
 */
using mivaVel.Extensions;
using mivaVel.Resources;
using mivaVel.Input;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using Point = System.Windows.Point;

namespace mivaVel.Controls
{
    public class RoundImageButton : UserControl
    {
        /// <summary>
        /// This value is used as both the default width and height, not as a radius, so a new
        /// button is 175 by 175 until its size changes.
        /// </summary>
        private const int BUTTON_RADIUS = 175;
        /// <summary>
        /// Fixed size and canvas position of the center text block. OnSizeChanged never scales
        /// them, so the block stays in place when the button is resized.
        /// </summary>
        private const int CENTER_TEXT_SIZE = 30;
        private const int CENTER_TEXT_X = 62;
        private const int CENTER_TEXT_Y = 65;
        private const int CENTER_TEXT_W = 50;
        private const int CENTER_TEXT_H = 45;

        #region Static

        /// <summary>
        /// Fractions of the button's size: glow and glass fill 85% of it and the icon 70%, each
        /// centered.
        /// </summary>
        private const double glowSize = 0.85;
        private const double iconSize = 0.7;

        private const double blurSize = 5.0;
        /// <summary>
        /// blurInTime, blurRemainTime and blurOutTime are the seconds the glow flash takes to fade
        /// in, hold and fade out. BuildEffect converts them into key-frame times.
        /// </summary>
        private const double blurInTime = 0.5;
        private const double blurRemainTime = 1.0;
        private const double blurOutTime = 0.5;

        private const double glowEffectSize = 18.0;

        /// <summary>
        /// These brushes are static, so all instances share them. They are created by the first
        /// constructor that finds them null.
        /// </summary>
        private static ImageBrush m_brushMask;

        private static ImageBrush m_brushGlassUp;
        private static ImageBrush m_brushGlassDown;

        private static ImageBrush m_brushGlowUp;
        private static ImageBrush m_brushGlowDown;

        #endregion

        private Canvas m_canvas = new Canvas();

        private Rectangle m_glow = new Rectangle();

        private TextBlock m_centerTextBlock = new TextBlock();

        private Rectangle m_glass = new Rectangle();
        private Image m_icon = new Image();
        private Image m_label = new Image();

        private OuterGlowBitmapEffect m_OuterGlowEffect;
        private DoubleAnimationUsingKeyFrames m_GlowAnimation;

        private CurvedText m_curve = new CurvedText();

        /// <summary>
        /// m_invalid records a label change made before Loaded. m_loaded switches label rendering
        /// from deferred to immediate.
        /// </summary>
        private bool m_invalid = false;
        private bool m_loaded = false;

        /// <summary>
        /// True while the glow flash runs, so a release during the flash does not restart the
        /// animation.
        /// </summary>
        private bool isAnimating = false;

        #region Constructors

        static RoundImageButton()
        {
        }

        public RoundImageButton()
        {
            TouchInputManager.AddTouchContactDownHandler(m_icon, OnTouchContactDown);
            TouchInputManager.AddTouchContactUpHandler(m_icon, OnTouchContactUp);

            this.SizeChanged += OnSizeChanged;
            this.Loaded += OnLoaded;

            // Children get their positions and sizes only in OnSizeChanged, which runs once layout
            // gives the control its size.
            this.Width = BUTTON_RADIUS;
            this.Height = BUTTON_RADIUS;

            // Resources must come first because InitializeComponents fills the glow and glass with
            // the static brushes. The Completed subscription must come after InitializeComponents
            // because BuildEffect creates m_GlowAnimation.
            InitializeResources();
            InitializeComponents();

            m_GlowAnimation.Completed += OnGlowAnimationCompleted;
        }

        /// <summary>
        /// Starts empty rather than null, so SetFontScale can read its length and RenderCurvedLabel
        /// clears the label.
        /// </summary>
        private string m_text = "";

        #endregion

        #region Event Handlers

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Renders once for any change made before the control entered the tree. The flag is
            // never cleared, so every later Loaded event renders again.
            if (m_invalid)
            {
                RenderCurvedLabel(); 
            }

            m_loaded = true;
        }

        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // set new width and height
            Width = e.NewSize.Width;
            // Writes the new size back as the explicit Width and Height, so the control keeps that
            // size.
            Height = e.NewSize.Height;

            // update canvas
            m_canvas.Width = Width;
            m_canvas.Height = Height;

            // update label
            m_label.Width = Width;
            m_label.Height = Height;

            // update glow
            Canvas.SetLeft(m_glow, Width * (1 - glowSize) / 2.0);
            // For the default 175 size, glow and glass are offset by 175 × 0.15 / 2 = 13.125 on
            // each side and are 148.75 wide.
            Canvas.SetTop(m_glow, Height * (1 - glowSize) / 2.0);
            m_glow.Width = Width * glowSize;
            m_glow.Height = Height * glowSize;

            // update glass
            Canvas.SetLeft(m_glass, Width * (1 - glowSize) / 2.0);
            Canvas.SetTop(m_glass, Height * (1 - glowSize) / 2.0);
            m_glass.Width = Width * glowSize;
            m_glass.Height = Height * glowSize;

            // update icon
            Canvas.SetLeft(m_icon, Width * (1 - iconSize) / 2.0);
            // The icon is offset by 175 × 0.3 / 2 = 26.25 and is 122.5 wide. The curved text then
            // gets twice the larger side, which is 350 for a 175 button.
            Canvas.SetTop(m_icon, Height * (1 - iconSize) / 2.0);
            m_icon.Width = Width * iconSize;
            m_icon.Height = Height * iconSize;

            // update curved text control
            m_curve.Size = (int)(2 * Math.Max(Width, Height));

            // adjust the font scale for the text
            SetFontScale();

            // update the curved label
            InvalidateCurvedLabel();
        }

        /// <summary>
        /// Sets the proper font scale for the current text on the button
        /// </summary>
        private void SetFontScale()
        {
            // font scale will depend on the number of letters in the string
            int scale = 24;

            // The checks run in order and the last true one wins: up to 26 characters uses 24, 27
            // to 29 uses 28, 30 to 32 uses 31, and 33 or more uses 36. A larger divisor gives a
            // smaller font, so longer text is drawn smaller.
            if (m_text.Length > 26)
            {
                scale = 28;
            }

            if (m_text.Length > 29)
            {
                scale = 31;
            }

            if (m_text.Length > 32)
            {
                scale = 36;
            }

            // scale the size of the curved text 
            m_curve.FontSize = m_curve.Size / scale;

            // scale the shadow size for curved text
            m_curve.ShadowSize = m_curve.Size;
        }

        #endregion

        #region View Components

        private void InitializeComponents()
        {
            // initialize the outer glow effect
            BuildEffect();

            // icon
            m_icon.Stretch = Stretch.Fill;
            // Clips the icon to the shape of the mask image.
            m_icon.OpacityMask = ImageLibrary.Controls.RoundImageButton.Mask.CreateImageBrush();

            // glow
            m_glow.Stretch = Stretch.UniformToFill;
            m_glow.Fill = m_brushGlowUp;
            m_glow.IsHitTestVisible = false;

            // glass
            m_glass.Stretch = Stretch.UniformToFill;
            m_glass.Fill = m_brushGlassUp;
            // Children are drawn in the order they are added. Glass and label lie above the icon,
            // so they must not take hit tests, or touches would not reach the icon, where the
            // touch handlers are registered.
            m_glass.IsHitTestVisible = false;

            // label
            m_label.Stretch = Stretch.UniformToFill;
            m_label.IsHitTestVisible = false;

            // add components
            m_canvas.Children.Add(m_glow);
            m_canvas.Children.Add(m_icon);
            m_canvas.Children.Add(m_glass);
            m_canvas.Children.Add(m_label);

            // Initialize TextBlock inner text, which would only be positioned over the button if user uses it,
            // and will be hidden by default
            m_centerTextBlock.Visibility = Visibility.Hidden;
            m_centerTextBlock.TextAlignment = TextAlignment.Center;
            m_centerTextBlock.FontSize = CENTER_TEXT_SIZE;
            m_centerTextBlock.VerticalAlignment = VerticalAlignment.Center;
            m_centerTextBlock.Foreground = new SolidColorBrush(Colors.White);
            Canvas.SetLeft(m_centerTextBlock, CENTER_TEXT_X);
            Canvas.SetTop(m_centerTextBlock, CENTER_TEXT_Y);
            m_centerTextBlock.Width = CENTER_TEXT_W;
            m_centerTextBlock.Height = CENTER_TEXT_H;

            // the inner TTB should be added AFTER the other all components
            m_canvas.Children.Add(m_centerTextBlock);

            Content = m_canvas;
        }

        /// <summary>
        /// Create the GlowEffect and its animations
        /// </summary>
        private void BuildEffect()
        {
            m_OuterGlowEffect = new OuterGlowBitmapEffect();
            m_OuterGlowEffect.GlowColor = Colors.Yellow;
            m_OuterGlowEffect.GlowSize = glowEffectSize;
            // The glow starts fully transparent, so only the key-frame animation makes it visible.
            m_OuterGlowEffect.Opacity = 0;

            this.BitmapEffect = m_OuterGlowEffect;

            m_GlowAnimation = new DoubleAnimationUsingKeyFrames();

            Extensions.Extensions.KeyFramePair[] keys = new[] {
                new Extensions.Extensions.KeyFramePair(0, 0),                   // t = 0.0s
                new Extensions.Extensions.KeyFramePair(1,
                    blurInTime * 1000),                                         // t = 0.5s
                new Extensions.Extensions.KeyFramePair(1,
                    (blurInTime + blurRemainTime) * 1000),                      // t = 1.5s
                new Extensions.Extensions.KeyFramePair(0,
                    (blurInTime + blurRemainTime + blurOutTime) * 1000)         // t = 2.0s
            };

            // Fills the key-frame collection from the pairs as linear frames, so the opacity runs
            // 0, 1, 1, 0.
            Extensions.Extensions.BuildFrames<LinearDoubleKeyFrame>(m_GlowAnimation.KeyFrames, keys);
        }

        private void InitializeResources()
        {
            if (m_brushMask == null)
            {
                m_brushMask = ImageLibrary.Controls.RoundImageButton.Mask.CreateImageBrush();
            }

            if (m_brushGlassUp == null)
            {
                m_brushGlassUp = ImageLibrary.Controls.RoundImageButton.GlassOverlay.CreateImageBrush();
            }

            if (m_brushGlassDown == null)
            {
                m_brushGlassDown = ImageLibrary.Controls.RoundImageButton.GlassOverlayDown.CreateImageBrush();
            }

            if (m_brushGlowUp == null)
            {
                m_brushGlowUp = ImageLibrary.Controls.RoundImageButton.OuterGlow.CreateImageBrush();
            }

            if (m_brushGlowDown == null)
            {
                m_brushGlowDown = ImageLibrary.Controls.RoundImageButton.OuterGlowDown.CreateImageBrush();
            }
        }

        #endregion

        #region Touch Handling

        private void OnTouchContactDown(object sender, TouchContactEventArgs e)
        {
            // The up handler acts only on contacts captured by the icon this way.
            e.TouchContact.Capture(m_icon);

            m_glass.Fill = m_brushGlassDown;
            m_glow.Fill = m_brushGlowDown;
        }

        private void OnTouchContactUp(object sender, TouchContactEventArgs e)
        {
            // Ignores the release of any contact the icon did not capture.
            if (e.TouchContact.CapturedElement == m_icon)
            {
                m_glass.Fill = m_brushGlassUp;
                m_glow.Fill = m_brushGlowUp;

                // A release during a running flash still raises Click, but it does not restart the
                // glow.
                if (isAnimating == false)
                {
                    m_OuterGlowEffect.BeginAnimation(OuterGlowBitmapEffect.OpacityProperty, m_GlowAnimation);
                    isAnimating = true;
                }

                if (Click != null)
                {
                    Click.Invoke(this, e);
                }

                // The contact is released after Click, so Click handlers still see it captured by
                // the icon.
                e.TouchContact.Release();
            }
        }

        private void OnGlowAnimationCompleted(object sender, EventArgs e)
        {
            // Clearing the flag lets the next release start a new flash.
            isAnimating = false;
        }

        #endregion

        #region Public Properties

        public System.Windows.Media.ImageSource Source
        {
            get
            {
                return m_icon.Source;
            }
            set
            {
                m_icon.Source = value;
            }
        }

        public string Text
        {
            get
            {
                return m_text;
            }
            set
            {
                // Text must not be null, because SetFontScale reads its Length. The font scale is
                // recomputed before the label is re-rendered, so the new text uses the size chosen
                // for its length.
                m_text = value;

                // change label font scale
                SetFontScale();

                // update the curved text label
                InvalidateCurvedLabel();
            }
        }

        /// <summary>
        /// Overrides the Winodws Presentation Framework-provided FontSize dependency property
        /// </summary>
        public new double FontSize
        {
            get
            {
                return base.FontSize;
            }
            // Sets both the inherited property and the curved text's font, then re-renders. A
            // later Text or size change runs SetFontScale, which replaces this curved-text value.
            set
            {
                // update the what WPF thinks the font size is
                base.FontSize = value;

                // update the custom UserControl to change its curved text label's font size
                m_curve.FontSize = value;

                // call the re-render the curved text label
                InvalidateCurvedLabel();
            }
        }

        /// <summary>
        /// Invalidates the curved text label for this control
        /// </summary>
        private void InvalidateCurvedLabel()
        {
            // if the button hasn't been loaded
            if (m_loaded == false)
            {
                // Before Loaded the render is only recorded, and OnLoaded performs it.
                m_invalid = true;
                return;
            }

            // otherwise, re-render the curved text label
            RenderCurvedLabel();
        }

        /// <summary>
        /// Re-renders the curved text label
        /// </summary>
        private void RenderCurvedLabel()
        {
            // render curved text label
            if (m_text != String.Empty)
            {
                // Renders the text into a bitmap that the label image displays. An empty text
                // removes the image instead.
                System.Windows.Media.Imaging.BitmapSource label = m_curve.RenderCurvedText(m_text);
                m_label.Source = label;
            }
            else
            {
                m_label.Source = null;
            }
        }

        /// <summary>
        /// Inner TextBlock visibility of whether show it or not
        /// </summary>
        public Visibility InnerTextVisbility
        {
            // This property is write-only, and the block stays hidden until it is set.
            set
            {
                m_centerTextBlock.Visibility = value;
            }
        }

        /// <summary>
        /// Inner TextBlock text to display inside of the roundbutton
        /// </summary>
        public string InnerText
        {
            get
            {
                return m_centerTextBlock.Text;
            }
            set
            {
                m_centerTextBlock.Text = value;
            }
        }

        #endregion

        /// <summary>
        /// Raised on the release of a contact captured by the icon, carrying the up event's
        /// arguments.
        /// </summary>
        public event TouchContactEventHandler Click;       
    }
}
