/*
 * Runs the speech host executable as its own process and drives it through the shell's WCF client,
 * judging its behaviour from the lines it writes to standard output. TTSHost reserves a free
 * loopback port and starts TTSServiceHost.exe with the net.tcp address as its argument. It waits
 * until that port accepts connections, then opens a client. Find polls the captured lines from a
 * given index, which lets tests check order, such as a "done" line after a "says" line.
 * TTSServiceHostTests shares one host across its tests, so tests pass Lines as a start index to
 * see only output produced after their own call. TTSServiceHostCloseTests starts a host of its own
 * because closing it ends the process.
 */
extern alias Shell;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using Shell::ActivityCenter.PelvaVia;
using Xunit;

namespace Tests.Speech
{
    // The speech host (021 over 006) started as the shell starts it, on a free localhost port, called through the shell's client.
    public sealed class TTSHost : IDisposable
    {
        /// <summary>
        /// The host's build folder under the solution root; tests also use it to find the host's
        /// Sounds folder.
        /// </summary>
        public static readonly string Folder = Path.Combine(FindRoot(), "021_TTSServiceHost", "bin", "Debug", "net48");
        readonly Process m_process;
        /// <summary>
        /// Filled by the process's output reader thread while test threads read it, so every access
        /// locks the list.
        /// </summary>
        readonly List<string> m_output = new List<string>();
        readonly string m_address;
        public readonly int Port;

        public TTSHost()
        {
            // Port 0 lets the OS pick a free port; the listener is stopped before the host starts
            // so the host can bind that port itself.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            m_address = "net.tcp://127.0.0.1:" + Port + "/TTSService/";
            listener.Stop();

            m_process = new Process();
            m_process.StartInfo.FileName = Path.Combine(Folder, "TTSServiceHost.exe");
            m_process.StartInfo.Arguments = m_address;
            m_process.StartInfo.WorkingDirectory = Folder;
            m_process.StartInfo.UseShellExecute = false;
            m_process.StartInfo.RedirectStandardOutput = true;
            // A null Data marks the end of the output stream and is not stored.
            m_process.OutputDataReceived += (s, e) => { if (e.Data != null) lock (m_output) m_output.Add(e.Data); };
            m_process.Start();
            // OutputDataReceived only fires once asynchronous reading has begun, and that can only
            // start after Start.
            m_process.BeginOutputReadLine();
            try
            {
                // Tries to connect every 200 ms. The exception filter swallows SocketException
                // only during the first 30 seconds; after that the outer catch kills the host and
                // rethrows, so a failed constructor leaves no process running.
                for (var start = DateTime.Now; ; Thread.Sleep(200))
                    try { new TcpClient("127.0.0.1", Port).Close(); break; }
                    catch (SocketException) when (DateTime.Now - start < TimeSpan.FromSeconds(30)) { }
            }
            catch { m_process.Kill(); throw; }
            Client = NewClient();
        }

        // The shell's client (contract PelvaVia.ITTSService) over the binding of the host's App.config.
        public TTSServiceClient Client { get; }

        /// <summary>
        /// Each call opens a separate channel, so one test can keep a client busy in a long call
        /// while another client stops the sound. The ten-minute SendTimeout keeps slow spoken calls
        /// from timing out.
        /// </summary>
        public TTSServiceClient NewClient() =>
            new TTSServiceClient(new NetTcpBinding(SecurityMode.None) { SendTimeout = TimeSpan.FromMinutes(10) },
                new EndpointAddress(m_address));

        // Index of the first output line at or after `from` that contains `text`, waiting for it a little; -1 if none.
        public int Find(string text, int from = 0, int waitMs = 3000)
        {
            // Rescans from `from` every 50 ms and gives up once waitMs has passed. With waitMs 0
            // it returns -1 after at most one short pause if nothing matches.
            for (var start = DateTime.Now; ; Thread.Sleep(50))
            {
                lock (m_output)
                    for (int i = from; i < m_output.Count; i++)
                        if (m_output[i].Contains(text)) return i;
                if (DateTime.Now - start > TimeSpan.FromMilliseconds(waitMs)) return -1;
            }
        }

        /// <summary>
        /// Read under the lock, the count is the index at which the next output line will land.
        /// </summary>
        public int Lines { get { lock (m_output) return m_output.Count; } }

        public void Dispose()
        {
            try { Client.CloseServer(); } catch (Exception) { } // the host aborts before it answers
            // Abort rather than Close, because the channel has already failed after CloseServer.
            Client.Abort();
            m_process.Kill();
            m_process.Dispose();
        }

