/*
 * Builds the application's full-screen window. It registers the window and its root panel with
 * TableManager, stacks the puzzle view, a touch effect canvas and a corner close button in that
 * order, then keeps the close button scaled to the window size.
 */
using System;
using System.Linq;
using mivaVel.Controls;
using System.Windows.Controls;
using mivaVel.Input;
using mivaVel.Table;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using mivaVel.Content;
using mivaVel.Overlay;

namespace Puzzle
{
    /// <summary>
    /// Interaction logic for Main.xaml
    /// </summary>
    public partial class Main : Window
    {
        private PuzzleManager m_PuzzleManager;

        private CornerCloseButton m_button;

        public Main()
        {
            InitializeComponent();

            // Called before any children are added to LayoutRoot.
            TableManager.Initialize(this, LayoutRoot);
            
            m_PuzzleManager = new PuzzleManager();
            m_PuzzleManager.HorizontalAlignment = HorizontalAlignment.Center;
            m_PuzzleManager.VerticalAlignment = VerticalAlignment.Center;

            // Children are drawn in the order they are added, so the touch canvas and the close
            // button sit above the puzzle.
            LayoutRoot.Children.Add(m_PuzzleManager);

            LayoutRoot.Children.Add(new TouchEffectCanvas());
            CornerDockPanel cdp = new CornerDockPanel();
            m_button = new CornerCloseButton();
            cdp.Children.Add(m_button);
            LayoutRoot.Children.Add(cdp);

            TableManager.SetFullScreen();

            TableManager.IsFullScreen = true;

            this.SizeChanged += new SizeChangedEventHandler(Main_SizeChanged);
        }

        /// <summary>
        /// Scales only the close button, against a 1024x768 reference. The smaller ratio keeps its
        /// aspect: at 1920x1080, scaleX is 1.875 and scaleY 1.40625, so both axes use 1.40625.
        /// </summary>
        private void Main_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            //Apply Scale Transform
            double scaleX = LayoutRoot.ActualWidth / 1024.0;
            double scaleY = LayoutRoot.ActualHeight / 768.0;
            double scale = Math.Min(scaleX, scaleY);
            m_button.SetScaleTransform(scale, scale);
        }

    }
}
