namespace mivaVel.Controls
{
    using System;
    using Table;
    using System.Windows.Media.Imaging;
    using mivaVel.Resources;

    /// <summary>
    /// A type of CornerButton which closes the application.
    /// </summary>
    public class CornerCloseButton : CornerButton
    {
        bool m_autoclose = true;

        public CornerCloseButton()
            : base()
        {
            // The close is only requested once the button has been clicked the number of times
            // held in TableManager.TotalLearners.
            RequiredClicks = TableManager.TotalLearners;
            StartingDock = CornerDock.TopRightCorner;
            SetImage(new BitmapImage(ImageLibrary.CornerCloseButton));
            ClickComplete += OnClickComplete;
        }

        /// <summary>
        /// Indicates whether the application will automatically close when the button clicks are 
        /// complete or if the app is responsible for closing itself.
        /// </summary>
        public bool AutoClose
        {
            set { m_autoclose = value; }
            get { return m_autoclose; }
        }

        void OnClickComplete(object sender, System.EventArgs e)
        {
            // With AutoClose off, the button still fires ClickComplete but leaves closing to the
            // application.
            if (m_autoclose)
            {
                TableManager.Close();
            }
        }
    }
}
