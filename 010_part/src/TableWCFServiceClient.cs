[System.Diagnostics.DebuggerStepThrough]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
public class TableWCFServiceClient : System.ServiceModel.ClientBase<ITableWCFService>, ITableWCFService {
    
    public TableWCFServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
            base(binding, remoteAddress) {
    }
    
    public TableWCFServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
            base(endpointConfigurationName, remoteAddress) {
    }
    
    public TableWCFServiceClient(string endpointConfigurationName, string remoteAddress) : 
            base(endpointConfigurationName, remoteAddress) {
    }
    
    public TableWCFServiceClient(string endpointConfigurationName) : 
            base(endpointConfigurationName) {
    }
    
    public TableWCFServiceClient() {
    }
    
    public void SetPwrLED([System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.U1)] bool bLedOn, int iOnTime, int iOffTime) {
        base.Channel.SetPwrLED(bLedOn, iOnTime, iOffTime);
    }
    
    public double GetVolume() {
        return base.Channel.GetVolume();
    }
    
    public void SetVolume(double dVolume) {
        base.Channel.SetVolume(dVolume);
    }
    
    [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.U1)]
    public bool GetMute() {
        return base.Channel.GetMute();
    }
    
    public void SetMute([System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.U1)] bool bMute) {
        base.Channel.SetMute(bMute);
    }
    
    public void GetPowerStatus(ref bool bACPower, ref bool bLowBattery, ref bool bBatteryFault) {
        base.Channel.GetPowerStatus(ref bACPower, ref bLowBattery, ref bBatteryFault);
    }
    
    public string HardwareGetInfo(string tag) {
        return base.Channel.HardwareGetInfo(tag);
    }
    
    [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.U1)]
    public bool HardwareTagExists(string tag) {
        return base.Channel.HardwareTagExists(tag);
    }
    
    public void TurnOnProjector() {
        base.Channel.TurnOnProjector();
    }
    
    public void TurnOffProjector() {
        base.Channel.TurnOffProjector();
    }
    
    public void StartShutdownCountdown() {
        base.Channel.StartShutdownCountdown();
    }
    
    public void StopShutdownCountdown() {
        base.Channel.StopShutdownCountdown();
    }
    
    public int GetShutdownCountdown() {
        return base.Channel.GetShutdownCountdown();
    }
    
    [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.U1)]
    public bool IsRestartRequired() {
        return base.Channel.IsRestartRequired();
    }
    
    public void RestartTable() {
        base.Channel.RestartTable();
    }
    
    [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.U1)]
    public bool IsProjectorProjecting() {
        return base.Channel.IsProjectorProjecting();
    }
    
    public virtual event System.EventHandler Closed;
    
    protected virtual void raise_Closed(object value0, System.EventArgs value1) {
        System.EventHandler t = Closed;
        if ((t != null)) {
            t(value0, value1);
        }
    }
    
    public virtual event System.EventHandler Closing;
    
    protected virtual void raise_Closing(object value0, System.EventArgs value1) {
        System.EventHandler t = Closing;
        if ((t != null)) {
            t(value0, value1);
        }
    }
    
    public virtual event System.EventHandler Opened;
    
    protected virtual void raise_Opened(object value0, System.EventArgs value1) {
        System.EventHandler t = Opened;
        if ((t != null)) {
            t(value0, value1);
        }
    }
    
    public virtual event System.EventHandler Opening;
    
    protected virtual void raise_Opening(object value0, System.EventArgs value1) {
        System.EventHandler t = Opening;
        if ((t != null)) {
            t(value0, value1);
        }
    }
    
    public virtual event System.EventHandler Faulted;
    
    protected virtual void raise_Faulted(object value0, System.EventArgs value1) {
        System.EventHandler t = Faulted;
        if ((t != null)) {
            t(value0, value1);
        }
    }
}
