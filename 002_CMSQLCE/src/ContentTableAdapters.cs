/*
 * Runs parameterised SQL against the Folder and ContentPack tables of a SQL Server Compact
 * database. Each public method of a derived adapter passes its SQL text and alternating parameter
 * names and values to the base class, which builds a command on the shared Connection. Execute
 * returns the affected row count, and Fill copies every result row by position into a new typed
 * table. The connection is neither opened nor closed here, so its owner must open it before any
 * call.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Data.SqlServerCe;

namespace CM.SQLCE.ContentTableAdapters
{
    /// <summary>
    /// Runs the queries of one table over the connection the owner hands in; values go in as parameters.
    /// </summary>
    public abstract class TableAdapterBase : Component
    {
        public SqlCeConnection Connection { get; set; }

        private SqlCeCommand Command(string commandText, object[] namesAndValues)
        {
            var command = new SqlCeCommand(commandText, Connection);
            for (int i = 0; i < namesAndValues.Length; i += 2)
            {
                command.Parameters.AddWithValue((string)namesAndValues[i], namesAndValues[i + 1]);
            }
            return command;
        }

        /// <summary>
        /// Returns the number of rows affected, so an update or delete whose ID matches no row
        /// returns 0. The command is disposed either way.
        /// </summary>
        protected int Execute(string commandText, params object[] namesAndValues)
        {
            using (SqlCeCommand command = Command(commandText, namesAndValues))
            {
                return command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Each reader row becomes a table row by position, so the SELECT's column order must equal
        /// the table's. The one values array is refilled for every row because Rows.Add builds a
        /// new row from it. With no matching row the table comes back empty.
        /// </summary>
        protected T Fill<T>(T table, string commandText, params object[] namesAndValues) where T : DataTable
        {
            using (SqlCeCommand command = Command(commandText, namesAndValues))
            using (SqlCeDataReader reader = command.ExecuteReader())
            {
                var values = new object[reader.FieldCount];
                while (reader.Read())
                {
                    for (int i = 0; i < values.Length; ++i)
                    {
                        values[i] = reader.GetValue(i);
                    }
                    table.Rows.Add(values);
                }
            }
            return table;
        }
    }

    public class FolderTableAdapter : TableAdapterBase
    {
        /// <summary>
        /// The trailing space lets a WHERE clause be appended directly.
        /// </summary>
        private const string Select = "SELECT ID, Title, ParentId FROM Folder ";

        public int Insert(Guid ID, string Title, Guid ParentId)
        {
            return Execute("INSERT INTO Folder (ID, Title, ParentId) VALUES (@ID, @Title, @ParentId)",
                "@ID", ID, "@Title", Title, "@ParentId", ParentId);
        }

        public Content.FolderDataTable GetFolderById(Guid ID)
        {
            return Fill(new Content.FolderDataTable(), Select + "WHERE ID = @ID", "@ID", ID);
        }

        public Content.FolderDataTable GetFolderByParentId(Guid ParentId)
        {
            return Fill(new Content.FolderDataTable(), Select + "WHERE ParentId = @ParentId", "@ParentId", ParentId);
        }

        /// <summary>
        /// The new parent comes first and the folder's ID second.
        /// </summary>
        public int ChangeParent(Guid ParentId, Guid ID)
        {
            return Execute("UPDATE Folder SET ParentId = @ParentId WHERE ID = @ID", "@ParentId", ParentId, "@ID", ID);
        }

        public int Rename(string Title, Guid ID)
        {
            return Execute("UPDATE Folder SET Title = @Title WHERE ID = @ID", "@Title", Title, "@ID", ID);
        }

        public int Delete(Guid ID)
        {
            return Execute("DELETE FROM Folder WHERE ID = @ID", "@ID", ID);
        }
    }

    public class ContentPackTableAdapter : TableAdapterBase
    {
        /// <summary>
        /// The column order matches ContentPackDataTable, which Fill relies on.
        /// </summary>
        private const string Select = "SELECT ID, ZalvinexGuid, FolderId, Thumbnail, Name, Title, Description FROM ContentPack ";

        public int Insert(Guid ID, Guid ZalvinexGuid, Guid FolderId, string Thumbnail, string Name, string Title, string Description)
        {
            return Execute("INSERT INTO ContentPack (ID, ZalvinexGuid, FolderId, Thumbnail, Name, Title, Description) " +
                           "VALUES (@ID, @ZalvinexGuid, @FolderId, @Thumbnail, @Name, @Title, @Description)",
                "@ID", ID, "@ZalvinexGuid", ZalvinexGuid, "@FolderId", FolderId, "@Thumbnail", Thumbnail,
                "@Name", Name, "@Title", Title, "@Description", Description);
        }

        public Content.ContentPackDataTable GetContentPacksByFolder(Guid FolderId)
        {
            return Fill(new Content.ContentPackDataTable(), Select + "WHERE FolderId = @FolderId", "@FolderId", FolderId);
        }

        public Content.ContentPackDataTable GetDataByZalvinexGuid(Guid ZalvinexGuid)
        {
            return Fill(new Content.ContentPackDataTable(), Select + "WHERE ZalvinexGuid = @ZalvinexGuid", "@ZalvinexGuid", ZalvinexGuid);
        }

        public Content.ContentPackDataTable GetContentPackByGUID(Guid ID)
        {
            return Fill(new Content.ContentPackDataTable(), Select + "WHERE ID = @ID", "@ID", ID);
        }

        /// <summary>
        /// Title is used as the LIKE pattern as given, and no wildcard is added here. So "abc"
        /// matches only the title abc, while "%abc%" matches any title containing it.
        /// </summary>
        public Content.ContentPackDataTable GetDataBySearchTerm(string Title)
        {
            return Fill(new Content.ContentPackDataTable(), Select + "WHERE Title LIKE @Title", "@Title", Title);
        }

        /// <summary>
        /// The same pattern rule as GetDataBySearchTerm applies, limited to packs whose FolderId
        /// equals the one given.
        /// </summary>
        public Content.ContentPackDataTable GetContentBySearchTermInFolder(string Title, Guid FolderId)
        {
            return Fill(new Content.ContentPackDataTable(), Select + "WHERE Title LIKE @Title AND FolderId = @FolderId",
                "@Title", Title, "@FolderId", FolderId);
        }

        public int ChangeParentFolder(Guid FolderId, Guid ID)
        {
            return Execute("UPDATE ContentPack SET FolderId = @FolderId WHERE ID = @ID", "@FolderId", FolderId, "@ID", ID);
        }

        public int SetTitle(string Title, Guid ID)
        {
            return Execute("UPDATE ContentPack SET Title = @Title WHERE ID = @ID", "@Title", Title, "@ID", ID);
        }

        public int Delete(Guid ID)
        {
            return Execute("DELETE FROM ContentPack WHERE ID = @ID", "@ID", ID);
        }
    }

    /// <summary>
    /// The Activity table is made with the database; TableContent runs no query on it.
    /// </summary>
    public class ActivityTableAdapter : TableAdapterBase
    {
    }
}
