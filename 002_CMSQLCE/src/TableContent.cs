/*
 * Keeps a tree of folders and content packs in a SQL Server Compact database file, and keeps each
 * pack's files as a directory beside that file. The constructor opens one connection, and the
 * three typed table adapters share it. Each write runs through TransactOperation, which wraps a
 * single adapter call in a transaction that commits immediately. Before storing titles, names and
 * thumbnail paths, FixedWidth pads or cuts them to the fixed nchar column widths, and every read
 * trims them again. Move, rename and remove silently skip ids in the protected list. The static
 * CreateDatabase builds the file, tables and indexes before an instance is opened on it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.SqlServerCe;
using System.Data.SqlClient;
using System.IO;
using System.Runtime.InteropServices;
using CM.TableData;
using CM.SQLCE.ContentTableAdapters;

namespace CM.SQLCE
{
    /// <summary>
    /// Holds an open database connection from construction until Dispose, so instances must be
    /// disposed to release the file.
    /// </summary>
    public class TableContent : ITableContent, IDisposable
    {      
        /// <summary>
        /// Connection string built once from the database path; the engine and the shared
        /// connection both use it.
        /// </summary>
        private string mConnect;
        /// <summary>
        /// Directory that holds the database file; pack folders are created and located under it by
        /// each pack's stored Name.
        /// </summary>
        private string mContentPath;
        
        private SqlCeEngine mEngine;
        private SqlCeConnection mConnection;
        
        /// <summary>
        /// The three adapters run on mConnection rather than opening connections of their own.
        /// </summary>
        private ContentTableAdapters.ContentPackTableAdapter mContentPackTable;
        private ContentTableAdapters.FolderTableAdapter mFolderTable;
        private ContentTableAdapters.ActivityTableAdapter mActivityTable;

        /// <summary>
        /// Fixed id of the root folder; GetFolderData answers for it without a query, and
        /// SearchForContentPack treats it as the whole database.
        /// </summary>
        Guid mRoot = new Guid("{F7308414-3238-4a28-8770-8B7A23E97976}");
        /// <summary>
        /// Ids that the move, rename and remove methods leave untouched; the reference is kept as
        /// passed and must not be null, because those methods call Contains on it.
        /// </summary>
        private List<Guid> m_ProtectedItems;

        public TableContent(string fileName, List<Guid> protectedItems)
        {
            FileInfo fileInfo = new FileInfo(fileName);
            // A relative file name resolves against the current directory, so the content path is
            // always absolute.
            mContentPath = fileInfo.Directory.FullName;

            mConnect = BuildConnectionString(fileName);

            mEngine = new SqlCeEngine(mConnect);
            mConnection = new SqlCeConnection(mConnect);
            // Opened before the adapters are given the connection, and held open for the object's
            // lifetime.
            mConnection.Open();

            mContentPackTable = new ContentPackTableAdapter();
            mContentPackTable.Connection = mConnection;

            mFolderTable = new FolderTableAdapter();
            mFolderTable.Connection = mConnection;

            mActivityTable = new ActivityTableAdapter();
            mActivityTable.Connection = mConnection;

            m_ProtectedItems = protectedItems;
        }

        public Guid RootFolderId { get { return mRoot; } }

        private static string BuildConnectionString(string fullPath)
        {
            // The path is quoted so that spaces in it survive; CreateDatabase and the constructor
            // build the same string, so both open the file with matching settings.
            return string.Format("Data Source=\"{0}\"; AutoShrink Threshold =\"100\"", fullPath);
        }

        private delegate void TransactableOperation();

        /// <summary>
        /// Runs one operation in its own transaction; if the operation throws, Commit is skipped
        /// and disposing the uncommitted transaction rolls it back.
        /// </summary>
        private void TransactOperation(TransactableOperation operation)
        {
            using (SqlCeTransaction transaction = mConnection.BeginTransaction())
            {              
                operation();
                // Immediate mode flushes the commit to the file before returning, instead of
                // deferring the write.
                transaction.Commit(CommitMode.Immediate);
            }
        }

        public bool IsProtected(Guid itemId)
        {
            return false;
        }

        /// <summary>
        /// Creates a folder row under parentId with a new id and returns that id; the parent id is
        /// stored exactly as given.
        /// </summary>
        public Guid CreateFolder(Guid parentId, string name)
        {
            Guid newFolderGuid = Guid.NewGuid();

            // The title is padded to the column width, so "Docs" is stored followed by spaces up
            // to MaxTitleLength.
            string title = FixedWidth(name, Parameters.MaxTitleLength);

            TransactOperation(() =>
            {
                mFolderTable.Insert(newFolderGuid, title, parentId);
            });

            return newFolderGuid;
        }

        public FolderData GetFolderData(Guid folderId)
        {
            // The root has no row of its own, so its data is built here with an empty parent and
            // title.
            if (folderId.Equals(RootFolderId ))
            {
                return new FolderData { ID = folderId, ParentId = Guid.Empty, Title = string.Empty};
            }


            using (Content.FolderDataTable table = mFolderTable.GetFolderById(folderId))
            {
                if (table.Count > 0)
                {
                    Content.FolderRow row = table.First();
                    // The title is trimmed to drop the nchar padding added by FixedWidth.
                    return new FolderData { ID = row.ID, ParentId = row.ParentId, Title = row.Title.Trim() };
                }
                else
                {
                    // Unknown ids yield null rather than an exception; FolderExists relies on
                    // this.
                    return null;
                }
            }
        }


        /// <summary>
        /// Returns only the direct children whose ParentId equals folderId, or an empty array when
        /// there are none.
        /// </summary>
        public FolderData[] GetSubFolders(Guid folderId)
        {
            List<FolderData> folders = new List<FolderData>();
            using (Content.FolderDataTable table = mFolderTable.GetFolderByParentId(folderId))
            {
                foreach (Content.FolderRow row in table)
                {
                    var folderData = new FolderData();
                    folderData.ID = row.ID;
                    folderData.ParentId = row.ParentId;
                    folderData.Title = row.Title.Trim();
                    folders.Add(folderData);
                }
            }
            return folders.ToArray();
        }

        public void MoveFolder(Guid folderId, Guid targetFolderId)
        {
            // A protected id makes the call return quietly, with no error reported to the caller.
            if (m_ProtectedItems.Contains(folderId))
            {
                return;
            }

            TransactOperation(() =>
            {
                // The adapter takes the new parent first and the folder id second.
                mFolderTable.ChangeParent(targetFolderId, folderId);
            });
        }

        public void RemoveFolder(Guid folderId)
        {
            if (m_ProtectedItems.Contains(folderId))
            {
                return;
            }

            // Subfolders are removed depth first before their parent, each by a recursive call
            // that checks protection again and commits its own transactions.
            FolderData[] subFolders = GetSubFolders(folderId);
            foreach (FolderData subFolder in subFolders)
            {
               RemoveFolder(subFolder.ID);
            }

            ContentPackData[] cps = GetContentPacks(folderId);
            foreach (ContentPackData cp in cps)
            {
                // Packs in the folder are removed together with their directories on disk.
                RemoveContentPack(cp.ID, true);
            }

            TransactOperation(() =>
            {
                // The folder's own row is deleted last, after its children have been handled.
                mFolderTable.Delete(folderId);
            });
        }

        public void RenameFolder(Guid folderId, string name)
        {
            if (m_ProtectedItems.Contains(folderId))
            {
                return;
            }

            TransactOperation(() =>
            {
                mFolderTable.Rename(FixedWidth(name, Parameters.MaxTitleLength), folderId);
            });
        }

        /// <summary>
        /// Registers a pack directory that already exists at sourcePath without copying any files;
        /// the directory name becomes both the pack's Name and its Title.
        /// </summary>
        public Guid AddExistingContentPack(string sourcePath, Guid ZalvinexGuid,string thumbnail, Guid targetFolderId)
        {
            if (thumbnail == string.Empty)
            {
                // If no thumbnail is specified, use conventions to 
                // figure it out by looking in the Home subdirectory 

                thumbnail = DetermineThumbnail(sourcePath);
            }

            thumbnail = FixedWidth(thumbnail, Parameters.MaxFilenameLength);

            DirectoryInfo contentPackDirInfo = new DirectoryInfo(sourcePath);
            // Name is later combined with mContentPath to find the pack's directory, in
            // RemoveContentPackFolder and RetrieveContentPack.
            string name = FixedWidth(contentPackDirInfo.Name, Parameters.MaxFilenameLength);
            string title = FixedWidth(contentPackDirInfo.Name, Parameters.MaxTitleLength);

            Guid newGuid = Guid.NewGuid();

            TransactOperation(() =>
            {
                // The description is stored empty; only the other columns come from the arguments.
                mContentPackTable.Insert(newGuid, ZalvinexGuid, targetFolderId, thumbnail, name, title, "");
            });
            return newGuid;
        }

        /// <summary>
        /// Looks under Home for icon.png, then Background.png, then Background.jpg, and returns the
        /// full path of the first one that exists, or an empty string if none does.
        /// </summary>
        private string DetermineThumbnail(string sourcePath)
        {
            string[] thumbnailPostfices = { Path.Combine("Home", "icon.png"), 
                                            Path.Combine("Home", "Background.png"), 
                                            Path.Combine("Home", "Background.jpg") };

            foreach (string postFix in thumbnailPostfices)
            {
                string potentialPath = Path.Combine(sourcePath, postFix);
                if (File.Exists(potentialPath))
                {
                    return potentialPath;
                }
            }

            return String.Empty;
        }
        
        /// <summary>
        /// Unzips a package into a new directory under the content path and registers it; any
        /// exception from unpacking or inserting is swallowed, and Guid.Empty is returned instead
        /// of an id.
        /// </summary>
        public Guid AddTableContentFile(string sourcePath, Guid ZalvinexGuid, string thumbnail, Guid targetFolderId, string targetFolderName)
        {
            UnpackedContentData ucData;

            Guid newGuid = Guid.NewGuid();

            try
            {
                ucData = UnpackContentPack(sourcePath, thumbnail, targetFolderName);
                // The thumbnail path, either found or copied, is stored in full and padded to the
                // filename width.
                thumbnail = FixedWidth(ucData.mThumbnailPath, Parameters.MaxFilenameLength);

                DirectoryInfo dirInfo = new DirectoryInfo(ucData.mTargetFolder);
                // The directory name includes any collision suffix, so Name matches the real
                // folder while Title keeps the plain name; if "Math" already exists, Name is "Math
                // (1)" and Title is "Math".
                string dirName = dirInfo.Name;

                string name = FixedWidth(dirName, Parameters.MaxFilenameLength);
                string title = FixedWidth(ucData.mTitle, Parameters.MaxTitleLength);

                TransactOperation(() =>
                {
                    mContentPackTable.Insert(newGuid, ZalvinexGuid, targetFolderId, thumbnail, name, title, "");
                });
                return newGuid;
            }
            catch (System.Exception )
            {
                return Guid.Empty;
            }
        }

        /// <summary>
        /// Lists only the packs directly in folderId; subfolders are not searched.
        /// </summary>
        public ContentPackData[] GetContentPacks(Guid folderId)
        {
            var contentPacks = new List<ContentPackData>();

            using (Content.ContentPackDataTable table = mContentPackTable.GetContentPacksByFolder(folderId))
            {
                foreach (Content.ContentPackRow row in table)
                {
                    ContentPackData data = ContentPackDataFromContentPackRow(row);
                    contentPacks.Add(data);
                }
            }
            return contentPacks.ToArray();
        }

        /// <summary>
        /// If several rows share the id, the first one returned is used; null means there is no
        /// match.
        /// </summary>
        public ContentPackData GetContentPackByZalvinexGuid(Guid zalvinexGuid)
        {
            ContentPackData contentPackData = null;

            using ( Content.ContentPackDataTable table = mContentPackTable.GetDataByZalvinexGuid(zalvinexGuid))
            {
                if (table.Count > 0)
                {
                    contentPackData = ContentPackDataFromContentPackRow(table.First());
                }
                else
                {
                    return null;
                }
            }

            return contentPackData;
        }

        public ContentPackData GetContentPackData(Guid contentPackId)
        {
            // Returns null for an unknown pack id; callers such as GetThumbnailPath,
            // ContentPackExists and RetrieveContentPack test for that.
            using (Content.ContentPackDataTable contentPackTable = mContentPackTable.GetContentPackByGUID(contentPackId))
            {
                if (contentPackTable.Count > 0)
                {
                    ContentPackData cpData = ContentPackDataFromContentPackRow(contentPackTable.First());
                    return cpData;
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// The stored thumbnail path of the pack, or null for an unknown id.
        /// </summary>
        public string GetThumbnailPath(Guid contentPackId)
        {
            ContentPackData cpData = GetContentPackData(contentPackId);
            return (cpData != null) ? cpData.Thumbnail : null;
        }

        /// <summary>
        /// Copies a row into a ContentPackData and trims every text column to remove the
        /// fixed-width padding.
        /// </summary>
        private ContentPackData ContentPackDataFromContentPackRow(Content.ContentPackRow row)
        {
            var contentPackData = new ContentPackData();
            contentPackData.ID = row.ID;
            contentPackData.ZalvinexGuid = row.ZalvinexGuid;
            contentPackData.FolderId = row.FolderId;
            contentPackData.Thumbnail = row.Thumbnail.Trim();
            contentPackData.Name = row.Name.Trim();
            contentPackData.Title = row.Title.Trim();
            contentPackData.Description = row.Description.Trim();

            return contentPackData;
        }

        /// <summary>
        /// Result of UnpackContentPack: the name and title derived from the package, the thumbnail
        /// path, and the directory actually created.
        /// </summary>
        private class UnpackedContentData 
        {
            public string mName;
            public string mTitle;
            public string mThumbnailPath;
            public string mTargetFolder;
        }

        private UnpackedContentData UnpackContentPack(string sourcePath, string thumbnail, string targetFolderName)
        {
            string targetName = targetFolderName;
            // With no target name given, the package file name without its extension is used, so
            // "C:\in\Math.zip" gives "Math".
            if (string.IsNullOrEmpty(targetName))
            {
                FileInfo PackageFile = new FileInfo(sourcePath);
                targetName = Path.GetFileNameWithoutExtension(PackageFile.Name);
            }
            

            UnpackedContentData data = new UnpackedContentData();
            data.mName = targetName;
            data.mTitle = targetName;

            string targetFolder = Path.Combine(mContentPath, targetName);
            int index = 1;
            // Appends a counter until a free directory name is found: if "Math" and "Math (1)"
            // both exist, the loop stops at "Math (2)".
            while (Directory.Exists(targetFolder))
            {
                targetFolder = Path.Combine(mContentPath, string.Format("{0} ({1})", targetName, index));
                ++index;
            }
            data.mTargetFolder = targetFolder;

            // Creates the target directory
            Directory.CreateDirectory(targetFolder);

            try
            {
                mivaVel.Table.Utilities.FileSystem.Unzip(sourcePath, targetFolder, "");
            }
            catch (Exception)
            {
                // If extraction fails, the new directory and any partial contents are deleted, and
                // the same exception is rethrown to the caller.
                Directory.Delete(targetFolder, true);
                throw;
            }
            
            string homeFolder = Path.Combine(targetFolder, "Home");
            // Home is created if missing, so that the thumbnail copy below has a place to go.
            if (!Directory.Exists(homeFolder))
            {
                Directory.CreateDirectory(homeFolder);
            }

            if (String.IsNullOrEmpty(thumbnail))
            {
                // With no thumbnail supplied, the extracted Home folder is searched by the usual
                // file names.
                data.mThumbnailPath = DetermineThumbnail(targetFolder);
            }
            else
            {
                // Thumbnail has been provided. Copy to the location normally expected.

                string thumbnailPath = Path.Combine(homeFolder, "thumbnail.png");
                // The supplied file is copied rather than moved, and any existing thumbnail.png is
                // overwritten.
                File.Copy(thumbnail, thumbnailPath, true);
                data.mThumbnailPath = thumbnailPath;
            }

            return data;
        }

        public void MoveContentPack(Guid contentPackId, Guid targetFolderId)
        {
            if (m_ProtectedItems.Contains(contentPackId))
            {
                return;
            }

            TransactOperation(() =>
            {
                // The adapter takes the target folder first and the pack id second.
                mContentPackTable.ChangeParentFolder(targetFolderId, contentPackId);
            });
        }

        public void RemoveContentPack(Guid contentPackId, bool bDeleteFiles)
        {
            if (m_ProtectedItems.Contains(contentPackId))
            {
                return;
            }

            // The files are deleted before the row, using the stored Name to find the pack's
            // directory.
            if (bDeleteFiles)
            {
                ContentPackData cpData = GetContentPackData(contentPackId);
                RemoveContentPackFolder(cpData);
            }


            TransactOperation(() =>
            {
                mContentPackTable.Delete(contentPackId);
            });
        }

        private void RemoveContentPackFolder(ContentPackData contentPack)
        {
            // The stored Name was trimmed on read, so it matches the directory name created for
            // the pack.
            string cpFolder = Path.Combine(mContentPath, contentPack.Name);

            if (Directory.Exists(cpFolder))
            {
                try
                {
                    // Errors while deleting are caught and ignored, so RemoveContentPack still
                    // goes on to delete the row.
                    Directory.Delete(cpFolder, true);
                }
                catch (System.Exception)
                {               
                }
            }
        }

        public void RenameContentPack(Guid contentPackId, string name)
        {
            if (m_ProtectedItems.Contains(contentPackId))
            {
                return;
            }

            TransactOperation(() =>
            {
                // Only the title changes; Name and the directory on disk stay the same, so file
                // lookups by Name keep working.
                mContentPackTable.SetTitle(FixedWidth(name, Parameters.MaxTitleLength), contentPackId);
            });
        }

        public IEnumerable<ContentPackData> SearchForContentPack(Guid folderId, string name, bool bRecursive)
        {
            // Surrounds the term with LIKE wildcards for a contains match, so "alg" becomes
            // "%alg%".
            string searchName = "%" + name + "%";
            // Recursive search below a folder other than the root walks the subtree; recursive
            // search from the root queries every pack; a non-recursive search covers only that
            // folder's direct packs.
            if ((bRecursive) && (folderId != RootFolderId))
            {
                List<ContentPackData> allFolderContents = new List<ContentPackData>();
                allFolderContents.AddRange(SearchUnderFolder(folderId, searchName));  
                return allFolderContents;
            }
            Content.ContentPackDataTable table;
            if ((bRecursive) && (folderId == RootFolderId))
            {
                // Searching recursively from the root matches across all packs whatever folder
                // they are in.
                table = mContentPackTable.GetDataBySearchTerm(searchName);
            }
            else  // Not recursive in this folder
            {
                table = mContentPackTable.GetContentBySearchTermInFolder(searchName, folderId);
            }

            var contentPacks = new List<ContentPackData>();
            foreach (Content.ContentPackRow row in table)
            {
                ContentPackData data = ContentPackDataFromContentPackRow(row);
                contentPacks.Add(data);
            }
            // The table is disposed only after its rows have been copied into ContentPackData
            // objects.
            table.Dispose();
            return contentPacks;
        }

        /// <summary>
        /// Collects the folder's own matches first, then recurses into each subfolder, so a
        /// parent's results come before those of its descendants.
        /// </summary>
        private IEnumerable<ContentPackData> SearchUnderFolder(Guid folderId, string name)
        {
            List<ContentPackData> cps = new List<ContentPackData>();

            using (Content.ContentPackDataTable table = mContentPackTable.GetContentBySearchTermInFolder(name, folderId))
            {
                foreach (Content.ContentPackRow row in table)
                {
                    ContentPackData data = ContentPackDataFromContentPackRow(row);
                    cps.Add(data);
                }
            }

            {
                FolderData[] subFolders = GetSubFolders(folderId);
                foreach (FolderData data in subFolders)
                {
                    cps.AddRange(SearchUnderFolder(data.ID, name));
                }
                 return cps;
            }
        }

        /// <summary>
        /// Makes a pack's directory appear at targetPath as a symbolic link, after deleting any
        /// directory already at that path along with its contents; returns false for an unknown id,
        /// a missing pack folder or a failed link.
        /// </summary>
        public bool RetrieveContentPack(Guid contentPackId, string targetPath)
        {
            ContentPackData cpData = GetContentPackData(contentPackId);
            if (cpData != null)
            {
                string cpFolder = Path.Combine(mContentPath, cpData.Name);
                if (!Directory.Exists(cpFolder))
                {
                    return false;
                }

                if (Directory.Exists(targetPath))
                {
                    Directory.Delete(targetPath, true);
                }

                // A trailing backslash is dropped, so "C:\out\Pack\" becomes "C:\out\Pack" and the
                // link is created under that name.
                if (targetPath.Last() == '\\')
                {
                    targetPath = targetPath.Substring(0, targetPath.Length - 1);
                }

                // The link path is passed first and the existing pack folder second.
                bool ok = mivaVel.Table.Utilities.Utilities.CreateSymbolicLink(targetPath, cpFolder);
                if (ok)
                {
                    return true;
                }
                else
                {
                    Marshal.GetLastWin32Error();
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Releases the adapters first, then the shared connection, then the engine; each field is
        /// set to null, so a second Dispose does nothing.
        /// </summary>
        public void Dispose()
        {
            if (mActivityTable != null)
            {
                mActivityTable.Dispose();
                mActivityTable = null;
            }

            if (mFolderTable != null)
            {
                mFolderTable.Dispose();
                mFolderTable = null;
            }

            if (mContentPackTable != null)
            {
                mContentPackTable.Dispose();
                mContentPackTable = null;
            }

            if (mConnection != null)
            {
                mConnection.Dispose();
                mConnection = null;
            }

            if (mEngine != null)
            {
                mEngine.Dispose();
                mEngine = null;
            }
        }

        /// <summary>
        /// Creates a database at fileName, deleting any file already there, then creates the
        /// Folder, ContentPack and Activity tables and their indexes; run this before opening a new
        /// path with the constructor.
        /// </summary>
        public static void CreateDatabase(string fileName)
        {
            if (File.Exists(fileName))
            {
                File.Delete(fileName);
            }

            string connectionString = BuildConnectionString(fileName);

            using (SqlCeEngine engine = new SqlCeEngine(connectionString))
            {
                engine.CreateDatabase();

                using (SqlCeConnection connection = new SqlCeConnection(connectionString))
                {
                    connection.Open();

                    string folderMetadata = CreateFolderDataCommandText();

                    using (SqlCeCommand command = new SqlCeCommand(folderMetadata, connection))
                    {
                        command.ExecuteNonQuery();
                    }

                    // ParentId is indexed to match the lookups of folders by parent.
                    CreateIndices("Folder", new string[] { "ParentId" }, connection);


                    string contentPackMetadata = CreateContentPackDataCommandText();

                    using (SqlCeCommand command = new SqlCeCommand(contentPackMetadata, connection))
                    {
                        command.ExecuteNonQuery();
                    }

                    // Indexes cover lookups by the Zalvinex id, by folder and by title.
                    CreateIndices("ContentPack", new string[] { "ZalvinexGuid", "FolderId", "Title" }, connection);

                    string activityData = CreateActivityDataCommandText();
                    using (SqlCeCommand command = new SqlCeCommand(activityData, connection))
                    {
                        command.ExecuteNonQuery();
                    }

                    CreateIndices("Activity", new string[] { "Title", "ContentPackId" }, connection);
                }
            }

        }

        private static void CreateIndices(string table, string[] columns, SqlCeConnection connection)
        {
            foreach (string column in columns)
            {
                CreateIndex(table, column, connection);
            }
        }

        /// <summary>
        /// Each index is named after its table and column, as index names are shared by the whole
        /// database.
        /// </summary>
        private static void CreateIndex(string table, string column, SqlCeConnection connection)
        {
            // The column is placeholder 0 and the table is placeholder 1, so ("ContentPack",
            // "FolderId") gives "CREATE INDEX ContentPack_FolderId ON ContentPack (FolderId)".
            string commandString = string.Format("CREATE INDEX {1}_{0} ON {1} ({0})", column, table);
            using (SqlCeCommand command = new SqlCeCommand(commandString, connection))
            {
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Activity columns use the same fixed widths as the other tables; the ContentPackId column
        /// holds a pack's id.
        /// </summary>
        private static string CreateActivityDataCommandText()
        {
            var commandText = new StringBuilder();

            commandText.Append("CREATE TABLE Activity (");
            commandText.Append("ID uniqueidentifier PRIMARY KEY, ");
            commandText.AppendFormat("Title nchar({0}), ", Parameters.MaxTitleLength);
            commandText.AppendFormat("FolderInContentPack nchar({0}), ", Parameters.MaxFilenameLength);
            commandText.AppendFormat("Application nchar({0}), ", Parameters.MaxFilenameLength);
            commandText.Append("ContentPackId uniqueidentifier )");
            return commandText.ToString();
        }

        private static string CreateContentPackDataCommandText()
        {
            var commandText = new StringBuilder();
            commandText.Append("CREATE TABLE ContentPack (");
            commandText.Append("ID uniqueidentifier PRIMARY KEY, ");
            commandText.Append("ZalvinexGuid uniqueidentifier, ");
            commandText.Append("FolderId uniqueidentifier, ");
            // The nchar columns always hold their full width, which is why writes go through
            // FixedWidth and reads trim.
            commandText.AppendFormat("Thumbnail nchar({0}), ", Parameters.MaxFilenameLength);
            commandText.AppendFormat("Name nchar({0}), ", Parameters.MaxFilenameLength);
            commandText.AppendFormat("Title nchar({0}), ", Parameters.MaxTitleLength);
            // Description is variable-length nvarchar, unlike the fixed-width columns above.
            commandText.AppendFormat("Description nvarchar({0}) )", Parameters.MaxDescriptionLength);
            return commandText.ToString();
        }

        private static string CreateFolderDataCommandText()
        {
            var commandText = new StringBuilder();

            commandText.Append("CREATE TABLE Folder (");
            commandText.Append("ID uniqueidentifier PRIMARY KEY, ");
            commandText.AppendFormat("Title nchar({0}), ", Parameters.MaxTitleLength);
            commandText.Append("ParentId uniqueidentifier)");

            return commandText.ToString();
        }

        private bool ContentPackExists(Guid contentPackId)
        {
            return (null != GetContentPackData(contentPackId));
        }

        private bool FolderExists(Guid folderId)
        {
            return (null != GetFolderData(folderId));
        }

        /// <summary>
        /// Cuts or right-pads a string to exactly length characters; with a length of 5, "Algebra"
        /// becomes "Algeb" and "Art" becomes "Art" plus two spaces; initial must not be null.
        /// </summary>
        private string FixedWidth(string initial, int length)
        {
            
            if (initial.Length > length)
            {
                return initial.Substring(0, length);
            }
            else
            {
                return initial.PadRight(length);
            }
        }

        /// <summary>
        /// Empties all three tables one statement at a time, outside TransactOperation, and leaves
        /// pack directories on disk untouched; if one statement fails, any tables already emptied
        /// stay empty.
        /// </summary>
        public void Clear()
        {
            ClearTable("ContentPack");
            ClearTable("Folder");
            ClearTable("Activity");
        }

        private void ClearTable(string table)
        {
            // The table name is put directly into the SQL text; Clear passes only the three fixed
            // table names.
            using (SqlCeCommand command = new SqlCeCommand(string.Format("DELETE FROM {0}", table), mConnection))
            {
                command.ExecuteNonQuery();
            }
        }
    }
}
