/*
 * Keeps values in a dictionary keyed by ids from GuidGenerator.GenerateNew, and every method locks
 * the dictionary, so calls from several threads run one at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace OverlayTcpServer
{
    /// <summary>
    /// ClientsList represent a safe list.
    /// </summary>
    /// <remarks>This implmentation of safe list is based on simple <see cref="System.Collections.Generic.Dictionary{TKey,TValue}"/> object</remarks>
    /// <typeparam name="T">Strong type that represent a client</typeparam>
    class ClientsList<T>
    {
        private Dictionary<int, T> m_clients;

        public ClientsList()
        {
            m_clients = new Dictionary<int, T>();
        }

        #region Operations

        /// <summary>
        /// The id is generated outside the lock; it is returned so a caller can later use
        /// Remove(int) or Get.
        /// </summary>
        public int Add(T newClient)
        {
            int id = GuidGenerator.GenerateNew();
            lock (m_clients)
            {
                m_clients.Add(id, newClient);
            }
            return id;
        }

        public void Remove(T oldClient)
        {
            int id = 0;
            lock (m_clients)
            {
                foreach (KeyValuePair<int, T> kpair in m_clients)
                {
                    // Finds the first entry whose value Equals oldClient; if none matches, id
                    // stays 0 and the removal is done with key 0.
                    if (kpair.Value.Equals(oldClient))
                    {
                        id = kpair.Key;
                        break;
                    }
                }
                m_clients.Remove(id);
            }
        }

        public void Remove(int clientId)
        {
            lock (m_clients)
            {
                m_clients.Remove(clientId);
            }
        }

        public T Get(int clientId)
        {
            // Returns default(T), which is null for reference types, when the id is unknown.
            T client = default(T);
            lock (m_clients)
            {
                if (m_clients.ContainsKey(clientId))
                    client = m_clients[clientId];
            }
            return client;
        }

        public List<T> GetAll()
        {
            List<T> clients;
            lock (m_clients)
            {
                // ToList copies the values under the lock, so callers can iterate the snapshot
                // while others add or remove entries.
                clients = m_clients.Values.ToList();
            }
            return clients;
        }

        #endregion
    }

}
