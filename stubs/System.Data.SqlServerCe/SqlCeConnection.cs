// Stand-in for System.Data.SqlServerCe.SqlCeConnection (SQL Server Compact): opens the file as an SQLite database.
using System;
using System.Data.Common;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public class SqlCeConnection : IDisposable
    {
        internal readonly SqliteConnection Inner;

        public SqlCeConnection(string connectionString)
        {
            Inner = new SqliteConnection("Data Source=" + DataSourceOf(connectionString) + ";Version=3");
        }

        /// <summary>
        /// The file named by "Data Source" (or "DataSource"); the other SQL Server Compact keys have no SQLite meaning.
        /// </summary>
        internal static string DataSourceOf(string connectionString)
        {
            var builder = new DbConnectionStringBuilder { ConnectionString = connectionString };
            object value;
            if (builder.TryGetValue("Data Source", out value) || builder.TryGetValue("DataSource", out value))
            {
                return (string)value;
            }
            throw new ArgumentException("The connection string names no Data Source.");
        }

        public void Open()
        {
            Inner.Open();
        }

        public void Close()
        {
            Inner.Close();
        }

        public SqlCeTransaction BeginTransaction()
        {
            return new SqlCeTransaction(Inner.BeginTransaction());
        }

        public void Dispose()
        {
            Inner.Dispose();
        }
    }
}
