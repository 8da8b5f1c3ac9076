/*
 * Shows install progress for one or more activities. The localized message is split at its first
 * double quote across two labels, and a count of finished activities appears below them. The
 * Cancel button raises Cancelled and is hidden when only one activity is being installed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using mivaVel.Resources;

namespace ActivityCenter.DialogUI
{
    /// <summary>
    /// Interaction logic for InstallingAndOpeningProgress.xaml
    /// </summary>
    public partial class InstallingAndOpeningProgress : UserControl
    {
        private const double kHMargin = 5;

        #region Constructors

        private int ActivityCount { get; set; }
        public event EventHandler Cancelled;

        public InstallingAndOpeningProgress(int activityCount)
        {
            InitializeComponent();
            ActivityCount = activityCount;
            Background = Brushes.Transparent;
            m_CancelButton.Content = StringLibrary.Cancel;
            if (ActivityCount == 1)
            {
                m_CancelButton.Visibility = Visibility.Hidden;
            }
        }

        #endregion
        
        #region Public methods

        public void SetProgress(string activityName, int activityNum)
        {
            string message = string.Format(StringLibrary.InstallingOnTable, activityName);
            // Splits at most once; pieces[1] exists only if the formatted InstallingOnTable text
            // contains a double quote. The quote that Split removes is added back on the second
            // label.
            string[] pieces = message.Split(new char[] { '\"' }, 2);
            m_installingMessage.Content = pieces[0];
            m_installingMessage2.Text = "\"" + pieces[1];
            if (activityNum > 1)
            {
                // activityNum is 1-based and names the activity now installing, so the finished
                // count is one less: activity 3 of 5 shows 2 of 5 complete, and the first activity
                // shows nothing.
                m_NofNComplete.Content = string.Format(StringLibrary.NofNComplete, activityNum - 1, ActivityCount);
            }
            else
            {
                m_NofNComplete.Content = string.Empty;
            }
        }

        #endregion

        #region Event handlers

        private void CancelPressed(object sender, RoutedEventArgs e)
        {
            if (Cancelled != null)
            {
                Cancelled(this, new EventArgs());
            }
        }

        private void Grid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // All three labels follow the grid's new width minus 10, so they resize together.
            m_installingMessage.Width = e.NewSize.Width - 10;
            m_installingMessage2.Width = m_installingMessage.Width;
            m_NofNComplete.Width = m_installingMessage.Width;
        }

        #endregion
    }
}