        static string FindRoot()
        {
            // Walks up from the test binaries, one folder at a time, until it reaches the folder
            // that holds TableSuite.sln.
            var dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "TableSuite.sln"))) dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
            return dir;
        }
    }

    /// <summary>
    /// One TTSHost serves every test in this class, so each test must read only output that belongs
    /// to its own calls.
    /// </summary>
    public class TTSServiceHostTests : IClassFixture<TTSHost>
    {
        readonly TTSHost m_host;
        public TTSServiceHostTests(TTSHost host) { m_host = host; }

        [Fact]
        public void StartupPlaysTheSilentSound()
        {
            // Compares the full path, so the startup sound must come from the host's own Sounds
            // folder.
            Assert.True(m_host.Find("WMPLib: playing " + Path.Combine(TTSHost.Folder, "Sounds", "Silent.mp3")) >= 0);
        }

        [Fact]
        public void SpeakSaysTheTextSlowlyWithBlanks()
        {
            // Underscores are spoken as "[blank]", and plain Speak is logged as said "slowly".
            Assert.True(m_host.Client.Speak("Fill in the ____ now", false));
            int said = m_host.Find("System.Speech: says \"Fill in the [blank] now\" slowly");
            // Passing `said` as the start index makes the "done" line count only when it follows
            // the "says" line.
            Assert.True(said >= 0 && m_host.Find("System.Speech: done", said) > said);
        }

        [Fact]
        public void SpellSaysEachLetter()
        {
            // Spell joins the letters with spaces before saying them.
            Assert.True(m_host.Client.Spell("cat", false));
            Assert.True(m_host.Find("System.Speech: says \"c a t\"") >= 0);
        }

        [Fact]
        public void PlayFileWaitsForTheSoundToEnd()
        {
            // A unique temp copy makes the path in the output belong to this test alone, unlike
            // the shared Sounds files.
            string file = Path.Combine(Path.GetTempPath(), "tts-played-" + Guid.NewGuid() + ".mp3");
            File.Copy(Path.Combine(TTSHost.Folder, "Sounds", "Random1.mp3"), file);
            try
            {
                Assert.True(m_host.Client.PlayFile(file, false));
                int played = m_host.Find("WMPLib: playing " + file);
                Assert.True(played >= 0 && m_host.Find("WMPLib: stopped " + file, played) > played);
            }
            finally { File.Delete(file); }
        }

        [Fact]
        public void PlayFileOfAMissingFileWaitsTheDefaultDelay()
        {
            var watch = Stopwatch.StartNew();
            Assert.True(m_host.Client.PlayFile("/nonexistent/tts-missing.mp3", false));
            // The call still returns true for a missing file, but only after about five seconds;
            // the 4900 ms bound allows for timer slack. A waitMs of 0 checks once that no playback
            // line names the file.
            Assert.True(watch.ElapsedMilliseconds >= 4900);
            Assert.Equal(-1, m_host.Find("tts-missing", 0, 0));
        }

        [Fact]
        public void PlayRandomSoundPlaysOneOfTheSounds()
        {
            // Starting at the current line count keeps Random playback from an earlier test from
            // counting.
            int from = m_host.Lines;
            Assert.True(m_host.Client.PlayRandomSound(false));
            int played = m_host.Find("WMPLib: playing " + Path.Combine(TTSHost.Folder, "Sounds", "Random"), from);
            Assert.True(played >= 0 && m_host.Find("WMPLib: stopped", played) > played);
        }

        [Fact]
        public async Task StopAllSoundCutsSpeechShort()
        {
            // The sentence is long enough that saying it in full would break the 8-second bound
            // asserted below.
            string text = "This sentence would take the stand-in speaker more than ten seconds to say slowly, so stopping all sound must cut it short.";
            var watch = Stopwatch.StartNew();
            var speaker = m_host.NewClient();
            // Speaks on a second client so the fixture's client stays free to call StopAllSound
            // while this call is blocked.
            var speaking = Task.Run(() => speaker.Speak(text, false));
            // Waiting until the host logs the text makes sure the stop arrives while speech is
            // under way.
            Assert.True(m_host.Find(text) >= 0);
            Assert.True(m_host.Client.StopAllSound());
            // Speak must return within 5 s of the stop, and it must still report true.
            Assert.True(await Task.WhenAny(speaking, Task.Delay(5000)) == speaking && await speaking);
            Assert.True(watch.ElapsedMilliseconds < 8000);
            Assert.True(m_host.Find("System.Speech: cancelled") >= 0);
            speaker.Close();
        }

        [Fact]
        public void AsyncSpeechAndSoundHandTheirSpeakerAndPlayerBack()
        {
            string file = Path.Combine(TTSHost.Folder, "Sounds", "Random2.mp3");
            // With true as the second argument, each round only checks that this round's speech
            // and sound reached the output after `from`, so a round whose speech or sound never
            // ran fails.
            for (int i = 0; i < 9; i++) // one more than the eight speakers and players
            {
                int from = m_host.Lines;
                Assert.True(m_host.Client.Speak("turn " + i, true));
                Assert.True(m_host.Client.PlayFile(file, true));
                Assert.True(m_host.Find("turn " + i, from) >= 0);
                Assert.True(m_host.Find("WMPLib: stopped " + file, from) >= 0);
            }
        }

        [Fact]
        public void KeepAliveAnswers()
        {
            Assert.True(m_host.Client.KeepAlive());
        }
    }

    /// <summary>
    /// There is no fixture here, because this test ends the host it starts and must not share it.
    /// </summary>
    public class TTSServiceHostCloseTests
    {
        [Fact]
        public void CloseServerStopsTheService()
        {
            using (var host = new TTSHost())
            {
                // The host aborts before it answers: the caller sees the channel fail (the shell expects that).
                Assert.NotNull(Record.Exception(() => host.Client.CloseServer()));
                // Once closed, the host no longer accepts connections on its port.
                Assert.ThrowsAny<SocketException>(() => new TcpClient("127.0.0.1", host.Port));
            }
        }
    }
}
