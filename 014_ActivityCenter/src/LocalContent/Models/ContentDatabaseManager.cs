/*
 * Keeps a single shared content database behind a static wrapper that raises events whenever
 * folders or content packs change. On first use, GetContentDatabase builds the database file from
 * the archives root if the file is absent, then creates one TableContentWithEvents for the
 * process. On later calls it reopens the wrapper's inner TableContent if DisposeContentDatabase
 * closed it. The wrapper forwards ITableContent calls to the inner TableContent, and after each
 * add, move, rename, remove or successful retrieve it raises the matching event. Protected items
 * come from the registry's default content guid; they are read once and passed to each inner
 * TableContent. Searches can also run on a background thread through an IAsyncResult object.
 */
using System;
using System.IO;
using System.Collections.Generic;

using mivaVel.Table;

using CM;
using CM.SQLCE;
using CM.TableData;

using ActivityCenter.ZALVINEX;
using mivaVel.Table.Utilities;

namespace ActivityCenter.LocalContent.Models
{
    class ContentDatabaseManager
    {
        /// <summary>
        /// Null until the first GetContentDatabase call. After that it stays set for the rest of
        /// the process, even after DisposeContentDatabase, which closes only the inner database.
        /// </summary>
        private static TableContentWithEvents m_Implementation = null;

        /// <summary>
        /// Creates an empty database file and registers each subfolder of the archives root as a
        /// content pack. When a subfolder is named exactly Default (an ordinal, case-sensitive
        /// match), its new pack guid is stored in the registry, where LoadProtectedItems later
        /// picks it up.
        /// </summary>
        private static void CreateAndPopulateContentDatabase(string databasePath)
        {
            TableContent.CreateDatabase(databasePath);

            // Opened with an empty protected list and closed by the using block, so the file is
            // free when the wrapper opens it again.
            using (TableContent database = new TableContent(databasePath, new List<Guid>()))
            {
                string sourceFolderPath = FileSystem.ArchivesRootPath;

                string[] directories = Directory.GetDirectories(sourceFolderPath);

                foreach (string directory in directories)
                {
                    // Each subfolder of the archives root becomes a pack in the root folder, with
                    // no ZALVINEX guid and no thumbnail.
                    Guid newContentGuid = database.AddExistingContentPack(directory, Guid.Empty, string.Empty, database.RootFolderId);

                    DirectoryInfo dirInfo = new DirectoryInfo(directory);

                    if (dirInfo.Name == "Default")
                    {
                        mivaVel.Table.Utilities.Registry.DefaultContentGuid = newContentGuid;
                    }
                }
            }
        }

        /// <summary>
        /// Throws NullReferenceException if called before GetContentDatabase has created the
        /// wrapper. After that it returns the list loaded by the first CreateDBObject, or null
        /// while CreateDBObject has not run.
        /// </summary>
        public static List<Guid> GetProtectedItems()
        {
            return m_Implementation.ProtectedItems;
        }

        /// <summary>
        /// Every call returns the same wrapper instance, opened and ready to use.
        /// </summary>
        public static ITableContent GetContentDatabase()
        {
            if (m_Implementation != null)
            {
                // After DisposeContentDatabase the inner database is null; reopening it here means
                // callers always get a wrapper with an open database.
                if (!m_Implementation.IsDBObjectCreated)
                {
                    m_Implementation.CreateDBObject();
                }
                return m_Implementation;
            }

            string sourceFolderPath = FileSystem.ArchivesRootPath;

            // The file name is appended directly, so ArchivesRootPath must end with a separator: a
            // root of Archives\ gives Archives\TableContent.sdf.
            string databasePath = sourceFolderPath + "TableContent.sdf";

            // The database is built and populated only when its file is missing. An existing file
            // is used as is, so archive subfolders added later are not registered here.
            if (!File.Exists(databasePath))
            {
                CreateAndPopulateContentDatabase(databasePath);
            }

            m_Implementation = new TableContentWithEvents(databasePath);

            m_Implementation.CreateDBObject();

            return m_Implementation;
        }

        /// <summary>
        /// Closes only the inner TableContent. The wrapper and its event subscribers remain, and
        /// the next GetContentDatabase reopens the file.
        /// </summary>
        public static void DisposeContentDatabase()
        {
            if (m_Implementation != null)
            {
                m_Implementation.DisposeDBObject();
            }
        }

