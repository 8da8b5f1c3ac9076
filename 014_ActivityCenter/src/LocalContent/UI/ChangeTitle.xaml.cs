/*
 * Code-behind for ChangeTitle that only runs InitializeComponent to load the elements declared
 * with it.
 */
using System.Windows.Ink;
using System.Windows.Forms;
using System.Windows;
using System.Windows.Controls;
using System.Timers;
using mivaVel.Input;
using System.Windows.Markup;
using mivaVel.Controls;
using mivaVel.Resources;

namespace ActivityCenter.LocalContent.UI
{
    /// <summary>
    /// Interaction logic for ChangeTitle.xaml
    /// </summary>
    
    public partial class ChangeTitle
    {
        public ChangeTitle()
        {
            InitializeComponent();
        }
    }
}
