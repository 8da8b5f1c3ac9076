/*
 * Declares the WCF service contract for remote speech, spelling, sound playback, stopping sounds,
 * liveness checks and host shutdown; speech and playback operations take a flag choosing whether
 * the call waits.
 */
using System.ServiceModel;
using System.ServiceModel.Web;

namespace TTSServiceNamespace
{
    [ServiceContract]
    public interface ITTSService
    {
        [OperationContract]
        bool Speak(string speakText, bool async);

        [OperationContract]
        bool Spell(string speakText, bool async);

        [OperationContract]
        bool PlayFile(string filename, bool async);

        [OperationContract]
        bool PlayRandomSound(bool async);

        [OperationContract]
        bool StopAllSound();

        [OperationContract]
        bool KeepAlive();

        [OperationContract]
        bool CloseServer();

    }
}
