/*
 * The main window builds the full-screen table UI in code. It applies the table's UI culture,
 * initializes TableManager, and layers the centered HotSpotsManager, a touch-effect canvas and a
 * corner close button. The close button is rescaled whenever the window size changes.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using mivaVel.Controls;
using mivaVel.Table;

namespace HotSpots
{
	public partial class Main : Window
    {
        private CornerCloseButton m_button;

        public Main()
        {
            // Set before InitializeComponent so anything created afterwards on this thread sees
            // the table's UI culture.
            System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(TableManager.TableLocale);

            InitializeComponent();

            TableManager.Initialize(this, LayoutRoot);

            HotSpotsManager manager = new HotSpotsManager();
            manager.HorizontalAlignment = HorizontalAlignment.Center;
            manager.VerticalAlignment = VerticalAlignment.Center;
            // Children added later are drawn on top, so the touch canvas sits above the activity
            // and the close-button panel above both.
            LayoutRoot.Children.Add(manager);

            LayoutRoot.Children.Add(new TouchEffectCanvas());

            CornerDockPanel panel = new CornerDockPanel();
            this.m_button = new CornerCloseButton();
            panel.Children.Add(this.m_button);
            LayoutRoot.Children.Add(panel);

            TableManager.SetFullScreen();
            TableManager.IsFullScreen = true;
            this.SizeChanged += new SizeChangedEventHandler(Main_SizeChanged);
        }

        private void Main_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Scales against a 1024x768 design size, and the smaller ratio keeps the aspect ratio.
            // For example, 1920x1080 gives 1.875 and 1.406, so 1.406 is used.
            double scale_h = LayoutRoot.ActualWidth / 1024;
            double scale_v = LayoutRoot.ActualHeight / 768;
            double scale = Math.Min(scale_h, scale_v);
            this.m_button.SetScaleTransform(scale, scale);
        }
	}
}
