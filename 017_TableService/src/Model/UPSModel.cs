/*
 * Watches mains power on a UPS by reading a registry value once a second on a thread-pool timer,
 * and reacts to changes through a two-state machine. Going from IDLE to ALERT records a UPS
 * problem and starts a shutdown countdown. Going back to IDLE stops the countdown, clears the
 * problem and starts a background loop that keeps re-sending the projector power-on command.
 * PowerStateChanged subscribers hear of each change in the AC reading. TurnOnMonitor resets the
 * stored status and the registry flag before starting the timer, and TurnOffMonitor stops the
 * timer and resets both again.
 */
using System;
using System.IO.Ports;
using System.Threading;
using Microsoft.Win32;

namespace Table_Service.Model
{
	public sealed class UPSModel
	{
        #region Definitions
        private const int TIMER_INTERVAL = 1000;
        /// <summary>
        /// Together with PROJECTOR_DELAY this gives 7 power-on tries spaced 10 seconds apart, about
        /// 70 seconds in all.
        /// </summary>
        private const int PROJECTOR_ATTEMPTS = 7;
        private const int PROJECTOR_DELAY = 10000;
        /// <summary>
        /// Serves as the problem key handed to ProblemModel and also as the first field of this
        /// class's log entries.
        /// </summary>
        private const string PROBLEM_CODE = "UPS";
        /// <summary>
        /// IDLE means power was last seen present and ALERT that it was last seen missing.
        /// Transitions between them, not the raw reading, trigger the actions in ProcessTimer.
        /// </summary>
        private enum State { IDLE, ALERT }
		#endregion Definitions

		#region Member Variables
		private State m_currentState;
		/// <summary>
		/// Thread of the timer which controls the refresh timing of data
		/// </summary>
		private System.Threading.Timer m_processTimer;

        /// <summary>
        /// Non-null while the background retry loop runs; TurnProjectorBackOn checks it so a second
        /// loop is not started.
        /// </summary>
        private System.Action m_ProjectorAction;
        /// <summary>
        /// Shared by the timer thread and the retry loop, so both change it under lock(this).
        /// </summary>
        private int m_ProjectorAttemptsRemaining;
		/// <summary>
		/// Singleton instance of the state model
		/// </summary>
		private static volatile UPSModel m_Instance;
		/// <summary>
		/// A readonly lock object
		/// </summary>
		private static object m_SyncRoot = new Object();
		#endregion Member Variables

		#region Events
		public event PowerStateChangedEventHandler PowerStateChanged;
		private void OnPowerStateChanged(bool bACPowerState)
		{
			if (PowerStateChanged != null)
			{
				LogModel.Instance.Entry(@"UPSModel", @"OnPowerStateChanged", @"Calling event PowerStateChanged");
				// Raised on the timer thread while ProcessTimer holds lock(this), so handlers run
				// inside that lock.
				PowerStateChanged(this, new PowerStatedChangedEventArgs(bACPowerState));
			}
            else
			{
                LogModel.Instance.Entry(@"UPSModel", @"OnPowerStateChanged", @"No events PowerStateChanged registered");
			}
		}
		public delegate void PowerStateChangedEventHandler(object sender, PowerStatedChangedEventArgs e);
		public class PowerStatedChangedEventArgs : EventArgs
		{
			private bool mbACOn;
			public PowerStatedChangedEventArgs(bool bACOn)
			{
				mbACOn = bACOn;
			}

			public bool ACOn
			{
				get
				{
					return mbACOn;
				}
			}
		}
		#endregion Events

		#region Constructor
        /// <summary>
        /// Singleton: Default constructor
        /// </summary>
        private UPSModel()
        {
            m_processTimer = null;
            m_currentState = State.IDLE;
        }
		#endregion Constructor

		#region Accessors/Mutators
		/// <summary>
		/// Singleton instance of this object
		/// </summary>
		public static UPSModel Instance
		{
			get
			{
				if (m_Instance == null)
				{
					lock (m_SyncRoot)
					{
						if (m_Instance == null)
						{
							m_Instance = new UPSModel();
						}
					}
				}
				return m_Instance;
			}
		}

		#region PowerStateProperty
		/// <summary>
		/// Starts true, so the first tick compares its reading against power present.
		/// </summary>
		private bool m_ACPower = true;
		public bool ACPower
		{
			get { return m_ACPower; }
		}
		#endregion PowerStateProperty

