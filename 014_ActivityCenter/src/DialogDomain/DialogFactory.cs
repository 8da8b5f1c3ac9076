using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

using ActivityCenter.DialogUI;
using System.Windows.Threading;
using ActivityCenter.Resources;

namespace ActivityCenter.DialogDomain
{
    /// <summary>
    /// Abstract Factory for creating our dialogs
    /// </summary>
    public abstract class DialogFactory
    {
        #region Member Variables

        protected Dialog dialog;

        #endregion

        #region Abstract Operations

        protected abstract UserControl CreateContentRegion();
        protected abstract UserControl CreateButtonRegion();

        #endregion

        #region Virtual Operations

        /// <summary>
        /// Calls the virtual Create from the base constructor, so subclass overrides run before the
        /// subclass's own field initialisers and constructor body.
        /// </summary>
        public DialogFactory()
        {
            dialog = new Dialog( );
            Create();
        }

        #endregion

        #region Virtual Operations

        /// <summary>
        /// Creates this dialog window, populating the two primary child elements
        /// </summary>
        public virtual void Create()
        {
            Grid contents = dialog.Contents;
            {
                contents.Children.Add( CreateContentRegion() );
            }

            WrapPanel buttons = dialog.ButtonStrip;
            {
                buttons.Children.Add( CreateButtonRegion() );
            }
        }

        #endregion

        #region Factory Operations

        /// <summary>
        /// Dialog for critical errors
        /// </summary>
        public static ErrorDialog CreateCriticalErrorDialog( IconDialogContentModel model )
        {
            ErrorDialog warningDialog = new ErrorDialog( model );
            return warningDialog;
        }

        /// <summary>
        /// Dialog for warnings
        /// </summary>
        public static WarningDialog CreateWarningDialog( IconDialogContentModel model )
        {
            WarningDialog warningDialog = new WarningDialog( model );
            return warningDialog;
        }

        /// <summary>
        /// Dialog with a numeric keyboard for the given entry point
        /// </summary>
        public static NumericKeyboardDialog CreateNumericKeyboarDialog( UIElement entryPoint )
        {
            NumericKeyboardDialog keyboardDialog = new NumericKeyboardDialog( entryPoint );
            return keyboardDialog;
        }

        #region Prebuilt dialog types

        /// <summary>
        /// Used for creating a simple dialog to be shown.
        /// </summary>
        /// <returns></returns>
        public static Dialog CreateSimpleDialog()
        {
            // Removes both regions the factory just built, leaving an empty shell for the caller
            // to fill.
            DialogFactory factory = new SimpleOKCancelDialogFactory();
            factory.Dialog.ButtonStrip.Children.Clear();
            factory.Dialog.Contents.Children.Clear();

            return factory.Dialog;
        }

        /// <summary>
        /// Used for creating a simple dialog to be shown.
        /// </summary>
        /// <returns></returns>
        public static Dialog CreatePlainDialog()
        {
            DialogFactory factory = new PlainDialogFactory();
            
            return factory.Dialog;
        }

        /// <summary>
        /// Builds an alert dialog to the specifications.
        /// </summary>
        private static Dialog BuildAlertDialog( string message )
        {
            DialogFactory factory = new OkDialogFactory();
            Dialog alert = factory.Dialog;

            Grid contents = alert.Contents;
            // The SimpleContent region is replaced with the dialog's own MessageText block.
            contents.Children.Clear();

            alert.topRightCloseButton.IsDefault = true;

            TextBlock messageBox = alert.MessageText;
            // Non-English text is shrunk to three quarters of its size, for example 32 becomes 24,
            // because translated text often runs longer.
            if( ! ActivityCenterModel.Instance.IsTableLocaleEnglish )
                messageBox.FontSize = messageBox.FontSize * 0.75;
            messageBox.Visibility = System.Windows.Visibility.Visible;
            messageBox.TextWrapping = TextWrapping.Wrap;
            messageBox.Text = message;
            contents.Children.Add( messageBox );

            return alert;
        }

        /// <summary>
        /// Shows an alert in the given parent panel
        /// </summary>
        public static Dialog Alert(Panel parent, String message)
        {
            Dialog alert = BuildAlertDialog( message );
            alert.Show(parent);

            return alert;
        }

        public static Dialog Alert(String message)
        {
            Dialog info = BuildAlertDialog( message );

            ActivityCenterController.Instance.ShowDialog( info );

            return info;
        }

        #endregion

        #endregion

        public Dialog Dialog
        {
            get { return dialog; }
            set { this.dialog = value; }
        }
    }
}
