using System.Windows;

// this user control can be used to create consistent OK CANCEL buttons

namespace ActivityCenter.DialogUI
{
    public partial class OKCancelButtons
    {
        #region Constructor

        public OKCancelButtons()
        {
            InitializeComponent();

            // Captions come from the shared string library so every dialog shows the same
            // localized OK and Cancel text.
            OkayButton.Content = mivaVel.Resources.StringLibrary.OK;
            CancelButton.Content = mivaVel.Resources.StringLibrary.Cancel;
        }

        #endregion
    }
}
