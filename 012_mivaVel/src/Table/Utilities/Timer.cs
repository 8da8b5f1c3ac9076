using System;
using System.Diagnostics;
using CuttingEdge.Logging;

namespace mivaVel.Table.Utilities
{
    /// <summary>
    /// Times a block: <c>using (new Timer("label")) { ... }</c> logs the label and the elapsed
    /// milliseconds when the block ends.
    /// </summary>
    public sealed class Timer : IDisposable
    {
        private readonly string m_label;
        private readonly Stopwatch m_stopwatch;

        public Timer(string label)
        {
            m_label = label;
            m_stopwatch = Stopwatch.StartNew();
        }

        public void Dispose()
        {
            m_stopwatch.Stop();
            Logger.Log(LoggingEventType.Debug, m_label + " took " + m_stopwatch.ElapsedMilliseconds + " ms");
        }
    }
}
