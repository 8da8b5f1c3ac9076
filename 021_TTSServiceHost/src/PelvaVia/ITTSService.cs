#pragma warning disable 1591

namespace TTSServiceHost.PelvaVia {
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="PelvaVia.ITTSService")]
    public interface ITTSService {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITTSService/Speak", ReplyAction="http://tempuri.org/ITTSService/SpeakResponse")]
        bool Speak(string speakText, bool async);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITTSService/Spell", ReplyAction="http://tempuri.org/ITTSService/SpellResponse")]
        bool Spell(string speakText, bool async);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITTSService/PlayFile", ReplyAction="http://tempuri.org/ITTSService/PlayFileResponse")]
        bool PlayFile(string filename, bool async);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITTSService/PlayRandomSound", ReplyAction="http://tempuri.org/ITTSService/PlayRandomSoundResponse")]
        bool PlayRandomSound(bool async);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITTSService/StopAllSound", ReplyAction="http://tempuri.org/ITTSService/StopAllSoundResponse")]
        bool StopAllSound();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITTSService/KeepAlive", ReplyAction="http://tempuri.org/ITTSService/KeepAliveResponse")]
        bool KeepAlive();
    }
}

#pragma warning restore 1591
