/*
 * Keeps one process-wide instance that, once switched on, listens for the operating system's power
 * mode changes. It turns the projector off through ProjectorModel on suspend and on again on
 * resume.
 */
using System;
using System.Windows;
using Microsoft.Win32;


namespace Table_Service.Model
{
	public sealed class PowerStateMonitorModel
	{
		private static volatile PowerStateMonitorModel m_Instance;
		private static object m_SyncRoot = new Object();

		/// <summary>
		/// Guards the event subscription so that repeated TurnOnMonitor calls do not attach the
		/// handler twice, which would run each power change twice.
		/// </summary>
		private bool m_TurnedOn;

		private PowerStateMonitorModel()
		{
			m_TurnedOn = false;
		}

        public static PowerStateMonitorModel Instance
		{
			get
			{
				if (m_Instance == null)
				{
					lock (m_SyncRoot)
					{
                        if (m_Instance == null) m_Instance = new PowerStateMonitorModel();
					}
				}
				return m_Instance;
			}
		}

		public void TurnOnMonitor()
		{
			if (m_TurnedOn)
			{
                LogModel.Instance.Entry("PowerStateMonitor", "TurnOnMonitor", "Already Turned On");
				return;
			}

			SystemEvents.PowerModeChanged += SystemEvents_PowerModeChanged;
			m_TurnedOn = true;
            LogModel.Instance.Entry("PowerStateMonitor", "TurnOnMonitor", "Success");
		}

		public void TurnOffMonitor()
		{
			if (!m_TurnedOn)
			{
                LogModel.Instance.Entry("PowerStateMonitor", "TurnOnMonitor", "Already Turned Off");
				return;
			}

			SystemEvents.PowerModeChanged -= SystemEvents_PowerModeChanged;
			m_TurnedOn = false;
            LogModel.Instance.Entry("PowerStateMonitor", "TurnOffMonitor", "Success");
		}
        
		private void SystemEvents_PowerModeChanged(object sender, PowerModeChangedEventArgs e)
		{
			// Modes other than Suspend and Resume are ignored.
			switch (e.Mode)
			{
				case PowerModes.Suspend:
					ProjectorModel.Instance.TurnOffProjector();
                    LogModel.Instance.Entry("PowerStateMonitor", "PowerModeChanged", "Power Suspended");
                    break;
				case PowerModes.Resume:
					ProjectorModel.Instance.TurnOnProjector();
                    LogModel.Instance.Entry("PowerStateMonitor", "PowerModeChanged", "Power Resumed");
                    break;
			}
		}
	}
}
