/*
 * Builds the student menu on a radial panel and launches activities from it. Show adds one round
 * image button for each entry of TableApplicationManager's list, and the first use of that list
 * reads the application folder from disk. Each button keeps its activity in its Tag, and a tap
 * reads the Tag back and hands the activity to the controller.
 */
using System;
using System.Reflection;
using CuttingEdge.Logging;
using mivaVel.Controls;
using mivaVel.Input;

namespace ActivityCenter
{
    /// <summary>
    /// The student view's menu: one round button per installed activity, laid out on the radial
    /// panel; a tap starts that activity.
    /// </summary>
    public class StudentMenu
    {
        public void Show(RadialPanel panel)
        {
            // Clearing first lets Show run again without doubling the buttons.
            panel.Clear();
            foreach (TableApplication app in TableApplicationManager.Instance.Applications)
            {
                RoundImageButton button = new RoundImageButton();
                button.Text = app.DisplayName;
                button.Source = app.IconImage;
                button.Tag = app;
                button.Click += OnButtonClick;
                panel.Children.Add(button);
            }
        }

        private void OnButtonClick(object sender, TouchContactEventArgs e)
        {
            try
            {
                TableApplication app = (TableApplication)(sender as RoundImageButton).Tag;
                ActivityCenterController.Instance.LaunchActivity(app);
            }
            catch (Exception ex)
            {
                Logger.Log(LoggingEventType.Error, "Caught Exception", ex, MethodInfo.GetCurrentMethod());
                ActivityCenterModel.Instance.HandleExceptionInDebug(ex);
            }
        }
    }
}