        /// <summary>
        /// Wraps a TableContent so that changes can be observed. Subscribers live on the wrapper
        /// and therefore survive DisposeDBObject and CreateDBObject cycles.
        /// </summary>
        public class TableContentWithEvents : ITableContent
        {
            private string m_DatabasePath;

            private TableContent m_InternalDB;

            public List<Guid> ProtectedItems
            {
                get;
                private set;
            }

            #region Events

            public event EventHandler<TableItemInfo> OnActivityAdded;
            public event EventHandler<TableItemInfo> OnActivityOpened;
            public event EventHandler<TableItemInfo> OnActivityRenamed;
            public event EventHandler<TableItemInfo> OnActivityDeleted;

            public event EventHandler<TableItemInfo> OnFolderAdded;
            public event EventHandler<TableItemInfo> OnFolderDeleted;
            public event EventHandler<TableItemInfo> OnFolderRenamed;

            public event EventHandler<TableItemInfo> OnItemMoved;

            /// <summary>
            /// Event payload holding the affected item's id and a folder guid. For creates, adds
            /// and moves that guid is the parent or target folder; removes, renames and opens pass
            /// Guid.Empty.
            /// </summary>
            public class TableItemInfo : EventArgs
            {
                private Guid m_Guid;

                private Guid m_ParentFolder;

                public TableItemInfo(Guid guid, Guid parentFolder)
                {
                    m_Guid = guid;
                    m_ParentFolder = parentFolder;
                }

                public Guid ID
                {
                    get
                    {
                        return m_Guid;
                    }
                }

                public Guid ParentFolder
                {
                    get
                    {
                        return m_ParentFolder;
                    }
                }
            }

            #endregion

            #region Constructor

            /// <summary>
            /// Nothing is opened here. CreateDBObject must run before the forwarding members, which
            /// dereference m_InternalDB.
            /// </summary>
            public TableContentWithEvents(string databasePath)
            {
                m_DatabasePath = databasePath;
                m_InternalDB = null;
                ProtectedItems = null;
            }

            /// <summary>
            /// Builds the protected list from the registry's default content guid and leaves it out
            /// when it is Guid.Empty, so the list holds zero or one entry.
            /// </summary>
            private List<Guid> LoadProtectedItems()
            {
                List<Guid> result = new List<Guid>();

                Guid defaultContentGuid = mivaVel.Table.Utilities.Registry.DefaultContentGuid;
                if (defaultContentGuid != Guid.Empty)
                {
                    result.Add(defaultContentGuid);
                }

                return result;
            }

            #endregion

            #region DBObject Manipulation
            public bool IsDBObjectCreated
            {
                get
                {
                    return (m_InternalDB != null);
                }
            }

            /// <summary>
            /// ProtectedItems is loaded only on the first call and reused on every reopen, so a
            /// later change to the registry value is not seen by this wrapper.
            /// </summary>
            public void CreateDBObject()
            {
                if (ProtectedItems == null)
                {
                    ProtectedItems = LoadProtectedItems();
                }

                m_InternalDB = new TableContent(m_DatabasePath, ProtectedItems);
            }

            /// <summary>
            /// A second call finds m_InternalDB null and does nothing.
            /// </summary>
            public void DisposeDBObject()
            {
                if (m_InternalDB != null)
                {
                    m_InternalDB.Dispose();
                    m_InternalDB = null;
                }
            }
            #endregion
            #region ITableContent Members

            public Guid RootFolderId
            {
                get
                {
                    return m_InternalDB.RootFolderId;
                }
            }

            /// <summary>
            /// Each mutating member raises its event only after the inner call returns, so a call
            /// that throws raises no event.
            /// </summary>
            public Guid CreateFolder(Guid parentId, string name)
            {
                Guid newFolderId = m_InternalDB.CreateFolder(parentId, name);

                if (OnFolderAdded != null)
                {
                    OnFolderAdded(this, new TableItemInfo(newFolderId, parentId));
                }

                return newFolderId;
            }

            public FolderData GetFolderData(Guid folderId)
            {
                return m_InternalDB.GetFolderData(folderId);
            }

