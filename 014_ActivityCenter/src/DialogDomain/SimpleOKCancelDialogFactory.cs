/*
 * Builds a message dialog with a simple content area and OK/Cancel buttons, and turns button
 * presses into the OkayClicked, CancelledClicked and CloseClicked events. CreateButtonRegion wires
 * the button Click handlers and the dialog's own close button. The OK and Cancel handlers each
 * dismiss the dialog and then raise their event with the dialog as sender. The Text, TextSize and
 * TextAlignment setters change the dialog's MessageText block directly.
 */
using System.Windows;
using System.Windows.Controls;
using ActivityCenter.DialogDomain;
using ActivityCenter.DialogUI;

namespace ActivityCenter.DialogDomain
{
    public class SimpleOKCancelDialogFactory : DialogFactory
    {
        public event RoutedEventHandler OkayClicked;
        public event RoutedEventHandler CancelledClicked;
        public event RoutedEventHandler CloseClicked;

        protected override UserControl CreateContentRegion()
        {
            return new SimpleContent();
        }

        protected override UserControl CreateButtonRegion()
        {
            // Needs Dialog to be set when this runs. The close button only raises CloseClicked and
            // does not dismiss the dialog itself.
            Dialog.CloseButtonClicked += new RoutedEventHandler(Dialog_CloseButtonClicked);

            OKCancelButtons buttons = new OKCancelButtons();
            buttons.OkayButton.Click += new RoutedEventHandler(OkayButton_Click);
            // IsDefault lets the Enter key trigger OK.
            buttons.OkayButton.IsDefault = true;
            buttons.CancelButton.Click += new RoutedEventHandler(CancelButton_Click);
            return buttons;
        }
        void Dialog_CloseButtonClicked(object sender, RoutedEventArgs e)
        {
            if (CloseClicked != null) CloseClicked(this.dialog, new RoutedEventArgs());
        }

        void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.dialog.Dismiss();
            if (CancelledClicked != null) CancelledClicked(this.dialog, new RoutedEventArgs());
        }

        void OkayButton_Click(object sender, RoutedEventArgs e)
        {
            // Dismissed before listeners run, so a handler receives a dialog that is already
            // dismissed.
            this.dialog.Dismiss();
            if (OkayClicked != null) OkayClicked(this.dialog, new RoutedEventArgs());
        }

        public string Text
        {
            set
            {
                var textBlock = dialog.MessageText;
                if (!ActivityCenterModel.Instance.IsTableLocaleEnglish)
                {
                    // Shrinks the current size rather than setting a fixed one, so repeated sets
                    // compound: a size of 20 becomes 15, then 11.25 if Text is set again.
                    textBlock.FontSize = textBlock.FontSize * 0.75;
                }
                textBlock.Visibility = Visibility.Visible;
                textBlock.Text = value;
            }
        }
        public int TextSize
        {
            set
            {
                var textBlock = dialog.MessageText;
                // The given size applies only for an English table locale. The alignment is reset
                // to Left in every locale, which overrides an earlier TextAlignment set.
                if (ActivityCenterModel.Instance.IsTableLocaleEnglish)
                {
                    textBlock.FontSize = value;
                }
                textBlock.TextAlignment = TextAlignment.Left;

            }
        }

        public TextAlignment TextAlignment
        {
            set
            {
                var textBlock = dialog.MessageText;
                textBlock.TextAlignment = value;
            }
        }
    }
}
