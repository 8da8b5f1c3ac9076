using System;
using System.Windows;
using System.Windows.Controls;

namespace mivaVel.Controls
{
	/// <summary>
	/// Interaction logic for Spinner.xaml
	/// </summary>
	public partial class Spinner : UserControl
	{
		public event EventHandler HideComplete;

		public Spinner()
		{
			InitializeComponent();
		}

		public void Hide()
		{
			var fadeOut = Resources["FadeOut"] as System.Windows.Media.Animation.Storyboard;
			// A new Completed handler is added on every Hide, so repeated calls raise HideComplete
			// more than once per fade.
			fadeOut.Completed += (s, e) =>
			{
				if (HideComplete != null)
					HideComplete(s, e);
			};
			// Begin(this) targets the control's Opacity; the storyboards come from Spinner.xaml
			// resources.
			fadeOut.Begin(this);
		}

		public void Show()
		{
			var fadeIn = Resources["FadeIn"] as System.Windows.Media.Animation.Storyboard;
			fadeIn.Begin(this);
		}
	}
}
