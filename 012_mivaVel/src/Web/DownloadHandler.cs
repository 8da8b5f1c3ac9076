/*
 * Copies the HTTP response of URL into a new file under TargetPath on a background thread, 16 KB
 * at a time, and raises ProgressUpdated on the synchronization context that called Go. The state
 * this object keeps is shared between the caller's thread and the worker. Go resets it and starts
 * the worker. Run reports progress, then completion or an error. Cancel and Close set the volatile
 * cancel flag, wait up to CancelTimeout for the worker, and delete an unfinished file. Report
 * checks the same flag when the event is delivered, so nothing is raised once a cancel has been
 * requested.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;

namespace mivaVel.Web
{
    /// <summary>
    /// Downloads one URL into TargetPath on a worker thread and reports progress through
    /// ProgressUpdated (on the synchronization context Go was called on, e.g. the UI thread).
    /// The file is written as "download&lt;n&gt;&lt;extension of the URL's file&gt;".
    /// </summary>
    public class DownloadHandler
    {
        /// <summary>
        /// An immutable snapshot of one report; in a completion report DownloadedPercent is 100,
        /// and in an error report it is the last percentage reached.
        /// </summary>
        public class ProgressEventArgs : EventArgs
        {
            public ProgressEventArgs(double downloadedPercent, bool isFinished, bool isError, Exception error)
            {
                DownloadedPercent = downloadedPercent;
                IsFinished = isFinished;
                IsError = isError;
                Error = error;
            }

            public double DownloadedPercent { get; private set; }
            public bool IsFinished { get; private set; }
            public bool IsError { get; private set; }
            public Exception Error { get; private set; }
        }

        /// <summary>
        /// Static and raised with Interlocked, so every instance in the process gets its own number
        /// for its output file name.
        /// </summary>
        private static int s_counter;
        private Thread m_worker;
        /// <summary>
        /// Volatile because it is written by the caller's thread and read by the worker's read loop
        /// and by the posted callbacks.
        /// </summary>
        private volatile bool m_cancelled;
        private SynchronizationContext m_context;

        public event EventHandler<ProgressEventArgs> ProgressUpdated;

        public DownloadHandler()
        {
            MaxDownloadDelay = 25;
            CancelTimeout = 2;
            TargetPath = Path.GetTempPath();
        }

        public string URL { get; set; }
        public string TargetPath { get; set; }

        /// <summary>Seconds the server may stay silent (connecting or between reads) before the download fails.</summary>
        public double MaxDownloadDelay { get; set; }

        /// <summary>Seconds Cancel and Close wait for the worker to stop.</summary>
        public double CancelTimeout { get; set; }

        public string OutputFilename { get; private set; }

        /// <summary>The file name the URL names.</summary>
        public string OriginalName { get; private set; }

        public double DownloadedPercent { get; private set; }
        /// <summary>Whether the transfer has been started and is still running.</summary>
        public bool IsDownloading
        {
            get { return m_worker != null && m_worker.IsAlive && !m_cancelled; }
        }

        public bool IsCompleted { get; private set; }
        public bool IsError { get; private set; }

        public void Go()
        {
            // A null URL or one that is not absolute makes the Uri constructor throw here, before
            // any state is reset or a thread is started.
            Uri uri = new Uri(URL);
            OriginalName = Uri.UnescapeDataString(Path.GetFileName(uri.AbsolutePath));
            int n = Interlocked.Increment(ref s_counter);
            OutputFilename = Path.Combine(TargetPath, "download" + n + "_" + DateTime.Now.Ticks + Path.GetExtension(OriginalName));
            m_cancelled = false;
            IsCompleted = false;
            IsError = false;
            DownloadedPercent = 0;
            // Captured on the calling thread, because Report runs on the worker; a null context
            // means events are raised on the worker itself.
            m_context = SynchronizationContext.Current;
            m_worker = new Thread(() => Run(uri));
            // A background thread does not keep the process alive if the application exits
            // mid-download.
            m_worker.IsBackground = true;
            m_worker.Start();
        }

        /// <summary>Stops the transfer; no further progress is reported and the partial file is removed.</summary>
        public void Cancel()
        {
            m_cancelled = true;
            Wait();
            if (!IsCompleted)
            {
                TryDelete(OutputFilename);
            }
        }

        /// <summary>Ends the download if it still runs; a finished file stays for its user.</summary>
        public void Close()
        {
            if (m_worker != null && m_worker.IsAlive)
            {
                Cancel();
            }
            m_worker = null;
        }

        private void Wait()
        {
            // Copied into a local so that a Close on another thread setting m_worker to null
            // cannot change it between the checks and the Join.
            Thread worker = m_worker;
            // Skipping the join on the worker's own thread avoids a self-join, for example when a
            // handler raised without a context calls Cancel.
            if (worker != null && worker != Thread.CurrentThread && worker.IsAlive)
            {
                // Math.Max turns a negative CancelTimeout into zero, because Join throws for
                // negative spans other than infinite.
                worker.Join(TimeSpan.FromSeconds(Math.Max(CancelTimeout, 0)));
            }
        }

        private void Run(Uri uri)
        {
            try
            {
                // The cast truncates, so 25 seconds becomes 25000 ms and 2.5 becomes 2500 ms; the
                // same value limits both the connection and each read.
                int timeout = (int)(MaxDownloadDelay * 1000);
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri);
                request.Timeout = timeout;
                request.ReadWriteTimeout = timeout;
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                using (Stream input = response.GetResponseStream())
                using (FileStream output = new FileStream(OutputFilename, FileMode.Create, FileAccess.Write))
                {
                    long length = response.ContentLength;
                    long received = 0;
                    byte[] buffer = new byte[16384];
                    int read;
                    while (!m_cancelled && (read = input.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        output.Write(buffer, 0, read);
                        received += read;
                        // A length of 0 or less means the server sent no usable Content-Length (it
                        // is -1 when unknown), so no intermediate progress is reported. Example:
                        // with a length of 65536, a first read of 16384 bytes gives 25%.
                        if (length > 0)
                        {
                            DownloadedPercent = 100.0 * received / length;
                            Report(new ProgressEventArgs(DownloadedPercent, false, false, null));
                        }
                    }
                }
                // A cancelled transfer ends without a report; Cancel removes the partial file.
                if (m_cancelled)
                {
                    return;
                }
                DownloadedPercent = 100.0;
                // Set before the report is posted, so a handler reading IsCompleted already sees
                // true.
                IsCompleted = true;
                Report(new ProgressEventArgs(100.0, true, false, null));
            }
            catch (Exception e)
            {
                TryDelete(OutputFilename);
                // An exception caused by the cancel itself is not reported as an error.
                if (m_cancelled)
                {
                    return;
                }
                IsError = true;
                Report(new ProgressEventArgs(DownloadedPercent, false, true, e));
            }
        }

        private void Report(ProgressEventArgs args)
        {
            SendOrPostCallback raise = delegate
            {
                // Checked when the callback runs, not when it is posted, so reports queued before
                // a Cancel are dropped.
                if (m_cancelled) return;
                EventHandler<ProgressEventArgs> handler = ProgressUpdated;
                if (handler != null) handler(this, args);
            };
            if (m_context != null)
            {
                m_context.Post(raise, null);
            }
            else
            {
                raise(null);
            }
        }

        private static void TryDelete(string file)
        {
            try
            {
                if (file != null && File.Exists(file)) File.Delete(file);
            }
            catch (IOException)
            {
            }
        }
    }
}
