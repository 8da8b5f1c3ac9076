// Stand-in for System.Data.SqlServerCe.SqlCeEngine (SQL Server Compact): the database file is an SQLite file here.
using System;
using System.IO;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public class SqlCeEngine : IDisposable
    {
        private readonly string m_FileName;

        public SqlCeEngine(string connectionString)
        {
            m_FileName = SqlCeConnection.DataSourceOf(connectionString);
        }

        /// <summary>
        /// Creates a new, empty database file; an existing file is refused, as SQL Server Compact does.
        /// </summary>
        public void CreateDatabase()
        {
            if (File.Exists(m_FileName))
            {
                throw new IOException("The database file already exists: " + m_FileName);
            }
            SqliteConnection.CreateFile(m_FileName);
        }

        public void Dispose()
        {
        }
    }
}
