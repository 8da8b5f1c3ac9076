// Stand-in for CuttingEdge.Logging's Logger and LoggingEventType: each entry (time, type, source, message, exception) goes to a text log.
using System;
using System.IO;
using System.Reflection;
using System.Text;

namespace CuttingEdge.Logging
{
    /// <summary>The severity of a log entry.</summary>
    public enum LoggingEventType
    {
        Debug,
        Information,
        Error,
        Critical
    }

    /// <summary>
    /// Writes log entries to one text file per program in the temp folder
    /// (for example %TEMP%\ActivityCenter.exe.log), appending one entry per call.
    /// </summary>
    public static class Logger
    {
        private static readonly object s_lock = new object();

        /// <summary>The file the entries of this program are appended to.</summary>
        public static string LogFile { get; } =
            Path.Combine(Path.GetTempPath(), AppDomain.CurrentDomain.FriendlyName + ".log");

        public static void Log(string message)
        {
            Write(LoggingEventType.Information, null, message, null);
        }

        public static void Log(LoggingEventType type, string message)
        {
            Write(type, null, message, null);
        }

        public static void Log(LoggingEventType type, string source, string message)
        {
            Write(type, source, message, null);
        }

        public static void Log(LoggingEventType type, string message, MethodBase source)
        {
            Write(type, Describe(source), message, null);
        }

        public static void Log(LoggingEventType type, string message, Exception exception, MethodBase source)
        {
            Write(type, Describe(source), message, exception);
        }

        private static string Describe(MethodBase method)
        {
            if (method == null)
                return null;
            return method.DeclaringType == null ? method.Name : method.DeclaringType.FullName + "." + method.Name;
        }

        private static void Write(LoggingEventType type, string source, string message, Exception exception)
        {
            var entry = new StringBuilder();
            entry.Append(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff")).Append(" [").Append(type).Append("] ");
            if (source != null)
                entry.Append(source).Append(": ");
            entry.Append(message).AppendLine();
            if (exception != null)
                entry.Append(exception).AppendLine();

            // A log that cannot be written must not stop the program that logs.
            try
            {
                lock (s_lock)
                {
                    File.AppendAllText(LogFile, entry.ToString());
                }
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
        }
    }
}
