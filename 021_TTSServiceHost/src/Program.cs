/*
 * Opens a WCF host for TTSService, with its first endpoint's address taken from the first
 * command-line argument if one is given, then blocks the main thread so the host keeps serving.
 */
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
            if (args.Length > 0) // an address given on the command line (net.tcp://127.0.0.1:PORT/TTSService/) replaces the configured one
                host.Description.Endpoints[0].ListenUri = (host.Description.Endpoints[0].Address = new EndpointAddress(args[0])).Uri;

            // Endpoint changes must be made before this call.
            host.Open();

            // Nothing here sets the event, so this wait never returns and keeps the process alive.
            autoEvent.WaitOne();
        }
    }
}
