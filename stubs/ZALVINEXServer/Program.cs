// Stand-in for the online content exchange server (ZALVINEX): the console start of CatalogueServer.
using System;

namespace ZALVINEXServer
{
    public static class Program
    {
        /// <summary>ZALVINEXServer.exe [port] [catalogue folder]: serves on http://127.0.0.1:port/ until Enter.</summary>
        public static int Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8085;
            string folder = args.Length > 1 ? args[1] : CatalogueServer.DefaultFolder;
            using (CatalogueServer server = new CatalogueServer(folder))
            {
                server.Start(port);
                Console.WriteLine("Serving " + folder + " on " + server.BaseAddress + " (press Enter to stop)");
                if (Console.ReadLine() == null)
                {
                    // no console (started in the background): serve until the process is ended
                    System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
                }
            }
            return 0;
        }
    }
}
