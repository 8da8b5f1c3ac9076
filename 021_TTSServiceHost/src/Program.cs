using System.ServiceModel;
using System.Threading;
using TTSServiceNamespace;

namespace TTSServiceHost
{
    class Program
    {
        static void Main(string[] args)
        {
            AutoResetEvent autoEvent = new AutoResetEvent(false);

            ServiceHost host = new ServiceHost(typeof(TTSService));

            host.Open();

            // Never signaled, so this blocks forever and keeps the process and open host alive.
            autoEvent.WaitOne();
        }
    }
}
