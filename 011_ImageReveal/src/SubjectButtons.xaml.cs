/*
 * Clicking a subject button stores its Tag as a number in the shared selected-subject field; a Tag
 * that cannot convert to a 16-bit integer makes Convert throw.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using mivaVel.Controls;
using mivaVel.Overlay;
using Microsoft.Win32;

namespace ImageReveal
{
	public partial class SubjectButtons : UserControl
	{
		public SubjectButtons()
		{
			this.InitializeComponent();

            

        }
        private void Subject_Click(object sender, RoutedEventArgs e)
        {
            Button selectedSubject = (Button)sender;
            GlobalVariables.selectedSubject = Convert.ToInt16(selectedSubject.Tag);
        }
    }
}
