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
			// The Completed handler is attached at most once, so HideComplete is raised once per fade.
			fadeOut.Completed -= OnFadeOutCompleted;
			fadeOut.Completed += OnFadeOutCompleted;
			// Begin(this) targets the control's Opacity; the storyboards come from Spinner.xaml
			// resources.
			fadeOut.Begin(this);
		}

		private void OnFadeOutCompleted(object s, EventArgs e)
		{
			if (HideComplete != null)
				HideComplete(s, e);
		}

		public void Show()
		{
			var fadeIn = Resources["FadeIn"] as System.Windows.Media.Animation.Storyboard;
			fadeIn.Begin(this);
		}
	}
}
