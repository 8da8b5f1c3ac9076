/*
 * User control whose constructor only loads the layout declared in its XAML markup.
 */
using System.Windows;
using System.Windows.Controls;
using mivaVel.Controls;
using ActivityCenter.Controls;
using System.ServiceModel;

namespace ActivityCenter.LocalContent.UI
{
	public partial class ClipboardPopupMenu : UserControl
	{
		public ClipboardPopupMenu()
		{
			InitializeComponent();
		}
	}
}
