using System;
using System.Net;
using System.Net.Sockets;

namespace OverlayTcpServer
{

    /// <summary>
    /// Represent a basic async generic TCP server
    /// </summary>
    /// <seealso cref="System.Net.Sockets.TcpListener"/>
    public sealed class OverlayServer : IDisposable
    {
        #region Members

        private int m_listeningPort;
        private TcpListener m_server;
        private ConnectionHandler m_connectionHandler;
        private bool m_running;

        #endregion

        #region Constructors

        /// <summary>
        /// Initialize a new instance of OverlayServer
        /// </summary>
        /// <param name="listeningPort">Listening port</param>
        /// <param name="msgHandler">IMessageHandler</param>
        public OverlayServer(int listeningPort, IMessageHandler msgHandler)
        {
            m_connectionHandler = new ConnectionHandler(msgHandler);
            m_listeningPort = listeningPort;
            // Binds to loopback only, so only processes on this machine can connect.
            m_server = new TcpListener(IPAddress.Loopback, listeningPort);
            m_running = false;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Start server.
        /// <remarks>
        /// Listening-port and message handler are injected via constructor of this instance.
        /// </remarks>
        /// </summary>
        public void Start()
        {
            // m_server is always set by the constructor, so this check never fires unless the
            // field is cleared elsewhere.
            if (m_server == null)
            {
                Console.WriteLine("No server was instantiated. Aborting START.");
                return;
            }
            m_running = true;
            // Start listening before posting the first accept.
            m_server.Start();
            m_server.BeginAcceptTcpClient(new AsyncCallback(AcceptTcpClient), m_server);
            Console.WriteLine("Server started listening on port " + m_listeningPort);
        }

        /// <summary>
        /// Stop the server
        /// </summary>
        public void Stop()
        {
            m_running = false;
            // Stopping the listener completes the pending accept. The callback then sees m_running
            // false and returns before it calls EndAcceptTcpClient.
            m_server.Stop();
            // Clients are disconnected after the listener stops, so no new client can be added
            // during the sweep.
            m_connectionHandler.DisconnectAllClients();
        }

        /// <summary>
        /// Disppopse the server
        /// </summary>
        public void Dispose()
        {
            // Stop runs only while the server is running, so a second Dispose does nothing.
            if (m_running)
                Stop();
        }
        #endregion

        #region Callbacks - AsyncMethods

        /// <summary>
        /// Function that acceptings a new tcp client 
        /// </summary>
        /// <param name="ar">AsyncCallback</param>
        private void AcceptTcpClient(IAsyncResult ar)
        {
            // Checked before EndAcceptTcpClient, because that call would throw on a stopped
            // listener.
            if (!m_running)
            {
                return;
            }
            TcpListener listener = (TcpListener)ar.AsyncState;
            TcpClient client = null;
            try
            {
                client = listener.EndAcceptTcpClient(ar);
            }
            catch (ObjectDisposedException)
            {
                return;
            }
            catch (SocketException)
            {
                // The incoming connection failed; keep accepting others.
            }
            if (client != null)
                m_connectionHandler.AddClient(client);
            // Re-arms the accept, so there is always exactly one pending accept while the server
            // is running.
            try
            {
                listener.BeginAcceptTcpClient(new AsyncCallback(AcceptTcpClient), listener);
            }
            catch (ObjectDisposedException)
            {
            }
            catch (InvalidOperationException)
            {
            }
        }

        #endregion
    }
}
