using System;
using System.Speech.Synthesis;
using System.IO;
using System.Speech;
using mivaVel.Resources;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows;
using CuttingEdge.Logging;
using mivaVel.Table;

namespace mivaVel.TextToSpeech
{
    /// <summary>
    ///     This class manages a pool of objects to handle Text-To-Speech and Audio
    ///     uses async to play TextToSpeech and audio
    ///     only one can be playing in a TextToSpeech object at a give time,
    ///     if a call is made before one is completint there are 2 options
    ///         the currently playing item can be interriped
    ///         the currently playing item can complete before the new item is made
    ///     this class will manage TextToSpeech and audio objects and handle the two situations
    ///     as well as the case of there being multiple TextToSpeech and Audio objects at a give time
    /// 
    /// Usage:
    ///     Create TextToSpeechHandler on an Activity or widget
    ///     Call Speak or HandleAudio when it is time to play audio or text to Speech
    ///     cancelSpeechSynth to stop a Text-To_Speech from playing
    ///     isEnabled can be used to check if the table has a valid language for Text-To-Speech
    ///     
    /// @date 08-30-2012
    /// </summary>
    ///
    public class TextToSpeechHandler
    {
        /// <summary>
        /// Maps a synthesizer index to the object whose speech it is currently playing. It lets a
        /// repeat call from the same sender restart on the same synthesizer.
        /// </summary>
        private Dictionary<int, Object> m_callerList;
        private List<SpeechSynthesizer> m_SpeechSynthesizerList;
        /// <summary>
        /// Round-robin index of the synthesizer to use for the next new sender; it stays -1 until
        /// the pool is built.
        /// </summary>
        private int m_synthToBeUsed = -1;
        // This contains the total number of SpeechSynthesizers
        // it is not recommeded to change this value
        // because there was no testing with different values
        private const int NUM_SYNTHESIZERS = 8;
        // this contains all the avaible voices available from the check from the language
        private ReadOnlyCollection<InstalledVoice> m_voiceList;
        // This indecates if the SMARTBoard supports TextToSpeech
        private bool m_IsEnabled;
        // This is a property to access if SMARTBoard supports TextToSpeech
        public bool IsEnabled
        {
            get { return m_IsEnabled; }
        }

        /// <summary>
        /// Senders with an mp3 currently tracked by a MediaElement; this runs in parallel with
        /// m_AudioElementsList.
        /// </summary>
        private List<Object> m_AudioCallersList;

        private List<AudioElement> m_AudioElementsList;
 
        private CultureInfo m_currentLocale;

        /// <summary>
        /// The Constructor for the TextToSpeechHandler
        /// It creates the Speech and Audio objects AND IT ACCEPTS NO PARAMETERS!
        /// </summary>
        public TextToSpeechHandler()
        {
            // verify if the table has a valoid language for TextToSpeech
            if(!CheckCorrectLocaleAvailable())
            {
                m_IsEnabled = false;
                // When no voice is available the pool and lists are never created, so every public
                // method must check m_IsEnabled before touching them.
                return;
            }
            m_IsEnabled = true;

            // Created the Speech Synthesizer objects and initializes them
            m_SpeechSynthesizerList = new List<SpeechSynthesizer>();
            // Every synthesizer gets the first installed voice for the locale; InitSynth relies on
            // m_voiceList being filled by the check above.
            for (int i = 0; i < NUM_SYNTHESIZERS; i++)
            {
                SpeechSynthesizer item = new SpeechSynthesizer();
                InitSynth(item);
                m_SpeechSynthesizerList.Add(item);
            }
            if (m_SpeechSynthesizerList.Count > 0)
            {
                m_synthToBeUsed = 0;
            }

            // Created extra objects for TextToSpeech and Audio handling
            m_callerList = new Dictionary<int, object>();
            m_AudioCallersList = new List<object>();
            m_AudioElementsList = new List<AudioElement>();
        }

