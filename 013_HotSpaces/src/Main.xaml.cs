/*
 * Builds the full-screen table window in code. The table helper is set up against LayoutRoot, then
 * the hot spaces manager, a touch effect canvas and a corner close button are stacked in it, and
 * each resize rescales the button to fit.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using mivaVel.Table;

namespace HotSpaces
{
    /// <summary>
    /// Interaction logic for Main.xaml
    /// </summary>
    public partial class Main : Window
    {
        private HotSpacesManager m_HotSpacesManager;
        private mivaVel.Controls.CornerCloseButton m_Button;

        public Main()
        {
            InitializeComponent();
            TableManager.Initialize(this, LayoutRoot);

            m_HotSpacesManager = new HotSpacesManager();
            m_HotSpacesManager.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            m_HotSpacesManager.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            // Later children draw above earlier ones, so the touch effects and close button sit
            // over the activity.
            LayoutRoot.Children.Add(m_HotSpacesManager);
            LayoutRoot.Children.Add(new mivaVel.Controls.TouchEffectCanvas());
            mivaVel.Controls.CornerDockPanel dockPanel = new mivaVel.Controls.CornerDockPanel();
            m_Button = new mivaVel.Controls.CornerCloseButton();
            dockPanel.Children.Add(m_Button);
            LayoutRoot.Children.Add(dockPanel);

            TableManager.SetFullScreen();
            TableManager.IsFullScreen = true;

            SizeChanged += new SizeChangedEventHandler(Main_SizeChanged);
        }

        void Main_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Scales against a 1024 by 768 layout and takes the smaller axis so the button keeps
            // its proportions; at 1280 by 800 this gives min(1.25, 1.04) = 1.04.
            double x = LayoutRoot.ActualWidth / 1024.0;
            double y = LayoutRoot.ActualHeight / 768.0;
            double realScale = Math.Min(x, y);

            m_Button.SetScaleTransform(realScale, realScale);
        }
    }
}
