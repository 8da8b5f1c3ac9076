/*
 * Tracks the connected Client objects for a server. AddClient wraps each accepted TcpClient and
 * removes it from the list when it reports disconnection, and DisconnectAllClients closes and
 * drops every tracked client.
 */
using System;
using System.Net.Sockets;
using System.Collections.Generic;

namespace OverlayTcpServer
{
    /// <summary>
    /// Represent a storage for a valid clients.
    /// <remarks>This is a simple class that not provide any thread safety</remarks>
    /// </summary>
    sealed class ConnectionHandler
    {
        private ClientsList<Client> m_clients;
        private IMessageHandler m_messageHandler;    // Message handler 

        public ConnectionHandler(IMessageHandler msgHandler)
        {
            m_clients = new ClientsList<Client>();
            m_messageHandler = msgHandler;
        }

        public void DisconnectAllClients()
        {
            // GetAll returns a copy, so removing clients inside this loop does not disturb the
            // iteration.
            foreach (var client in m_clients.GetAll())
            {
                if (client.m_tcpClient.Client.Connected)
                {
                    try{
                        client.m_tcpClient.Client.Disconnect(false);
                    }catch(Exception){ }
                }
                m_clients.Remove(client);
            }
        }

        #region Operations
        public void AddClient(TcpClient client)
        {
            var newClient = new Client(client, m_messageHandler);
            newClient.ClientDisconnected += () =>
            {
                m_clients.Remove(newClient);
            };
            m_clients.Add(newClient);
        }
        #endregion
    }
}
