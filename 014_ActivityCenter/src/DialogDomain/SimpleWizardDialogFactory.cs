/*
 * Concrete wizard factory whose dialog shows a simple content area, a message text and an image,
 * with no button region of its own. Text and Source write straight into the dialog's MessageText
 * and MessageImage, which the base constructor has created before any object initializer runs.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ActivityCenter.DialogDomain;
using ActivityCenter.DialogUI;

namespace ActivityCenter.DialogDomain
{
    public class SimpleWizardDialogFactory : WizardDialogFactory
    {
        protected override UserControl CreateContentRegion()
        {
            var contents = new SimpleContent();
            return contents;
        }
        void closeButton_Click(object sender, RoutedEventArgs e)
        {
            dialog.Dismiss();
        }
        protected override UserControl CreateButtonRegion()
        {
            // Null means no button control is supplied for this wizard.
            return null;
        }

        public string Text
        {
            set
            {
                var textBlock = dialog.MessageText;
                textBlock.FontSize = 15;
                textBlock.Visibility = Visibility.Visible;
                textBlock.Text = value;
            }
        }

        public ImageSource Source
        {
            get
            {
                var image = dialog.MessageImage;
                return image.Source;
            }
            set
            {
                var image = dialog.MessageImage;
                image.Source = value;
            }
        }
    }
}
