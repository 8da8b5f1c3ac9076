/*
 * Sets up the full-screen table window. The table manager is bound to the layout root. Then the
 * table control, a touch effect layer and a corner close button are added, and a size handler
 * scales the button and the table's edge panel.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using mivaVel.Table;
using mivaVel.Controls;
using mivaVel.Input;
using System.Windows.Threading;
using NarrowItDown.Resources;

namespace NarrowItDown
{
    /// <summary>
    /// Interaction logic for Window1.xaml
    /// </summary>
    public partial class Window1 : Window
    {
        CornerCloseButton m_Button;
        TableControl mTableControl;

        public Window1()
        {
            InitializeComponent();
            TableManager.Initialize(this, LayoutRoot);
            TableManager.IsFullScreen = true;
            
            CreateTableControl(null);
        }

        private void CreateTableControl(object sender)
        {
            mTableControl = new TableControl();
            // Children added later sit above earlier ones, so the effect canvas and the close
            // button lie over the table.
            LayoutRoot.Children.Add(mTableControl);

            // Create an interactive effect 'canvas'
            LayoutRoot.Children.Add(new mivaVel.Controls.TouchEffectCanvas());

            //create corner button
            CornerDockPanel cornerDockPanel = new CornerDockPanel();

            //create close corner button
            m_Button = new CornerCloseButton();

            //add the corner button to the Dock Panel
            cornerDockPanel.Children.Add(m_Button);

            //add the Dock Panel to the layout root.
            LayoutRoot.Children.Add(cornerDockPanel);

            SizeChanged += Main_SizeChanged;
            mTableControl.LoadParams();
        }

        private void Main_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            double fRatioX = LayoutRoot.ActualWidth / GameEngine.WIDTH;
            double fRatioY = LayoutRoot.ActualHeight / GameEngine.HEIGHT;
            // The smaller ratio keeps the button's scaling uniform and fits both dimensions; e.g.
            // ratios of 1.5 and 1.25 use 1.25.
            double fRatio = System.Math.Min(fRatioX, fRatioY);

            m_Button.SetScaleTransform(fRatio, fRatio);

            // The edge panel is scaled by the fixed TableControl factors about the centre of the
            // game area, not by the window ratio.
            ScaleTransform scaleTransform = new ScaleTransform();
            scaleTransform.CenterX = GameEngine.WIDTH / 2;
            scaleTransform.CenterY = GameEngine.HEIGHT / 2;
            scaleTransform.ScaleX = TableControl.SCALEX;
            scaleTransform.ScaleY = TableControl.SCALEY;
            mTableControl.EdgePanel.RenderTransform = scaleTransform;
        }
    }
}
