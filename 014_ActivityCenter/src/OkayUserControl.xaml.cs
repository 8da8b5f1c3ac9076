using mivaVel.Resources;
using System.Windows.Controls;

namespace ActivityCenter
{
    /// <summary>
    /// Interaction logic for OkayUserControl.xaml
    /// </summary>
    public partial class OkayUserControl : UserControl
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public OkayUserControl()
        {
            InitializeComponent();
            // The default caption. Setting Text replaces it.
            OkayButton.Content = StringLibrary.OK;
        }

        /// <summary>
        /// Property to allow users to set the displayed text.
        /// </summary>
        public string Text 
        { 
            // The cast throws if other code puts non-string content on the button.
            get { return (string)OkayButton.Content; }
            set { OkayButton.Content = value; }
        }
    }
}
