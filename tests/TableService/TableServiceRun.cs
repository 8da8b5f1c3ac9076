/*
 * Prepares an isolated copy of the TableService build and runs it under Mono, either as a one-shot
 * command or as a long-running service. The constructor does all the file and port setup and
 * starts the projector script. Start only launches a process; RunOnce waits for its exit code, and
 * StartService waits until the log says the WCF service exists. Log and Projector read the two log
 * files for assertions, and Eventually polls for conditions that become true later. Dispose kills
 * the service and projector processes it tracks and removes Root.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Threading;
using mivaVel.TableWCFServiceReference;
using Xunit;

namespace Tests.TableService
{
    // A copy of 017's build output in a temp folder, run under Mono: its endpoint address (config) on a free 127.0.0.1
    // port, the board query timeout shortened in Mono's registry (MONO_REGISTRY_PATH), named events in its own TMPDIR,
    // the projector stand-in (stubs/projector) on COM1 in the working directory, its serial line preloaded.
    public sealed class TableServiceRun : IDisposable
    {
        public readonly string Root = Path.Combine(Path.GetTempPath(), "tablesvc-" + Guid.NewGuid().ToString("N"));
        public readonly string App;
        public readonly int Port;
        private Process m_service, m_projector;

        public TableServiceRun(string camera = null, string projector = "Cosmo", bool withProjector = true)
        {
            // The test output folder decides both where the search for the repository starts and
            // which build configuration is copied.
            string tests = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar);
            string repo = tests;
            while (!File.Exists(Path.Combine(repo, "TableSuite.sln")))
                repo = Path.GetDirectoryName(repo);
            // The configuration is the name of the test output folder's parent; for example, Debug
            // when the tests run from bin/Debug/<framework>.
            string build = Path.Combine(repo, "017_TableService", "bin", new DirectoryInfo(tests).Parent.Name, "net48");
            App = Path.Combine(Root, "app");
            foreach (string file in Directory.GetFiles(build, "*", SearchOption.AllDirectories))
            {
                // The +1 skips the directory separator after the build path.
                string relative = file.Substring(build.Length + 1);
                // Keeps everything under Configs and Presets; elsewhere only .exe, .dll, .config
                // and .so files are copied, so the .so library used by LD_PRELOAD comes along.
                if (!relative.StartsWith("Configs") && !relative.StartsWith("Presets") && !new[] { ".exe", ".dll", ".config", ".so" }.Contains(Path.GetExtension(file)))
                    continue;
                Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(App, relative)));
                File.Copy(file, Path.Combine(App, relative));
            }
            // Same free-port trick as in the speech tests; the service binds the port later
            // through its rewritten config.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            string config = Path.Combine(App, "TableService.exe.config");
            // A plain text replace, so the port only changes if the config contains
            // "localhost:8732".
            File.WriteAllText(config, File.ReadAllText(config).Replace("localhost:8732", "127.0.0.1:" + Port));
            // The folder path mirrors the registry key under LocalMachine, in the layout Mono
            // reads from MONO_REGISTRY_PATH.
            string key = Path.Combine(Root, "reg", "LocalMachine", "software", "smart technologies", "smart table");
            Directory.CreateDirectory(key);
            File.WriteAllText(Path.Combine(key, "values.xml"), "<values><value name=\"BoardQueryTimeoutOverride\" type=\"int\">1</value></values>");
            // With no camera, no config.xml is written and the service falls back to its preset.
            if (camera != null)
                WriteConfig(camera, projector);
            if (withProjector)
            {
                // The log path ../projector.log is relative to App, so it ends up as
                // Root/projector.log, which Projector reads.
                m_projector = Process.Start(new ProcessStartInfo("python3", "\"" + Path.Combine(repo, "stubs", "projector", "projector.py") + "\" COM1 ../projector.log") { WorkingDirectory = App, UseShellExecute = false });
                // Waits until the script has created COM1 in App, so no service start can race it.
                Assert.True(Eventually(() => File.Exists(Path.Combine(App, "COM1"))), "projector stand-in did not start");
            }
        }

        // config.xml as 019 saves it: the camera and projector chosen, a 230i PC (HP), no UPS.
        public void WriteConfig(string camera, string projector)
        {
            // The array alternates names and values: an even index opens an item with its Name,
            // and an odd index adds the Value and closes it. For example, "UPS","No" becomes
            // <ConfigurationItem><Name>UPS</Name><Value>No</Value></ConfigurationItem>.
            File.WriteAllText(Path.Combine(App, "config.xml"), "<Configuration>" + string.Concat(new[] { "UPS", "No", "Camera", camera, "Computer", "HP dc7900", "Projector", projector }
                .Select((s, i) => i % 2 == 0 ? "<ConfigurationItem><Name>" + s + "</Name>" : "<Value>" + s + "</Value></ConfigurationItem>")) + "</Configuration>");
        }

        public Process Start(string args)
        {
            // Returns right after launch; callers decide whether to wait for exit or for the log.
            ProcessStartInfo info = new ProcessStartInfo("mono", "TableService.exe " + args) { WorkingDirectory = App, UseShellExecute = false };
            info.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(Root, "reg");
            info.EnvironmentVariables["TMPDIR"] = Root;
            info.EnvironmentVariables["LD_PRELOAD"] = Path.Combine(App, "libserialline.so");
            return Process.Start(info);
        }

        public int RunOnce(string args)
        {
            using (Process process = Start(args))
            {
                // Waits up to 30 s and kills a process that has not exited before failing, so
                // ExitCode is only read from an ended process.
                bool exited = process.WaitForExit(30000);
                if (!exited)
                    process.Kill();
                Assert.True(exited, "TableService " + args + " did not exit");
                return process.ExitCode;
            }
        }

        public Process StartService()
        {
            m_service = Start("");
            // Stops waiting early if the process has exited, so the next assert can fail with the
            // log in its message rather than hang for 60 s.
            Assert.True(Eventually(() => Log.Contains("done creating tableWCFservice") || m_service.HasExited, 60000));
            Assert.False(m_service.HasExited, "TableService ended: " + Log);
            return m_service;
        }

        /// <summary>
        /// Empty until the service has written its log.
        /// </summary>
        public string Log { get { return Read(Path.Combine(App, "TelvaLinLog.txt")); } }

        public string Projector { get { return Read(Path.Combine(Root, "projector.log")); } }

        // The framework's client (012), as the shell and the activities call the service.
        public ITableWCFService Client()
        {
            // A new client for each call, over a default BasicHttpBinding to the port chosen in
            // the constructor.
            return new TableWCFServiceClient(new BasicHttpBinding(), new EndpointAddress("http://127.0.0.1:" + Port + "/TableWCFService/"));
        }

        public static bool Eventually(Func<bool> condition, int milliseconds = 20000)
        {
            // Polls every 100 ms and checks once more after the deadline, so a condition that
            // turns true at the very end still counts.
            for (Stopwatch watch = Stopwatch.StartNew(); watch.ElapsedMilliseconds < milliseconds; Thread.Sleep(100))
                if (condition())
                    return true;
            return condition();
        }

        private static string Read(string path)
        {
            if (!File.Exists(path))
                return "";
            // Sharing ReadWrite and Delete lets the file be read while the service or the script
            // still has it open.
            using (StreamReader reader = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete)))
                return reader.ReadToEnd();
        }

        public void Dispose()
        {
            // Either process may be null, when StartService was never called or withProjector was
            // false; processes from RunOnce are already disposed there.
            foreach (Process process in new[] { m_service, m_projector })
            {
                if (process != null && !process.HasExited)
                    process.Kill();
                process?.WaitForExit(5000);
            }
            // An IOException, for instance from a file still held open, leaves the folder in place
            // rather than failing the test.
            try { Directory.Delete(Root, true); } catch (IOException) { }
        }
    }
}
