using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Ink;
using System.Threading;
using System.Net.Sockets;
using System.IO;
using System.Windows.Threading;

using mivaVel.Content;

namespace mivaVel.Overlay
{
    /// <summary>
    /// Sends XML requests to a local overlay service over TCP and runs each caller's callback on
    /// the caller's dispatcher once the service acks the packet token, after MAX_TIMEOUT ms, or
    /// when sending fails.
    /// Callbacks are queued on the caller's dispatcher at Send priority, in the order they come,
    /// without the sending or ack thread waiting for them (the client runs under Mono too, whose
    /// Dispatcher.Invoke from another thread never returns).
    /// </summary>
    public class OverlayClient
    {
        private class OverlayCallback
        {
            public Dispatcher Dispatcher;
            public Action Action;
            public DateTime SentTime;
        }

        public const int overlayServerPort = 32123;

        public const string PACKET = "Packet";
        public const string TOKEN = "token";

        public const string ROOT = "Root";
        public const string COMPLIMENT_NODE = "Compliment";
        public const string INSTRUCTION_NODE = "Instruction";
        public const string AUDIO_NODE = "Audio";
        public const string AUDIO_STOP = "AudioStop";

        public const string AUDIO_MODE = "audioMode";
        public const string AUDIO_CONTENT = "audioContent";

        public const string INSTRUCTION_TEXT = "text";
        public const string REPLAY_COMPLIMENT = "ReplayCompliment";

        private const string HOST = "localhost";
        /// <summary>
        /// Milliseconds, about 18 s, to wait for an ack before the callback is run anyway; also the
        /// idle poll period of the ack thread.
        /// </summary>
        private const int MAX_TIMEOUT = 18000;

        private TcpClient m_Client;
        private Dictionary<int, OverlayCallback> m_Callbacks;
        private object m_packetTokenLock = new object();
        private int m_PacketToken;

        private Thread m_CallbacksThread;
        private AutoResetEvent m_CallbacksThreadWait;

       /// <summary>
       /// Create a new OverlayClient object.
       /// </summary>
        public OverlayClient()
        {
            // Failures are swallowed so the UI can run without the overlay service; sending
            // reconnects later.
            try
            {
                m_Callbacks = new Dictionary<int, OverlayCallback>();
                // Background thread, so it never keeps the process alive on exit.
                m_CallbacksThread = new Thread( ProcessAcknowledgements );
                m_CallbacksThread.IsBackground = true;
                m_CallbacksThreadWait = new AutoResetEvent( false );
                m_CallbacksThread.Start();

                m_PacketToken = 0;

                ConnectOverlayClient();
            }
            catch (Exception)
            {
            }
        }

        private void ConnectOverlayClient()
        {
            try
            {
                m_Client = new TcpClient( HOST, overlayServerPort );
            }
            catch (Exception)
            {
            }
        }

        public void PlayInstruction(string text, AudioMode audioMode, string audioContent, Action callback)
        {
            XElement root = new XElement(ROOT);

            XElement instruction = new XElement(INSTRUCTION_NODE);
            if (text == null)
                text = "";
            instruction.Add(new XAttribute(INSTRUCTION_TEXT, text));
            root.Add(instruction);

            if (audioMode != AudioMode.None)
            {
                // A file name with no backslash is taken as relative to the app content folder; a
                // null audioContent throws here.
                if (audioMode == AudioMode.File && audioContent.IndexOf('\\') == -1 )
                {
                    ContentManager cm = new ContentManager();
                    audioContent = cm.GetContentFolderForApp() + audioContent;
                }

                XElement audio = new XElement(AUDIO_NODE);
                audio.Add(new XAttribute(AUDIO_MODE, audioMode.ToString()));
                if (audioContent != null)
                    audio.Add(new XAttribute(AUDIO_CONTENT, audioContent));
                root.Add(audio);
            }

            this.SendMessageToOverlay(root, callback);
        }

        public void PlayCompliment(Action callback)
        {
            XElement root = new XElement( ROOT );
            XElement compliment = new XElement( COMPLIMENT_NODE );
            root.Add( compliment );
            this.SendMessageToOverlay( root, callback );
        }

        public void ReplayCompliment(Action callback)
        {
            XElement replay = new XElement(REPLAY_COMPLIMENT);
            this.SendMessageToOverlay(replay, callback);
        }

        public void PlayAudio( AudioMode audioMode, string audioContent, Action callback )
        {
            if (audioMode != AudioMode.None)
            {
                // Unlike PlayInstruction, File content is always prefixed, even when it already
                // holds a path.
                if (audioMode == AudioMode.File)
                {
                    ContentManager cm = new ContentManager();
                    audioContent = cm.GetContentFolderForApp() + audioContent;
                }

                XElement audio = new XElement(AUDIO_NODE);
                audio.Add(new XAttribute(AUDIO_MODE, audioMode.ToString()));
                if (audioContent != null)
                    audio.Add(new XAttribute(AUDIO_CONTENT, audioContent));

                this.SendMessageToOverlay(audio, callback);
            }
            else
            {
                // Nothing is sent for AudioMode.None, so the callback runs at once on the calling
                // thread.
                if (callback != null)
                    callback();
            }
        }

        public void StopAudio()
        {
            XElement stop = new XElement(AUDIO_STOP);

            this.SendMessageToOverlay( stop, null );
        }

        private void SendMessageToOverlay(XElement element, Action callback)
        {
            Action<XElement, Action, Dispatcher> function = this.DoSendMessageToOverlay;
            // Sends on a thread-pool thread so the UI thread never blocks on the socket; the
            // calling dispatcher is captured for running the callback.
            function.BeginInvoke( element, callback, Dispatcher.CurrentDispatcher, null, null );
        }

