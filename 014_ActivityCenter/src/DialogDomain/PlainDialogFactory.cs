using System.Windows.Controls;

using ActivityCenter.DialogUI;

namespace ActivityCenter.DialogDomain
{
    /// <summary>
    /// Concrete factory used to create a dialog with no Close button
    /// </summary>
    public class PlainDialogFactory : DialogFactory
    {
        #region Overriden Operations

        protected override UserControl CreateContentRegion()
        {
            return new SimpleContent();
        }

        protected override UserControl CreateButtonRegion()
        {
            return new UserControl();
        }

        #endregion
    }
}
