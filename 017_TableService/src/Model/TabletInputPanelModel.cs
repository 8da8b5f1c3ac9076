/*
 * Hides an on-screen input panel window while a chosen process is running and brings it back after
 * that process ends. TurnOnMonitor starts a timer that looks up processes by the given name every
 * 200 ms. SetVisibility either makes the panel window fully transparent and hides it, or, once the
 * process is gone, ends every TabTip process, which the log text calls resetting opacity. The
 * static m_bHidden flag links the two branches so processes are ended only after a hide.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using Microsoft.Win32;

namespace Table_Service.Model
{
	public sealed class TabletInputPanelModel
	{
		private static volatile TabletInputPanelModel m_Instance;
		private static object m_SyncRoot = new Object();
        
		[DllImport("user32.dll", EntryPoint = "FindWindow")]
		static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

		[DllImport("user32.dll", EntryPoint = "ShowWindow")]
		static extern int ShowWindow(IntPtr hwnd, int nCmdShow);

		[DllImport( "user32.dll", EntryPoint = "SetLayeredWindowAttributes" )]
		static extern int SetLayeredWindowAttributes( IntPtr hwnd, uint crKey, byte bAlpha, uint dwFlags );

		[DllImport("user32.dll", EntryPoint = "GetLayeredWindowAttributes", SetLastError = true)]
		static extern bool GetLayeredWindowAttributes( IntPtr hwnd,
													   out uint crKey,
													   out byte bAlpha,
													   out uint dwFlags );

		[DllImport( "user32.dll", ExactSpelling = true, SetLastError = true )]
		static extern bool UpdateLayeredWindow( IntPtr hwnd, 
												IntPtr hdcDst,
												IntPtr pptDst, 
												IntPtr psize,
												IntPtr hdcSrc, 
												IntPtr pptSrc, 
												uint crKey,
												[In] ref BLENDFUNCTION pblend, 
												uint dwFlags );

		private const int SW_HIDE			= 0;
		private const int SW_SHOW			= 5;

		private const int LWA_COLOR_KEY		= 0x01;
		private const int LWA_ALPHA			= 0x02;

		private const int ULW_ALPHA			= 0x02;
		private const int AC_SRC_ALPHA		= 0x01;
		/// <summary>
		/// Static and shared by all ticks. It is set when the panel is hidden and cleared after the
		/// kill, so processes are ended once per hide rather than every 200 ms.
		/// </summary>
		private static   bool m_bHidden		= false;

		private Timer         m_processTimer;
		private string        m_processName;

		private TabletInputPanelModel()
		{
			m_processTimer = null;
            m_processName  = string.Empty;
		}

		public static TabletInputPanelModel Instance
		{
			get
			{
				if (m_Instance == null)
				{
					lock (m_SyncRoot)
					{
                       if(m_Instance == null) m_Instance = new TabletInputPanelModel();
					}
				}
				return m_Instance;
			}
		}

        public void TurnOnMonitor(string processName)
		{
            try
            {
                m_processName   = processName;
                // The first tick comes after 200 ms, then one every 200 ms on a thread-pool
                // thread. GetProcessesByName expects the process name without its extension.
                m_processTimer  = new Timer(new TimerCallback(ProcessTimer), null, 200, 200);

                LogModel.Instance.Entry("TabletInputPanel", "TurnOnMonitor", "Success");
            }
			catch (Exception e)
			{
                LogModel.Instance.Entry("TabletInputPanel", "TurnOnMonitor", e.Message);
			}
		}

        private void ProcessTimer(object state)
        {
            try
            {
                Process[] processes = Process.GetProcessesByName(m_processName);

				// Any running instance of the watched process hides the panel; none shows it.
				if (processes.Length > 0)
				{
					SetVisibility(false);
				}
				else
				{
					SetVisibility(true);
				}
            }
            catch (Exception e)
            {
                LogModel.Instance.Entry("TabletInputPanel", "ProcessTimer", e.Message);
            }
        }

		public void TurnOffMonitor()
		{
			try
			{
				if (m_processTimer != null)
				{					
					m_processTimer.Dispose();
					LogModel.Instance.Entry("TabletInputPanel", "TurnOffMonitor", "Success");
				}
			}
			catch (Exception e)
			{
				LogModel.Instance.Entry("TabletInputPanel", "TurnOffMonitor", e.Message);
			}
		}

		private static void SetVisibility(bool show)
		{
			IntPtr hwnd = FindWindow("IPTip_AutoHide_Window", null);
			// If the panel window is not found, nothing changes, m_bHidden included.
			if (hwnd != IntPtr.Zero)
			{
				if (show)
				{
					if (m_bHidden)
					{
						LogModel.Instance.Entry("TabletInputPanel", "Showing/Hiding", "Killing tabtip processes to reset opacity");
						Process[] processes = Process.GetProcessesByName("TabTip");
						LogModel.Instance.Entry("TabletInputPanel", "Showing/Hiding", "number of processes: " + processes.Length);
						foreach (Process p in processes)
						{
							// If Kill throws, the exception reaches ProcessTimer's catch before
							// m_bHidden is cleared, so the next tick tries again.
							p.Kill();
						}
                        m_bHidden = false;
					}
				}
				else
				{
					// Alpha 0 with LWA_ALPHA makes the window fully transparent before it is
					// hidden.
					SetLayeredWindowAttributes(hwnd, 0, 0, LWA_ALPHA);
					m_bHidden = true;
					ShowWindow(hwnd, SW_HIDE);
				}
			}
		}

		/// <summary>
		/// Four bytes laid out in the order of the native blend structure, which
		/// UpdateLayeredWindow receives by reference.
		/// </summary>
		public struct BLENDFUNCTION
		{
			public byte BlendOp;
			public byte BlendFlags;
			public byte SourceConstantAlpha;
			public byte AlphaFormat;

			public BLENDFUNCTION( byte op, byte flags, byte alpha, byte format )
			{
				BlendOp = op;
				BlendFlags = flags;
				SourceConstantAlpha = alpha;
				AlphaFormat = format;
			}
		}
	}
}