		#region BatteryLowProperty
		private bool m_BatteryLow = false;
		public bool BatteryLow
		{
			get { return m_BatteryLow; }
		}
		#endregion BatteryLowProperty

		#region BatteryFaultProperty
		private bool m_BatteryFault = false;
		public bool BatteryFault
		{
			get { return m_BatteryFault; }
		}
        #endregion BatteryFaultProperty
        #endregion Accessors/Mutators

        #region Methods
        #region Timer_Methods
        /// <summary>
        /// Start the timer which refreshes the process settings
        /// </summary>
        public void TurnOnMonitor()
        {
            try
            {
                // Disposing the old timer first means calling TurnOnMonitor twice leaves only one
                // timer running.
                if (m_processTimer != null)
                {
                    // Turn off the monitor, just in case it is still on
                    m_processTimer.Dispose();
                }

                // Make sure we reset the UPS settings before checking them
                ResetStatus();

                // ResetStatus has just written ACPresent back to 1, so a 0 left in the registry
                // from an earlier outage cannot raise an alert on the first tick. A due time of 0
                // runs that first check at once, then every TIMER_INTERVAL milliseconds.
                m_processTimer = new System.Threading.Timer(new TimerCallback(ProcessTimer), null, 0, TIMER_INTERVAL);

                LogModel.Instance.Entry(PROBLEM_CODE, "TurnOnMonitor", "Success");
            }
            catch (Exception E)
            {
                LogModel.Instance.Entry(PROBLEM_CODE, "TurnOnMonitor", E.Message);
            }
        }
        /// <summary>
        /// Stop the timer which refreshes the process settings
        /// </summary>
        public void TurnOffMonitor()
        {
            try
            {
                if (m_processTimer != null)
                {
                    m_processTimer.Dispose();
                    m_processTimer = null;
                }

                // Make sure we reset the UPS settings on shutdown
                ResetStatus();

                LogModel.Instance.Entry(PROBLEM_CODE, "TurnOffMonitor", "Success");
            }
            catch (Exception E)
            {
                LogModel.Instance.Entry(PROBLEM_CODE, "TurnOffMonitor", E.Message);
            }
        }
        /// <summary>
        /// ProcessTimer()
        /// </summary>
        /// <param name="state"></param>
        private void ProcessTimer(Object state)
        {
            bool oldACPower;
            // Timer callbacks run on pool threads and can overlap if a tick runs long. The lock
            // makes ticks run one at a time and keeps each state change whole.
            lock (this)
            {
                try
                {
                    // The value is read before UpdateStatus so the change check below compares the
                    // previous reading with the new one.
                    oldACPower = ACPower;
                    UpdateStatus();

                    if (m_ACPower == true)
                    {
                        // Only the ALERT to IDLE transition acts; later ticks with power present
                        // just keep the state IDLE.
                        if (m_currentState == State.ALERT)
                        {
                            TurnProjectorBackOn();
                            ShutdownModel.Instance.StopCountdown();
                            ProblemModel.Instance.RemoveProblem(PROBLEM_CODE);
                            LogModel.Instance.Entry(PROBLEM_CODE, "ProcessTimer", "Power Restored");
                        }
                        m_currentState = State.IDLE;
                    }
                    else
                    {
                        // Likewise, only the first tick without power adds the problem and starts
                        // the countdown, so repeated ticks during one outage do not restart it.
                        if (m_currentState == State.IDLE)
                        {
                            ProblemModel.Instance.AddProblem(PROBLEM_CODE);
                            ShutdownModel.Instance.StartCountdown(true);
                            LogModel.Instance.Entry(PROBLEM_CODE, "ProcessTimer", "Power Lost");
                        }
                        m_currentState = State.ALERT;
                    }
                    // Compares readings rather than states, so a reading unchanged since the last
                    // tick raises no event.
                    if (oldACPower != ACPower)
                    {
                        LogModel.Instance.Entry(PROBLEM_CODE, "ProcessTimer", "Power Status changed");
                        OnPowerStateChanged(ACPower);
                    }
                }
                catch (Exception e)
                {
                    LogModel.Instance.Entry(PROBLEM_CODE, "ProcessTimer", e.Message);
                }
            }
        }
        private void TurnProjectorBackOn()
        {
            lock (this)
            {
                // Resetting the counter while a loop is already running gives that loop a fresh 7
                // tries instead of starting a second loop.
                m_ProjectorAttemptsRemaining = PROJECTOR_ATTEMPTS;
            }
            if (m_ProjectorAction != null)
            {
                return;
            }
            m_ProjectorAction = new System.Action(_TurnProjectorBackOn);
            // BeginInvoke runs the loop on a pool thread, so the timer tick returns without
            // waiting the roughly 70 seconds.
            m_ProjectorAction.BeginInvoke(null, null);
        }

