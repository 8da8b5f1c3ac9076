namespace mivaVel.TableWCFServiceReference {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class TableWCFServiceClient : System.ServiceModel.ClientBase<ITableWCFService>, ITableWCFService {
        
        public TableWCFServiceClient() {
        }
        
        public TableWCFServiceClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public TableWCFServiceClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public TableWCFServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public TableWCFServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public void SetPwrLED(bool bLedOn, int iOnTime, int iOffTime) {
            base.Channel.SetPwrLED(bLedOn, iOnTime, iOffTime);
        }
        
        public double GetVolume() {
            return base.Channel.GetVolume();
        }
        
        public void SetVolume(double dVolume) {
            base.Channel.SetVolume(dVolume);
        }
        
        public bool GetMute() {
            return base.Channel.GetMute();
        }
        
        public void SetMute(bool bMute) {
            base.Channel.SetMute(bMute);
        }
        
        public void GetPowerStatus(ref bool bACPower, ref bool bLowBattery, ref bool bBatteryFault) {
            base.Channel.GetPowerStatus(ref bACPower, ref bLowBattery, ref bBatteryFault);
        }
        
        public string HardwareGetInfo(string tag) {
            return base.Channel.HardwareGetInfo(tag);
        }
        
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
        
        public bool IsRestartRequired() {
            return base.Channel.IsRestartRequired();
        }
        
        public void RestartTable() {
            base.Channel.RestartTable();
        }
        
        public void ShutdownTable() {
            base.Channel.ShutdownTable();
        }
        
        public bool IsProjectorProjecting() {
            return base.Channel.IsProjectorProjecting();
        }
        
        public bool Is442iTable() {
            return base.Channel.Is442iTable();
        }
        
        public bool Is230iTable() {
            return base.Channel.Is230iTable();
        }
    }
}
