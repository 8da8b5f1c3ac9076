// Stand-in for System.Data.SqlServerCe.SqlCeTransaction and CommitMode (SQL Server Compact): an SQLite transaction.
using System;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public enum CommitMode
    {
        Deferred,
        Immediate
    }

    public class SqlCeTransaction : IDisposable
    {
        private readonly SqliteTransaction m_Inner;

        internal SqlCeTransaction(SqliteTransaction inner)
        {
            m_Inner = inner;
        }

        /// <summary>
        /// SQLite writes a commit through at once, so both modes commit the same way.
        /// </summary>
        public void Commit(CommitMode mode)
        {
            m_Inner.Commit();
        }

        /// <summary>
        /// A transaction disposed without a commit is rolled back.
        /// </summary>
        public void Dispose()
        {
            m_Inner.Dispose();
        }
    }
}
