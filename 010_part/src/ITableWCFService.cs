[System.ServiceModel.ServiceContractAttribute(ConfigurationName="ITableWCFService")]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
public interface ITableWCFService {
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITableWCFService/SetPwrLED", ReplyAction="http://tempuri.org/ITableWCFService/SetPwrLEDResponse")]
    void SetPwrLED([System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.U1)] bool bLedOn, int iOnTime, int iOffTime);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITableWCFService/GetVolume", ReplyAction="http://tempuri.org/ITableWCFService/GetVolumeResponse")]
    double GetVolume();
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITableWCFService/SetVolume", ReplyAction="http://tempuri.org/ITableWCFService/SetVolumeResponse")]
    void SetVolume(double dVolume);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITableWCFService/GetMute", ReplyAction="http://tempuri.org/ITableWCFService/GetMuteResponse")]
    [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.U1)]
    bool GetMute();
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITableWCFService/SetMute", ReplyAction="http://tempuri.org/ITableWCFService/SetMuteResponse")]
    void SetMute([System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.U1)] bool bMute);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITableWCFService/GetPowerStatus", ReplyAction="http://tempuri.org/ITableWCFService/GetPowerStatusResponse")]
    void GetPowerStatus(ref bool bACPower, ref bool bLowBattery, ref bool bBatteryFault);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITableWCFService/HardwareGetInfo", ReplyAction="http://tempuri.org/ITableWCFService/HardwareGetInfoResponse")]
    string HardwareGetInfo(string tag);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITableWCFService/HardwareTagExists", ReplyAction="http://tempuri.org/ITableWCFService/HardwareTagExistsResponse")]
    [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.U1)]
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
    [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.U1)]
    bool IsRestartRequired();
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITableWCFService/RestartTable", ReplyAction="http://tempuri.org/ITableWCFService/RestartTableResponse")]
    void RestartTable();
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITableWCFService/IsProjectorProjecting", ReplyAction="http://tempuri.org/ITableWCFService/IsProjectorProjectingResponse")]
    [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.U1)]
    bool IsProjectorProjecting();
}
