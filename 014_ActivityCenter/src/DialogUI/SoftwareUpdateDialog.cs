/*
 * Shows a single shared dialog offering a software update. The Instance getter creates it lazily
 * under double-checked locking and, on each access, resets the message and both buttons to the
 * offer state. Choosing OK switches the text to an installing message, hides both buttons and
 * raises SoftwareUpdate, while Cancel restores the offer text and dismisses. The dialog also
 * dismisses itself when the activity center switches to the student view.
 */
using System;
using System.Windows;
using mivaVel.Resources;
using mivaVel.Input;
using mivaVel.Table.Utilities;

namespace ActivityCenter.DialogUI
{
    /// <summary>
    /// Software update dialog
    /// </summary>
    internal class SoftwareUpdateDialog : Dialog
    {
        // SINGLETON
        private static volatile SoftwareUpdateDialog m_Instance = null;
        private static Object m_SyncRoot = new Object();
        /// <summary>
        /// Each access resets the text, shows both buttons and relabels them, so a dialog left in
        /// the installing state shows the offer again.
        /// </summary>
        public static SoftwareUpdateDialog Instance
        {
            get
            {
                if (m_Instance == null)
                {
                    // The second null check inside the lock stops two threads that both passed the
                    // first check from each creating a dialog.
                    lock (m_SyncRoot)
                    {
                        if (m_Instance == null)
                        {
                            m_Instance = new SoftwareUpdateDialog();
                        }
                    }
                }

                m_Instance.MessageText.Text = StringLibrary.ASoftwareUpdateIsAvailable1 + "\r\n" + StringLibrary.ASoftwareUpdateIsAvailable2;
                m_Instance.m_Buttons.OkayButton.Visibility = Visibility.Visible;
                m_Instance.m_Buttons.CancelButton.Visibility = Visibility.Visible;
                m_Instance.m_Buttons.OkayButton.Content = StringLibrary.OK;
                m_Instance.m_Buttons.CancelButton.Content = StringLibrary.Cancel;

                return m_Instance;
            }
        }
        #region Events
        public event EventHandler SoftwareUpdate;
        #endregion
        OKCancelButtons m_Buttons = new OKCancelButtons();

        /// <summary>
        /// Tell the user a software update is available.
        /// </summary>
        private SoftwareUpdateDialog()
        {
            // Wire up the event, this is needed since the .cs doesnt not have reference to the button for this class
            m_Buttons.OkayButton.Click += UpdateSoftware;
            m_Buttons.CancelButton.Click += CancelButton_Click;
            ButtonStrip.Children.Add(m_Buttons);

            MessageText.Text = StringLibrary.ASoftwareUpdateIsAvailable1 + "\r\n" + StringLibrary.ASoftwareUpdateIsAvailable2;
            MessageText.Visibility = Visibility.Visible;

            // This subscription lasts as long as the singleton, so a switch to student view
            // dismisses the dialog whenever it happens.
            ActivityCenterModel.Instance.ViewChanged += OnActivityCenterViewChanged;
        }

        private void OnActivityCenterViewChanged(object sender, DataEventArgs<ActivityCenterViewType> e)
        {
            if (e.Data == ActivityCenterViewType.StudentView)
            {
                Dismiss();
            }
        }

        /// <summary>
        /// Update dialogue, set message too update now
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void UpdateSoftware(object sender, RoutedEventArgs e)
        {

            // Both buttons are hidden so the choice cannot be made again while installing; only
            // the Instance getter brings them back.
            MessageText.Text =  StringLibrary.Installing1 + "\r\n" + StringLibrary.Installing2;

            m_Buttons.OkayButton.Visibility = Visibility.Collapsed;
            m_Buttons.CancelButton.Visibility = Visibility.Collapsed;
            // Raised without a null check, so a handler has to be attached before OK can be
            // pressed.
            SoftwareUpdate(this, new EventArgs());
        }
        /// <summary>
        /// Cancel button clicked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            MessageText.Text =  StringLibrary.ASoftwareUpdateIsAvailable1 + "\r\n" + StringLibrary.ASoftwareUpdateIsAvailable2;
            Dismiss();
        }
    }
}
