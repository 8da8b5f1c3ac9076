/*
 * Text box that shows the on-screen keyboard under itself while it is being edited. A touch, a
 * mouse press or gaining focus calls KeyboardOn, which also registers a preview touch handler on
 * TableManager.RootControl. KeyboardOff runs on the next touch previewed at the root, on losing
 * focus, or on becoming hidden while focused. It removes that handler, hides the keyboard and
 * raises EditFinishedHandler.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using mivaVel.Input;
using mivaVel.Table;
using mivaVel.Table.Utilities;

namespace mivaVel.Controls
{
	public class TouchTextBox : TextBox
	{
		public event EventHandler EditFinishedHandler;

		public TouchTextBox()
		{
			TouchInputManager.AddTouchContactDownHandler(this, OnTouchDown);
			IsVisibleChanged += OnIsVisibleChanged;
			Loaded += TouchTextBox_Loaded;
			Unloaded += TouchTextBox_Unloaded;
		}

		void TouchTextBox_Loaded(object sender, RoutedEventArgs args)
		{
		}

		void TouchTextBox_Unloaded(object sender, RoutedEventArgs args)
		{
			// Drops the root handler so that an unloaded box no longer reacts to touches on the
			// root.
			TouchInputManager.RemovePreviewTouchContactDownHandler(TableManager.RootControl, OnRootTouchPreview);
		}

		private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if (!(bool)e.NewValue && IsFocused)
				KeyboardOff();
		}

		protected override void OnMouseDown(System.Windows.Input.MouseButtonEventArgs e)
		{
			base.OnMouseDown(e);
			KeyboardOn();
		}

		protected override void OnGotFocus(RoutedEventArgs e)
		{
			base.OnGotFocus(e);
			KeyboardOn();
		}

		protected override void OnLostFocus(RoutedEventArgs e)
		{
			base.OnLostFocus(e);
			KeyboardOff();
		}

		private void KeyboardOn()
		{
			// Removing first keeps a single registration, since KeyboardOn can run many times
			// while the box is focused.
			TouchInputManager.RemovePreviewTouchContactDownHandler(TableManager.RootControl, OnRootTouchPreview);
			TouchInputManager.AddPreviewTouchContactDownHandler(TableManager.RootControl, OnRootTouchPreview);

			// Launch the touch screen keyboard when clicking on the textbox.
			if (OnScreenKeyboard.Instance.LaunchProcess())
				OnScreenKeyboard.Instance.AutoSize();
			OnScreenKeyboard.Instance.PositionUnderControl(this);
			OnScreenKeyboard.Instance.Show();

			// Selecting all makes the first keystroke replace the whole text.
			SelectAll();

			// Ensure that the application is in the foreground.
			IntPtr handle = System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle;
			Win32.SetForegroundWindow(handle);

			// Ensure the on-screen keyboard is in the foreground.
			OnScreenKeyboard.Instance.SetKeyboardTopmost();
		}

		private void KeyboardOff()
		{
			TouchInputManager.RemovePreviewTouchContactDownHandler(TableManager.RootControl, OnRootTouchPreview);

			OnScreenKeyboard.Instance.Hide();

			if (EditFinishedHandler != null)
				EditFinishedHandler(this, new EventArgs());
		}

		private void OnTouchDown(object sender, TouchContactEventArgs e)
		{
			// A touch on an unfocused box only focuses it; OnGotFocus then shows the keyboard.
			if (IsFocused)
				KeyboardOn();
			else
				Focus();
		}

		private void OnRootTouchPreview(object sender, Input.TouchContactEventArgs e)
		{
			KeyboardOff();
			e.Handled = true;
		}
	}
}
