/*
 * Hosts a table application's visuals as layers stacked in one Grid, with later children drawn
 * over earlier ones. The table content root is at the bottom, then the corner close button, the
 * effect control, the toolbar and, on top, the touch-effect canvas. The table root, effect control
 * and toolbar are exposed to callers, and the background members paint only the table root,
 * beneath every other layer.
 */
using mivaVel.Extensions;

namespace mivaVel.Controls
{
    using System.Windows;
    using System.Windows.Controls;

    using System.Windows.Media;
    using System.Windows.Media.Imaging;

    public class TableApplicationControl : UserControl
    {
        public TableApplicationControl()
        {
            // Field initialisers have already run before this body, so every layer exists here;
            // the toolbar starts disabled.
            m_tableToolbar.IsEnabled = false;

            m_layoutRoot.Children.Add(m_tableLayoutRoot);
            m_cornerDockPanel.Children.Add(m_cornerCloseButton);
            m_layoutRoot.Children.Add(m_cornerDockPanel);
            m_layoutRoot.Children.Add(m_tableEffectControl);
            m_layoutRoot.Children.Add(m_tableToolbar);
            m_layoutRoot.Children.Add(m_touchEffectCanvas);

            this.Content = m_layoutRoot;
        }

        private Grid m_layoutRoot = new Grid();
        private Grid m_tableLayoutRoot = new Grid();
        private CornerDockPanel m_cornerDockPanel = new CornerDockPanel();
        private CornerCloseButton m_cornerCloseButton = new CornerCloseButton();
        private TouchEffectCanvas m_touchEffectCanvas = new TouchEffectCanvas();
        private TableEffectControl m_tableEffectControl = new TableEffectControl();
        private TableToolbar m_tableToolbar = new TableToolbar();

        public Grid TableLayoutRoot
        {
            get { return m_tableLayoutRoot; }
        }
        public TableEffectControl TableEffectControl
        {
            get { return m_tableEffectControl; }
        }
        public TableToolbar TableToolbar
        {
            get { return m_tableToolbar; }
        }

        /// <summary>
        /// Hides UserControl.Background, so reads and writes go to the table root rather than to
        /// the control itself.
        /// </summary>
        public new Brush Background
        {
            get { return m_tableLayoutRoot.Background; }
            set { m_tableLayoutRoot.Background = value; }
        }

        /// <summary>
        /// The bytes are loaded through SetSource and wrapped in an ImageBrush that replaces
        /// whatever the table root's background held.
        /// </summary>
        public void SetBackgroundImage(byte[] bmp)
        {
            BitmapImage image = new BitmapImage();
            image.SetSource(bmp);
            ImageBrush imageBrush = new ImageBrush();
            imageBrush.ImageSource = image;
            TableLayoutRoot.Background = imageBrush;
        }
    }
}
