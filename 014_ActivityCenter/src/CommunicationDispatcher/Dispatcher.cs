/*
 * Receives UTF-16 XML packets through a TCP server on port 32123, splits them into Packet elements
 * and acts on each one. An action can stop sound, show a compliment or instruction overlay on the
 * WPF dispatcher, or send speak, spell, file or random-sound requests through a WCF client to a
 * separately launched TTS host process. The constructor launches that host and builds the client
 * before starting the server, so both exist before any packet arrives. Each dispatched packet is
 * echoed back to its sender, preceded by an error text when handling throws. Shared flags and two
 * timers look after the host: it is relaunched when found exited, after five quiet minutes once
 * its memory passes a limit, or periodically on OS version 6.0, and audio is dropped for a few
 * seconds after each relaunch.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.ServiceModel;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using System.Xml;
using System.Xml.Linq;
using ActivityCenter.Properties;
using ActivityCenter.PelvaVia;
using CuttingEdge.Logging;
using mivaVel.Table.Utilities;
using TableOverlay;
using OverlayTcpServer;

namespace ActivityCenter.CommunicationDispatcher
{
    /// <summary>
    /// Implements IMessageHandler, so the OverlayServer built in the constructor hands each
    /// received buffer to HandleMessage.
    /// </summary>
    class Dispatcher : IMessageHandler
    {
        # region Private Memebers
        #region Consts

        /// <summary>
        /// Working-set limit for the TTS host in bytes: 104857600 is 100 × 1024 × 1024, so 100 MiB.
        /// CheckTTSServiceMemory schedules a restart once WorkingSet64 exceeds it.
        /// </summary>
        private const long MAX_TTS_WORKINGSET = 104857600;
        /// <summary>
        /// LINQ to XML matches element names case-sensitively, so a root named packet instead of
        /// Packet is rejected with an XmlException in DispatchMessage.
        /// </summary>
        private const string PACKET = "Packet";
        private const string TOKEN = "token";
        private const string COMPLIMENT_NODE = "Compliment";
        private const string INSTRUCTION_NODE = "Instruction";
        private const string AUDIO_NODE = "Audio";
        private const string AUDIO_STOP = "AudioStop";
        private const string REPLAY_COMPLIMENT = "ReplayCompliment";

        private const string AUDIO_MODE = "audioMode";
        private const string AUDIO_CONTENT = "audioContent";

        private const string INSTRUCTION_TEXT = "text";

        /// <summary>
        /// Milliseconds an overlay is held on screen when no audio call keeps the dispatch busy:
        /// 5000 ms, or five seconds.
        /// </summary>
        private const int OVERLAY_DEFAULT_DELAY = 5000;

        /// <summary>
        /// Minutes without packets, after a memory-triggered restart is scheduled, before the
        /// one-shot restart timer relaunches the host.
        /// </summary>
        private const double TTS_RESTART_MINUTES = 5;
        /// <summary>
        /// Interval of the repeating relaunch, used only when the OS version is 6.0.
        /// </summary>
        private const double TTS_RESTART_MINUTES_VISTA = 10;
        private const double TTS_KEEPALIVE_MINUTES = 1;

        #endregion

        #region Properties
        
        /// <summary>
        /// Replaced by InitTTSClient and RelaunchTTSService. The keep-alive tick and every TTS call
        /// read this field when they run, so they use whichever instance is current at that moment.
        /// </summary>
        private ActivityCenter.PelvaVia.TTSServiceClient m_TTSclient;

        /// <summary>
        /// The single host process. RelaunchTTSService calls Start on this same object again, so
        /// the file name and options set in StartTTSService carry over.
        /// </summary>
        private Process m_TTSServiceHost;

        private OverlayServer m_TcpServer;

        // Held as object so that the class loads where WPF is absent (its message handling runs under Mono).
        private object m_complimentsWindowObject;
        private TableOverlay.Compliments m_complimentsWindow { get { return (TableOverlay.Compliments)m_complimentsWindowObject; } set { m_complimentsWindowObject = value; } }

        /// <summary>
        /// Set when the host's working set passes the limit and cleared by RelaunchTTSService.
        /// While it is set, each dispatched packet restarts the restart timer.
        /// </summary>
        private bool m_TTSRestartScheduled = false;
        /// <summary>
        /// On OS version 6.0 this timer repeats from construction. Otherwise it is a one-shot that
        /// only DispatchMessage starts and that stops itself after relaunching.
        /// </summary>
        private DispatcherTimer m_restartTimer;

        /// <summary>
        /// True from a relaunch until a packet finds that the host started more than
        /// m_TTSStartupDuration ago. While it is true, DispatchAudio plays no speak, spell or file
        /// audio and only waits the overlay delay.
        /// </summary>
        private bool m_TTSRestarting = false;

        // This is a hotfix that may be eventually phased out in the future - if TTS is fixed
        private DispatcherTimer m_keepAliveTimer;
        /// <summary>
        /// Grace period, counted from the host's start time, during which m_TTSRestarting stays
        /// set.
        /// </summary>
        private TimeSpan m_TTSStartupDuration = TimeSpan.FromSeconds(5);
        #endregion
        # endregion

        # region Public Methods

        /// <summary>
        /// Order matters here: the host starts before the client is built, and both exist before
        /// the TCP server starts, because incoming packets use them straight away.
        /// </summary>
        public Dispatcher()
        {
            Logger.Log(LoggingEventType.Information, "major: " + Environment.OSVersion.Version.Major + " minor: " + Environment.OSVersion.Version.Minor);
            // Major 6 with minor 0 selects a fixed ten-minute relaunch cycle. Every other version
            // relies on the memory check in DispatchMessage and the one-shot timer.
            if (Environment.OSVersion.Version.Major == 6 && Environment.OSVersion.Version.Minor == 0)
            {
                Logger.Log(LoggingEventType.Information, "Starting TTS restart timer");
                m_restartTimer = new DispatcherTimer();
                m_restartTimer.Interval = TimeSpan.FromMinutes(TTS_RESTART_MINUTES_VISTA);
                m_restartTimer.Tick += (sender, args) =>
                {
                    Logger.Log(LoggingEventType.Information, "Periodic restart of TTS.");
                    RelaunchTTSService();
                };
                m_restartTimer.Start();
            }
            else
            {   //every 5 minutes after activity exit, if we do not return, reset the tts.
                // this allows us to handle a user left the kiosk scenario where the activity
                // it never restarted
                m_restartTimer = new DispatcherTimer();
                m_restartTimer.Interval = TimeSpan.FromMinutes(TTS_RESTART_MINUTES);
                m_restartTimer.Tick += (sender, args) =>
                {
                    RelaunchTTSService();
                    // Stopping after the relaunch makes this timer a one-shot; DispatchMessage
                    // starts it again only while a restart is scheduled.
                    m_restartTimer.Stop();
                };                
            }
            
            Logger.Log(LoggingEventType.Information, "Creating Dispatcher class.", System.Reflection.MethodBase.GetCurrentMethod());
            this.StartTTSService();
            this.InitTTSClient();

            // The port is fixed, and this instance is passed as the handler, so packets arrive in
            // HandleMessage.
            m_TcpServer = new OverlayServer(32123, this);
            m_TcpServer.Start();

            Logger.Log(LoggingEventType.Information, "Done creating Dispatcher class.", System.Reflection.MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Replaces the WCF client and restarts the keep-alive countdown; this is the recovery step
        /// used after timeouts and faulted channels.
        /// </summary>
        private void InitTTSClient()
        {
            if (m_TTSclient != null)
            {
                // Close is skipped on a faulted channel because WCF throws when closing a channel
                // in that state; the instance is simply dropped.
                if (m_TTSclient.State != CommunicationState.Faulted)
                {
                    m_TTSclient.Close();
                }

                m_TTSclient = null;
            }

            // Stopping the timer here and starting it again below resets the one-minute countdown
            // for the new client. If building the client throws, the timer stays stopped.
            if (m_keepAliveTimer != null)
            {
                m_keepAliveTimer.Stop();
            }

            try
            {
                m_TTSclient = new TTSServiceClient();

                // The timer and its handler are created only once. The handler reads m_TTSclient
                // on each tick, so later rebuilds need no new subscription.
                if (m_keepAliveTimer == null)
                {
                    m_keepAliveTimer = new DispatcherTimer();
                    m_keepAliveTimer.Interval = TimeSpan.FromMinutes(TTS_KEEPALIVE_MINUTES);
                    m_keepAliveTimer.Tick += (sender, args) =>
                    {
                        try
                        {
                            m_TTSclient.KeepAlive();
                        }
                        catch (Exception e)
                        {
                            Logger.Log(LoggingEventType.Critical, "Caught exception in Keep Alive Timer: \r\n", e, MethodInfo.GetCurrentMethod());
                        }
                    };
                }

                m_keepAliveTimer.Start();
            }
            catch (Exception e)
            {
                Logger.Log(LoggingEventType.Critical, "Caught exception: \r\n", e, MethodInfo.GetCurrentMethod());
            }
        }
        # endregion
        # region TTS

        // A faulted channel is renewed and the call tried once more (retry); a second fault is only logged.
        public void StopAllSound(bool retry = true)
        {
            try
            {
                Logger.Log(LoggingEventType.Information, "Dispatcher Stop All Sound requested.", MethodInfo.GetCurrentMethod());

                m_TTSclient.StopAllSound();
            }
            catch (EndpointNotFoundException e)
            {
                Logger.Log(LoggingEventType.Critical, "Caught exception: \r\n", e, MethodInfo.GetCurrentMethod());
            }
            catch (CommunicationException e)
            {
                Logger.Log(LoggingEventType.Critical, "Caught exception:\r\n", e, MethodInfo.GetCurrentMethod());
                Logger.Log(LoggingEventType.Debug, "TTS Client state: " + m_TTSclient.State, MethodInfo.GetCurrentMethod());

                // Only a faulted channel is rebuilt; other communication errors leave the client
                // as it is. The retried call passes false, so it cannot recurse a second time.
                if (m_TTSclient.State == CommunicationState.Faulted)
                {
                    this.InitTTSClient();

                    if (retry)
                        this.StopAllSound(false);
                }
            }
            catch (TimeoutException e)
            {
                // A timeout rebuilds the client but does not retry the stop.
                Logger.Log(LoggingEventType.Critical, "Caught exception: \r\n", e, MethodInfo.GetCurrentMethod());
                this.InitTTSClient();
            }
        }

        /// <summary>
        /// Speak, Spell and PlayFile catch nothing; their WCF errors propagate to HandleAudio,
        /// which decides whether to rebuild the client.
        /// </summary>
        private void Speak(string text, bool async)
        {
            Logger.Log(LoggingEventType.Information, "Dispatcher Speak requested: '" + text + "'; Async: " + async, MethodInfo.GetCurrentMethod());

            m_TTSclient.Speak(text, async);
        }

        private void Spell(string text, bool async)
        {
            Logger.Log(LoggingEventType.Information, "Dispatcher Spell requested: '" + text + "'; Async: " + async, MethodInfo.GetCurrentMethod());

            m_TTSclient.Spell(text, async);
        }

        private void PlayFile(string text, bool async)
        {
            Logger.Log(LoggingEventType.Information, "Dispatcher PlayFile requested: '" + text + "'; Async: " + async, MethodInfo.GetCurrentMethod());

            m_TTSclient.PlayFile(text, async);
        }

        /// <summary>
        /// Uses the same recovery as StopAllSound: one retry on a fresh client after a fault, and
        /// none after a timeout or a missing endpoint. DispatchAudio and DispatchCompliment call it
        /// with async false.
        /// </summary>
        private void PlayRandomSound(bool async, bool retry = true)
        {
            try
            {
                Logger.Log(LoggingEventType.Information, "Dispatcher PlayRandomSound requested. Async: " + async, MethodInfo.GetCurrentMethod());

                m_TTSclient.PlayRandomSound(async);
            }
            catch (EndpointNotFoundException e)
            {
                Logger.Log(LoggingEventType.Critical, "Caught exception: \r\n", e, MethodInfo.GetCurrentMethod());
            }
            catch (CommunicationException e)
            {
                Logger.Log(LoggingEventType.Critical, "Caught exception: \r\n", e, MethodInfo.GetCurrentMethod());
                Logger.Log(LoggingEventType.Information, "TTS client state: " + m_TTSclient.State, MethodInfo.GetCurrentMethod());

                if (m_TTSclient.State == CommunicationState.Faulted)
                {
                    this.InitTTSClient();
                    if (retry)
                        this.PlayRandomSound(async, false);
                }
            }
            catch (TimeoutException e)
            {
                Logger.Log(LoggingEventType.Critical, "Caught exception: \r\n", e, MethodInfo.GetCurrentMethod());
                this.InitTTSClient();
            }
        }

        # endregion
        #region TCP Server

        /// <summary>
        /// Serializes the document and sends it as UTF-16, the encoding that HandleMessage decodes.
        /// BeginWrite gets no callback, so the method returns without waiting for the write to
        /// finish.
        /// </summary>
        private void SendToClient(TcpClient client, XDocument document)
        {
            string msg = document.ToString();

            Logger.Log(LoggingEventType.Information, "Sending to client:\r\n" + msg, MethodInfo.GetCurrentMethod());

            byte[] buffer = Encoding.Unicode.GetBytes(msg);
            client.GetStream().BeginWrite(buffer, 0, buffer.Length, null, null);
        }
        /// <summary>
        /// Same as the overload above, for text that is already built.
        /// </summary>
        private void SendToClient(TcpClient client, string msg)
        {
            Logger.Log(LoggingEventType.Information, "Sending to client:\r\n" + msg, MethodInfo.GetCurrentMethod());

            byte[] buffer = Encoding.Unicode.GetBytes(msg);
            client.GetStream().BeginWrite(buffer, 0, buffer.Length, null, null);
        }

        /// <summary>
        /// Handles one Packet: first upkeep of the TTS host, then at most one action chosen by
        /// element precedence. The finally block echoes the packet in every case, so on failure the
        /// client receives the error text first and then its own packet.
        /// </summary>
        private void DispatchMessage(string msg, TcpClient client)
        {
            // do finally to support sending to the client
            try
            {
                // Timer if its been more than x seconds since started set m_TTSRestarting to false
                if (Environment.OSVersion.Version.Major == 6 && Environment.OSVersion.Version.Minor == 0)
                {
                    // On version 6.0 only the startup grace period is checked here; host exit and
                    // memory are left to the periodic relaunch.
                    if (DateTime.Now - m_TTSServiceHost.StartTime > m_TTSStartupDuration)
                    {
                        m_TTSRestarting = false;
                    }
                }
                else
                {
                    // Relaunches an exited host immediately and may set m_TTSRestartScheduled, so
                    // the timer check below can react within this same packet.
                    CheckTTSServiceMemory();

                    if (m_TTSRestartScheduled)
                    {
                        // the service will restart later..so put everything
                        // off 5 minutes
                        m_restartTimer.Stop();
                        // Because of the Stop and Start, the relaunch only happens after five
                        // minutes with no packets. For example, packets at minutes 0, 3 and 7 push
                        // the relaunch to minute 12.
                        m_restartTimer.Start();
                    }
                }

                Logger.Log(LoggingEventType.Information, "Dispatching message from client:\r\n" + msg, MethodInfo.GetCurrentMethod());

                // Malformed XML throws here and becomes an error reply. doc.Element returns the
                // root only when that root is named Packet.
                XDocument doc = XDocument.Parse(msg);
                XElement docElement = doc.Element(PACKET);

                if (docElement == null)
                {
                    throw new XmlException();
                }

                // Precedence when several children are present: AudioStop, then Compliment or
                // ReplayCompliment, then Instruction with a text attribute, then Audio alone. An
                // Instruction without text falls through to a sibling Audio, and a packet with
                // none of these children is only echoed.
                XElement audioStop = docElement.Element(AUDIO_STOP);
                XElement audio = docElement.Element(AUDIO_NODE);
                XElement compliment = docElement.Element(COMPLIMENT_NODE);
                XElement instruction = docElement.Element(INSTRUCTION_NODE);

                // Completely disregard additional tokens if audio stop is called
                if (audioStop != null)
                {
                    StopAllSound();
                }
                // Ignore instructions if given a token
                else if (compliment != null || docElement.Element(REPLAY_COMPLIMENT) != null)
                {
                    DispatchCompliment();
                }
                else if (instruction != null && instruction.Attribute(INSTRUCTION_TEXT) != null)
                {
                    // Audio sent with an instruction is played as part of the overlay, which
                    // controls how long the overlay stays up.
                    DispatchInstruction(instruction, audio);
                }
                else if (audio != null)
                {
                    // Standalone audio shows no overlay, so no hold delay applies except while the
                    // host is restarting.
                    DispatchAudio(audio, false);
                }
            }
            catch (Exception e)
            {
                Logger.Log(LoggingEventType.Critical, "Caught exception: \r\n" + e, MethodInfo.GetCurrentMethod());

                var ret = "Exception Thrown:" + "\n" + e.Message;

                SendToClient(client, ret);
            }
            finally
            {
                // for speak and instruction propagate back the content back 
                SendToClient(client, msg);
            }
        }

        /// <summary>
        /// The compliment flag is true when an overlay is on screen. In that case every path that
        /// plays nothing sleeps five seconds, so the overlay stays visible before the caller hides
        /// it.
        /// </summary>
        private void DispatchAudio(XElement audio, bool compliment)
        {
            if (audio == null)
            {
                Logger.Log(LoggingEventType.Information, "XElement audio was null.", MethodInfo.GetCurrentMethod());

                return;
            }

            Logger.Log(LoggingEventType.Information, "Dispatching Audio.", MethodInfo.GetCurrentMethod());

            // Handle Mode
            XAttribute modeAttribute = audio.Attribute(AUDIO_MODE);

            // if are no mode is provided none is presumed, but wait for the time of the image to be sure its shown
            if (modeAttribute == null)
            {
                if (compliment)
                {
                    Thread.Sleep(OVERLAY_DEFAULT_DELAY);
                }

                return;
            }

            // Parsing ignores case, so audioMode="speak" gives Speak. An unknown value throws
            // ArgumentException, which reaches DispatchMessage and is reported to the client.
            AudioMode mode = (AudioMode)Enum.Parse(typeof(AudioMode), modeAttribute.Value, true);

            if (mode == AudioMode.None)
            {
                Logger.Log(LoggingEventType.Information, "Audio Mode was None.", MethodInfo.GetCurrentMethod());

                // wait for the time of the image to be sure its shown
                if (compliment)
                {
                    Thread.Sleep(OVERLAY_DEFAULT_DELAY);
                }

                return;
            }

            // Random needs no content and plays with async false, so an overlay stays up for as
            // long as that call takes.
            if (mode == AudioMode.Random)
            {
                PlayRandomSound(false);

                return;
            }

            // Get Content atribute
            string content = "";
            XAttribute contentAttribute = audio.Attribute(AUDIO_CONTENT);

            if (contentAttribute == null)
            {
                Logger.Log(LoggingEventType.Information, "Audio Content was null.", MethodInfo.GetCurrentMethod());

                // wait for the time of the image to be sure its shown
                if (compliment)
                {
                    Thread.Sleep(OVERLAY_DEFAULT_DELAY);
                }

                return;
            }
            else
            {
                content = contentAttribute.Value;
            }

            // While the host is restarting, this waits five seconds even without an overlay, which
            // also delays that packet's echo. Empty content without an overlay passes through, and
            // HandleAudio then returns at once.
            if ((String.IsNullOrEmpty(content) && compliment) || m_TTSRestarting)
            {
                Thread.Sleep(OVERLAY_DEFAULT_DELAY);

                return;
            }

            HandleAudio(mode, content, compliment);
        }

        /// <summary>
        /// Only Speak, Spell and File reach this method. Speak and Spell need TTS support, while
        /// File plays either way. The async argument is !compliment: false while an overlay is up,
        /// true otherwise.
        /// </summary>
        private void HandleAudio(AudioMode mode, string content, bool compliment)
        {
            Logger.Log(LoggingEventType.Information, "Handling Audio:\r\n Mode:" + mode + "; Content: '" + content + "'; Compliment: " + compliment, MethodInfo.GetCurrentMethod());

            if (String.IsNullOrEmpty(content))
            {
                return;
            }

            bool ttsSupported = ActivityCenterModel.Instance.IsTTSSupported;

            try
            {
                // Without TTS support nothing will be spoken, so while an overlay is up this sleep
                // stands in for the speech time. File mode skips the sleep because a file still
                // plays.
                if (!ttsSupported &&  mode != AudioMode.File)
                {
                    if (compliment)
                    {
                        Thread.Sleep(OVERLAY_DEFAULT_DELAY);
                    }
                }
                if (mode == AudioMode.Speak)
                {
                    if (ttsSupported)
                    {
                        Speak(content, !compliment);
                    }
                }
                if (mode == AudioMode.Spell)
                {
                    if (ttsSupported)
                    {
                        Spell(content, !compliment);
                    }
                }
                if (mode == AudioMode.File)
                {
                    PlayFile(content, !compliment);
                }
            }
            catch
                (EndpointNotFoundException e)
            {
                Logger.Log(LoggingEventType.Critical, "Caught exception: \r\n", e, MethodInfo.GetCurrentMethod());
            }
            catch (CommunicationException e)
            {
                Logger.Log(LoggingEventType.Critical, "Caught exception: \r\n", e, MethodInfo.GetCurrentMethod());
                Logger.Log(LoggingEventType.Information, "TTS client state: " + m_TTSclient.State, MethodInfo.GetCurrentMethod());

                if (m_TTSclient.State == CommunicationState.Faulted)
                {
                    this.InitTTSClient();
                }
            }
            catch (TimeoutException e)
            {
                Logger.Log(LoggingEventType.Critical, "Caught exception: \r\n", e, MethodInfo.GetCurrentMethod());
                this.InitTTSClient();
            }
        }

        /// <summary>
        /// Shows the text overlay, holds it for the duration of the audio or five seconds, then
        /// hides it. BeginInvoke only queues the show and the hide on the application's dispatcher;
        /// the wait between them happens on the calling thread.
        /// </summary>
        private void DispatchInstruction(XElement instruction, XElement audio)
        {
            if (instruction == null)
            {
                Logger.Log(LoggingEventType.Information, "XElement instruction was null.", MethodInfo.GetCurrentMethod());

                return;
            }

            Logger.Log(LoggingEventType.Information, "Dispatching Instruction.", MethodInfo.GetCurrentMethod());

            // Instruction overlay
            XAttribute textAttribute = instruction.Attribute(INSTRUCTION_TEXT);

            if (textAttribute == null)
            {
                return;
            }
            
            string text = textAttribute.Value;

            Application.Current.Dispatcher.BeginInvoke(
                new Action(() =>
                {
                    this.ShowInstructions(text);
                }));

            // Instruction audio is optionally attached to an instruction
            if (audio != null)
            {
                DispatchAudio(audio, true);
            }
            else
            {
                // If there is no audio, we still want the overlay to remain on the screen for 5 seconds
                Thread.Sleep(OVERLAY_DEFAULT_DELAY);
            }

            // The hide is queued only after the audio or sleep returns, so it trails the show by
            // at least that wait, for example five seconds when there is no audio.
            Application.Current.Dispatcher.BeginInvoke(
                new Action(() =>
                {
                    this.HideCompliments();
                }));
        }

        /// <summary>
        /// Shows the stock compliment text, plays a random sound with async false and then queues
        /// the hide. There is no five-second minimum here: if the sound call fails or returns
        /// quickly, the hide follows right away.
        /// </summary>
        private void DispatchCompliment()
        {
            Logger.Log(LoggingEventType.Information, "Dispatching Compliment.", MethodInfo.GetCurrentMethod());

            // Compliment overlay
            Application.Current.Dispatcher.BeginInvoke(
                new Action(() =>
                {
                    this.ShowCompliments();
                }));

            // Compliments Audio
            this.PlayRandomSound(false);

            Application.Current.Dispatcher.BeginInvoke(
                new Action(() =>
                {
                    this.HideCompliments();
                }));
        }

        private void ShowInstructions(string text)
        {
            Logger.Log(LoggingEventType.Information, "Showing Compliment window.", MethodInfo.GetCurrentMethod());

            // Every show creates a new window and overwrites the field, so HideCompliments reaches
            // only the latest window.
            m_complimentsWindow = new Compliments();
            m_complimentsWindow.ComplimentText = text;
            m_complimentsWindow.ShowCompliment();
        }

        private void ShowCompliments()
        {
            Logger.Log(LoggingEventType.Information, "Showing Compliment window.", MethodInfo.GetCurrentMethod());

            m_complimentsWindow = new Compliments();
            // The text comes from the window's own COMPLIMENTS member, unlike ShowInstructions,
            // which uses the packet's text.
            m_complimentsWindow.ComplimentText = m_complimentsWindow.COMPLIMENTS; 
            m_complimentsWindow.ShowCompliment();
        }

        public void HideCompliments()
        {
            Logger.Log(LoggingEventType.Information, "Hiding Compliment window.", MethodInfo.GetCurrentMethod());

            // The field is null until the first show, and in that case nothing happens.
            m_complimentsWindow?.HideCompliment();
        }

        # region IMessageHandler Impl

        /// <summary>
        /// Decodes the first length bytes as UTF-16, then dispatches every complete Packet element
        /// in order, one at a time on the calling thread.
        /// </summary>
        public void HandleMessage(byte[] message, int length, TcpClient client)
        {
            string msg = Encoding.Unicode.GetString(message, 0, length);
            Logger.Log(LoggingEventType.Information, "Received message on TCP Socket:\r\n" + msg, MethodInfo.GetCurrentMethod());

            // Because the transport doesn't preserve message structure we can get multiple messages,
            // if we have junk at the beginning or multiple packets together, lets split on the packet
            // tags
            var pattern = @"(<Packet.*?</Packet>)";
            // Singleline lets the dot match line breaks, and the lazy .*? stops at the first
            // closing tag. For xy<Packet>A</Packet><Packet>B</Packet> the matches are A's packet
            // and then B's. A packet whose closing tag is not in this buffer is not matched and is
            // not dispatched.
            var packetRegex = new Regex(pattern, RegexOptions.Singleline);
            var messages = packetRegex.Matches(msg);

            foreach (Match xmlMsg in messages)
            {
                DispatchMessage(xmlMsg.Value, client);
            }            
        }

        #endregion

        /// <summary>
        /// Stops the server first, then closes the client and kills the host. All steps share one
        /// try block, so if one step throws, the later steps are skipped and the exception is
        /// logged.
        /// </summary>
        public void Shutdown()
        {
            try
            {
                Logger.Log(LoggingEventType.Information, "Destroying Dispatcher class.", MethodInfo.GetCurrentMethod());

                if (m_TcpServer != null)
                {
                    m_TcpServer.Stop();
                    m_TcpServer.Dispose();
                }

                if (m_TTSclient != null)
                {
                    m_TTSclient.Close();
                }

                if (m_TTSServiceHost != null)
                {
                    Logger.Log(LoggingEventType.Information, "Killing TTSService with PID" + m_TTSServiceHost.Id);
                    m_TTSServiceHost.Kill();
                }
            }
            catch (Exception e)
            {
                Logger.Log(LoggingEventType.Critical, "Caught exception: \r\n", e, MethodInfo.GetCurrentMethod());
            }
        }

        # endregion
        # region Private Methods
        # region TTS
        # region Recovery
        private void StartTTSService()
        {
            Logger.Log(LoggingEventType.Information, "Starting TTS Service.", MethodInfo.GetCurrentMethod());

            // We need to make sure no other process is running since we don't have a mutex for this thing
            foreach (Process process in Process.GetProcesses())
            {
                // Every running process whose name starts with TTSServiceHost is killed first, so
                // only the process started below serves the client.
                if (process.ProcessName.StartsWith("TTSServiceHost"))
                {
                    Logger.Log(LoggingEventType.Information, "Had to kill existing TTS Service PID " + process.Id, MethodInfo.GetCurrentMethod());
                    process.Kill();
                }
            }

            m_TTSServiceHost = new Process();
            m_TTSServiceHost.StartInfo.FileName = Path.Combine(FileSystem.ActivityCenterRootPath, "TTSServiceHost.exe");
            m_TTSServiceHost.StartInfo.WorkingDirectory = FileSystem.ActivityCenterRootPath;
            m_TTSServiceHost.StartInfo.CreateNoWindow = true;
            // UseShellExecute has to be false for CreateNoWindow to take effect.
            m_TTSServiceHost.StartInfo.UseShellExecute = false;
            m_TTSServiceHost.Start();
            Logger.Log(LoggingEventType.Information, "Started new TTS service with PID"
                                                     + m_TTSServiceHost.Id+" in StartTTSService()");
        }

        /// <summary>
        /// Asks the host to close through the client, kills the host if it is still alive, and then
        /// starts the same Process object again. Only the CommunicationException from the close
        /// request is caught; other exceptions propagate to the caller.
        /// </summary>
        private void RelaunchTTSService()
        {
            Logger.Log(LoggingEventType.Information, "Restarting TTS Service.", MethodInfo.GetCurrentMethod());
            if (m_TTSclient != null)
            {
                try
                {
                    m_TTSclient.CloseServer();
                }
                catch (System.ServiceModel.CommunicationException)
                {
                    Logger.Log("Caught expected exception when hard-closing the server.");
                }
            }

            if (!m_TTSServiceHost.HasExited)
            {
                Logger.Log(LoggingEventType.Information, "RelaunchTTSService killing existing TTS service with PID "
                                                         + m_TTSServiceHost.Id);
                m_TTSServiceHost.Kill();
            }
            m_TTSServiceHost.Start();

            Logger.Log(LoggingEventType.Information, "RelaunchTTSService new TTS service has PID "
                                                                 + m_TTSServiceHost.Id);
            
            // Starts the grace period during which DispatchAudio plays nothing. The flag is
            // cleared by the first packet that arrives more than five seconds after the host's
            // start time.
            m_TTSRestarting = true;
            // The client is created directly rather than through InitTTSClient, so the keep-alive
            // timer keeps running, and its next tick uses this instance.
            m_TTSclient = new TTSServiceClient();

            // Clearing the flag lets CheckTTSServiceMemory schedule another restart if the working
            // set grows past the limit again.
            m_TTSRestartScheduled = false;
        }

        /// <summary>
        /// Runs before each packet on versions other than 6.0. An exited host is relaunched
        /// immediately, while an oversized host is only flagged and waits for the restart timer.
        /// </summary>
        private void CheckTTSServiceMemory()
        {
            // Check to see if the process has exited, restart if it has
            if (m_TTSServiceHost.HasExited)
            {
                this.RelaunchTTSService();
            }

            //Timer if its been more than x seconds since started set m_TTSRestarting to false
            if (DateTime.Now - m_TTSServiceHost.StartTime > m_TTSStartupDuration)
            {
                m_TTSRestarting = false;
            }
            // Check to see if we already scheduled a restart, dont schedule if already scheduled
            if (m_TTSRestartScheduled == false)
            {
                // Check to see if the working set is over our threshold, restart if it has
                m_TTSServiceHost.Refresh();
                if (m_TTSServiceHost.WorkingSet64 > MAX_TTS_WORKINGSET)
                {
                    m_TTSRestartScheduled = true;
                }
            }
        }

        #endregion

        # endregion
        # endregion

        /// <summary>
        /// Values of the audioMode attribute, parsed ignoring case. None and Random are handled in
        /// DispatchAudio, while Speak, Spell and File go on to HandleAudio.
        /// </summary>
        public enum AudioMode
        {
            None,
            Speak,
            Spell,
            File,
            Random
        }
    }
}
