/*
 * Appends timestamped lines to one text log file, shared by the whole process through a lazily
 * created singleton. Every write call takes the shared lock, reopens the file through PreSetup,
 * writes one line and closes it again, so no file handle stays open between calls. TurnOnLog must
 * come first because it stores the path that the later calls reopen; until then the path is empty,
 * opening fails and entries are dropped. Any exception inside a write call is swallowed, so
 * logging never throws to its caller.
 */
using System;
using System.IO;

namespace Table_Service.Model
{
    public sealed class LogModel
    {
        #region Definitions
        /// <summary>
        /// Megabyte Constant
        /// </summary>
        private const int MB_IN_BYTES = (1 << 20);
        #endregion Definitions
        #region Member Variables
        /// <summary>
        /// Holds the writer opened by the latest PreSetup; each public method closes it before
        /// releasing the lock.
        /// </summary>
        private StreamWriter m_logStream = null;
        private string m_logPath = string.Empty;
        /// <summary>
        /// Singleton instance of the Log model
        /// </summary>
        private static volatile LogModel m_Instance;
        /// <summary>
        /// A readonly lock object
        /// </summary>
        private static object m_SyncRoot = new Object();
        #endregion Member Variables

        #region Constructor
        /// <summary>
        /// Singleton constructor
        /// </summary>
        private LogModel()
        {
            m_logStream = null;
            m_logPath = String.Empty;
        }
        #endregion Constructor

        #region Methods
        /// <summary>
        /// //SINGLETON
        /// instance()
        /// </summary>
        public static LogModel Instance
        {
            get
            {
                if (m_Instance == null)
                {
                    // The second null test stops two threads that both saw null from each creating
                    // an instance, and volatile keeps the first, unlocked read from seeing a stale
                    // value.
                    lock (m_SyncRoot)
                    {
                        if (m_Instance == null)
                        {
                            m_Instance = new LogModel();
                        }
                    }
                }
                return m_Instance;
            }
        }

        /// <summary>
        /// TurnOnLog()
        /// </summary>
        public void TurnOnLog(string logPath)
        {
            // This is the same lock used for singleton creation, so lines written from different
            // threads never interleave in the file.
            lock (m_SyncRoot)
            {
            try
            {
                m_logPath = logPath;

                // If PreSetup fails, the stream may still be null; the WriteLine below then throws
                // and the catch drops the session marker.
                PreSetup();

                m_logStream.WriteLine();
                m_logStream.WriteLine(@"SESSION STARTED: " + DateTime.Now);
            }
            catch (Exception)
            {
            }
            finally
            {
                if (m_logStream != null)
                {
                    // Closing the writer is what flushes the marker to disk. m_logPath stays set,
                    // so later Entry calls keep writing to the same file.
                    m_logStream.Close();
                }
            }
            }
        }
        /// <summary>
        /// PreSetup()
        /// </summary>
        private void PreSetup()
        {
            try
            {
                FileInfo log = new FileInfo(m_logPath);
                // The file is truncated only when its size exceeds MB_IN_BYTES (1 << 20 =
                // 1,048,576 bytes): a file of 1,048,577 bytes starts over empty, while one of
                // exactly 1,048,576 bytes is appended to.
                if ((log.Exists == true && log.Length > MB_IN_BYTES) || log.Exists == false)
                {
                // If the file doesn't exists, or is over 1MB:
                //      Create a new file to throw away old data.
                    m_logStream = log.CreateText();
                }
                else if (log.Exists == true && log.Length <= MB_IN_BYTES)
                {
                // If the file exists and is less than 1MB:
                //      Open the log for appending so we don't loose the old data.
                    m_logStream = File.AppendText(m_logPath);
                }
            }
            catch (Exception)
            {
            }
        }
        public void TurnOffLog()
        {
            lock (m_SyncRoot)
            {
            try
            {
                // TurnOffLog only writes an end marker and leaves m_logPath set, so Entry calls
                // made afterwards still reopen and write the file.
                PreSetup();

                if (m_logStream != null)
                {
                    m_logStream.WriteLine(@"SESSION ENDED: " + DateTime.Now);
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                if (m_logStream != null)
                {
                    m_logStream.Close();
                }
            }
            }
        }
        /// <summary>
        /// Entry()
        /// </summary>
        public void Entry(String model, String method, String message)
        {
            lock (m_SyncRoot)
            {
            try
            {
                PreSetup();

                if (m_logStream != null)
                {
                    // Each line reads "ENTRY: model, method: message" followed by the local time.
                    m_logStream.WriteLine(@"ENTRY: " + model + @", " + method + @": " + message + @" " + DateTime.Now);
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                if (m_logStream != null)
                {
                    m_logStream.Close();
                }
            }
            }
        }
        #endregion
    }
}
