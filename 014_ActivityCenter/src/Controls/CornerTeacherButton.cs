using System;
using System.Windows;
using System.Windows.Media.Imaging;
using mivaVel.Controls;
using ActivityCenter;
using ActivityCenter.Resources;
using mivaVel.Table.Utilities;

namespace ActivityCenter.Controls
{
    class CornerTeacherButton : CornerButton
    {
        public CornerTeacherButton() : base()
        {
            // A single tap is enough, and Reset applies the dock and image settings above.
            base.RequiredClicks = 1;
            this.StartingDock = CornerDock.TopRightCorner;
            this.SetImage(new BitmapImage(ImageLibrary.CornerButtons.Teacher));
            this.Reset();

            ActivityCenterModel.Instance.ViewChanged += new EventHandler<DataEventArgs<ActivityCenterViewType>>(OnActivityCenterViewChanged);
        }

        private void OnActivityCenterViewChanged(object sender, DataEventArgs<ActivityCenterViewType> e)
        {
            // The button hides on the student view, until the secret gesture shows it, and is shown
            // on the teacher view, where it leads back.
            if (e.Data == ActivityCenterViewType.StudentView)
            {
                this.Visibility = Visibility.Hidden;
            }
            else
            {
                this.Visibility = Visibility.Visible;
            }
        }
    }
}
