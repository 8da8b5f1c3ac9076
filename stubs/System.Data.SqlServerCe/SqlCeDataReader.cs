// Stand-in for System.Data.SqlServerCe.SqlCeDataReader (SQL Server Compact): reads an SQLite result.
using System;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public class SqlCeDataReader : IDisposable
    {
        private readonly SqliteDataReader m_Inner;

        internal SqlCeDataReader(SqliteDataReader inner)
        {
            m_Inner = inner;
        }

        public int FieldCount { get { return m_Inner.FieldCount; } }

        public bool Read()
        {
            return m_Inner.Read();
        }

        public bool IsDBNull(int ordinal)
        {
            return m_Inner.IsDBNull(ordinal);
        }

        public object GetValue(int ordinal)
        {
            return m_Inner.GetValue(ordinal);
        }

        public string GetString(int ordinal)
        {
            return m_Inner.GetString(ordinal);
        }

        public int GetInt32(int ordinal)
        {
            return m_Inner.GetInt32(ordinal);
        }

        /// <summary>
        /// With a null buffer, gives the length of the field.
        /// </summary>
        public long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length)
        {
            return m_Inner.GetBytes(ordinal, dataOffset, buffer, bufferOffset, length);
        }

        public void Dispose()
        {
            m_Inner.Dispose();
        }
    }
}
