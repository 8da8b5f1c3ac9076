extern alias Shell;
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Threading;
using mivaVel.Overlay;
using Xunit;
using ShellDispatcher = Shell::ActivityCenter.CommunicationDispatcher.Dispatcher;

namespace Tests.Shell
{
    /// <summary>
    /// The shell's overlay dispatcher as its window creates it, in an application domain of its own whose config is the
    /// shell's (TableActivities.exe.config) with the speech endpoint on a free 127.0.0.1 port. The install's
    /// `Table Activities` folder holds 021's build with that port, from where the dispatcher starts the speech host; the
    /// overlay server listens on its own port, 127.0.0.1:32123.
    /// </summary>
    public sealed class ShellDispatcherRun : IDisposable
    {
        public readonly string Root = Path.Combine(Path.GetTempPath(), "dispatcher-" + Guid.NewGuid().ToString("N"));
        public readonly int TtsPort;
        public readonly InShell Shell;
        private readonly AppDomain m_domain;

        public ShellDispatcherRun()
        {
            string tests = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar);
            string repo = tests;
            while (!File.Exists(Path.Combine(repo, "TableSuite.sln")))
                repo = Path.GetDirectoryName(repo);
            string configuration = new DirectoryInfo(tests).Parent.Name;
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            TtsPort = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            string host = Path.Combine(Root, "Table Activities");
            string build = Path.Combine(repo, "021_TTSServiceHost", "bin", configuration, "net48");
            foreach (string file in Directory.GetFiles(build, "*", SearchOption.AllDirectories))
            {
                string copy = Path.Combine(host, file.Substring(build.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }
            string hostConfig = Path.Combine(host, "TTSServiceHost.exe.config");
            File.WriteAllText(hostConfig, File.ReadAllText(hostConfig).Replace("127.0.0.1:8731", "127.0.0.1:" + TtsPort));
            // The random sounds last one second (silent WAV data), so an audio request answered after it was played.
            byte[] wav = new byte[44 + 8000];
            Encoding.ASCII.GetBytes("RIFF").CopyTo(wav, 0);
            BitConverter.GetBytes(8000).CopyTo(wav, 28);
            File.WriteAllBytes(Path.Combine(host, "Sounds", "Random1.mp3"), wav);
            File.WriteAllBytes(Path.Combine(host, "Sounds", "Random2.mp3"), wav);
            // Mono starts only a file marked executable.
            Process.Start(new ProcessStartInfo("chmod", "+x \"" + Path.Combine(host, "TTSServiceHost.exe") + "\"") { UseShellExecute = false }).WaitForExit();

            string shellConfig = Path.Combine(Root, "TableActivities.exe.config");
            File.WriteAllText(shellConfig, File.ReadAllText(Path.Combine(repo, "014_ActivityCenter", "bin", configuration, "net48", "TableActivities.exe.config"))
                .Replace("127.0.0.1:8731", "127.0.0.1:" + TtsPort));
            m_domain = AppDomain.CreateDomain("TableActivities", null,
                new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = shellConfig });
            Shell = (InShell)m_domain.CreateInstanceAndUnwrap(typeof(InShell).Assembly.FullName, typeof(InShell).FullName);
            Shell.Start(Root, TtsPort);
        }

        public static bool Listening(int port)
        {
            try { new TcpClient("127.0.0.1", port).Close(); return true; }
            catch (SocketException) { return false; }
        }

        public void Dispose()
        {
            try { Shell.Stop(); }
            finally
            {
                AppDomain.Unload(m_domain);
                Directory.Delete(Root, true);
            }
        }
    }

    /// <summary>
    /// Mono's WCF, having matched a client endpoint by its contract's ConfigurationName, looks that name up again among the
    /// types of each loaded assembly and fails on the shell's (its WPF types don't load here). This assembly, loaded first in
    /// the shell's domain, holds the name, so the lookup ends here.
    /// </summary>
    [System.ServiceModel.ServiceContract(ConfigurationName = "PelvaVia.ITTSService")]
    internal interface SpeechContractName
    {
    }

    /// <summary>The shell's side, in its domain: a UI thread that creates the dispatcher, and an activity's overlay client.</summary>
    public sealed class InShell : MarshalByRefObject
    {
        private static readonly string InstallKey = mivaVel.Table.Utilities.Registry.AltaRenRegistryKey + "\\Install Information";
        private object m_installPath;
        private Dispatcher m_ui;
        private readonly DispatcherFrame m_frame = new DispatcherFrame();
        private ShellDispatcher m_dispatcher;
        private OverlayClient m_client;

        public void Start(string root, int ttsPort)
        {
            // The test run's own Mono registry (tests.runsettings); the value is put back in Stop.
            m_installPath = Microsoft.Win32.Registry.GetValue(InstallKey, "Install Path", null);
            Microsoft.Win32.Registry.SetValue(InstallKey, "Install Path", root + Path.DirectorySeparatorChar);
            ManualResetEvent ready = new ManualResetEvent(false);
            Thread ui = new Thread(() => { m_ui = Dispatcher.CurrentDispatcher; ready.Set(); Dispatcher.PushFrame(m_frame); }) { IsBackground = true };
            ui.Start();
            ready.WaitOne();
            OnUi(() => m_dispatcher = new ShellDispatcher());
            for (Stopwatch watch = Stopwatch.StartNew(); !ShellDispatcherRun.Listening(ttsPort); Thread.Sleep(200))
                Assert.True(watch.ElapsedMilliseconds < 30000, "the dispatcher did not start the speech host");
            OnUi(() => m_client = new OverlayClient());
        }

