using System.Net.Sockets;

namespace OverlayTcpServer
{
    /// <summary>
    /// IMessageHandler handles the data received from a client connected to a server
    /// </summary>
    public interface IMessageHandler
    {
        /// <summary>
        /// Only the first length bytes of message are valid for this call.
        /// </summary>
        void HandleMessage(byte[] message, int length, TcpClient client);
    }
}
