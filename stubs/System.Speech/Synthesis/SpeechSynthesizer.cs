// Stand-in for System.Speech (Windows speech synthesis, absent under Mono): it writes what it would say to the output and
// takes the time of saying it, which SpeakAsyncCancelAll cuts short.
using System;
using System.ComponentModel;
using System.Text;
using System.Threading;

namespace System.Speech.Synthesis
{
    public enum SayAs { SpellOut }
    public enum PromptRate { NotSet, Slow }

    public class PromptStyle
    {
        public PromptStyle(PromptRate rate) { Rate = rate; }
        public PromptRate Rate { get; }
    }

    public class PromptBuilder
    {
        internal readonly StringBuilder Text = new StringBuilder();
        internal PromptRate Rate;

        public void AppendText(string textToSpeak) { Text.Append(textToSpeak); }

        /// <summary>
        /// sayAs is ignored: any text given here is spelled out.
        /// </summary>
        public void AppendTextWithHint(string textToSpeak, SayAs sayAs)
        {
            Text.Append(string.Join(" ", textToSpeak.ToCharArray())); // SayAs.SpellOut: letter by letter
        }

        /// <summary>
        /// Only the rate is kept, and EndStyle leaves it set, so the whole prompt is slowed;
        /// System.Speech slows only the text inside the style.
        /// </summary>
        public void StartStyle(PromptStyle style) { Rate = style.Rate; }
        public void EndStyle() { }
    }

    public class SpeakCompletedEventArgs : AsyncCompletedEventArgs
    {
        internal SpeakCompletedEventArgs(bool cancelled) : base(null, cancelled, null) { }
    }

    public class SpeechSynthesizer
    {
        const int kMsPerChar = 50;
        readonly ManualResetEvent m_cancel = new ManualResetEvent(false);

        public event EventHandler<SpeakCompletedEventArgs> SpeakCompleted;

        public void Speak(PromptBuilder prompt)
        {
            if (Say(prompt))
                throw new OperationCanceledException();
        }

        public void SpeakAsync(PromptBuilder prompt)
        {
            ThreadPool.QueueUserWorkItem(_ => SpeakCompleted?.Invoke(this, new SpeakCompletedEventArgs(Say(prompt))));
        }

        public void SpeakAsyncCancelAll()
        {
            m_cancel.Set();
        }

        // Says the prompt; true if it was cancelled.
        bool Say(PromptBuilder prompt)
        {
            m_cancel.Reset();
            string text = prompt.Text.ToString();
            Console.WriteLine("System.Speech: says \"" + text + "\"" + (prompt.Rate == PromptRate.Slow ? " slowly" : ""));
            int ms = text.Length * kMsPerChar * (prompt.Rate == PromptRate.Slow ? 2 : 1);
            bool cancelled = m_cancel.WaitOne(ms);
            Console.WriteLine("System.Speech: " + (cancelled ? "cancelled" : "done"));
            return cancelled;
        }
    }
}
