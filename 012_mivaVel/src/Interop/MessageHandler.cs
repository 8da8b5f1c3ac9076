/*
 * Forwards window messages of the root control's window to subscribers of OnMessage. The first
 * subscription runs Initialize, which hooks WndProc into the root control's HwndSource. This
 * happens at once if the root control is loaded, or else on its Loaded event, and the window
 * handle is recorded. RegisterSBSDK subscribes a handler for one registered message and attaches
 * the SDK to that handle.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using mivaVel.Table;
using mivaVel.Table.Utilities;

using SBSKit = SBSDKComWrapperLib;

namespace mivaVel.Interop
{
	public static class MessageHandler
	{
		#region Private Members
		
		private static bool m_initialized = false;
		private static bool m_loaded = false;
		private static IntPtr m_handle = IntPtr.Zero;

		#endregion

		#region Event(s)

		public delegate IntPtr WndProcHandler(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled);
		private static event WndProcHandler m_handler;

		#endregion

		#region Initialization

		private static void Initialize()
		{
			// The two flags keep the hook from being added twice, whether the Loaded wait is still
			// pending or already done.
			if (!m_loaded && !m_initialized)
			{
				if (TableManager.RootControl.IsLoaded)
					OnLoaded(null, null);
				else
					TableManager.RootControl.Loaded += OnLoaded;

				m_initialized = true;
			}
		}

		private static void OnLoaded(object sender, RoutedEventArgs e)
		{
			HwndSource hwndSource = (HwndSource)PresentationSource.FromVisual(TableManager.RootControl);
			hwndSource.AddHook(WndProc);
			m_handle = hwndSource.Handle;

			m_loaded = true;
		}

		#endregion

		#region Public API

		/// <summary>
		/// Occurs when a windows message is recieved by the RootWindow
		/// </summary>
		public static event WndProcHandler OnMessage
		{
			add
			{
				// Initialize the MessageHandler
				Initialize();

				m_handler += value;
			}
			remove
			{
				m_handler -= value;
			}
		}		

		public static void RegisterSBSDK(SBSKit.ISBSDKBaseClass2_4 sbsdk)
		{
			var message = Win32.RegisterWindowMessageA("SBSDK_NEW_MESSAGE");
			OnMessage += (IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled) =>
			{
				if (msg == message)
				{
					sbsdk.SBSDKProcessData();
					handled = true;
				}
				return IntPtr.Zero;
			};

			// Handle is only set once the root control has loaded, so the root control should be
			// loaded before this call.
			sbsdk.SBSDKAttachWithMsgWnd(Handle.ToInt32(), false, Handle.ToInt32());
		}

		/// <summary>
		/// Gets the Window's windows handle
		/// </summary>
		public static IntPtr Handle
		{
			get { return m_handle; }
		}

		#endregion

		#region Implementation

		private static IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
		{
			// All subscribers share the one handled flag by reference; their return values are
			// dropped, and zero is always returned.
			if (m_handler != null)
				m_handler(hwnd, msg, wParam, lParam, ref handled);

			return IntPtr.Zero;
		}

		#endregion
	}
}
