/*
 * Polls the table service for power status every ten seconds on the dispatcher thread. The first
 * time the table is off mains with a low battery, it logs this and starts the controller's
 * shutdown. Each tick opens and disposes a new service client, and a failed call is logged and
 * that tick is skipped.
 */
using System;
using System.Reflection;
using System.Windows.Threading;
using CuttingEdge.Logging;
using mivaVel.TableWCFServiceReference;

namespace ActivityCenter
{
    /// <summary>
    /// Watches the table's UPS through the table service: once the table runs on battery and the
    /// battery is low, the shutdown starts and cannot be cancelled.
    /// </summary>
    public class UpsMonitor
    {
        private static readonly TimeSpan POLL_INTERVAL = TimeSpan.FromSeconds(10);

        private DispatcherTimer m_timer;
        private bool m_shutdownStarted;

        public UpsMonitor()
        {
            m_timer = new DispatcherTimer();
            m_timer.Interval = POLL_INTERVAL;
            m_timer.Tick += OnTick;
            m_timer.Start();
        }

        private void OnTick(object sender, EventArgs e)
        {
            // The defaults read as mains power with a good battery, and the ref call overwrites
            // them with the service's values.
            bool acPower = true, lowBattery = false, batteryFault = false;
            try
            {
                using (TableWCFServiceClient client = new TableWCFServiceClient())
                {
                    client.GetPowerStatus(ref acPower, ref lowBattery, ref batteryFault);
                }
            }
            catch (Exception exc)
            {
                Logger.Log(LoggingEventType.Error, "UPS status not available", exc, MethodBase.GetCurrentMethod());
                return;
            }

            if (!acPower && lowBattery && !m_shutdownStarted)
            {
                Logger.Log(LoggingEventType.Information, "On battery and battery low: shutting down", MethodBase.GetCurrentMethod());
                // The flag is set before StartShutdown and never cleared, so later ticks cannot
                // start a second shutdown even though the timer keeps running.
                m_shutdownStarted = true;
                ActivityCenterController.Instance.StartShutdown(true);
            }
        }
    }
}
