/*
 * Runs a once-per-second countdown that ends by starting the system shutdown program, and also
 * offers immediate shutdown or restart. StartCountdown creates the timer and sets the counter
 * under a lock on the instance, and ProcessTimer decrements it under the same lock. StopCountdown
 * disposes the timer and clears the counter, which ShutdownCountdown then reports as -1.
 */
using System;
using System.Diagnostics;
using System.Threading;

namespace Table_Service.Model
{
	public sealed class ShutdownModel
	{
		private static volatile ShutdownModel m_Instance;
		private static object m_SyncRoot = new object();
		private ShutdownModel()
		{
		}

		public static ShutdownModel Instance
		{
			get
			{
				if (m_Instance == null)
				{
					lock (m_SyncRoot)
					{
						if (m_Instance == null)
						{
							m_Instance = new ShutdownModel();
						}
					}
				}

				return m_Instance;
			}
		}

		public int ShutdownCountdown
		{
			get
			{
				lock(this)
				{
					if (! m_shutdownCountdown.HasValue)
					{
						return -1;
					}
					return m_shutdownCountdown.Value;
				}
			}
		}

		public void StartCountdown()
		{
			StartCountdown(false);
		}

		public void StartCountdown(bool force)
		{
			lock(this)
			{
				try
				{
					// A second start while a countdown is running is ignored, so it neither resets
					// the count nor changes the force flag.
					if (m_shutdownTimer != null)
					{
						return;
					}

					// The timer is created before the countdown value is set; its first tick waits
					// for this lock, so it counts from the value set here.
					m_shutdownTimer = new Timer(ProcessTimer, null, 0, TIMER_INTERVAL);

					object countdownOverride = Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\SMART Technologies\SMART Table", "ShutdownTimerOverride", null);

					// The registry override is used only when stored as an integer; a missing
					// value or any other type falls back to 30.
					if (countdownOverride != null && countdownOverride is int)
					{
						m_shutdownCountdown = (int) countdownOverride;
					}
					else
					{
						m_shutdownCountdown = COUNTDOWN_TIME;
					}

					LogModel.Instance.Entry("ShutdownModel", "Shutdown timer: " + m_shutdownCountdown, "Success");
					m_force = force;
					LogModel.Instance.Entry("ShutdownModel", "StartCountdown", "Success");
				}
				catch (Exception e)
				{
					LogModel.Instance.Entry("ShutdownModel", "StartCountdown", e.Message);
				}
			}
		}

		public void StopCountdown()
		{
			lock(this)
			{
				try
				{
					if (m_shutdownTimer == null)
					{
						return;
					}

					m_shutdownTimer.Dispose();
					m_shutdownTimer		= null;
					m_shutdownCountdown = null;
					LogModel.Instance.Entry("ShutdownModel", "StopCountdown", "Success");
				}
				catch (Exception e)
				{
					LogModel.Instance.Entry("ShutdownModel", "StopCountdown", e.Message);
				}
			}
		}

		private void Shutdown(string args)
		{
			ProcessStartInfo info	= new ProcessStartInfo();
			info.WorkingDirectory	= @"c:\windows\system32\";
			info.FileName			= @"c:\windows\system32\Shutdown.exe";
			info.Arguments			= args;

			Process.Start(info);
		}

		private void ProcessTimer(object state)
		{
			lock(this)
			{
				if (! m_shutdownCountdown.HasValue)
				{
					return;
				}
				// Runs on a thread-pool thread under the lock, so a StopCountdown cannot change
				// the value during this tick.
				m_shutdownCountdown = m_shutdownCountdown - 1;
				Console.WriteLine(m_shutdownCountdown);
				// Example with 30: ticks at 0, 1, …, 29 seconds bring the counter to 0 on the 30th
				// tick, about 29 seconds after start. An override of 0 or less shuts down on the
				// first tick.
				if (m_shutdownCountdown > 0)
				{
					return;
				}

				string args = @"-s -t 0";
				// "/f" is added only for forced countdowns; the parameterless StartCountdown is
				// not forced.
				if (m_force)
				{
					args += " /f";
				}
				Shutdown(args);
				// This runs while the lock is held, and the monitor is reentrant, so
				// StopCountdown's own lock does not block.
				StopCountdown();
			}
		}

		public void RestartTable()
		{
			// Restarts immediately with /f, independent of any running countdown.
			Shutdown(@"-r -t 0 /f");
		}

		public void ShutdownTable()
		{
			Shutdown(@"-s -t 0 /f");
		}

		private const int COUNTDOWN_TIME	= 30;
		private const int TIMER_INTERVAL	= 1000;

		private Timer m_shutdownTimer;
		private int?  m_shutdownCountdown;
		private bool  m_force;
	}
}