            public FolderData[] GetSubFolders(Guid folderId)
            {
                return m_InternalDB.GetSubFolders(folderId);
            }

            public ContentPackData[] GetContentPacks(Guid folderId)
            {
                return m_InternalDB.GetContentPacks(folderId);
            }

            public ContentPackData GetContentPackByZalvinexGuid(Guid zalvinexGuid)
            {
                return m_InternalDB.GetContentPackByZalvinexGuid(zalvinexGuid);
            }

            public ContentPackData GetContentPackData(Guid contentPackId)
            {
                return m_InternalDB.GetContentPackData(contentPackId);
            }

            /// <summary>
            /// The event is raised whatever guid the inner add returns, including Guid.Empty.
            /// </summary>
            public Guid AddExistingContentPack(string sourcePath, Guid ZalvinexGuid, string thumbnail, Guid targetFolderId)
            {
                Guid newContentId = m_InternalDB.AddExistingContentPack(sourcePath, ZalvinexGuid, thumbnail, targetFolderId);

                if (OnActivityAdded != null)
                {
                    OnActivityAdded(this, new TableItemInfo(newContentId, targetFolderId));
                }

                return newContentId;
            }
            /// <summary>
            /// Unlike AddExistingContentPack, this treats a Guid.Empty result as a failed add: no
            /// fixup runs and no event is raised.
            /// </summary>
            public Guid AddTableContentFile(string sourcePath, Guid ZalvinexGuid, string thumbnail, Guid targetFolderId, string targetFolderName)
            {
                Guid newContentId = m_InternalDB.AddTableContentFile(sourcePath, ZalvinexGuid, thumbnail, targetFolderId, targetFolderName);

                ContentSyncModel contentSyncModel = new ContentSyncModel();
                // A failed add (empty guid) has no pack to look up or repair.
                if (newContentId != Guid.Empty)
                {
                    ContentPackData cpData = m_InternalDB.GetContentPackData(newContentId);
                    // Runs FixupAppsMissingContent on the pack's folder under the archives root,
                    // using the name the database stored; a pack named Maths gives
                    // ArchivesRootPath combined with Maths.
                    contentSyncModel.FixupAppsMissingContent(Path.Combine( mivaVel.Table.Utilities.FileSystem.ArchivesRootPath, cpData.Name ));
                }

                if (OnActivityAdded != null && newContentId != Guid.Empty)
                {
                    OnActivityAdded(this, new TableItemInfo(newContentId, targetFolderId));
                }

                return newContentId;
            }

            public void MoveContentPack(Guid contentPackId, Guid targetFolderId)
            {
                m_InternalDB.MoveContentPack(contentPackId, targetFolderId);

                if (OnItemMoved != null)
                {
                    OnItemMoved(this, new TableItemInfo(contentPackId, targetFolderId));
                }
            }

            public void RemoveContentPack(Guid contentPackId, bool bDeleteFiles)
            {
                m_InternalDB.RemoveContentPack(contentPackId, bDeleteFiles);

                if (OnActivityDeleted != null)
                {
                    // Removals pass Guid.Empty as the folder, so handlers cannot learn from this
                    // event where the pack used to be.
                    OnActivityDeleted(this, new TableItemInfo(contentPackId, Guid.Empty));
                }
            }

            public void MoveFolder(Guid folderId, Guid targetFolderId)
            {
                m_InternalDB.MoveFolder(folderId, targetFolderId);

                if (OnItemMoved != null)
                {
                    OnItemMoved(this, new TableItemInfo(folderId, targetFolderId));
                }
            }

            public void RemoveFolder(Guid folderId)
            {
                m_InternalDB.RemoveFolder(folderId);

                if (OnFolderDeleted != null)
                {
                    OnFolderDeleted(this, new TableItemInfo(folderId, Guid.Empty));
                }
            }

            public void RenameFolder(Guid folderId, string name)
            {
                m_InternalDB.RenameFolder(folderId, name);

                if (OnFolderRenamed != null)
                {
                    OnFolderRenamed(this, new TableItemInfo(folderId, Guid.Empty));
                }
            }

            public void RenameContentPack(Guid contentPackId, string name)
            {
                m_InternalDB.RenameContentPack(contentPackId, name);

                if (OnActivityRenamed != null)
                {
                    OnActivityRenamed(this, new TableItemInfo(contentPackId, Guid.Empty));
                }
            }