        // Queued and waited for: Mono's Dispatcher.Invoke from another thread never returns.
        private void OnUi(Action action)
        {
            Exception failed = null;
            ManualResetEvent done = new ManualResetEvent(false);
            m_ui.BeginInvoke(DispatcherPriority.Send, new Action(() => { try { action(); } catch (Exception e) { failed = e; } done.Set(); }));
            Assert.True(done.WaitOne(30000));
            if (failed != null)
                throw new Exception("on the UI thread: " + failed);
        }

        /// <summary>Milliseconds from the request to its callback, run on the acknowledgement; -1 when none came in 15 s
        /// (the client itself gives up after 18 s).</summary>
        public long Request(AudioMode? audio, string instruction)
        {
            ManualResetEvent acknowledged = new ManualResetEvent(false);
            Action callback = () => acknowledged.Set();
            Stopwatch watch = Stopwatch.StartNew();
            OnUi(() =>
            {
                if (instruction != null)
                    m_client.PlayInstruction(instruction, AudioMode.Speak, instruction, callback);
                else if (audio == null)
                    m_client.PlayCompliment(callback);
                else
                    m_client.PlayAudio(audio.Value, null, callback);
            });
            return acknowledged.WaitOne(15000) ? watch.ElapsedMilliseconds : -1;
        }

        public void Shutdown()
        {
            m_dispatcher.Shutdown();
        }

        public void Stop()
        {
            if (m_dispatcher != null)
                m_dispatcher.Shutdown();
            if (m_installPath != null)
                Microsoft.Win32.Registry.SetValue(InstallKey, "Install Path", m_installPath);
            OnUi(() => m_frame.Continue = false);
        }
    }

    [Collection("Overlay port")]
    public class OverlayDispatcherTests : IClassFixture<ShellDispatcherRun>
    {
        private readonly ShellDispatcherRun m_run;

        public OverlayDispatcherTests(ShellDispatcherRun run)
        {
            m_run = run;
        }

        [Fact]
        public void ActivityRequestsAreEachAcknowledged()
        {
            // Compliment and instruction: under Mono their path ends at the window call (no WPF), which the dispatcher
            // answers with its exception note before the echo; the client still takes the echo as the acknowledgement.
            long compliment = m_run.Shell.Request(null, null);
            long instruction = m_run.Shell.Request(null, "Find the red square");
            // A random sound: the dispatcher answers once the speech host has played it (one second).
            long audio = m_run.Shell.Request(AudioMode.Random, null);
            Assert.InRange(compliment, 0, 10000);
            Assert.InRange(instruction, 0, 10000);
            Assert.InRange(audio, 900, 10000);
        }

        [Fact]
        public void OnlyThePacketsInAReadAreDispatchedAndEchoed()
        {
            string stop = "<Packet token=\"7\"><AudioStop /></Packet>", none = "<Packet token=\"8\"><Audio audioMode=\"None\" /></Packet>";
            using (TcpClient client = new TcpClient("127.0.0.1", OverlayClient.overlayServerPort))
            {
                byte[] sent = Encoding.Unicode.GetBytes("junk" + stop + "\r\n" + none);
                client.GetStream().Write(sent, 0, sent.Length);
                client.ReceiveTimeout = 2000;
                StringBuilder answer = new StringBuilder();
                byte[] buffer = new byte[4096];
                try
                {
                    for (int read; (read = client.GetStream().Read(buffer, 0, buffer.Length)) > 0;)
                        answer.Append(Encoding.Unicode.GetString(buffer, 0, read));
                }
                catch (IOException) { } // nothing more within the timeout
                Assert.Equal(stop + none, answer.ToString());
            }
        }
    }

    [Collection("Overlay port")]
    public class OverlayClientTests
    {
        [Fact]
        public void ARequestNeverAcknowledgedIsCalledBackAfterTheTimeout()
        {
            // An overlay service that takes the connection and never answers.
            TcpListener silent = new TcpListener(IPAddress.Loopback, OverlayClient.overlayServerPort);
            silent.Start();
            // A frame of its own: Mono's Dispatcher.Run shares one frame among all threads.
            Dispatcher ui = null;
            DispatcherFrame frame = new DispatcherFrame();
            ManualResetEvent ready = new ManualResetEvent(false), calledBack = new ManualResetEvent(false);
            new Thread(() => { ui = Dispatcher.CurrentDispatcher; ready.Set(); Dispatcher.PushFrame(frame); }) { IsBackground = true }.Start();
            ready.WaitOne();
            try
            {
                Stopwatch watch = Stopwatch.StartNew();
                ui.BeginInvoke(DispatcherPriority.Send, new Action(() => new OverlayClient().PlayCompliment(() => calledBack.Set())));
                Assert.True(calledBack.WaitOne(25000), "no callback");
                Assert.InRange(watch.ElapsedMilliseconds, 18000, 25000);
            }
            finally
            {
                ui.BeginInvoke(DispatcherPriority.Send, new Action(() => frame.Continue = false));
                silent.Stop();
            }
        }
    }

    [Collection("Overlay port")]
    public class OverlayDispatcherShutdownTests
    {
        [Fact]
        public void ShutdownStopsTheOverlayServerAndTheSpeechHost()
        {
            using (ShellDispatcherRun run = new ShellDispatcherRun())
            {
                Assert.True(ShellDispatcherRun.Listening(OverlayClient.overlayServerPort));
                run.Shell.Shutdown();
                Assert.False(ShellDispatcherRun.Listening(OverlayClient.overlayServerPort));
                for (Stopwatch watch = Stopwatch.StartNew(); ShellDispatcherRun.Listening(run.TtsPort); Thread.Sleep(100))
                    Assert.True(watch.ElapsedMilliseconds < 5000, "the speech host still runs");
            }
        }
    }
}
