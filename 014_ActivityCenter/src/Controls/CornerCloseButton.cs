/*
 * Hides the library close button in the student view and shows it in every other view, calling
 * Reset after each switch, driven by the shared model's ViewChanged event.
 */
using mivaVel.Table.Utilities;
using System.Windows;

namespace ActivityCenter.Controls
{
	#region Events
	public class CornerCloseButton : mivaVel.Controls.CornerCloseButton
	{
		public CornerCloseButton()
			: base()
		{
			ActivityCenterModel.Instance.ViewChanged += OnActivityCenterViewChanged;
		}

		private void OnActivityCenterViewChanged(object sender, DataEventArgs<ActivityCenterViewType> e)
		{
			if (e.Data == ActivityCenterViewType.StudentView)
			{
				Visibility = System.Windows.Visibility.Collapsed;
				Reset();
			}
			else
			{
				Visibility = System.Windows.Visibility.Visible;
				Reset();
			}
		}
	}
	#endregion
}
