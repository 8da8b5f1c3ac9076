// Stand-in for System.Data.SqlServerCe.SqlCeCommand and its parameter collection (SQL Server Compact): an SQLite command.
using System;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public class SqlCeCommand : IDisposable
    {
        private readonly SqliteCommand m_Inner;

        public SqlCeCommand(string commandText, SqlCeConnection connection)
        {
            m_Inner = new SqliteCommand(commandText, connection.Inner);
            Parameters = new SqlCeParameterCollection(m_Inner.Parameters);
        }

        public SqlCeParameterCollection Parameters { get; private set; }

        public int ExecuteNonQuery()
        {
            return m_Inner.ExecuteNonQuery();
        }

        public SqlCeDataReader ExecuteReader()
        {
            return new SqlCeDataReader(m_Inner.ExecuteReader());
        }

        public void Dispose()
        {
            m_Inner.Dispose();
        }
    }

    public class SqlCeParameterCollection
    {
        private readonly SqliteParameterCollection m_Inner;

        internal SqlCeParameterCollection(SqliteParameterCollection inner)
        {
            m_Inner = inner;
        }

        /// <summary>
        /// Unlike SQL Server Compact, whose AddWithValue returns the SqlCeParameter it adds, this
        /// stub returns nothing.
        /// </summary>
        public void AddWithValue(string parameterName, object value)
        {
            m_Inner.AddWithValue(parameterName, value);
        }
    }
}
