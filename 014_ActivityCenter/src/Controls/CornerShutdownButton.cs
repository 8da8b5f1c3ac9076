using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using mivaVel.Controls;
using ActivityCenter.Resources;
using System.Windows.Controls;
using mivaVel.Table.Utilities;
using mivaVel.Table;

namespace ActivityCenter.Controls
{
	/// <summary>
	/// extends the functionality of the generic CornerButton to launch the shut down dialog (and
	/// thus end the activity) and log the user out of the system.
	/// </summary>
	class CornerShutdownButton : CornerButton
	{
		private Visibility m_studentMenuVisibility;

		/// <summary>
		/// creates a new CornerShutdownButton
		/// </summary>
		public CornerShutdownButton()
		{
			// Every learner at the table must tap before shutdown triggers.
			RequiredClicks = TableManager.TotalLearners;
			StartingDock = CornerDock.BottomLeftCorner;
			SetImage(new BitmapImage(ImageLibrary.CornerButtons.Shutdown));

			// The preference is read once here; it is reapplied each time the view returns to
			// the student view.
			m_studentMenuVisibility = StudentShutdownVisibility();
			Visibility = m_studentMenuVisibility;

			ActivityCenterModel.Instance.ViewChanged += OnActivityCenterViewChanged;
		}

		private void OnActivityCenterViewChanged(object sender, mivaVel.Table.Utilities.DataEventArgs<ActivityCenterViewType> e)
		{
			// In the student view the button follows the student preference and needs every
			// learner's tap; in the teacher view it is always shown and one tap is enough.
			if (e.Data == ActivityCenterViewType.StudentView)
			{
				Visibility = m_studentMenuVisibility;
				RequiredClicks = TableManager.TotalLearners;
				// Reset clears taps counted under the previous requirement.
				Reset();
			}
			else
			{
				Visibility = Visibility.Visible;
				RequiredClicks = 1;
				Reset();
			}
		}

		/// <summary>
		/// This method will get the visibility of the launcher from the
		/// activity center preferences
		/// </summary>
		private Visibility StudentShutdownVisibility()
		{
			if (Registry.StudentShutdownButton)
			{
				return Visibility.Visible;
			}
			return Visibility.Hidden;
		}
	}
}
