namespace ActivityCenter.PelvaVia {
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class TTSServiceClient : System.ServiceModel.ClientBase<ActivityCenter.PelvaVia.ITTSService>, ActivityCenter.PelvaVia.ITTSService {
        
        public TTSServiceClient() {
        }
        
        public TTSServiceClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public TTSServiceClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public TTSServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public TTSServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public bool Speak(string speakText, bool async) {
            return base.Channel.Speak(speakText, async);
        }
        
        public bool Spell(string speakText, bool async) {
            return base.Channel.Spell(speakText, async);
        }
        
        public bool PlayFile(string filename, bool async) {
            return base.Channel.PlayFile(filename, async);
        }
        
        public bool PlayRandomSound(bool async) {
            return base.Channel.PlayRandomSound(async);
        }
        
        public bool StopAllSound() {
            return base.Channel.StopAllSound();
        }
        
        public bool KeepAlive() {
            return base.Channel.KeepAlive();
        }
        
        public bool CloseServer() {
            return base.Channel.CloseServer();
        }
    }
}