        private void DoSendMessageToOverlay(XElement element, Action callback, Dispatcher dispatcher)
        {
            XDocument doc = new XDocument();
            XElement packet = new XElement( PACKET );
            doc.Add( packet );
            
            XAttribute packetToken;
            int token = 0;

            lock( m_packetTokenLock )
            {
                // Tokens start at 1 and rise by one for each packet; the lock keeps the increment
                // and read together so each packet gets its own token.
                Interlocked.Increment( ref m_PacketToken );
                packetToken = new XAttribute( TOKEN, m_PacketToken );
                token = m_PacketToken;
            }

            packet.Add( packetToken );

            // A Root wrapper is dropped and its children become direct children of Packet.
            if( element.Name == ROOT )
            {
                packet.Add( element.Elements() );
            }
            else
            {
                packet.Add( element );
            }

            if( m_Client == null || m_Client.Connected == false )
            {
                this.ConnectOverlayClient();
            }

            if (m_Client != null && m_Client.Connected)
            {
                string str = doc.ToString();
                // UTF-16 text with no length prefix or delimiter; the reader splits packets on
                // Packet tags instead.
                byte[] data = Encoding.Unicode.GetBytes( str );
                try
                {
                    NetworkStream stream = m_Client.GetStream();
                    stream.Write(data, 0, data.Length);
                }
                catch (Exception)
                {
                    // Unable to send the message, immediately call the callback.
                    if (callback != null)
                        dispatcher.BeginInvoke(DispatcherPriority.Send, callback);
                }

                // Add the callback to the list to be invoked on ack.
                this.m_Callbacks.Add( token, new OverlayCallback() { Action = callback, Dispatcher = dispatcher, SentTime = DateTime.Now } );
                // Wakes the ack thread so it begins reading for the new token.
                this.m_CallbacksThreadWait.Set();
            }
            else
            {
                // Not connected.
                if (callback != null)
                    dispatcher.BeginInvoke(DispatcherPriority.Send, callback);
            }
        }

        private void ProcessAcknowledgements()
        {
            while (true)
            {
                // First, check through the outstanding callbacks to get if there any that has timed-out.
                foreach (KeyValuePair<int, OverlayCallback> pair in m_Callbacks)
                {
                    if (pair.Value.Action != null)
                    {
                        TimeSpan elapsedTime = DateTime.Now - pair.Value.SentTime;
                        if (elapsedTime.TotalMilliseconds > MAX_TIMEOUT)
                        {
                            pair.Value.Dispatcher.BeginInvoke(DispatcherPriority.Send, pair.Value.Action);
                            pair.Value.Action = null;
                        }
                    }
                }

                // Reads only while a callback is pending, waiting a second at most for an ack so the
                // timeout scan above keeps running; otherwise it sleeps until woken by a send or the
                // timeout elapses.
                if (this.m_Client != null && this.m_Client.Connected && this.m_Callbacks.Count > 0)
                {
                    try
                    {
                        NetworkStream stream = this.m_Client.GetStream();
                        if (!this.m_Client.Client.Poll(1000000, SelectMode.SelectRead))
                            continue;

                        // The other end will send back a well-formed string of:
                        // <packet><token></token></packet>
                        byte[] msg = new byte[1024];
                        int bytesRead = stream.Read(msg, 0, msg.Length);
                        string serverResp = Encoding.Unicode.GetString(msg, 0, bytesRead);

                        // Use a Regex to split all the responses into individual xml strings.
                        Regex rx = new Regex("(<Packet.*?</Packet>)", RegexOptions.Singleline);
                        // Only the matched Packets are read: text between them (the service's
                        // "Exception Thrown" notes) would fail to parse and lose the acks after it.
                        // A packet cut off at the 1024-byte buffer edge is not matched.
                        string[] allResponses = rx.Matches( serverResp ).Cast<Match>().Select( m => m.Value ).ToArray();

                        foreach (string responseStr in allResponses)
                        {
                            if (!String.IsNullOrEmpty(responseStr))
                            {
                                XDocument response = XDocument.Parse(responseStr);
                                XElement packetElement = response.Element( PACKET );
                                if (packetElement != null)
                                {
                                    XAttribute tokenAttrib = packetElement.Attribute( TOKEN );
                                    if (tokenAttrib != null)
                                    {
                                        // A timed-out entry stays in the map with a null Action,
                                        // so a late ack removes it without running the callback a
                                        // second time.
                                        int serverToken = Int32.Parse(tokenAttrib.Value);
                                        if (this.m_Callbacks.ContainsKey(serverToken))
                                        {
                                            // Invoke the callback.
                                            if (this.m_Callbacks[serverToken].Action != null)
                                                this.m_Callbacks[serverToken].Dispatcher.BeginInvoke(DispatcherPriority.Send, this.m_Callbacks[serverToken].Action);

                                            // Remove the callback from our list.
                                            this.m_Callbacks.Remove(serverToken);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // Lost communication with the server. Call pending callbacks.
                        if (this.m_Client.Connected == false)
                        {
                            // On disconnect every callback not yet run is run once, then all
                            // entries are dropped.
                            foreach (KeyValuePair<int, OverlayCallback> pair in m_Callbacks)
                                if (pair.Value.Action != null)
                                    pair.Value.Dispatcher.BeginInvoke(DispatcherPriority.Send, pair.Value.Action);
                            m_Callbacks.Clear();
                        }
                    }
                }
                else
                {
                    // No connection or no callbacks to wait for, wait for a bit and try again.
                    this.m_CallbacksThreadWait.WaitOne( MAX_TIMEOUT );
                }
            }
        }
    }
}
