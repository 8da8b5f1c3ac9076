using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using mivaVel.Controls;
using mivaVel.Table;
using Notebook.Controls;
using mivaVel.Content;
using mivaVel.Testing;
using mivaVel.Table.Utilities;
using mivaVel.Overlay;

namespace Notebook
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : Window
	{
		#region members
		private CornerCloseButton m_Button;
		private CornerDockPanel m_CornerDock;
		
		private TableControl mTableControl;
		#endregion

		#region constructor
		/// <summary>
		/// TableManager must be initialised before anything reads table properties.
		/// </summary>
		public MainWindow()
		{
			InitializeComponent();

			// add code here to initialize the window
			//
			TableManager.Initialize(this, LayoutRoot);
            TableManager.SetFullScreen();

			// Grid children drawn later appear on top, so the touch effects and the corner dock
			// are drawn over the table control.
			mTableControl = new TableControl();
			LayoutRoot.Children.Add(mTableControl);

			LayoutRoot.Background = Brushes.Black;

			LayoutRoot.Children.Add(new TouchEffectCanvas());

			// add a docking panel to the desktop to dock the close button
			//
			m_CornerDock = new CornerDockPanel();

			// add the close button - it needs to attach to the corner dock so that I can easily
			// position the corner
			//
			m_Button = new CornerCloseButton();

			m_CornerDock.Children.Add(m_Button);

			// add the corner dock to the main desktop
			//
			LayoutRoot.Children.Add(m_CornerDock);

			// resize corner dock with the entire form, so that it stays in the top corner
			//
			this.SizeChanged += new SizeChangedEventHandler(Main_SizeChanged);

			// load parameters (e.g - overlay text, text color, etc from disk.
			//
			// NOTE: we will keep this here because it must load AFTER the call to Initialize because
			// the TableManager must be initialized to access its properties.
			//
            mTableControl.LoadParams();
		}
		#endregion

		/// <summary>
		/// Keeps the table control filling the root grid and the corner dock in the window's
		/// corners after every resize.
		/// </summary>
		private void Main_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			mTableControl.Width = LayoutRoot.ActualWidth;
			mTableControl.Height = LayoutRoot.ActualHeight;
			m_CornerDock.Resize(LayoutRoot.ActualWidth, LayoutRoot.ActualHeight);
		}
	}
}
