using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using mivaVel.Resources;
using mivaVel.Table.Utilities;
using ActivityCenter.DialogUI;
using System.Threading;
using System;

namespace ActivityCenter.DialogDomain
{
    /// <summary>
    /// This polls Table.ShutdownStatus once a second and pushes each reading to the dialog on its
    /// UI thread.
    /// </summary>
    public class ShutdownDialogController
    {
        /// <summary>
        /// How often we check the table shutdown status (in milliseconds)
        /// </summary>
        private const int UPDATE_INTERVAL = 1000;

        private IShutdownDialog m_dialog;

        /// <summary>
        /// We use a timer instead of a worker thread as there is no processing to do while we're 
        /// just checking the status, and we can easily stop the timer when the table starts shutting
        /// down
        /// </summary>
        /// <remarks>
        /// http://msdn.microsoft.com/en-us/library/system.threading.timer.aspx
        /// </remarks>
        private System.Threading.Timer m_timer;

        public ShutdownDialogController(IShutdownDialog dialog)
        {
            m_dialog = dialog;
            // A due time of 0 means the first check runs at once, on a thread-pool thread.
            m_timer = new System.Threading.Timer(ProcessTimer, null, 0, UPDATE_INTERVAL);
        }

        ~ShutdownDialogController()
        {
            // The timer is disposed only by this finalizer. The dialog is a singleton that holds
            // this controller, so polling goes on for as long as the dialog lives.
            if (m_timer != null)
                m_timer.Dispose();
        }

        /// <summary>
        /// Ths is the method that gets called when the timer ticks.  We need to
        /// execute a command on the Dispatcher so that we can update the UI, since
        /// the timer callback method is running on a background thread.
        /// See http://stackoverflow.com/questions/1245580/how-does-system-threading-timer-state-param-works-when-trying-to-avoid-using-a-cl/1245633#1245633
        /// for the model we're using.
        /// </summary>
        private void ProcessTimer(object state)
        {
            int status = Table.ShutdownStatus;

            Action<int> updateStatus = UpdateShutdownStatus;
            // BeginInvoke queues the update and does not wait for it, so the timer thread never
            // blocks on the UI.
            m_dialog.Dialog.Dispatcher.BeginInvoke(updateStatus, status);
        }

        /// <summary>
        /// Handle updating the UI.  We need to dispatch this to the UI thread
        /// since it was triggered by a background timer.
        /// </summary>
        private void UpdateShutdownStatus(int time)
        {
            m_dialog.UpdateShutdownTimer(time);
        }
    }

    /// <summary>
    /// Displayed when the user should take any action - for instance, when shutting down the system, removing a USB key, or burning a CD.
    /// </summary>
    public class ShutdownDialog : DialogUI.Dialog, IShutdownDialog
    {
        const int FONT_SIZE = 36;

        private static object m_SyncRoot = new Object();
        /// <summary>
        /// The field is volatile so that the unlocked first check in Instance sees a fully built
        /// object.
        /// </summary>
        private static volatile ShutdownDialog m_Instance;

        /// <summary>
        /// Global accessor for the Singleton instance.
        /// </summary>
        public static ShutdownDialog Instance
        {
            get
            {
                if (m_Instance == null)
                {
                    lock (m_SyncRoot)
                    {
                        if (m_Instance == null)
                            m_Instance = new ShutdownDialog();
                    }
                }
                return m_Instance;
            }
        }

        OkayUserControl m_Button;

        string m_StatusText = "";
        string m_Message = "";

        ShutdownDialogController m_controller;

        private ShutdownDialog()
        {
            MessageImage.Source = new BitmapImage(ActivityCenter.Resources.ImageLibrary.DoNotUnplug);

            // Creating the controller starts polling at once, even before the dialog is shown.
            m_controller = new ShutdownDialogController(this);

            // set up the sound we'll be playing
            m_ShutdownSound = new System.Windows.Media.MediaPlayer();
            // The path is made by joining strings, so SharedResourcesDirectory must end with a
            // separator.
            m_ShutdownSound.Open(new System.Uri(FileSystem.SharedResourcesDirectory + "Resources\\Sounds\\shutdown_1.mp3"));

            // play the sound and bounce the cancel button on activation
            this.IsActiveChanged += new System.EventHandler(ShutdownDialog_IsActiveChanged);

            // customize side button
            m_Button = new OkayUserControl();
            m_Button.OkayButton.Click += new RoutedEventHandler(CancelClicked);
            ButtonStrip.Children.Add(m_Button);
        }

        /// <summary>
        /// Event triggered when cancel is clicked
        /// </summary>
        public event RoutedEventHandler OnCancelClicked;

        /// <summary>
        /// Text property
        /// </summary>
        public string Text
        {
            get
            {
                return m_StatusText;
            }
            set
            {
                m_StatusText = value;

            }
        }

        /// <summary>
        /// Shutdown Dialog
        /// </summary>
        DialogBase IShutdownDialog.Dialog
        {
            get { return this; }
        }

        /// <summary>
        /// Update the time on the dialog
        /// </summary>
        public void UpdateShutdownTimer(int time)
        {
            var textblock = MessageText;

            if (time > 0)
            {
                if (ActivityCenterModel.Instance.IsTableLocaleEnglish)
                {
                    textblock.FontSize = FONT_SIZE;
                }
                else
                {
                     // Locales other than English use 27-point text instead of 36, leaving room
                     // for longer translations.
                     textblock.FontSize = FONT_SIZE - 9; // 27
                }
               
                textblock.Visibility = Visibility.Visible;
                // Every "#" in the status text is replaced with the seconds left. For example
                // "Shutting down in #" with 5 gives "Shutting down in 5".
                textblock.Text = m_StatusText.Replace("#", time.ToString());
            }
            else
            {
               // When the time is zero or less, m_Message is shown instead. It starts as "" and
               // nothing shown here changes it.
               textblock.Text= m_Message;
            }
        }

        //Play sound when activated. 
        System.Windows.Media.MediaPlayer m_ShutdownSound;

        void ShutdownDialog_IsActiveChanged(object sender, System.EventArgs e)
        {

            // The flow direction is read again on every activation change, so a change of table
            // locale takes effect the next time the dialog is shown.
            this.FlowDirection = ActivityCenterModel.Instance.IsTableLocaleRightToLeft ? System.Windows.FlowDirection.RightToLeft : System.Windows.FlowDirection.LeftToRight;
            
            if (this.IsActive)
            {
                // The sound plays only while the dialog is active and stops as soon as it becomes
                // inactive.
                m_ShutdownSound.Play();
            }
            else
            {
                m_ShutdownSound.Stop();
            }

        }

        /// <summary>
        /// Internal event handler that fires a new event "OnCancelClicked" when the cancel button is clicked
        /// </summary>
        void CancelClicked(object sender, RoutedEventArgs e)
        {
            if (this.OnCancelClicked != null)
                this.OnCancelClicked(sender, e);
        }


        /// <summary>
        /// Hide cancel button
        /// </summary>
        public void HideCancelButton()
        {
            ButtonStrip.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Show the cancel button and bound touch control
        /// </summary>
        public void ShowCancelButton()
        {
            // The button label is set each time it is shown, so it follows the current string
            // library.
            m_Button.Text = StringLibrary.Cancel;
            ButtonStrip.Visibility = Visibility.Visible;
        }
    }
}
