/*
 * Provides the body of a progress dialog. The constructor makes the background transparent and
 * fills the cancel button and in-progress label from the string library. SetProgress pushes a
 * percentage into both the bar and the percent label. Pressing cancel raises Cancelled.
 * Grid_SizeChanged keeps the bar, both labels and the title the same width, inset from the grid's
 * edges.
 */
using System;
using mivaVel.Controls;

namespace ActivityCenter.DialogUI
{

    /// <summary>
    /// Interaction logic for ProgressContent.xaml
    /// </summary>
    public partial class ProgressContent : System.Windows.Controls.UserControl
    {
        #region Constants

        const double kMargin = 20;

        #endregion
		// <summary>
		// constructor
		// </summary>
        public ProgressContent()
        {
            this.InitializeComponent();

            this.Background = System.Windows.Media.Brushes.Transparent;
            
            m_CancelButton.Content = mivaVel.Resources.StringLibrary.Cancel;
            m_InProgressLabel.Content = mivaVel.Resources.StringLibrary.InProgress;
                        
        }

        /// <summary>
        /// wrap elements
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Grid_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
            // The bar is inset by kMargin on each side: a 400-wide grid gives a 360-wide bar. The
            // labels and title then copy that width so all four line up.
            m_ProgressBar.Width = e.NewSize.Width - kMargin * 2;
            m_InProgressLabel.Width = m_ProgressBar.Width;
            m_PercentLabel.Width = m_ProgressBar.Width;
            m_Title.Width = m_ProgressBar.Width;
        }

        private void CancelPressed(object sender, System.Windows.RoutedEventArgs e)
        {
            if(Cancelled != null)
            {
                // The sender is this control, not the button, so listeners get the progress
                // content itself.
                Cancelled(this, new EventArgs());
            }
        }

        #region Progress

        public event EventHandler Cancelled;

        /// <summary>
        /// The value goes unchanged to both the bar and the label, so 42 shows as "42%".
        /// </summary>
        public void SetProgress(int percent)
        {
            m_ProgressBar.Value = percent;
            m_PercentLabel.Content = String.Format("{0}%", percent);
        }


        #endregion

    }
}
