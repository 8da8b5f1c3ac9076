/*
 * Implements the table's service contract by forwarding calls to process-wide singletons for the
 * projector, shutdown, UPS, hardware configuration and SBSDKHelper. It holds no state of its own.
 */
using mivaVel.TableWCFServiceReference;

namespace Table_Service
{
    public class TableWCFService : ITableWCFService
    {
        private TableWCFService()
        {
        }
        public void SetPwrLED(bool bLedOn, int iOnTime, int iOffTime)
        {

        }
        public double GetVolume()
        {
            return 0.0;
        }
        public void SetVolume(double dVolume)
        {

        }

        public bool GetMute()
        {
            return false;
        }
        public void SetMute(bool bMute)
        {

        }
        /// <summary>
        /// The incoming values of the ref flags are ignored; each is overwritten with the UPS
        /// model's current state.
        /// </summary>
        public void GetPowerStatus(ref bool bACPower, ref bool bLowBattery, ref bool bBatteryFault)
        {
            bACPower = Model.UPSModel.Instance.ACPower;
            bLowBattery = Model.UPSModel.Instance.BatteryLow;
            bBatteryFault = Model.UPSModel.Instance.BatteryFault;
        }

        public string HardwareGetInfo(string tag)
        {
            return Model.HardwareConfiguration.GetInfo(tag);
        }

        public bool HardwareTagExists(string tag)
        {
            return Model.HardwareConfiguration.TagExists(tag);
        }

        public void TurnOnProjector()
        {
            Model.ProjectorModel.Instance.TurnOnProjector();
        }

        public void TurnOffProjector()
        {
            Model.ProjectorModel.Instance.TurnOffProjector();
        }

        /// <summary>
        /// Starts the non-forced countdown, so the eventual shutdown runs without /f. Calling it
        /// while a countdown is running has no effect.
        /// </summary>
        public void StartShutdownCountdown()
        {
            Model.ShutdownModel.Instance.StartCountdown();
        }

        public void StopShutdownCountdown()
        {
            Model.ShutdownModel.Instance.StopCountdown();
        }

        /// <summary>
        /// Returns -1 when no countdown is running, otherwise the seconds left.
        /// </summary>
        public int GetShutdownCountdown()
        {
            return Model.ShutdownModel.Instance.ShutdownCountdown;
        }

        public bool IsRestartRequired()
        {
            return Table_Service.IsRestartRequired();
        }

        /// <summary>
        /// Restart and shutdown act immediately with /f and bypass the countdown.
        /// </summary>
        public void RestartTable()
        {
            Model.ShutdownModel.Instance.RestartTable();
        }

        public void ShutdownTable()
        {
            Model.ShutdownModel.Instance.ShutdownTable();
        }

        public bool IsProjectorProjecting()
        {
            return Model.ProjectorModel.Instance.IsProjectorProjecting();
        }

        public bool Is442iTable()
        {
            return Model.SBSDKHelper.Instance.Is442iTable;
        }

        public bool Is230iTable()
        {
            return Model.SBSDKHelper.Instance.Is230iTable;
        }
    }
}
