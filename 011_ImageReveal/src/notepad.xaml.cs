using System.Windows;
using System.Windows.Controls;

namespace ImageReveal
{
    public partial class Notepad : System.Windows.Controls.UserControl
    {
        public Notepad()
        {
            InitializeComponent();
        }

        private void EraserButton_Click(object sender, RoutedEventArgs e)
        {
            //Erase all ink
            NotePadCanvas.ClearInk();
        }

        /// <summary>
        /// Hiding keeps the ink, so reopening shows earlier writing unless erased.
        /// </summary>
        private void CloseNotepad_Click(object sender, RoutedEventArgs e)
        {
            //Change the state of this control to hide it
            this.Visibility = Visibility.Hidden;
        }
    }
}
