/*
 * Code-behind for a paging bar with previous and next arrow buttons and a page-count area. The
 * constructor mirrors the arrow images for right-to-left table locales and keeps them in step
 * through the model's LocaleChanged event. IsShowingNumbers collapses or restores the page-number
 * columns. The two Enable methods switch arrow artwork and button state together.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using mivaVel.Controls;
using mivaVel.Extensions;
using mivaVel.Resources;
using ActivityCenter.Resources;

namespace ActivityCenter.Controls
{
    /// <summary>
    /// Interaction logic for PageControl.xaml
    /// </summary>
    public partial class PageControl : UserControl
    {
        /// <summary>
        /// Width in device-independent units given to both number columns while numbers are hidden.
        /// </summary>
        private const double kMinColumnWidth = 5;
        /// <summary>
        /// Column widths from the XAML layout, captured once in the constructor so IsShowingNumbers
        /// can restore them after hiding.
        /// </summary>
        private double defaultPageColumnWidth;
        private double defaultOfPagesColumnWidth;

        public PageControl()
        {
            InitializeComponent();

            // Setting FlowDirection on each image mirrors its artwork, so in a right-to-left
            // locale the back arrow points right.
            mPrevPageImage.FlowDirection = ActivityCenterModel.Instance.IsTableLocaleRightToLeft ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            mNextPageImage.FlowDirection = ActivityCenterModel.Instance.IsTableLocaleRightToLeft ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            // The defaults must be read before IsShowingNumbers is set, because its setter writes
            // these stored widths back; with the fields still 0 it would shrink both columns to
            // zero width.
            defaultPageColumnWidth = mPageColumn.Width.Value;
            defaultOfPagesColumnWidth = mOfPagesColumn.Width.Value;
            IsShowingNumbers = true;
            ActivityCenterModel.Instance.LocaleChanged += OnLocaleChanged;
        }

        /// <summary>
        /// Runs on each locale change and reapplies the same direction rule as the constructor; the
        /// event data is not used.
        /// </summary>
        void OnLocaleChanged(object sender, mivaVel.Table.Utilities.DataEventArgs<string> e)
        {
            //If reversed then set these properties.
            mPrevPageImage.FlowDirection = ActivityCenterModel.Instance.IsTableLocaleRightToLeft ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            mNextPageImage.FlowDirection = ActivityCenterModel.Instance.IsTableLocaleRightToLeft ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
        }

        public bool IsShowingNumbers
        {
            // There is no backing field: the state is read back from the page-count element's
            // visibility, so it reflects whatever the setter last applied.
            get { return mOfPages.Visibility == Visibility.Visible; }
            set
            {
                if (value)
                {
                    PageBorder.Visibility = Visibility.Visible;
                    mOfPages.Visibility = Visibility.Visible;
                    mPageColumn.Width = new GridLength(defaultPageColumnWidth);
                    mOfPagesColumn.Width = new GridLength(defaultOfPagesColumnWidth);
                    this.HorizontalAlignment = HorizontalAlignment.Stretch;
                }
                else
                {
                    PageBorder.Visibility = Visibility.Collapsed;
                    mOfPages.Visibility = Visibility.Collapsed;
                    // Hidden mode collapses the number elements, narrows both columns to
                    // kMinColumnWidth and right-aligns the whole control instead of stretching it.
                    mPageColumn.Width = new GridLength(kMinColumnWidth);
                    mOfPagesColumn.Width = new GridLength(kMinColumnWidth);
                    this.HorizontalAlignment = HorizontalAlignment.Right;
                }
            }
        }

        /// <summary>
        /// The image and IsEnabled change together, so the artwork always matches whether the
        /// button reacts; the bitmap is converted again on each call.
        /// </summary>
        public void EnablePrevPage(bool bEnable)
        {
            if (bEnable)
            {
                mPrevPageImage.Source = ActivityCenter.Resources.ImageLibrary.Controls.Back.ToBitmapImage();
                mPrevPage.IsEnabled = true;
            }
            else
            {
                mPrevPageImage.Source = ActivityCenter.Resources.ImageLibrary.Controls.BackDisabled.ToBitmapImage();
                mPrevPage.IsEnabled = false;
            }
        }

        /// <summary>
        /// Same pattern as EnablePrevPage, applied to the forward button.
        /// </summary>
        public void EnableNextPage(bool bEnable)
        {
            if (bEnable)
            {
                mNextPageImage.Source = ActivityCenter.Resources.ImageLibrary.Controls.Forward.ToBitmapImage();
                mNextPage.IsEnabled = true;
            }
            else
            {
                mNextPageImage.Source = ActivityCenter.Resources.ImageLibrary.Controls.ForwardDisabled.ToBitmapImage();
                mNextPage.IsEnabled = false;
            }
        }
    }
}
