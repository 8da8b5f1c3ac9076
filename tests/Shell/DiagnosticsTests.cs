/*
 * Saves a diagnostics State holding three messages of different ages and severities, then loads it
 * back to check which ones are kept. It also reads the saved file to check the same pruning was
 * written to disk. Each CreationTime is a round-trip ("o") timestamp set relative to now.
 */
extern alias Shell;
using System;
using System.IO;
using System.Linq;
using Shell::ActivityCenter.Diagnostics;
using mivaVel.Table.Utilities;
using Xunit;

namespace Tests.Shell
{
    public class DiagnosticsTests
    {
        private static Message Stamped(Codes code, Severity severity, TimeSpan age)
        {
            return new Message { Code = (int)code, Severity = severity, CreationTime = (DateTime.Now - age).ToString("o") };
        }

        [Fact]
        public void MessagesAreKeptTwelveHoursAndThoseGoodAgainAreDropped()
        {
            State state = new State();
            // Only the 11-hour critical error should survive: the 13-hour warning is older than
            // twelve hours, and the one-minute message has Severity Good.
            state.Errors.Add(Stamped(Codes.FanMalfunctionWarning, Severity.NonCriticalWarning, TimeSpan.FromHours(13)));
            state.Errors.Add(Stamped(Codes.CriticalOverheatError, Severity.CriticalError, TimeSpan.FromHours(11)));
            state.Errors.Add(Stamped(Codes.CalibrationWarning, Severity.Good, TimeSpan.FromMinutes(1)));
            try
            {
                state.Save();
                Assert.Equal(new[] { (int)Codes.CriticalOverheatError }, State.Load().Errors.Select(m => m.Code));
                // The pruned list was written back.
                Assert.Single(File.ReadAllLines(FileSystem.ErrorDiagnosticsState).Where(l => l.Contains("<Code>")));
            }
            finally
            {
                // The state file lives at a fixed shared path, so it is deleted even when an
                // assert fails.
                File.Delete(FileSystem.ErrorDiagnosticsState);
            }
        }
    }
}
