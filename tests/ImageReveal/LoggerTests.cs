extern alias Reveal;
using System;
using System.IO;
using Reveal::ImageReveal;
using Xunit;

namespace Tests.ImageReveal
{
    /// <summary>
    /// Changes the process's current directory, so it runs alone.
    /// </summary>
    [CollectionDefinition("ImageRevealLog", DisableParallelization = true)]
    public class ImageRevealLogCollection { }

    /// <summary>
    /// 011's log file: one Log&lt;yyyyMMdd&gt;.log per day in the current directory, each entry appended.
    /// 011's content reading (config.xml, GameImages.xml, Subjects.xml, Subject&lt;id&gt;.xml) is written
    /// into MainWindow (a WPF window filling its controls), so it is followed in the code, not run here.
    /// </summary>
    [Collection("ImageRevealLog")]
    public class LoggerTests
    {
        [Fact]
        public void MessagesAndErrorsAreAppendedToTheDaysLog()
        {
            string dir = Path.Combine(Path.GetTempPath(), "reveal-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string previous = Environment.CurrentDirectory;
            try
            {
                Environment.CurrentDirectory = dir;
                Exception error;
                try { throw new InvalidOperationException("no subjects"); }
                catch (Exception e) { error = e; }

                var logger = new Logger();
                logger.logMessage("game started");
                logger.logException("Error Loading Subjects.", error);

                string[] lines = File.ReadAllLines(Path.Combine(dir, "Log" + DateTime.Now.ToString("yyyyMMdd") + ".log"));
                Assert.StartsWith("***Message: ", lines[0]);
                Assert.Equal("game started", lines[1]);
                Assert.StartsWith("***Error: ", lines[2]);
                Assert.EndsWith(". Error Loading Subjects.***", lines[2]);
                Assert.Contains("MessagesAndErrorsAreAppendedToTheDaysLog", lines[3]);
            }
            finally
            {
                Environment.CurrentDirectory = previous;
                Directory.Delete(dir, true);
            }
        }
    }
}
