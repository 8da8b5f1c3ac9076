/*
 * Wraps one accepted TcpClient in a chain of asynchronous reads. The constructor starts the first
 * BeginRead, and each ReadCallback passes the received bytes to the IMessageHandler and then
 * starts the next read into the same 1024-byte buffer. When the peer closes the connection or a
 * read fails, ClientDisconnected is raised so its owner can drop this client.
 */
using System;
using System.Net.Sockets;
using System.IO;

namespace OverlayTcpServer
{
    /// <summary>
    /// Represent a client connected to a server
    /// </summary>
    sealed class Client
    {
        #region Private members

        private const int FRAME_SIZE = 1024;
        private byte[] m_buffer;
        private IMessageHandler m_messageHandler;

        #endregion

        #region Public attributes

        public TcpClient m_tcpClient;

        #endregion 

        #region Callback - EventHandler

        public delegate void ClientDisconnectedEventHandler();
        public event ClientDisconnectedEventHandler ClientDisconnected;

        private AsyncCallback m_callback;

        #endregion

        public Client(TcpClient tcpClient, IMessageHandler msgHandler)
        {
            m_messageHandler = msgHandler;
            m_callback = new AsyncCallback(ReadCallback);
            m_buffer = new byte[FRAME_SIZE];
            m_tcpClient = tcpClient;
            // The TcpClient is passed as the async state so ReadCallback can recover it from
            // ar.AsyncState.
            tcpClient.GetStream().BeginRead(m_buffer, 0, FRAME_SIZE, m_callback, tcpClient);
        }

        #region Network operations

        // Callback for BeginRead
        private void ReadCallback(IAsyncResult ar) {
            TcpClient tcpClient = (TcpClient)ar.AsyncState;
            if (!tcpClient.Connected) {
                NotifyClientDisconnected();
                return;
            }
            int bytesRead = 0;
            try {
                bytesRead = tcpClient.GetStream().EndRead(ar);
            } catch (IOException) {
                ar.AsyncWaitHandle.Close();
                tcpClient.Client.Disconnect(false);
                NotifyClientDisconnected();
                return;
            }
            ar.AsyncWaitHandle.Close();
            // EndRead returning 0 means the remote side closed the stream.
            if (bytesRead == 0) {
                NotifyClientDisconnected();
                return;
            }
            try {
                // m_buffer is reused by the next BeginRead, so the handler must finish with the
                // bytes before this call returns; only the first bytesRead entries are valid.
                m_messageHandler.HandleMessage(m_buffer, bytesRead, tcpClient);
                System.Threading.Thread.Sleep(1);
                tcpClient.GetStream().BeginRead(m_buffer, 0, FRAME_SIZE, m_callback, tcpClient);
            } catch (IOException) {
                ar.AsyncWaitHandle.Close();
                tcpClient.Client.Disconnect(false);
                NotifyClientDisconnected();
            }
        }

        private void NotifyClientDisconnected() {
            if (ClientDisconnected != null)
                ClientDisconnected();
        }

        #endregion

    }
}