        private void _TurnProjectorBackOn()
        {
            // Each pass sends power-on, waits PROJECTOR_DELAY, then counts down; starting from 7,
            // the loop makes 7 passes unless TurnProjectorBackOn resets the counter again.
            while (m_ProjectorAttemptsRemaining > 0)
            {
                ProjectorModel.Instance.TurnOnProjector();
                Thread.Sleep(PROJECTOR_DELAY);
                lock (this)
                {
                    m_ProjectorAttemptsRemaining--;
                }
            }
            // Clearing the field lets the next power restoration start a new loop.
            m_ProjectorAction = null;
        }
        #endregion Timer_Methods
		#region Registry_Methods
        /// <summary>
        /// UpdateStatus()
        /// </summary>
        private void UpdateStatus()
        {
            try
            {
                // The three keys are tried in the order shown, and the first one holding ACPresent
                // decides: 1 means AC present, and any other integer means absent. If none of the
                // keys holds the value, m_ACPower keeps its earlier value.
                object isAc = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\APC\APC PowerChute Personal Edition\2.00.000\UPSUtilityStatus", @"ACPresent", null);
                if (isAc != null)
                {
                    // A value that is not a boxed int makes the cast throw; the catch logs it and
                    // m_ACPower stays unchanged.
                    m_ACPower = ((int)isAc == 1);
                    return;
                }

                isAc = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\APC\APC PowerChute Personal Edition\1.05.000\UPSUtilityStatus", @"ACPresent", null);
                if (isAc != null)
                {
                    m_ACPower = ((int)isAc == 1);
                    return;
                }

                isAc = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\APC\APC PowerChute Personal Edition\2.02.00\UPSUtilityStatus", @"ACPresent", null);
                if (isAc != null)
                {
                    m_ACPower = ((int)isAc == 1);
                    return;
                }
            }
            catch (Exception e)
            {
                LogModel.Instance.Entry(PROBLEM_CODE, "UpdateStatus", e.Message);
            }
        }
        /// <summary>
        /// Resets the in-memory flags to power present with no battery trouble. It then writes
        /// ACPresent = 1 only into the first of the three keys where that value already exists,
        /// because Registry.SetValue would otherwise create it.
        /// </summary>
        private void ResetStatus()
        {
            try
            {
                    // Set all values to default state
                m_ACPower = true; ;
                m_BatteryLow = false; ;
                m_BatteryFault = false; ;

                object key = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\APC\APC PowerChute Personal Edition\2.00.000\UPSUtilityStatus", @"ACPresent", null);
                if (key != null)
                {
                    Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\APC\APC PowerChute Personal Edition\2.00.000\UPSUtilityStatus" /* Key location */,  /* Key name must exist */ @"ACPresent", 1 /* Value */);
                    return;
                }

                key = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\APC\APC PowerChute Personal Edition\1.05.000\UPSUtilityStatus", @"ACPresent", null);
                if (key != null)
                {
                    Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\APC\APC PowerChute Personal Edition\1.05.000\UPSUtilityStatus" /* Key location */,  /* Key name must exist */ @"ACPresent", 1 /* Value */);
                    return;
                }

                key = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\APC\APC PowerChute Personal Edition\2.02.00\UPSUtilityStatus", @"ACPresent", null);
                if (key != null)
                {
                    Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\APC\APC PowerChute Personal Edition\2.02.00\UPSUtilityStatus" /* Key location */,  /* Key name must exist */ @"ACPresent", 1 /* Value */);
                    return;
                }
            }
            catch (Exception e)
            {
                LogModel.Instance.Entry(PROBLEM_CODE, "ResetStatus", e.Message);
            }
        }
        #endregion Registry_Methods
		#endregion Methods
	}
}
