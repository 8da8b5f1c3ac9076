using System;
using System.IO;
using System.Windows.Controls;

namespace ActivityCenter.Controls
{
	internal class UIConstants
	{
		public const double BUTTON_ENABLED_OPACITY = 1.0;
		public const double BUTTON_DISABLED_OPACITY = 0.3;
	}
}

namespace ActivityCenter
{
	using System.Diagnostics;
	using System.IO;
	using System.Windows.Controls;
	using CuttingEdge.Logging;
	using mivaVel.Table;
	using mivaVel.Table.Utilities;
	using ActivityCenter.Resources;

	/// <summary>
	/// utility class used to launch and exit activities
	/// </summary>
	public class ApplicationLauncher
	{
		/// <summary>
		/// Milliseconds allowed for each wait in Kill, so a stubborn activity can block the caller
		/// for up to about four seconds.
		/// </summary>
		private const int APP_CLOSE_WAIT_TIME = 2000;
		private const int APP_LAUNCH_TOUCH_SUSPEND_TIME = 500;
		private Process m_process;

		public event EventHandler Exited;

		public ApplicationLauncher()
		{
		}

		/// <summary>
		/// Launches a new activity. This method does not allow you to launch an application
		/// if there is already an application launched.
		/// </summary>
		/// <param name="file">the filepath of the app to launch</param>
		/// <returns>true if launch was successful</returns>
		public bool Launch(string file)
		{
			try
			{
				// Only one activity at a time; a second launch is refused while the first is
				// alive.
				if (IsRunning)
				{
					return false;
				}
				string path = Path.GetFullPath(file);
				if (!File.Exists(path))
				{
					return false;
				}
				string workingDir = Path.GetDirectoryName(path);

				// The working directory is the executable's folder so the activity can find files
				// next to it by relative path.
				m_process = new Process();
				m_process.StartInfo = new ProcessStartInfo();
				m_process.StartInfo.FileName = path;
				m_process.StartInfo.WorkingDirectory = workingDir;
				m_process.Exited += new EventHandler(OnProcessExited);
				// Without this the Exited event is never raised and listeners are not told when
				// the activity ends.
				m_process.EnableRaisingEvents = true;
				m_process.Start();
				// Touch processing pauses for half a second after launch only on V4 tables.
				if (ActivityCenterModel.Instance.TableModel == TableType.Table230i)
				{
					// In v4 Programs can steal touches/cursor
					TouchService.SuspendTouchProcessing(APP_LAUNCH_TOUCH_SUSPEND_TIME);
				}
				Win32.MoveCursorOffScreen();
				return true;
			}
			catch (Exception err)
			{
				Logger.Log(LoggingEventType.Error, "Caught Exception", err, System.Reflection.MethodBase.GetCurrentMethod());
			}
			// Reached only after an exception, so a half-started process is not treated as
			// running.
			m_process = null;
			return false;
		}

		/// <summary>
		/// Kills the current running application
		/// </summary>
		/// <returns>true if successfully closed/killed</returns>
		public bool Kill()
		{
			try
			{
				if (IsRunning)
				{
					// Close the window and allow some time to let the application clean itself up
					if (m_process.CloseMainWindow())
					{
						m_process.WaitForExit(APP_CLOSE_WAIT_TIME);
					}
					// If the process is still not done with itself, just kill it
					if (!m_process.HasExited)
					{
						m_process.Kill();
						m_process.WaitForExit(APP_CLOSE_WAIT_TIME);
					}
					// Disposed and cleared here so IsRunning reports false and a new launch is
					// allowed.
					m_process.Dispose();
					m_process = null;
					return true;
				}
			}
			catch (Exception err)
			{
				Logger.Log(LoggingEventType.Error, "Caught Exception", err, System.Reflection.MethodBase.GetCurrentMethod());
			}
			// Clears the reference after any exception too, or when nothing was running, so the
			// launcher never keeps a stale process.
			m_process = null;
			return false;
		}

		/// <summary>
		/// Returns true if there is an application currently running that was launched
		/// with this instance of the launcher
		/// </summary>
		public bool IsRunning
		{
			get
			{
				// HasExited is checked live, so this turns false as soon as the activity quits,
				// even before Exited fires.
				return m_process != null && !m_process.HasExited;
			}
		}

		/// <summary>
		/// Returns the name of the process that is currently running
		/// </summary>
		public string ProcessName
		{
			get
			{
				if (!IsRunning)
				{
					return string.Empty;
				}
				return m_process.ProcessName;
			}
		}

		/// <summary>
		/// called when the current process dies
		/// </summary>
		private void OnProcessExited(object sender, EventArgs e)
		{
			if (Exited != null)
			{
				// Forwards the Process as sender; this is raised on a thread-pool thread, so UI
				// listeners must marshal back.
				Exited(sender, e);
			}
		}

		/// <summary>
		/// forces the Activity Center framework to 32 bit mode. This further sets the PATH to
		/// be the correct value for 32-bit applications. This returns us to a default state for
		/// when activities launch.
		/// This should be done BEFORE other 32-bit applications are launched (e.g. notebook, clips)
		/// </summary>
		/// <returns>true if the loader was successfully called</returns>
		public static bool Force32Bit()
		{
			// In DebugMode the loader is never called and this returns false.
			return !ActivityCenterModel.Instance.DebugMode && SetFrameworkLoader("SetWow");	//  not DebugMode... success
		}

		/// <summary>
		/// reverts the .NET framework loader back to 64-bit. This should be done before
		/// launching activities
		/// </summary>
		/// <returns>true if the loader was successfully called</returns>
		public static bool RevertTo64Bit()
		{
			return !ActivityCenterModel.Instance.DebugMode && SetFrameworkLoader("Set64");
		}

		/// <summary>
		/// Calls the framework loader utility to become 32/64-bit depending
		/// upon the parameters given to it.
		/// </summary>
		/// <param name="arguments">command line parameters</param>
		/// <returns>true if no errors were run</returns>
		private static bool SetFrameworkLoader(string arguments)
		{
			string workingDir = @"C:\WINDOWS\Microsoft.NET\Framework64\v2.0.50727\";

			string ldr64Path = Path.Combine(workingDir, "Ldr64.exe");

			try
			{
				// On machines without the 64-bit framework folder this quietly returns false.
				if (Directory.Exists(workingDir) && File.Exists(ldr64Path))
				{
					Process p = new Process();
					p.StartInfo = new ProcessStartInfo();
					p.StartInfo.UseShellExecute = true;
					p.StartInfo.CreateNoWindow = true;
					p.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
					p.StartInfo.FileName = "Ldr64.exe";
					p.StartInfo.WorkingDirectory = workingDir;
					p.StartInfo.Arguments = arguments;
					// The loader is not awaited, so true means it started, not that the switch
					// finished.
					p.Start(); 
					return true;
				}
			}
			catch (Exception err)
			{
				Logger.Log(LoggingEventType.Error, "Caught Exception", err, System.Reflection.MethodBase.GetCurrentMethod());
			}
			return false;
		}
	}
}