        /// <summary>
        /// this function is used to test the language that the SMARTBoard is currently using
        /// if the language is not supported then Text-To-Speech cannot be used
        /// and all calls to Text-To-Speech will be ignored for the rest of the execution
        /// and the code will work under a non Text-To-Speech environment.
        /// That is the reason for isEnabled, if isEnabled is true then the TextToSpeech can be used
        /// (will produce audio). If isEnabled is false then calls to Sepeech function will be ignored
        /// (will not produce Audio)
        /// </summary>
        /// <returns>
        /// true if locale is supported by this table
        /// false if locale is not supported
        /// if false then call to Text-To-Speech will be ignored
        /// </returns>
        private bool CheckCorrectLocaleAvailable()
        {
            // Any failure, such as an unknown culture name, is swallowed and treated as
            // unsupported, so speech is disabled instead of the constructor throwing.
            SpeechSynthesizer testSynth = new SpeechSynthesizer();
            try
            {
                String locale = TableManager.TableLocale;
                // Only voices installed for the table's locale count; at least one is needed to
                // enable speech.
                m_voiceList = testSynth.GetInstalledVoices(new System.Globalization.CultureInfo(locale, false));
                if (m_voiceList.Count > 0)
                {
                    m_currentLocale = new CultureInfo(locale, false);
                    return true;
                }
            }
            catch (Exception)
            {
                //do Nothing
            }
            return false;
        }
        
        /// <summary>
        /// initializes a SpeechSynthesizer object, for its use characterics
        /// such as voice and hadling EndPlayback to correctly keep track of
        /// the synthesizer
        /// </summary>
        /// <param name="synth">
        /// the synthesizer that needs initializing
        /// </param>
        private void InitSynth(SpeechSynthesizer synth)
        {
            synth.SelectVoice(m_voiceList[0].VoiceInfo.Name);
            synth.SpeakCompleted += new EventHandler<SpeakCompletedEventArgs>(item_SpeakCompleted);
        }

        /// <summary>
        /// Handler function for when a SpeechSynthesizer completes playback
        /// </summary>
        void item_SpeakCompleted(object sender, SpeakCompletedEventArgs e)
        {
            // finds the sender withint the list of synthesizers, not figuring this would lead to invalid behavior
            int synthIndex = m_SpeechSynthesizerList.IndexOf(sender as SpeechSynthesizer);
            // Completion events from synthesizers that are no longer in the pool are ignored.
            // Those are ones that were replaced after a cancel, and are released here.
            if (synthIndex < 0 || synthIndex >= m_SpeechSynthesizerList.Count)
            {
                ((SpeechSynthesizer)sender).Dispose();
                return;
            }
            // removes the possible callers to this synthesizer and re-initializes it
            if (m_callerList.ContainsKey(synthIndex) && m_callerList[synthIndex] != null)
                m_callerList.Remove(synthIndex);
            // A finished synthesizer is always swapped for a fresh one. This drops any per-call
            // SpeakCompleted handlers that DoSpeak added to the old one.
            m_SpeechSynthesizerList[synthIndex] = new SpeechSynthesizer();
            InitSynth(m_SpeechSynthesizerList[synthIndex]);
            ((SpeechSynthesizer)sender).Dispose();
        }

        /// <summary>
        /// Function to integrate old code with TextToSpeechHandler, this plays using sync speech
        /// </summary>
        public void Speak(object sender, string text, EventHandler<SpeakCompletedEventArgs> handler)
        {
            if (m_IsEnabled)
            {
                PromptBuilder prompt = new PromptBuilder(m_currentLocale);
                prompt.AppendText(text);
                DoSpeak(sender, prompt, handler, false);
            }
        }

        /// <summary>
        /// Function to integrate old code with TextToSpeechHandler, this plays using async speech
        /// </summary>
        public void SpeakAsync(object sender, string text, EventHandler<SpeakCompletedEventArgs> handler)
        {
            if (m_IsEnabled)
            {
                PromptBuilder prompt = new PromptBuilder(m_currentLocale);
                prompt.AppendText(text);
                
                DoSpeak(sender, prompt, handler, true);
            }
        }

