/*
 * Appends timestamped entries to a daily log file in the working directory, one method for plain
 * messages and one for an exception's stack trace. Each call opens, writes and closes the file
 * itself, so the methods share no state.
 */
using System;
using System.IO;
namespace ImageReveal
{
    class Logger
    {
        public void logMessage(string loggedMsg)
        {
            DateTime timeStamp = DateTime.Now;
            try
            {
                // The yyyyMMdd stamp gives one file per calendar day, and FileMode.Append creates
                // that file if absent or adds to its end.
                string loggedFileName = "Log" + timeStamp.ToString("yyyyMMdd") + ".log";
                FileStream logFile = new FileStream(loggedFileName, FileMode.Append);
                StreamWriter myWriter = new StreamWriter(logFile);

                myWriter.Write("***Message: " + timeStamp.ToString("yyyyMMdd") + " " + timeStamp.ToString("hh:mm:ss") + "***");
                myWriter.WriteLine();


                myWriter.Write(loggedMsg);
                myWriter.WriteLine();

                myWriter.Close();
            }
            catch (Exception e)
            {
                // Failures while opening or writing the log only go to the console and are not
                // passed on to the caller.
                Console.Write(e.StackTrace);
            }
        }

        public void logException(string loggedMsg, Exception loggedException)
        {

            DateTime timeStamp = DateTime.Now;
            try
            {
                string loggedFileName = "Log" + timeStamp.ToString("yyyyMMdd") + ".log";
                FileStream logFile = new FileStream(loggedFileName, FileMode.Append);
                StreamWriter myWriter = new StreamWriter(logFile);

                myWriter.Write("***Error: " + timeStamp.ToString("yyyyMMdd") + " " + timeStamp.ToString("hh:mm:ss") + ". " + loggedMsg + "***");
                myWriter.WriteLine();

                myWriter.Write(loggedException.StackTrace.ToString());
                myWriter.WriteLine();

                myWriter.Close();
            }
            catch (Exception e)
            {
                Console.Write(e.StackTrace);
            }

        }
    }
}
