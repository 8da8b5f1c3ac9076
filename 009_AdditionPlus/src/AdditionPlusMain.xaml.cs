/*
 * Sets up the main window: it applies the table locale to the UI thread and initializes the table
 * manager with the layout root. It then adds the addition control, a toolbar wired to that
 * control's next and previous handlers, a touch-effect canvas and a corner close button, in that
 * order, to the layout root. It sets a stretched library image as the background and switches to
 * full screen. On each size change, the control and corner dock are resized to the layout root's
 * actual size.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;

using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

using mivaVel.Controls;
using mivaVel.Table;

namespace AdditionPlus
{
    public partial class AdditionPlusMain : Window
    {
		#region Private members
		
		private AdditionPlusControl m_additionPlusControl;

		private CornerCloseButton m_Button;

		private CornerDockPanel m_CornerDock;
		
		#endregion

		
        public AdditionPlusMain()
        {
			// Set before InitializeComponent, so localized resources resolved afterward on this
			// thread use the table locale.
			System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(TableManager.TableLocale);
			
            InitializeComponent();
			
			// LayoutRoot exists only after InitializeComponent, so this call must follow it.
			TableManager.Initialize(this, LayoutRoot);
			
			m_additionPlusControl = new AdditionPlusControl();
            LayoutRoot.Children.Add(m_additionPlusControl);

			TableToolbar toolbar = new TableToolbar();
			// Both button states are read once here and are not refreshed later in this class.
			toolbar.IsNextButtonEnabled = m_additionPlusControl.IsNextQuestionSupported;
			toolbar.IsPreviousButtonEnabled = m_additionPlusControl.IsPrevQuestionSupported;
			toolbar.NextButtonClick += m_additionPlusControl.TableToolbar_NextQuestionClick;
			toolbar.PreviousButtonClick += m_additionPlusControl.TableToolbar_PreviousQuestionClick;
			LayoutRoot.Children.Add(toolbar);
			
			// Added after the control and toolbar, so it is drawn above them.
			LayoutRoot.Children.Add(new TouchEffectCanvas());
			
			m_CornerDock = new CornerDockPanel();
			m_Button = new CornerCloseButton();
			m_CornerDock.Children.Add(m_Button);
			LayoutRoot.Children.Add(m_CornerDock);

			ImageBrush ibTemp = new ImageBrush(new BitmapImage(AdditionPlus.Resources.ImageLibrary.Backgrounds.Black));
			ibTemp.Stretch = Stretch.Fill;
			Background = ibTemp;

            this.SizeChanged += new SizeChangedEventHandler(Main_SizeChanged);
			
			TableManager.SetFullScreen();
        }

        private void Main_SizeChanged(object sender, SizeChangedEventArgs e)
        {
			// The layout root's actual size is used rather than the event's new size, so the
			// control fills the root.
			m_additionPlusControl.Width = LayoutRoot.ActualWidth;
			m_additionPlusControl.Height = LayoutRoot.ActualHeight;
			
			m_CornerDock.Resize(LayoutRoot.ActualWidth, LayoutRoot.ActualHeight);
        }
    }
}