            public IEnumerable<ContentPackData> SearchForContentPack(Guid folderId, string name, bool bRecursive)
            {
                return m_InternalDB.SearchForContentPack(folderId, name, bRecursive);
            }

            /// <summary>
            /// Starts the search on a new thread and returns at once. The search is always
            /// recursive. The callback runs on that worker thread and is invoked without a null
            /// check, so callers must pass one.
            /// </summary>
            public IAsyncResult BeginSearchForContentPack(Guid folderId, string name, AsyncCallback callback, object state)
            {
                AsyncSearchForContent AContent = new AsyncSearchForContent(folderId, name, m_InternalDB, callback, state);
                AContent.Start();
                return AContent;
            }

            public IEnumerable<ContentPackData> EndSearchForContentPack(IAsyncResult aResult)
            {
                // Returns null for an IAsyncResult that BeginSearchForContentPack did not create.
                // It does not block: until IsCompleted is true, Result is still null, so call it
                // from the callback or after AsyncWaitHandle is signalled.
                AsyncSearchForContent ASearch = aResult as AsyncSearchForContent;
                if (ASearch == null)
                {
                    return null;
                }

                return ASearch.Result;
            }

            public string GetThumbnailPath(Guid contentPackId)
            {
                return m_InternalDB.GetThumbnailPath(contentPackId);
            }
            #endregion

            class AsyncSearchForContent : IAsyncResult
            {
                private Guid m_folderId;
                private string m_name;
                private ITableContent m_engine;
                private AsyncCallback m_callback;
                private object m_aState;

                /// <summary>
                /// Written on the worker thread before the volatile m_IsCompleted is set, so a
                /// reader that sees completion also sees the result.
                /// </summary>
                IEnumerable<ContentPackData> m_Result;
                System.Threading.Thread m_Thread;
                System.Threading.ManualResetEvent m_WaitHandle = new System.Threading.ManualResetEvent(false);
                volatile bool m_IsCompleted;

                #region IAsyncResult Members

                public object AsyncState
                {
                    get { return m_aState; }
                }

                public System.Threading.WaitHandle AsyncWaitHandle
                {
                    get { return m_WaitHandle; }
                }

                public bool CompletedSynchronously
                {
                    // The search never runs on the calling thread.
                    get { return false; }
                }

                public bool IsCompleted
                {
                    get { return m_IsCompleted; }
                }

                #endregion

                public AsyncSearchForContent(Guid folderId, string name, ITableContent engine, AsyncCallback callback, object aState)
                {
                    this.m_folderId = folderId;
                    this.m_name = name;
                    this.m_engine = engine;
                    this.m_callback = callback;
                    this.m_aState = aState;
                }

                public IEnumerable<ContentPackData> Result
                {
                    get
                    {
                        return m_Result;
                    }
                }

                public void Start()
                {
                    m_Thread = new System.Threading.Thread(ExecuteSearch);
                    m_Thread.Start();
                }

                /// <summary>
                /// The order matters: store the result, mark completion, release waiters, and only
                /// then run the callback, so the callback can call EndSearchForContentPack and get
                /// the result.
                /// </summary>
                private void ExecuteSearch()
                {
                    m_Result = m_engine.SearchForContentPack(m_folderId, m_name, true);

                    m_IsCompleted = true;
                    m_WaitHandle.Set();

                    m_callback(this);
                }
            }

            /// <summary>
            /// Raises OnActivityOpened only when the inner retrieve reports success; a false result
            /// is passed through with no event.
            /// </summary>
            public bool RetrieveContentPack(Guid contentPackId, string targetPath)
            {
                if (m_InternalDB.RetrieveContentPack(contentPackId, targetPath))
                {
                    if (OnActivityOpened != null)
                    {
                        OnActivityOpened(this, new TableItemInfo(contentPackId, Guid.Empty));
                    }
                    return true;
                }
                return false;
            }


            /// <summary>
            /// Checks the cached list, which is null until CreateDBObject has run, so calling this
            /// earlier throws.
            /// </summary>
            public bool IsProtected(Guid guid)
            {
                return ProtectedItems.Contains(guid);
            }
        }
    }

}