        /// <summary>
        /// This is the Text-To-Speech function, it handles both speak and audio hints
        /// Speak (sync and async)
        /// Audio (sync and async)
        /// </summary>
        public void HandleAudio(object sender, bool isAsync, string mode, string content, EventHandler<SpeakCompletedEventArgs> handler)
        {
            // Null or empty content and a null mode are ignored without a message.
            if (m_IsEnabled && content != null && "" != content && mode != null)
            {
                PromptBuilder prompt = new PromptBuilder(m_currentLocale);
                switch (mode)
                {
                    case "speak":
                        prompt.AppendText(content);
                        break;
                    case "spell":
                        prompt.AppendTextWithHint(content, SayAs.SpellOut);
                        break;
                    case "file":
                        //since num added to content folder varies per application, get it programmatically
                        //this assume Library and Application have the same namespace and application is in root level namespace
                        string path = TableManager.ContentDirectory;
                        // Takes the type name of the running Application and drops the last dotted
                        // part to get its namespace. For example, "Foo.App" becomes "Foo". The
                        // name must contain a dot, or LastIndexOf returns -1 and Substring throws.
                        string applicationName = Application.Current.ToString().Substring(0, Application.Current.ToString().LastIndexOf('.'));
                        string completeAudioPath = path + "\\" + applicationName + "\\" + content;
                        // Only .wav goes through the speech engine. .mp3 goes to a MediaElement,
                        // and any other extension is ignored.
                        if (".wav" == Path.GetExtension(content))
                            prompt.AppendAudio(completeAudioPath);
                        else if (".mp3" == Path.GetExtension(content))
                        {
                            // Returns here because mp3 playback does not use a synthesizer.
                            HandleUnsupportedAudio(sender, completeAudioPath, handler);
                            return;
                        }
                        else
                            return;
                        break;
                    default:
                        return;
                }
                    DoSpeak(sender, prompt, handler, isAsync);
            } 
        }

        /// <summary>
        /// This function handles the event received when a Media Element
        /// finishes playing an mp3, this is because mp3 supports do not
        /// come directly out of the box with Microsoft Speech API
        /// </summary>
        void sound_MediaEnded(object sender, RoutedEventArgs e)
        {
            AudioElement audio = sender as AudioElement;
            // The sender and its element are removed together, so a later call from the same
            // sender creates a new MediaElement instead of replaying.
            m_AudioCallersList.Remove(audio.Sender);
            m_AudioElementsList.Remove(audio);
        }

        /// <summary>
        /// This function assumes that the value of content is an existing path to a supported audio file,
        /// it then uses a MediaElement to play the audio file as an alternative for nonsupported audio formats
        /// </summary>
        /// <param name="sender">
        /// Object owning this Audio
        /// </param>
        /// <param name="content">
        /// updated complete path of Audio
        /// </param>
        /// <param name="handler">
        /// the handler provided when calling HandleAudio
        /// </param>
        private void HandleUnsupportedAudio(object sender, string content, EventHandler<SpeakCompletedEventArgs> handler)
        {
            // checks if this item is already being played
            if (m_AudioCallersList.Contains(sender))
            {
                foreach (AudioElement item in m_AudioElementsList)
                {
                    if (item.Sender == sender)
                    {
                        item.ReplayAudio();
                        break;
                    }
                }
            }
            else
            {
                // if not creates a MediaElement and plays it
                m_AudioCallersList.Add(sender);
                MediaElement sound = new MediaElement();
                // Manual mode is needed so the Play call below starts playback.
                sound.LoadedBehavior = MediaState.Manual;
                sound.Source = new Uri(content);
                sound.Play();
                ResourceHelper.RegisterSound(sound);
                AudioElement elem = new AudioElement(sender, sound, handler);
                elem.MediaEnded += new RoutedEventHandler(sound_MediaEnded);
                m_AudioElementsList.Add(elem);
            }
        }

        /// <summary>
        /// This function increments the synthesizer object index to the next possible one,
        /// wrapping around to the first synthesizer after the last one
        /// </summary>
        private void IncrementSynthIndex()
        {
            // Wraps around. With 8 synthesizers the index goes 0 to 7 and then back to 0.
            m_synthToBeUsed++;
            if (m_synthToBeUsed >= m_SpeechSynthesizerList.Count)
            {
                m_synthToBeUsed = 0;
            }
        }

