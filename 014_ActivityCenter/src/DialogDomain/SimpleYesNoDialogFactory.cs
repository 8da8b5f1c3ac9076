/*
 * Builds a message dialog with a simple content area and Yes/No buttons, and reports which one was
 * pressed through YesClicked, NoClicked and CloseClicked. CreateButtonRegion attaches the
 * handlers. Yes and No dismiss the dialog first and then raise their event with the dialog as
 * sender, while the dialog's close button only raises CloseClicked. The text setters edit the
 * dialog's MessageText block in place.
 */
using System.Windows;
using System.Windows.Controls;
using ActivityCenter.DialogDomain;
using ActivityCenter.DialogUI;

namespace ActivityCenter.DialogDomain
{
    public class SimpleYesNoDialogFactory : DialogFactory
    {
#region Events
        public event RoutedEventHandler YesClicked;
        public event RoutedEventHandler NoClicked;
        /// <summary>
        /// Declared with new, so it hides any inherited member of that name. Only
        /// Dialog_CloseButtonClicked below raises it.
        /// </summary>
        public new event RoutedEventHandler CloseClicked;
#endregion

        protected override UserControl CreateContentRegion()
        {
            return new SimpleContent();
        }

        protected override UserControl CreateButtonRegion()
        {
            
            Dialog.CloseButtonClicked += new RoutedEventHandler(Dialog_CloseButtonClicked);

            var buttons = new YesNoButtons();
            buttons.YesButton.Click += new RoutedEventHandler(YesButton_Click);
            // Enter triggers Yes.
            buttons.YesButton.IsDefault = true;
            buttons.NoButton.Click += new RoutedEventHandler(NoButton_Click);
            return buttons;
        }
        void Dialog_CloseButtonClicked(object sender, RoutedEventArgs e)
        {
            if (CloseClicked != null) CloseClicked(this.dialog, new RoutedEventArgs());
        }

        void NoButton_Click(object sender, RoutedEventArgs e)
        {
            this.dialog.Dismiss();
            if (NoClicked != null) NoClicked(dialog, new RoutedEventArgs());
        }

        void YesButton_Click(object sender, RoutedEventArgs e)
        {
            this.dialog.Dismiss();
            if (YesClicked != null) YesClicked(dialog, new RoutedEventArgs());
        }
        public string Text
        {
            set
            {
                var textBlock = dialog.MessageText;

                if (! ActivityCenterModel.Instance.IsTableLocaleEnglish)
                {
                    // Multiplies the current size, so setting Text twice on a non-English table
                    // leaves 0.5625 of the starting size.
                    textBlock.FontSize = textBlock.FontSize*0.75;
                }

                textBlock.Visibility = Visibility.Visible;
                textBlock.Text = value;

                // Forced to left-to-right whatever the locale.
                textBlock.FlowDirection = System.Windows.FlowDirection.LeftToRight;
            }
        }

        public int TextSize
        {
            set
            {
                var textBlock = dialog.MessageText;
                // Only English locales take the given size. Left alignment is applied in all
                // cases.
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
