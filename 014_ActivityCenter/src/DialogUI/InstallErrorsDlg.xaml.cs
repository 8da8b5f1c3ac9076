/*
 * Shows a list of packs that failed to open under a localized heading, with an OK button. Clicking
 * OK raises ClosePressed so the host can close the dialog.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using mivaVel.Table.Utilities;
using mivaVel.Controls;
using mivaVel.Resources;

namespace ActivityCenter.DialogUI
{
	/// <summary>
	/// Interaction logic for InstallErrorsDlg.xaml
	/// </summary>
	public partial class InstallErrorsDlg : UserControl
	{
		const double kHMargin = 5;

		public InstallErrorsDlg()
		{
			InitializeComponent();
			this.Background = System.Windows.Media.Brushes.Transparent;
			OpenFailed.Content = StringLibrary.OpenFailed;
			Close.Content = StringLibrary.OK;
		}


		public event EventHandler ClosePressed;

		private void Close_Click(object sender, RoutedEventArgs e)
		{
			if (ClosePressed != null)
			{
				ClosePressed(this,new EventArgs());	
			}				
		}

		/// <summary>
		/// Keeps the heading and the list kHMargin in from each side. For example, a grid 300 wide
		/// gives both a width of 290.
		/// </summary>
		private void Grid_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			OpenFailed.Width  = e.NewSize.Width - kHMargin * 2;
			ItemList.Width = OpenFailed.Width;
		}


		public List<string> FailedPacks
		{
			set
			{
				// Each set replaces the whole list rather than adding to it.
				ItemList.Items.Clear();
				foreach (string item in value)
				{
					ItemList.Items.Add(item);
				}
			}
		}
	}
}
