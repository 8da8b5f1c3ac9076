/*
 * Exposes text-to-speech and sound playback through one shared WCF service instance that accepts
 * concurrent calls, all forwarding to one static handler. The handler keeps fixed pools of speech
 * synthesizers and MP3 players as stacks. Each request pops a free item under a lock and is
 * silently dropped if none is free; the item is pushed back when speech or playback ends.
 * Synchronous requests block the caller until then, while asynchronous ones return at once and
 * rely on completion handlers to refill the pools.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Threading;
using System.IO;
using System.Speech.Synthesis;
using WMPLib;

namespace TTSServiceNamespace
{
    /// <summary>
    /// One instance serves every client and calls run in parallel, so the pools below are guarded
    /// by locks on their stacks.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class TTSService : ITTSService
    {
        /// <summary>
        /// Static, so every call shares one set of pools, built once when the type is first used.
        /// </summary>
        static TextToSpeechHandler m_ttsh = new TextToSpeechHandler();

        public bool Speak(string speakText, bool async)
        {
            // Returns true even when no synthesizer was free and nothing was spoken.
            m_ttsh.Speak(speakText, async);
            return true;
        }

        public bool Spell(string speakText, bool async)
        {
            m_ttsh.Spell(speakText, async);
            return true;
        }

        public bool PlayFile(string filename, bool async)
        {
            m_ttsh.PlayFile(filename, async);
            return true;
        }

        public bool PlayRandomSound(bool async)
        {
            m_ttsh.PlayRandomSound(async);
            return true;
        }

        public bool StopAllSound()
        {
            m_ttsh.StopAllSound();
            return true;
        }

        public bool KeepAlive()
        {
            // Does no work; a successful reply only shows that the service is reachable.
            return true;
        }

        public bool CloseServer()
        {
            // Aborts the host that dispatched this call, shutting the service down without a
            // graceful close.
            OperationContext.Current.Host.Abort();
            return true;
        }
    }

    class TextToSpeechHandler
    {
        /// <summary>
        /// *****************************
        /// Number of concurrent speakers
        /// *****************************
        /// </summary>
        const int NUM_SYNTHESIZERS = 8;

        const int kDefaultSoundDelay = 5000; //ms
        const string kSilentMP3 = "Silent.mp3";
        
        /// <summary>
        /// Free synthesizers; one is popped per request and pushed back when it finishes.
        /// </summary>
        Stack<SpeechSynthesizer> m_synthesizers;
        /// <summary>
        /// Holds every synthesizer, free or busy, so StopAllSound can cancel speech still in
        /// progress.
        /// </summary>
        List<SpeechSynthesizer> m_allSynthesizers;

        /// <summary>
        /// Free MP3 players, popped for each playback and pushed back by the player when it stops.
        /// </summary>
        Stack<MP3Player> m_mp3players;
        List<MP3Player> m_allMp3Players;
        /// <summary>
        /// Full paths of the .mp3 files in the Sounds folder other than the silent file, used by
        /// PlayRandomSound.
        /// </summary>
        List<string> m_randomSounds;

        Random m_randomNum;

        public TextToSpeechHandler()
        {
            //setup our synthesizers
            m_allMp3Players = new List<MP3Player>();
            m_allSynthesizers = new List<SpeechSynthesizer>();
            m_synthesizers = new Stack<SpeechSynthesizer>(NUM_SYNTHESIZERS);
            m_mp3players = new Stack<MP3Player>(NUM_SYNTHESIZERS);
            m_randomSounds = new List<string>();
            // Creates NUM_SYNTHESIZERS (8) synthesizers and as many MP3 players, so at most eight
            // speeches and eight playbacks run at once.
            for (int i = 0; i < NUM_SYNTHESIZERS; i++)
            {
                SpeechSynthesizer synth = new SpeechSynthesizer();
                // Returns the synthesizer to the pool when an asynchronous speak finishes or is
                // cancelled.
                synth.SpeakCompleted += (sender, e) => { lock (m_synthesizers) { m_synthesizers.Push(((SpeechSynthesizer)sender)); } };
                m_synthesizers.Push(synth);
                m_allSynthesizers.Add(synth);

                MP3Player player = new MP3Player( m_mp3players );
                m_allMp3Players.Add(player);
            }

            // Sounds is resolved against the current working directory, not the executable's
            // folder.
            string soundsFolder = Path.Combine(Directory.GetCurrentDirectory(), "Sounds");
            DirectoryInfo soundsFolderInfo = new DirectoryInfo(soundsFolder);
            var files = soundsFolderInfo.GetFiles("*.mp3");
            foreach (FileInfo mp3file in files)
            {
                // Matches on the full path, so a file such as C:\app\Sounds\Silent.mp3 is played
                // on a pooled player at startup instead of joining the random list; each matching
                // file takes one player.
                if (mp3file.FullName.Contains(kSilentMP3) )
                {
                    lock (m_mp3players)
                    {
                        MP3Player player = m_mp3players.Pop();
                        player.PlayFileAsync(mp3file.FullName);
                    }
                }
                else
                    m_randomSounds.Add(mp3file.FullName);
            }
            
            // Seeded from the clock's ticks, cut to 32 bits.
            m_randomNum = new Random((Int32)DateTime.Now.Ticks);
        }

        void DoSpeak(PromptBuilder prompt, bool async)
        {
            SpeechSynthesizer synth;

            // Taking a synthesizer under the lock keeps two concurrent calls from popping the same
            // one; if all eight are busy, the prompt is dropped without error.
            lock (m_synthesizers)
            {
                if (m_synthesizers.Count == 0)
                    return;

                synth = m_synthesizers.Pop();
            }

            if (async)
            {
                // Returns at once; the SpeakCompleted handler pushes the synthesizer back.
                synth.SpeakAsync(prompt);
            }
            else
            {
                // A cancelled synchronous speak is swallowed, and finally returns the synthesizer
                // to the pool whether speaking succeeded or threw.
                try
                {
                    synth.Speak(prompt);
                }
                catch (OperationCanceledException) { }
                finally
                {
                    lock (m_synthesizers)
                    {
                        m_synthesizers.Push(synth);
                    }
                }
            }
        }
        
        void DoPlayMP3(string filename, bool async)
        {
            MP3Player mp3player = null;

            // Same pooling as DoSpeak: when no player is free, the file is skipped.
            lock (m_mp3players)
            {
                if (m_mp3players.Count == 0)
                    return;

                mp3player = m_mp3players.Pop();
            }

            if (async)
            {
                mp3player.PlayFileAsync(filename);
            }
            else
            {
                // Blocks until the player signals that playback has stopped.
                mp3player.PlayFile(filename);
            }
        }

        public void Spell(string text, bool async)
        {
            PromptBuilder prompt = new PromptBuilder();
            // SpellOut makes the synthesizer read the text letter by letter.
            prompt.AppendTextWithHint(text, SayAs.SpellOut);
            DoSpeak(prompt, async);
        }

        public void Speak(string text, bool async)
        {
            PromptBuilder prompt = new PromptBuilder();

            // The slow rate applies to everything appended before EndStyle.
            prompt.StartStyle(new PromptStyle(PromptRate.Slow));

            // Whitespace followed by underscores is read as the word blank: "Fill in ___ now"
            // becomes "Fill in [blank] now".
            string processedText = System.Text.RegularExpressions.Regex.Replace(text, @"\s_+", " [blank]");
            prompt.AppendText(processedText);
            prompt.EndStyle();

            DoSpeak(prompt, async);
        }

        public void PlayFile(string filename, bool async)
        {
            // A missing file still costs a synchronous caller kDefaultSoundDelay (5000 ms), so its
            // pacing matches a played sound; asynchronous callers return at once.
            if (!File.Exists(filename))
            {
                if (!async)
                {
                    Thread.Sleep(kDefaultSoundDelay);
                }
                return;
            }

            string ext = Path.GetExtension(filename).ToLower();

            // The extension is lower-cased first, so "Song.WAV" also plays; other file types only
            // get the synchronous delay.
            if (ext == ".mp3" || ext == ".wav")
            {
                DoPlayMP3(filename, async);
            }
            else
            {
                if (!async)
                {
                    Thread.Sleep(kDefaultSoundDelay);
                }
            }
        }

        public void PlayRandomSound(bool async)
        {
            if (m_randomSounds.Count == 0)
                return;

            // Next(n) yields 0 to n-1, so with 3 sounds the index is 0, 1 or 2.
            int which = m_randomNum.Next(m_randomSounds.Count);
            DoPlayMP3(m_randomSounds[which], async);
        }

        public void StopAllSound()
        {
            foreach (MP3Player player in m_allMp3Players)
                player.Stop();

            // Cancels current and queued asynchronous speech on every synthesizer; the cancelled
            // speaks raise SpeakCompleted, which returns each synthesizer to the pool.
            foreach (SpeechSynthesizer synth in m_allSynthesizers)
                synth.SpeakAsyncCancelAll();
         }
    }

    public partial class MP3Player
    {
        /// <summary>
        /// None is the default until a file is first played.
        /// </summary>
        public enum PlayerState
        {
            None,
            Stopped,
            Playing,
        };

        public PlayerState State;

        private Stack<MP3Player> m_parent;
        public DateTime StartTime;
        private WindowsMediaPlayerClass m_player = null;
        /// <summary>
        /// Set by ManualShutdown to wake a caller blocked in PlayFile.
        /// </summary>
        AutoResetEvent m_done;
        int MEDIA_VOLUME;
        int OVERLAY_DEFAULT_DELAY; //ms
        /// <summary>
        /// True when the current playback was started by PlayFileAsync; decides whether a media
        /// error delays before releasing the player.
        /// </summary>
        bool m_async;


        void m_player_MediaError(object pMediaObject)
        {
            if (!m_async)
            {
                // A synchronous caller still waits OVERLAY_DEFAULT_DELAY before being released, as
                // if a sound had played.
                System.Threading.Thread.Sleep(OVERLAY_DEFAULT_DELAY);
            }
            Stop();
            ManualShutdown();
        }

        public void Stop()
        {
            m_player.stop();
        }

        private void ManualShutdown()
        {
            // Makes sure the player is pushed back only once, even when both the error path and
            // the stopped event reach here.
            if (State == PlayerState.Stopped)
                return;
                
            State = PlayerState.Stopped;
            lock (m_parent)
            {
                m_parent.Push(this);
            }
            m_done.Set();
            // Clears the loaded media after the player has been released.
            m_player.URL = "";
        }

        //this is the event that will be called when the Player ends playback
        void m_player_PlayStateChange(int NewState)
        {
            if (NewState == (int)WMPPlayState.wmppsStopped)
            {
                ManualShutdown();
            }
        }
        
        public void PlayFileAsync(string filename)
        {
            try
            {
                m_async = true;
                
                m_player.URL = filename;
                m_player.play();
                StartTime = DateTime.Now;
                State = PlayerState.Playing;
            }
            catch (Exception) //shouldn't ever happen
            {
                // If starting playback throws, the player returns itself to the pool here so it is
                // not left out of rotation.
                State = PlayerState.Stopped;
                lock (m_parent)
                {
                    m_parent.Push(this);
                }
            }
        }
        
        public void PlayFile(string filename)
        {
            // Reset clears any signal left from an earlier playback, so WaitOne below waits for
            // this one.
            m_done.Reset();
            m_async = false;
            m_player.URL = filename;
            m_player.play();
            StartTime = DateTime.Now;
            State = PlayerState.Playing;
            m_done.WaitOne();
        }
    }
}
