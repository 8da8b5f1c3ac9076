// Stand-in for WMPLib, the Windows Media Player interop assembly: it sounds nothing, but reports what a player would
// (playing, then stopped after the file's length; MediaError for a file it cannot open) and writes each step to the output.
using System;
using System.IO;
using System.Threading;

namespace WMPLib
{
    public delegate void _WMPOCXEvents_PlayStateChangeEventHandler(int NewState);
    public delegate void _WMPOCXEvents_MediaErrorEventHandler(object pMediaObject);

    public enum WMPPlayState { wmppsUndefined, wmppsStopped, wmppsPaused, wmppsPlaying }

    public class WMPSettings
    {
        public int volume { get; set; } = 50;
    }

    public class WindowsMediaPlayerClass
    {
        static readonly int[] Mpeg1Layer3Kbps = { 0, 32, 40, 48, 56, 64, 80, 96, 112, 128, 160, 192, 224, 256, 320, 0 };
        Tuple<string> m_playing; // the URL in play, null when stopped

        public event _WMPOCXEvents_PlayStateChangeEventHandler PlayStateChange;
        public event _WMPOCXEvents_MediaErrorEventHandler MediaError;
        public string URL { get; set; } = "";
        public WMPSettings settings { get; } = new WMPSettings();

        public void play()
        {
            string url = URL;
            var play = Tuple.Create(url);
            lock (this) m_playing = play;
            ThreadPool.QueueUserWorkItem(_ =>
            {
                if (!File.Exists(url))
                {
                    lock (this) { if (m_playing != play) return; m_playing = null; }
                    Console.WriteLine("WMPLib: cannot open " + url);
                    MediaError?.Invoke(url);
                    return;
                }
                Console.WriteLine("WMPLib: playing " + url + " at volume " + settings.volume);
                PlayStateChange?.Invoke((int)WMPPlayState.wmppsPlaying);
                Thread.Sleep(Length(url));
                Finish(play);
            });
        }

        public void stop()
        {
            Finish(m_playing);
        }

        void Finish(Tuple<string> play)
        {
            lock (this) { if (play == null || m_playing != play) return; m_playing = null; }
            Console.WriteLine("WMPLib: stopped " + play.Item1);
            PlayStateChange?.Invoke((int)WMPPlayState.wmppsStopped);
        }

        // Length of a WAV (from its byte rate) or an MPEG-1 layer III file (from its first frame's bit rate).
        static TimeSpan Length(string path)
        {
            byte[] b = File.ReadAllBytes(path);
            if (b.Length > 44 && b[0] == 'R' && b[1] == 'I' && b[2] == 'F' && b[3] == 'F')
                return TimeSpan.FromSeconds((b.Length - 44) / (double)BitConverter.ToInt32(b, 28));
            for (int i = 0; i + 2 < b.Length; i++)
                if (b[i] == 0xFF && (b[i + 1] & 0xFE) == 0xFA && Mpeg1Layer3Kbps[b[i + 2] >> 4] > 0)
                    return TimeSpan.FromSeconds((b.Length - i) * 8.0 / (Mpeg1Layer3Kbps[b[i + 2] >> 4] * 1000));
            return TimeSpan.Zero;
        }
    }
}
