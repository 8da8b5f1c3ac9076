/*
 * Typed DataTable and DataRow classes for the Folder and ContentPack tables. Each table's
 * constructor fixes its name and column order. Its override of NewRowFromBuilder makes every row
 * it creates an instance of the matching row class, including rows added from a plain value array,
 * and that class's getters cast the stored column values. The table adapters fill these tables by
 * column position, so the column order here must match their SELECT lists.
 */
using System;
using System.Data;

namespace CM.SQLCE
{
    /// <summary>
    /// Typed tables of the content database, one row type per table that TableContent.CreateDatabase makes.
    /// </summary>
    public partial class Content
    {
        public partial class FolderDataTable : TypedTableBase<FolderRow>
        {
            /// <summary>
            /// Column order matters here: FolderTableAdapter's Fill adds each result row by
            /// position, in the order ID, Title, ParentId.
            /// </summary>
            public FolderDataTable()
            {
                TableName = "Folder";
                Columns.Add("ID", typeof(Guid));
                Columns.Add("Title", typeof(string));
                Columns.Add("ParentId", typeof(Guid));
            }

            public int Count { get { return Rows.Count; } }

            /// <summary>
            /// The DataTable calls this whenever it makes a row, so Rows holds FolderRow objects
            /// that callers can cast to.
            /// </summary>
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return new FolderRow(builder);
            }

            protected override Type GetRowType()
            {
                return typeof(FolderRow);
            }
        }

        public partial class FolderRow : DataRow
        {
            internal FolderRow(DataRowBuilder builder) : base(builder)
            {
            }

            /// <summary>
            /// A DBNull stored in a column makes the matching cast throw InvalidCastException, so
            /// these getters expect every column to hold a value.
            /// </summary>
            public Guid ID { get { return (Guid)this["ID"]; } }
            public string Title { get { return (string)this["Title"]; } }
            public Guid ParentId { get { return (Guid)this["ParentId"]; } }
        }

        public partial class ContentPackDataTable : TypedTableBase<ContentPackRow>
        {
            /// <summary>
            /// These are the same seven columns, in the same order, as ContentPackTableAdapter's
            /// SELECT list.
            /// </summary>
            public ContentPackDataTable()
            {
                TableName = "ContentPack";
                Columns.Add("ID", typeof(Guid));
                Columns.Add("ZalvinexGuid", typeof(Guid));
                Columns.Add("FolderId", typeof(Guid));
                Columns.Add("Thumbnail", typeof(string));
                Columns.Add("Name", typeof(string));
                Columns.Add("Title", typeof(string));
                Columns.Add("Description", typeof(string));
            }

            public int Count { get { return Rows.Count; } }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return new ContentPackRow(builder);
            }

            protected override Type GetRowType()
            {
                return typeof(ContentPackRow);
            }
        }

        public partial class ContentPackRow : DataRow
        {
            internal ContentPackRow(DataRowBuilder builder) : base(builder)
            {
            }

            public Guid ID { get { return (Guid)this["ID"]; } }
            public Guid ZalvinexGuid { get { return (Guid)this["ZalvinexGuid"]; } }
            public Guid FolderId { get { return (Guid)this["FolderId"]; } }
            public string Thumbnail { get { return (string)this["Thumbnail"]; } }
            public string Name { get { return (string)this["Name"]; } }
            public string Title { get { return (string)this["Title"]; } }
            public string Description { get { return (string)this["Description"]; } }
        }
    }
}
