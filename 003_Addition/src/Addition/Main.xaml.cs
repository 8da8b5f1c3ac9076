/*
 * Sets up the main window. It sets the thread's UI culture from TableManager.TableLocale, hands
 * this window and LayoutRoot to TableManager, adds an AdditionManager, a touch-effect canvas and a
 * corner close button to LayoutRoot in that order, and switches to full screen. The resize handler
 * is attached last, and after that only the close button is rescaled as the window changes size.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Addition
{
    public partial class Main : Window
    {
        AdditionManager m_AdditionManager;
        mivaVel.Controls.CornerCloseButton m_Button;

        public Main()
        {
            System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(mivaVel.Table.TableManager.TableLocale);
            // Required to initialize variables
            InitializeComponent();

            mivaVel.Table.TableManager.Initialize(this, LayoutRoot);

            m_AdditionManager = new AdditionManager();
            m_AdditionManager.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            m_AdditionManager.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            LayoutRoot.Children.Add(m_AdditionManager);

            LayoutRoot.Children.Add(new mivaVel.Controls.TouchEffectCanvas());

            mivaVel.Controls.CornerDockPanel panel = new mivaVel.Controls.CornerDockPanel();
            m_Button = new mivaVel.Controls.CornerCloseButton();
            panel.Children.Add(m_Button);
            LayoutRoot.Children.Add(panel);

            mivaVel.Table.TableManager.SetFullScreen();

            SizeChanged += new SizeChangedEventHandler(Main_SizeChanged);
        }

        private void Main_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The button is scaled against a 1024×768 design size, using the smaller ratio so it
            // keeps its proportions. A 1920×1080 root gives 1.875 and 1.40625, so the scale is
            // 1.40625.
            double scaleX = LayoutRoot.ActualWidth / 1024.0;
            double scaleY = LayoutRoot.ActualHeight / 768.0;
            double scale = Math.Min(scaleX, scaleY);
            m_Button.SetScaleTransform(scale, scale);
        }
    }
}