        /// <summary>
        /// This private function handles the playback of speech, it determines which synth
        /// is the one to be used, and if this synth is already playing an item it chooses the synth
        /// to playback this item based on the sender, if none is found the synth is re initialized
        /// and plays back this item
        /// </summary>
        private void DoSpeak(object sender, PromptBuilder prompt, EventHandler<SpeakCompletedEventArgs> handler, Boolean isAsync)
        {
            if (m_SpeechSynthesizerList == null || m_SpeechSynthesizerList.Count == 0) return;
            // Guards against the round-robin index, which starts at -1 when the pool is empty.
            if (m_SpeechSynthesizerList[m_synthToBeUsed] == null) return;
            int synthIndex = -1;
            // this for loop checks if there is a synthesruzer currently handling this sender audio/tts
            foreach (KeyValuePair<int, object> pair in m_callerList)
            {
                if (pair.Value == sender)
                {
                    synthIndex = pair.Key;
                    break;
                }
            }
            // if there is, the previous audio/tts is interrupted and the it played back
            if (synthIndex >= 0)
            {
                if (synthIndex >= m_SpeechSynthesizerList.Count)
                    return;
                    // Cancelling first makes the new prompt replace the sender's earlier speech
                    // instead of queuing behind it.
                    m_SpeechSynthesizerList[synthIndex].SpeakAsyncCancelAll();
                    m_SpeechSynthesizerList[synthIndex] = new SpeechSynthesizer();
                    InitSynth(m_SpeechSynthesizerList[synthIndex]);
                    if (handler != null)
                        m_SpeechSynthesizerList[synthIndex].SpeakCompleted += handler;
                    if (isAsync)
                        m_SpeechSynthesizerList[synthIndex].SpeakAsync(prompt);
                    else
                        SpeakAndComplete(m_SpeechSynthesizerList[synthIndex], prompt, handler);
            }
            else
            {
                // if synth is playing back another item it is cancelled and re-initialized
                if (m_SpeechSynthesizerList[m_synthToBeUsed].State != SynthesizerState.Ready)
                {
                    // A busy synthesizer for another sender is cut off and rebuilt. With more than
                    // 8 overlapping senders, the oldest ones lose their speech.
                    m_callerList.Remove(m_synthToBeUsed);
                    m_SpeechSynthesizerList[m_synthToBeUsed].SpeakAsyncCancelAll();
                    m_SpeechSynthesizerList[m_synthToBeUsed] = new SpeechSynthesizer();
                    InitSynth(m_SpeechSynthesizerList[m_synthToBeUsed]);
                }
                // edits the synthesizer's dictionary entry and plays back the item
                m_callerList[m_synthToBeUsed] = sender;
                if (handler != null)
                    m_SpeechSynthesizerList[m_synthToBeUsed].SpeakCompleted += handler;
                if (isAsync)
                    m_SpeechSynthesizerList[m_synthToBeUsed].SpeakAsync(prompt);
                else
                    SpeakAndComplete(m_SpeechSynthesizerList[m_synthToBeUsed], prompt, handler);
                // increments the indexed so next time a speak call is made another synthesizer can be used
                IncrementSynthIndex();
            }
        }

        /// <summary>
        /// Speaks synchronously. Speak raises no SpeakCompleted, so its completion is run here: the
        /// synthesizer is released and swapped as item_SpeakCompleted does, which also drops the
        /// handler added to it, and the handler is told, with no event data.
        /// </summary>
        private void SpeakAndComplete(SpeechSynthesizer synth, PromptBuilder prompt, EventHandler<SpeakCompletedEventArgs> handler)
        {
            synth.Speak(prompt);
            item_SpeakCompleted(synth, null);
            if (handler != null)
                handler(synth, null);
        }

        /// <summary>
        /// This function handles pausing function of a Speech Synthesizer
        /// it is not being currently used
        /// </summary>
        private void PauseSpeechSynthesizer(int index, Boolean isAsync, PromptBuilder prompt)
        {
            if (SynthesizerState.Speaking == m_SpeechSynthesizerList[index].State)
                m_SpeechSynthesizerList[index].Pause();
            else if (SynthesizerState.Paused == m_SpeechSynthesizerList[index].State)
                m_SpeechSynthesizerList[index].Resume();
            else if (SynthesizerState.Ready == m_SpeechSynthesizerList[index].State)
            {
                if (isAsync)
                    m_SpeechSynthesizerList[index].SpeakAsync(prompt);
                else
                    m_SpeechSynthesizerList[index].Speak(prompt);
            }
        }

