/*
 * Runs DownloadHandler against an HttpListener on a free loopback port, served from a background
 * thread. Paths ending in .tableContent get a 200000-byte random pack, and anything else gets a
 * 404. Run subscribes to ProgressUpdated, starts the download with Go, blocks until a report marks
 * it finished or failed, and returns every report for inspection. xUnit creates a fresh instance,
 * and so a fresh listener and port, for each test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using mivaVel.Web;
using Xunit;

namespace Tests.Shell
{
    public class DownloadHandlerTests : IDisposable
    {
        private readonly HttpListener m_listener = new HttpListener();
        private readonly string m_prefix;
        private readonly byte[] m_pack = new byte[200000];

        public DownloadHandlerTests()
        {
            // Port 0 makes the system choose an unused port, and the probe releases it for the
            // listener's prefix.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            m_prefix = "http://127.0.0.1:" + port + "/";
            // The fixed seed produces the same bytes on every run, and random content lets the
            // byte-for-byte compare catch truncated or reordered data.
            new Random(7).NextBytes(m_pack);
            m_listener.Prefixes.Add(m_prefix);
            m_listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        private void Serve()
        {
            try
            {
                // GetContext blocks until a request arrives. Close in Dispose makes it throw, and
                // the empty catch then ends the thread.
                while (m_listener.IsListening)
                {
                    HttpListenerContext context = m_listener.GetContext();
                    if (context.Request.Url.AbsolutePath.EndsWith(".tableContent"))
                    {
                        // The length is set before writing, so the response carries a
                        // Content-Length header instead of chunked encoding.
                        context.Response.ContentLength64 = m_pack.Length;
                        context.Response.OutputStream.Write(m_pack, 0, m_pack.Length);
                    }
                    else
                    {
                        context.Response.StatusCode = 404;
                    }
                    context.Response.Close();
                }
            }
            catch (Exception)
            {
            }
        }

        public void Dispose()
        {
            m_listener.Close();
        }

        internal static List<DownloadHandler.ProgressEventArgs> Run(DownloadHandler handler)
        {
            List<DownloadHandler.ProgressEventArgs> reports = new List<DownloadHandler.ProgressEventArgs>();
            ManualResetEvent done = new ManualResetEvent(false);
            handler.ProgressUpdated += (o, e) =>
            {
                lock (reports) reports.Add(e);
                // Reports may arrive on another thread, hence the lock. Either flag ends the wait,
                // so a failure returns promptly instead of running into the 20-second limit.
                if (e.IsFinished || e.IsError) done.Set();
            };
            handler.Go();
            Assert.True(done.WaitOne(20000), "the download neither finished nor failed");
            return reports;
        }

        [Fact]
        public void DownloadReportsProgressAndLeavesTheFile()
        {
            // The last path segment "My%20Pack.tableContent" should come back as OriginalName with
            // %20 decoded to a space.
            DownloadHandler handler = new DownloadHandler { URL = m_prefix + "packs/My%20Pack.tableContent", TargetPath = Path.GetTempPath() };
            List<DownloadHandler.ProgressEventArgs> reports = Run(handler);

            DownloadHandler.ProgressEventArgs last = reports[reports.Count - 1];
            Assert.True(last.IsFinished);
            // More than one report, with the first below 100 percent, shows progress came in steps
            // rather than only as a final report.
            Assert.True(reports.Count > 1);
            Assert.True(reports[0].DownloadedPercent < 100);
            Assert.True(handler.IsCompleted);
            Assert.Equal("My Pack.tableContent", handler.OriginalName);
            Assert.EndsWith(".tableContent", handler.OutputFilename);
            Assert.Equal(m_pack, File.ReadAllBytes(handler.OutputFilename));
            File.Delete(handler.OutputFilename);
        }

        [Fact]
        public void MissingFileEndsInErrorWithoutAFile()
        {
            DownloadHandler handler = new DownloadHandler { URL = m_prefix + "nothing.png", TargetPath = Path.GetTempPath() };
            List<DownloadHandler.ProgressEventArgs> reports = Run(handler);

            Assert.True(reports[reports.Count - 1].IsError);
            Assert.False(handler.IsCompleted);
            // A 404 ends in an error report, and no file is left at OutputFilename.
            Assert.False(File.Exists(handler.OutputFilename));
        }
    }
}
