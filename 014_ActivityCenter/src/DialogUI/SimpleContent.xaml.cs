using System.Windows;
using System.Windows.Controls;

namespace ActivityCenter.DialogUI
{
    /// <summary>
    /// Interaction logic for SimpleContent.xaml
    /// </summary>
    public partial class SimpleContent : UserControl
    {
        /// <summary>
        /// Layout-only control; the named grid is filled by whoever hosts it.
        /// </summary>
        public SimpleContent()
        {
            InitializeComponent();
        }
    }
}
