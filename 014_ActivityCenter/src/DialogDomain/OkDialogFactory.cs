/*
 * Concrete dialog factory whose content is an empty SimpleContent and whose button strip holds one
 * OK control that dismisses the dialog.
 */
using System.Windows;
using System.Windows.Controls;

using ActivityCenter.DialogUI;

namespace ActivityCenter.DialogDomain
{
    /// <summary>
    /// Concrete Factory for creating a simple 'OK' dialog
    /// </summary>
    public class OkDialogFactory : DialogFactory
    {
        #region Overriden Operations

        protected override UserControl CreateContentRegion()
        {
            return new SimpleContent();
        }

        protected override UserControl CreateButtonRegion()
        {
            OkayUserControl okay = new OkayUserControl();
            // The handler uses the base dialog field, which is already assigned when the base
            // constructor's Create calls this method.
            okay.OkayButton.Click += new RoutedEventHandler( OkayButton_Click );

            return okay;
        }

        #endregion

        #region Events

        private void OkayButton_Click(object sender, RoutedEventArgs e)
        {
            dialog.Dismiss();
        }

        #endregion
    }
}
