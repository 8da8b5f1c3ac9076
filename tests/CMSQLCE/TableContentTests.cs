/*
 * Exercises TableContent, a library of folders and content packs kept in a database file. Each
 * test gets a temporary folder whose _Archives subfolder holds a fresh database. Packs added from
 * .tableContent archives are unpacked next to the database, for example into _Archives/Leaves. The
 * protected-id list is handed over at construction, and one test fills it later and expects those
 * ids to be honoured from then on. MakePack zips a small folder outside _Archives, so any pack
 * files found inside _Archives were put there by the library.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using CM.SQLCE;
using CM.TableData;
using Xunit;

namespace Tests.CMSQLCE
{
    public class TableContentTests : IDisposable
    {
        private readonly string m_Dir;
        private readonly string m_Archives;
        private readonly string m_DbPath;
        private readonly List<Guid> m_Protected = new List<Guid>();
        /// <summary>
        /// Not readonly: one test closes the library, recreates the database file and opens it
        /// again.
        /// </summary>
        private TableContent m_Db;

        public TableContentTests()
        {
            m_Dir = Path.Combine(Path.GetTempPath(), "cmsqlce-" + Guid.NewGuid().ToString("N"));
            m_Archives = Path.Combine(m_Dir, "_Archives");
            Directory.CreateDirectory(m_Archives);
            // The database sits inside the archives folder, so packs unpacked there become its
            // siblings.
            m_DbPath = Path.Combine(m_Archives, "TableContent.sdf");
            TableContent.CreateDatabase(m_DbPath);
            m_Db = new TableContent(m_DbPath, m_Protected);
        }

        public void Dispose()
        {
            // Closed before the folder is deleted, so the database file is no longer in use when
            // it is removed.
            m_Db.Dispose();
            Directory.Delete(m_Dir, true);
        }

        /// <summary>A .tableContent archive (config.xml and Home/icon.png) outside the archives folder.</summary>
        private string MakePack(string name)
        {
            // Each pack gets its own source folder, so MakePack can be called for several names in
            // one test.
            string source = Path.Combine(m_Dir, "src-" + name);
            Directory.CreateDirectory(Path.Combine(source, "Home"));
            File.WriteAllText(Path.Combine(source, "config.xml"), "<Content><Title>" + name + "</Title></Content>");
            File.WriteAllBytes(Path.Combine(source, "Home", "icon.png"), new byte[] { 137, 80, 78, 71 });
            string file = Path.Combine(m_Dir, name + ".tableContent");
            // CreateFromDirectory leaves out the source folder itself, so config.xml and
            // Home/icon.png sit at the root of the archive.
            ZipFile.CreateFromDirectory(source, file);
            return file;
        }

        [Fact]
        public void CreateDatabase_GivesAnEmptyLibraryAndReplacesAnOldFile()
        {
            m_Db.CreateFolder(m_Db.RootFolderId, "Maths");
            // Closed first so the database file is not in use when CreateDatabase replaces it.
            m_Db.Dispose();

            TableContent.CreateDatabase(m_DbPath);
            m_Db = new TableContent(m_DbPath, m_Protected);

            Assert.Empty(m_Db.GetSubFolders(m_Db.RootFolderId));
            // A new database has a root folder with an empty title and no subfolders, so Maths
            // must be gone.
            Assert.Equal(string.Empty, m_Db.GetFolderData(m_Db.RootFolderId).Title);
        }

        [Fact]
        public void Folders_CreateListRenameMoveRemove()
        {
            Guid maths = m_Db.CreateFolder(m_Db.RootFolderId, "Maths");
            Guid fractions = m_Db.CreateFolder(maths, "Fractions");

            Assert.Equal("Maths", m_Db.GetSubFolders(m_Db.RootFolderId).Single().Title);
            FolderData sub = m_Db.GetSubFolders(maths).Single();
            Assert.Equal(fractions, sub.ID);
            Assert.Equal(maths, sub.ParentId);

            m_Db.RenameFolder(fractions, "Halves");
            Assert.Equal("Halves", m_Db.GetFolderData(fractions).Title);

            // Moving Fractions to the root takes it out of Maths, so removing Maths afterwards
            // does not take Fractions along.
            m_Db.MoveFolder(fractions, m_Db.RootFolderId);
            Assert.Empty(m_Db.GetSubFolders(maths));

            m_Db.RemoveFolder(maths);
            Assert.Null(m_Db.GetFolderData(maths));
            Assert.Equal(fractions, m_Db.GetSubFolders(m_Db.RootFolderId).Single().ID);
        }

        [Fact]
        public void Renames_AreCutToTheTitleWidth()
        {
            Guid folder = m_Db.CreateFolder(m_Db.RootFolderId, "Maths");
            Guid pack = m_Db.AddTableContentFile(MakePack("Leaves"), Guid.Empty, "", folder, "");
            // Twenty characters over the limit. Both renames are expected to cut the title to
            // exactly MaxTitleLength rather than refuse it.
            string longName = new string('x', Parameters.MaxTitleLength + 20);

            m_Db.RenameFolder(folder, longName);
            m_Db.RenameContentPack(pack, longName);

            Assert.Equal(Parameters.MaxTitleLength, m_Db.GetFolderData(folder).Title.Length);
            Assert.Equal(Parameters.MaxTitleLength, m_Db.GetContentPackData(pack).Title.Length);
        }

        [Fact]
        public void ContentPack_AddListFindSearchRetitleMoveRemove()
        {
            Guid science = m_Db.CreateFolder(m_Db.RootFolderId, "Science");
            Guid plants = m_Db.CreateFolder(science, "Plants");
            // A fresh id, given to the pack so that GetContentPackByZalvinexGuid can find it
            // again.
            Guid zalvinexGuid = Guid.NewGuid();

            Guid id = m_Db.AddTableContentFile(MakePack("Leaves"), zalvinexGuid, "", plants, "");

            // The pack is unpacked into a folder named after the archive file without its
            // extension.
            string packFolder = Path.Combine(m_Archives, "Leaves");
            Assert.True(File.Exists(Path.Combine(packFolder, "config.xml")));
            ContentPackData listed = m_Db.GetContentPacks(plants).Single();
            Assert.Equal(id, listed.ID);
            Assert.Equal("Leaves", listed.Name);
            // config.xml's Title and the archive name are both Leaves here, so either could be the
            // source of Name and Title.
            Assert.Equal("Leaves", listed.Title);
            Assert.Equal(Path.Combine(packFolder, "Home", "icon.png"), listed.Thumbnail);
            Assert.Equal(listed.Thumbnail, m_Db.GetThumbnailPath(id));
            Assert.Equal(plants, m_Db.GetContentPackData(id).FolderId);
            Assert.Equal(id, m_Db.GetContentPackByZalvinexGuid(zalvinexGuid).ID);

            // Search matches part of the title regardless of case. The last argument says whether
            // subfolders are searched, so from Science the pack in Plants is found only with true.
            Assert.Equal(id, m_Db.SearchForContentPack(m_Db.RootFolderId, "EAV", true).Single().ID);
            Assert.Equal(id, m_Db.SearchForContentPack(science, "eav", true).Single().ID);
            Assert.Empty(m_Db.SearchForContentPack(science, "eav", false));
            Assert.Equal(id, m_Db.SearchForContentPack(plants, "eav", false).Single().ID);

            m_Db.RenameContentPack(id, "Green leaves");
            Assert.Equal("Green leaves", m_Db.SearchForContentPack(plants, "green", false).Single().Title);

            m_Db.MoveContentPack(id, science);
            Assert.Empty(m_Db.GetContentPacks(plants));
            Assert.Equal(id, m_Db.GetContentPacks(science).Single().ID);

            // Passing true removes the unpacked files along with the record, so the Leaves folder
            // must be gone.
            m_Db.RemoveContentPack(id, true);
            Assert.Null(m_Db.GetContentPackData(id));
            Assert.False(Directory.Exists(packFolder));
        }

        [Fact]
        public void AddTableContentFile_TakesAFreeFolderNameAndLeavesNothingOfABadArchive()
        {
            string pack = MakePack("Leaves");
            m_Db.AddTableContentFile(pack, Guid.Empty, "", m_Db.RootFolderId, "");
            Guid second = m_Db.AddTableContentFile(pack, Guid.Empty, "", m_Db.RootFolderId, "");
            // Adding the same archive again finds the name Leaves taken and uses the next free
            // name, Leaves (1).
            Assert.Equal("Leaves (1)", m_Db.GetContentPackData(second).Name);

            string broken = Path.Combine(m_Dir, "Broken.tableContent");
            File.WriteAllText(broken, "not a zip");
            // A file that is not a zip gives Guid.Empty, and no partly made Broken folder is left
            // in the archives.
            Assert.Equal(Guid.Empty, m_Db.AddTableContentFile(broken, Guid.Empty, "", m_Db.RootFolderId, ""));
            Assert.False(Directory.Exists(Path.Combine(m_Archives, "Broken")));
        }

        [Fact]
        public void RemoveFolder_TakesSubfoldersAndTheirPacksWithFiles()
        {
            Guid science = m_Db.CreateFolder(m_Db.RootFolderId, "Science");
            Guid plants = m_Db.CreateFolder(science, "Plants");
            Guid pack = m_Db.AddTableContentFile(MakePack("Leaves"), Guid.Empty, "", plants, "");

            // Removing Science takes Plants with it, along with the Leaves pack in Plants and that
            // pack's files.
            m_Db.RemoveFolder(science);

            Assert.Null(m_Db.GetFolderData(plants));
            Assert.Null(m_Db.GetContentPackData(pack));
            Assert.False(Directory.Exists(Path.Combine(m_Archives, "Leaves")));
        }

        [Fact]
        public void ProtectedItems_AreNotMovedRenamedOrRemoved()
        {
            Guid target = m_Db.CreateFolder(m_Db.RootFolderId, "Target");
            Guid folder = m_Db.CreateFolder(m_Db.RootFolderId, "Default");
            string existing = Path.Combine(m_Archives, "Default");
            Directory.CreateDirectory(Path.Combine(existing, "Home"));
            File.WriteAllBytes(Path.Combine(existing, "Home", "Background.jpg"), new byte[] { 0xFF, 0xD8 });
            // Registers a folder already in _Archives instead of unpacking an archive. With no
            // Home/icon.png there, Home/Background.jpg becomes the thumbnail.
            Guid pack = m_Db.AddExistingContentPack(existing, Guid.Empty, string.Empty, m_Db.RootFolderId);
            Assert.Equal(Path.Combine(existing, "Home", "Background.jpg"), m_Db.GetContentPackData(pack).Thumbnail);
            // Protection is given after both items exist, through the list the library received at
            // construction.
            m_Protected.Add(folder);
            m_Protected.Add(pack);

            // Every call below is expected to leave the protected items as they were, without
            // throwing.
            m_Db.MoveFolder(folder, target);
            m_Db.RenameFolder(folder, "Other");
            m_Db.RemoveFolder(folder);
            m_Db.MoveContentPack(pack, target);
            m_Db.RenameContentPack(pack, "Other");
            m_Db.RemoveContentPack(pack, true);

            FolderData folderData = m_Db.GetFolderData(folder);
            Assert.Equal(m_Db.RootFolderId, folderData.ParentId);
            Assert.Equal("Default", folderData.Title);
            ContentPackData packData = m_Db.GetContentPackData(pack);
            Assert.Equal(m_Db.RootFolderId, packData.FolderId);
            Assert.Equal("Default", packData.Title);
            Assert.True(Directory.Exists(existing));
        }

        // The link itself (012's Utilities.CreateSymbolicLink over the kernel32 stand-in) is checked by the
        // shell's library test, tests/Shell/ContentJobsTests.cs.
        [Fact]
        public void RetrieveContentPack_IsFalseForAnUnknownPackOrAMissingFolder()
        {
            string contentDir = Path.Combine(m_Dir, "Content");
            Assert.False(m_Db.RetrieveContentPack(Guid.NewGuid(), contentDir));

            Guid pack = m_Db.AddTableContentFile(MakePack("Leaves"), Guid.Empty, "", m_Db.RootFolderId, "");
            // The record stays but its unpacked folder is gone, which also gives false.
            Directory.Delete(Path.Combine(m_Archives, "Leaves"), true);
            Assert.False(m_Db.RetrieveContentPack(pack, contentDir));
        }
    }
}
