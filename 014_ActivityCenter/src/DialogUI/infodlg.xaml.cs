/*
 * Info dialog control on a transparent background whose OK button only raises ClosePressed,
 * leaving its removal to the host.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using mivaVel.Resources;

namespace ActivityCenter.DialogUI
{
	public partial class InfoDlg : UserControl
	{
		public event EventHandler ClosePressed;

		/// <summary>
		/// Constructor
		/// </summary>
		public InfoDlg()
		{
			InitializeComponent();
			this.Background = System.Windows.Media.Brushes.Transparent;
			Close.Content = StringLibrary.OK;
		}

		void Close_Click(object sender, RoutedEventArgs e)
		{
			// The null check skips raising when no host has subscribed.
			if (ClosePressed != null) ClosePressed(this, new EventArgs());
		}
	}
}
