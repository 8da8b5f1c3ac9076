/*
 * Drives an OverlayServer over real loopback sockets. A Recorder handler captures each message's
 * text together with the TcpClient it arrived on. Two clients send in turn, and the test waits on
 * the recorder's event after each write before it reads the list. Once the server is stopped, the
 * port must refuse connections.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using OverlayTcpServer;
using Xunit;

namespace Tests.OverlayTcpServer
{
    public class OverlayServerTests
    {
        /// <summary>
        /// Handler passed to the server. HandleMessage may run on a server thread, so the list is
        /// locked, and the AutoResetEvent releases the waiting test once per message.
        /// </summary>
        private class Recorder : IMessageHandler
        {
            public readonly List<KeyValuePair<string, TcpClient>> Messages = new List<KeyValuePair<string, TcpClient>>();
            public readonly AutoResetEvent Received = new AutoResetEvent(false);

            public void HandleMessage(byte[] message, int length, TcpClient client)
            {
                lock (Messages)
                    Messages.Add(new KeyValuePair<string, TcpClient>(Encoding.ASCII.GetString(message, 0, length), client));
                Received.Set();
            }
        }

        /// <summary>
        /// Binding to port 0 makes the system choose an unused loopback port. The probe then stops,
        /// so the server can bind that same number.
        /// </summary>
        internal static int FreePort()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        [Fact]
        public void EachClientsBytesReachTheHandlerAndStopEndsListening()
        {
            Recorder recorder = new Recorder();
            int port = FreePort();
            OverlayServer server = new OverlayServer(port, recorder);
            server.Start();

            TcpClient first = new TcpClient("127.0.0.1", port);
            first.GetStream().Write(Encoding.ASCII.GetBytes("hello"), 0, 5);
            // Waiting for each message before the next client connects keeps the list in send
            // order, so index 0 is "hello" and index 1 is "second!".
            Assert.True(recorder.Received.WaitOne(5000));
            TcpClient second = new TcpClient("127.0.0.1", port);
            second.GetStream().Write(Encoding.ASCII.GetBytes("second!"), 0, 7);
            Assert.True(recorder.Received.WaitOne(5000));

            Assert.Equal("hello", recorder.Messages[0].Key);
            Assert.Equal("second!", recorder.Messages[1].Key);
            Assert.NotSame(recorder.Messages[0].Value, recorder.Messages[1].Value);
            // The handler's TcpClient is the server end of first's connection, so its remote end
            // point equals first's local end point.
            Assert.Equal(first.Client.LocalEndPoint, recorder.Messages[0].Value.Client.RemoteEndPoint);

            // Stop ends the listener; closing the clients goes through Socket.Disconnect, which Mono
            // does not carry out on Linux, so only the listener is checked here.
            server.Stop();
            // With the listener stopped, nothing accepts on the port, so the connect attempt fails
            // with SocketException.
            Assert.Throws<SocketException>(() => new TcpClient("127.0.0.1", port));
        }
    }
}