        /// <summary>
        /// Function to cancel speech synthesis, for MediaElements (mp3), it stops playback
        /// for SpeechSynthesizer it cancles playback and gets the object ready again
        /// for the future
        /// </summary>
        public void CancelSpeechSynth(object sender)
        {
            if (m_IsEnabled)
            {
                int synthIndex;
                // checks if this sender is in fact in the list of senders of unsupported state files
                if (m_AudioCallersList.Contains(sender))
                {
                    // finds the media element representing this sender
                    for (synthIndex = 0; synthIndex < m_AudioElementsList.Count; synthIndex++)
                    {
                        if (m_AudioElementsList[synthIndex].Sender == sender)
                        {
                            m_AudioElementsList[synthIndex].StopPlaying();
                            break;
                        }
                    }
                }
                else
                {
                    // checks the speech synthesizer object it is currently using if any
                    synthIndex = -1;
                    foreach (KeyValuePair<int, object> pair in m_callerList)
                    {
                        if (pair.Value == sender)
                        {
                            synthIndex = pair.Key;
                            break;
                        }
                    }
                    // if found it cancels any pending item and reinitializes it for any futher playbacks
                    if (synthIndex >= 0 && synthIndex < m_SpeechSynthesizerList.Count)
                    {
                        if (m_SpeechSynthesizerList[synthIndex].State != SynthesizerState.Ready)
                        {
                            if (m_callerList.ContainsKey(synthIndex) && m_callerList[synthIndex] != null)
                                m_callerList.Remove(synthIndex);
                            m_SpeechSynthesizerList[synthIndex].SpeakAsyncCancelAll();
                            m_SpeechSynthesizerList[synthIndex] = new SpeechSynthesizer();
                            InitSynth(m_SpeechSynthesizerList[synthIndex]);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// this private class is used to help manage mp3 audio files as the Microsoft Speech API
        /// does not support these without extra configuration
        /// </summary>
        private class AudioElement
        {
            /// <summary>
            /// Pairs one mp3 MediaElement with the sender that started it and the handler to call
            /// when it ends.
            /// </summary>
            Object m_sender;
            bool isPaused;
            MediaElement element;
            EventHandler<SpeakCompletedEventArgs> m_handler;

            public event RoutedEventHandler MediaEnded;
            public Object Sender { get { return m_sender; } }

            public AudioElement(Object aSender, MediaElement anElement, EventHandler<SpeakCompletedEventArgs> aHandler)
            {
                m_sender = aSender;
                element = anElement;
                isPaused = false;
                m_handler = aHandler;
                element.MediaEnded += new RoutedEventHandler(element_MediaEnded);
            }

            /// <summary>
            /// This function handles the media element finishing playback event
            /// </summary>
            void element_MediaEnded(object elementSender, RoutedEventArgs e)
            {
                if (MediaEnded != null)
                    MediaEnded(this, e);
                // The handler is called with this AudioElement as sender and null event args.
                // Handlers must not rely on SpeakCompletedEventArgs for mp3 playback.
                if (m_handler != null)
                    m_handler(this, null);
            }

            /// <summary>
            /// Replays the media element
            /// </summary>
            public void ReplayAudio()
            {
                element.Stop();
                element.Play();
            }

            /// <summary>
            /// Pause or resume audio playback
            /// </summary>
            public void PauseOrResumeState()
            {
                if (isPaused)
                {
                    isPaused = false;
                    element.Play();
                }
                else
                {
                    isPaused = true;
                    element.Pause();
                }
            }

            /// <summary>
            /// Stops audio playback on a media element
            /// </summary>
            public void StopPlaying()
            {
                // Stopping raises MediaEnded by hand with null args, so the owner's lists are
                // cleaned up just as when playback ends naturally. The per-call handler is not
                // called.
                element.Stop();
                if (MediaEnded != null)
                    MediaEnded(this, null);
            }
        }
    }
}
