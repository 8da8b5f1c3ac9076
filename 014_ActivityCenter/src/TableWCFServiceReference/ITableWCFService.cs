/*
 * Declares the contract a WCF client proxy uses to call a remote table service for LED, audio,
 * power, hardware, projector, shutdown and model queries. Each method maps to one SOAP operation
 * named by its Action string, and the proxy or channel built on this interface does the actual
 * call. No state is kept here, and the interface requires no call order.
 */
namespace ActivityCenter.TableWCFServiceReference {
    /// <summary>
    /// Tool-generated from the service metadata, so regenerating the reference replaces any hand
    /// edits. ConfigurationName must match the contract name on the client endpoint in
    /// configuration, or the proxy cannot find its endpoint settings.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [global::System.ServiceModel.ServiceContractAttribute(ConfigurationName="TableWCFServiceReference.ITableWCFService")]
    public interface ITableWCFService {
        /// <summary>
        /// Action and ReplyAction must match the service's strings exactly, or the call is
        /// rejected. No operation sets IsOneWay, so even void calls like this one wait for a reply,
        /// a fault or a timeout.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITableWCFService/SetPwrLED", ReplyAction="http://tempuri.org/ITableWCFService/SetPwrLEDResponse")]
        void SetPwrLED(bool bLedOn, int iOnTime, int iOffTime);
        [global::System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITableWCFService/GetVolume", ReplyAction="http://tempuri.org/ITableWCFService/GetVolumeResponse")]
        double GetVolume();
        /// <summary>
        /// The double is sent as-is; any range check on the volume happens on the service side.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITableWCFService/SetVolume", ReplyAction="http://tempuri.org/ITableWCFService/SetVolumeResponse")]
        void SetVolume(double dVolume);
        [global::System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITableWCFService/GetMute", ReplyAction="http://tempuri.org/ITableWCFService/GetMuteResponse")]
        bool GetMute();
        [global::System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITableWCFService/SetMute", ReplyAction="http://tempuri.org/ITableWCFService/SetMuteResponse")]
        void SetMute(bool bMute);
        /// <summary>
        /// WCF sends ref parameters in the request and writes the values from the reply back into
        /// the caller's three variables. The caller must pass initialised variables, and the
        /// results come only through them, not through a return value.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITableWCFService/GetPowerStatus", ReplyAction="http://tempuri.org/ITableWCFService/GetPowerStatusResponse")]
        void GetPowerStatus(ref bool bACPower, ref bool bLowBattery, ref bool bBatteryFault);
        
        /// <summary>
        /// The tag string is passed through unchanged, and the reply string is returned to the
        /// caller as received.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITableWCFService/HardwareGetInfo", ReplyAction="http://tempuri.org/ITableWCFService/HardwareGetInfoResponse")]
        string HardwareGetInfo(string tag);
        
        [global::System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITableWCFService/HardwareTagExists", ReplyAction="http://tempuri.org/ITableWCFService/HardwareTagExistsResponse")]
        bool HardwareTagExists(string tag);
        
        [global::System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITableWCFService/TurnOnProjector", ReplyAction="http://tempuri.org/ITableWCFService/TurnOnProjectorResponse")]
        void TurnOnProjector();
        
        [global::System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITableWCFService/TurnOffProjector", ReplyAction="http://tempuri.org/ITableWCFService/TurnOffProjectorResponse")]
        void TurnOffProjector();
        
        /// <summary>
        /// Start, stop and read of the countdown are three separate round trips, so the value read
        /// can change between calls.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITableWCFService/StartShutdownCountdown", ReplyAction="http://tempuri.org/ITableWCFService/StartShutdownCountdownResponse")]
        void StartShutdownCountdown();
        
        [global::System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITableWCFService/StopShutdownCountdown", ReplyAction="http://tempuri.org/ITableWCFService/StopShutdownCountdownResponse")]
        void StopShutdownCountdown();
        
        [global::System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITableWCFService/GetShutdownCountdown", ReplyAction="http://tempuri.org/ITableWCFService/GetShutdownCountdownResponse")]
        int GetShutdownCountdown();
        
        [global::System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITableWCFService/IsRestartRequired", ReplyAction="http://tempuri.org/ITableWCFService/IsRestartRequiredResponse")]
        bool IsRestartRequired();
        
        /// <summary>
        /// Like every void operation here, this returns only after the service replies or the call
        /// faults.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITableWCFService/RestartTable", ReplyAction="http://tempuri.org/ITableWCFService/RestartTableResponse")]
        void RestartTable();
        
        [global::System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITableWCFService/ShutdownTable", ReplyAction="http://tempuri.org/ITableWCFService/ShutdownTableResponse")]
        void ShutdownTable();
        
        [global::System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITableWCFService/IsProjectorProjecting", ReplyAction="http://tempuri.org/ITableWCFService/IsProjectorProjectingResponse")]
        bool IsProjectorProjecting();
        
        /// <summary>
        /// Both model checks are separate remote calls, so each check costs its own round trip.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITableWCFService/Is442iTable", ReplyAction="http://tempuri.org/ITableWCFService/Is442iTableResponse")]
        bool Is442iTable();
        
        [global::System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITableWCFService/Is230iTable", ReplyAction="http://tempuri.org/ITableWCFService/Is230iTableResponse")]
        bool Is230iTable();
    }
}
