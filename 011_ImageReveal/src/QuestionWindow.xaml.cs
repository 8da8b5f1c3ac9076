/*
 * Loads the window's markup, then switches off the inherited touch manipulation modes listed here,
 * leaving only rotation around the centre enabled.
 */
using mivaVel.Controls;
using Microsoft.Win32;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using mivaVel.Overlay;


namespace ImageReveal
{
    public partial class QuestionWindow
    {
        

        public QuestionWindow()
        {
            InitializeComponent();

            IsRSTEnabled = false;
            IsRNTEnabled = false;
            IsTranslateEnabled = false;
            IsScaleEnabled = false;
            IsRotateAroundCenterEnabled = true;
            IsFlickEnabled = false;
        }
    }
}
