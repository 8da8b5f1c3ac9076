using System.CodeDom.Compiler;
using System.ServiceModel;


namespace mivaVel.TableWCFServiceReference
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="TableWCFServiceReference.ITableWCFService")]
    public interface ITableWCFService
    {
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITableWCFService/SetPwrLED", ReplyAction="http://tempuri.org/ITableWCFService/SetPwrLEDResponse")]
        void SetPwrLED(bool bLedOn, int iOnTime, int iOffTime);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITableWCFService/GetVolume", ReplyAction="http://tempuri.org/ITableWCFService/GetVolumeResponse")]
        double GetVolume();

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITableWCFService/SetVolume", ReplyAction="http://tempuri.org/ITableWCFService/SetVolumeResponse")]
        void SetVolume(double dVolume);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITableWCFService/GetMute", ReplyAction="http://tempuri.org/ITableWCFService/GetMuteResponse")]
        bool GetMute();

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITableWCFService/SetMute", ReplyAction="http://tempuri.org/ITableWCFService/SetMuteResponse")]
        void SetMute(bool bMute);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITableWCFService/GetPowerStatus", ReplyAction="http://tempuri.org/ITableWCFService/GetPowerStatusResponse")]
        void GetPowerStatus(ref bool bACPower, ref bool bLowBattery, ref bool bBatteryFault);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITableWCFService/HardwareGetInfo", ReplyAction="http://tempuri.org/ITableWCFService/HardwareGetInfoResponse")]
        string HardwareGetInfo(string tag);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITableWCFService/HardwareTagExists", ReplyAction="http://tempuri.org/ITableWCFService/HardwareTagExistsResponse")]
        bool HardwareTagExists(string tag);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITableWCFService/TurnOnProjector", ReplyAction="http://tempuri.org/ITableWCFService/TurnOnProjectorResponse")]
        void TurnOnProjector();

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITableWCFService/TurnOffProjector", ReplyAction="http://tempuri.org/ITableWCFService/TurnOffProjectorResponse")]
        void TurnOffProjector();

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITableWCFService/StartShutdownCountdown", ReplyAction="http://tempuri.org/ITableWCFService/StartShutdownCountdownResponse")]
        void StartShutdownCountdown();

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITableWCFService/StopShutdownCountdown", ReplyAction="http://tempuri.org/ITableWCFService/StopShutdownCountdownResponse")]
        void StopShutdownCountdown();

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITableWCFService/GetShutdownCountdown", ReplyAction="http://tempuri.org/ITableWCFService/GetShutdownCountdownResponse")]
        int GetShutdownCountdown();

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITableWCFService/IsRestartRequired", ReplyAction="http://tempuri.org/ITableWCFService/IsRestartRequiredResponse")]
        bool IsRestartRequired();

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITableWCFService/RestartTable", ReplyAction="http://tempuri.org/ITableWCFService/RestartTableResponse")]
        void RestartTable();

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITableWCFService/ShutdownTable", ReplyAction="http://tempuri.org/ITableWCFService/ShutdownTableResponse")]
        void ShutdownTable();

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITableWCFService/IsProjectorProjecting", ReplyAction="http://tempuri.org/ITableWCFService/IsProjectorProjectingResponse")]
        bool IsProjectorProjecting();

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITableWCFService/Is442iTable", ReplyAction="http://tempuri.org/ITableWCFService/Is442iTableResponse")]
        bool Is442iTable();

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITableWCFService/Is230iTable", ReplyAction="http://tempuri.org/ITableWCFService/Is230iTableResponse")]
        bool Is230iTable();
    }
}
