/*
 * Builds a yes/no button pair whose labels come from the localized string library, with the yes
 * button using the YesDisagree text.
 */
using ActivityCenter.DialogDomain;
using System.Windows;
using System.Windows.Controls;
using mivaVel.Resources;

namespace ActivityCenter.DialogUI
{
    /// <summary>
    /// Interaction logic for YesNoButtons.xaml
    /// </summary>
    public partial class YesNoButtons : UserControl
    {
        public YesNoButtons()
        {
            InitializeComponent();
            YesButton.Content = StringLibrary.YesDisagree;
            NoButton.Content = StringLibrary.No;
        }
    }
}
