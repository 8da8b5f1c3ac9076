/*
 * Runs a bottom bar of three buttons (Open, Delete, Rename) for a tab. The Mode setter decides
 * which buttons are visible, and SetButtons decides which are enabled and what the Open button
 * says. The constructor fills in the localized labels and then starts in the NoSelection state
 * with every button visible. Callers then set Mode once and call SetButtons again each time the
 * selection changes.
 */
using System.Windows;
using System.Windows.Controls;
using ActivityCenter.LocalContent;
using ActivityCenter.LocalContent.Models;
using mivaVel.Controls;
using mivaVel.Resources;


namespace ActivityCenter.Controls
{
	/// <summary>
	/// Interaction logic for TabBottomButtonBar.xaml
	/// </summary>
	public partial class TabBottomButtonBar : UserControl
	{
		/// <summary>
		/// Chooses which buttons SetButtons enables: none, all of them, or only Open for protected
		/// items.
		/// </summary>
		public enum ButtonsState
		{
			NoSelection = 0,
			Normal,
			Protected
		}

		/// <summary>
		/// Chooses which buttons the Mode setter shows.
		/// </summary>
		public enum ButtonsMode
		{
			All = 0,
			OpenOnly,
			None,
		}

		public TabBottomButtonBar()
		{
			InitializeComponent();
			(m_OpenButton.Content as TextBlock).Text = StringLibrary.Open;
			(m_DeleteButton.Content as TextBlock).Text = StringLibrary.Delete;
			(m_RenameButton.Content as TextBlock).Text = StringLibrary.Rename;
		
			SetButtons(ButtonsState.NoSelection, false);
			Mode = ButtonsMode.All;
		}

		/// <summary>
		/// The property can only be set; nothing here keeps the last value. Hidden buttons keep
		/// their layout space, so the visible ones stay where they are.
		/// </summary>
		public ButtonsMode Mode
		{
			set
			{
				switch (value)
				{
					case ButtonsMode.All:
					{
							m_OpenButton.Visibility = System.Windows.Visibility.Visible;
							m_DeleteButton.Visibility = System.Windows.Visibility.Visible;
							m_RenameButton.Visibility = System.Windows.Visibility.Visible;
							break;
						}

					case ButtonsMode.OpenOnly:
					{
							m_OpenButton.Visibility = System.Windows.Visibility.Visible;
							m_DeleteButton.Visibility = System.Windows.Visibility.Hidden;
							m_RenameButton.Visibility = System.Windows.Visibility.Hidden;
							break;
						}

					case ButtonsMode.None:
					{
							m_OpenButton.Visibility = System.Windows.Visibility.Hidden;
							m_DeleteButton.Visibility = System.Windows.Visibility.Hidden;
							m_RenameButton.Visibility = System.Windows.Visibility.Hidden;
							break;
						}
				}
			}
		}

		// all setting get reset upon every selection.
		public void SetButtons(ButtonsState state, bool isCurrent)
		{
			// Open is set first from isCurrent, and the switch below may then change it.
			// NoSelection turns Open off whatever isCurrent was, while Normal and Protected leave
			// Open as set here.
			if (isCurrent)
			{
				m_OpenButton.IsEnabled = false;
				(m_OpenButton.Content as TextBlock).Text = StringLibrary.IsNowOpen;
			}
			else
			{
				m_OpenButton.IsEnabled = true;
				(m_OpenButton.Content as TextBlock).Text = StringLibrary.Open;
			}

			switch (state)
			{
				case ButtonsState.NoSelection:
				{
					m_OpenButton.IsEnabled = false;
					m_DeleteButton.IsEnabled = false;
					m_RenameButton.IsEnabled = false;

					break;
				}
				case ButtonsState.Normal:
				{
					m_DeleteButton.IsEnabled = true;
					m_RenameButton.IsEnabled = true;
					break;
				}

				// Protected turns off Delete and Rename but leaves Open, so a protected item that
				// is not current can still be opened.
				case ButtonsState.Protected:
				{
					m_DeleteButton.IsEnabled = false;
					m_RenameButton.IsEnabled = false;
					break;
				}
			}
		}
	}
}
