/*
 * Shows a full-screen, topmost window with a colored frame around a translucent gray overlay and
 * the same message along all four edges, laid out by EdgeDockPanel. ComplimentText sets the text
 * and font of the four edge blocks. ShowCompliment sets their size and padding from the UI
 * language, picks a random frame color and shows the window. HideCompliment starts a half-second
 * opacity fade, and when the fade completes it closes the window through InternalClose. Any other
 * attempt to close is cancelled in Window_Closing. The touch SDK mouse registration runs through
 * the shared SBSDKHelper instance.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;
using mivaVel.Controls;
using mivaVel.Table.Utilities;
using mivaVel.Table;
using mivaVel.Resources;


namespace TableOverlay
{
    /// <summary>
    /// Interaction logic for Compliments.xaml
    /// </summary>
    public partial class Compliments : System.Windows.Window
    {
        const double FADE_OUT_DURATION = 500.0; // milliseconds

        // primary border
        const int BORDER_THICKNESS = 50;
        const int BORDER_CORNER_RADIUS = 90;

        // secondary border
        const int OVERLAY_BORDER_THICKNESS = 10;
        const int OVERLAY_CORNER_RADIUS = 36;

        /// <summary>
        /// Set only by InternalClose; Window_Closing cancels every close made while it is false.
        /// </summary>
        private bool m_internalClose;

        private EdgeDockPanel   m_effectPanel = new EdgeDockPanel();

        private TextBlock   m_leftTextBlock = new TextBlock(),
                            m_bottomTextBlock = new TextBlock(),
                            m_rightTextBlock = new TextBlock(),
                            m_topTextBlock = new TextBlock();

        private Border  m_borderBackground = new Border(),
                        m_borderCorners = new Border(),
                        m_transparentOverlay = new Border();

        private Storyboard m_effectStoryBoard = new Storyboard();
        private DoubleAnimation m_fadeOutAnimation = new DoubleAnimation();

        /// <summary>
        /// Sentinel value: when ComplimentText equals it, the text is replaced by a fixed pattern
        /// drawn in a symbol font.
        /// </summary>
        public string COMPLIMENTS = "%%CONGRATULATIONS%%";

        /// <summary>
        /// Write-only; the four blocks always get identical text and font, while size and padding
        /// are left to ShowCompliment.
        /// </summary>
        public string ComplimentText
        {
            set
            {
                // Override the text with a smily face if it is the compliment, otherwise keep the text
                string text = value;
                FontFamily family = new FontFamily("Comic Sans MS");

                if (value == COMPLIMENTS)
                {
                    // Message is the compliment
                    text = "% % % % %";
                    family = new FontFamily("Webdings");
                }


                // Set the text to all borders
                m_leftTextBlock.Text = text;
                m_leftTextBlock.FontFamily = family;

                m_topTextBlock.Text = text;
                m_topTextBlock.FontFamily = family;

                m_rightTextBlock.Text = text;
                m_rightTextBlock.FontFamily = family;

                m_bottomTextBlock.Text = text;
                m_bottomTextBlock.FontFamily = family;
            }
        }

        /// <summary>
        /// Shared by all instances; DrawBorder picks from it with Random.Next(Count), whose upper
        /// bound is exclusive, so every index from 0 to 11 can come up.
        /// </summary>
        private static List<Brush> m_borderBrushes = new List<Brush>
														{
															Brushes.RoyalBlue, Brushes.DarkRed, Brushes.Goldenrod,
															Brushes.DarkGreen,	Brushes.LightSkyBlue, Brushes.Green,
															Brushes.DarkOrange, Brushes.Tan, Brushes.Aquamarine,
															Brushes.DarkCyan, Brushes.DarkOrchid, Brushes.Gold
														};

        public Compliments()
        {
            InitializeComponent();

            // Size the window to the screen
            this.Height = SystemParameters.FullPrimaryScreenHeight;
            this.Width = SystemParameters.FullPrimaryScreenWidth;
            WindowState = WindowState.Maximized;

            // Make sure it is on top of everything!!!
            Topmost = true;

            // setup effect panel
            m_effectPanel.Width = Display.GetScreenWidth();
            m_effectPanel.Height = Display.GetScreenHeight();
            
            // setup background border
            m_borderBackground.Height = Display.GetScreenHeight();
            m_borderBackground.Width = Display.GetScreenWidth();
            m_borderBackground.BorderThickness = new Thickness(BORDER_THICKNESS);
            m_borderBackground.CornerRadius = new CornerRadius(BORDER_CORNER_RADIUS);
            // The overlay is not a panel child; as the background border's child it fills the
            // space inside the 50-unit frame.
            m_borderBackground.Child = m_transparentOverlay;

            // No dock is set on either border, so both get BottomEdge; since each is the full
            // screen size, the bottom-centered point is (0, 0) and it covers the whole panel.
            m_effectPanel.Children.Add(m_borderBackground);

            // setup the corners border
            m_borderCorners.Height = Display.GetScreenHeight();
            m_borderCorners.Width = Display.GetScreenWidth();
            m_borderCorners.BorderThickness = new Thickness(BORDER_THICKNESS);

            // Added after the rounded border and drawn over it in the same brush with square
            // corners, so it fills the rounded border's outer corners; the frame is square outside
            // and rounded only on its inner edge.
            m_effectPanel.Children.Add(m_borderCorners);

            // setup the transparent overlay
            SolidColorBrush transparentBackground = new SolidColorBrush(Color.FromArgb(200, 169, 169, 169));

            m_transparentOverlay.BorderBrush = Brushes.DarkGray;
            m_transparentOverlay.BorderThickness = new Thickness(OVERLAY_BORDER_THICKNESS);
            m_transparentOverlay.Background = transparentBackground;
            m_transparentOverlay.CornerRadius = new CornerRadius(OVERLAY_CORNER_RADIUS);
            m_transparentOverlay.HorizontalAlignment = HorizontalAlignment.Stretch;
            m_transparentOverlay.VerticalAlignment = VerticalAlignment.Stretch;

            // setup text blocks
            m_effectPanel.Children.Add(m_leftTextBlock);
            // Added after the borders so the text is drawn on top of the frame.
            m_effectPanel.Children.Add(m_bottomTextBlock);
            m_effectPanel.Children.Add(m_rightTextBlock);
            m_effectPanel.Children.Add(m_topTextBlock);

            EdgeDockPanel.SetEdgeDock(m_leftTextBlock, EdgeDock.LeftEdge);
            EdgeDockPanel.SetEdgeDock(m_bottomTextBlock, EdgeDock.BottomEdge);
            EdgeDockPanel.SetEdgeDock(m_rightTextBlock, EdgeDock.RightEdge);
            EdgeDockPanel.SetEdgeDock(m_topTextBlock, EdgeDock.TopEdge);

            // Animate fading out.
            m_fadeOutAnimation.From = 1.0;
            m_fadeOutAnimation.To = 0.0;
            m_fadeOutAnimation.Duration = TimeSpan.FromMilliseconds(FADE_OUT_DURATION);
            // Stop lets opacity fall back to 1 after the fade, which is hidden because the
            // Completed handler closes the window.
            m_fadeOutAnimation.FillBehavior = FillBehavior.Stop;
            // The window itself is the target, so Begin needs no name scope.
            Storyboard.SetTarget(m_fadeOutAnimation, this);
            Storyboard.SetTargetProperty(m_fadeOutAnimation, new PropertyPath(Window.OpacityProperty));

            m_effectStoryBoard.Children.Add(m_fadeOutAnimation);
            m_effectStoryBoard.Completed += new EventHandler(m_effectStoryBoard_Completed);

            // Set the content and draw it.
            this.Content = m_effectPanel;

            ResourceHelper.InitializeResources(null);
        }

        /// <summary>
        /// Returns false when the SDK object could not be created or the SDK calls threw.
        /// </summary>
        public bool UnregisterForMouseEvents()
        {
            return SBSDKHelper.Instance.UnregisterMouseEventsForWindow(this);
        }

        private void m_effectStoryBoard_Completed(object sender, EventArgs e)
        {
            this.InternalClose();
        }

        /// <summary>
        /// Size and padding are reset to the English values first, so the 0.65 factor below is not
        /// applied again on each call.
        /// </summary>
        public void ShowCompliment()
        {
            // Reset the font according to the message
            m_leftTextBlock.FontSize = 35;
            m_topTextBlock.FontSize = 35;
            m_rightTextBlock.FontSize = 35;
            m_bottomTextBlock.FontSize = 35;

            m_leftTextBlock.Padding = new Thickness(0, 0, 0, 5);
            m_topTextBlock.Padding = new Thickness(0, 0, 0, 5);
            m_rightTextBlock.Padding = new Thickness(0, 0, 0, 5);
            m_bottomTextBlock.Padding = new Thickness(0, 0, 0, 5);

            // For a non-English UI, 35 becomes 22.75 and the bottom padding grows from 5 to 15.
            if (System.Threading.Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName != "en")
            {
                // All other languages need smaller font
                m_leftTextBlock.FontSize *= .65;
                m_topTextBlock.FontSize *= .65;
                m_rightTextBlock.FontSize *= .65;
                m_bottomTextBlock.FontSize *= .65;

                m_leftTextBlock.Padding = new Thickness(0, 0, 0, 15);
                m_topTextBlock.Padding = new Thickness(0, 0, 0, 15);
                m_rightTextBlock.Padding = new Thickness(0, 0, 0, 15);
                m_bottomTextBlock.Padding = new Thickness(0, 0, 0, 15);
            }

            // The brush is set before Show, so the window first appears in its new color; repeat
            // colors are possible.
            DrawBorder();
            this.Show();
        }

        private void DrawBorder()
        {
            // Pick a random border brush

            Brush borderBrush = m_borderBrushes[TableManager.Random.Next(m_borderBrushes.Count)];
            m_borderCorners.BorderBrush = borderBrush;
            m_borderBackground.BorderBrush = borderBrush;
        }

        public void HideCompliment()
        {
            // The fade ends in InternalClose, and a closed WPF Window cannot be shown again, so
            // each message after this needs a new instance.
            m_effectStoryBoard.Begin();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (!m_internalClose)
                e.Cancel = true;
        }

        public void InternalClose()
        {
            // The flag must be set before Close so that Window_Closing lets this close through.
            m_internalClose = true;
            this.Close();
        }

        private void Window_SourceInitialized(object sender, EventArgs e)
        {
            // Runs once the window has a native handle, which WindowInteropHelper needs; the
            // result is ignored here.
            SBSDKHelper.Instance.UnregisterMouseEventsForWindow(this);
        }
    }
}
