/*
 * Runs the shell's content jobs on the models its screens call, against the one install
 * ContentInstall builds. The jobs covered are the first build of the library from _Archives, packs
 * and bundles loaded from a folder standing in for a USB key, paste and move inside the library,
 * the signature check on bundles, and files dropped into a watched folder. Every test reaches the
 * process-wide content database through Db, so packs and folders one test adds stay for the
 * others. The "Shell content" collection keeps xUnit from running these tests at the same time as
 * the online tab's, which share that library.
 */
extern alias Shell;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Threading;
using CM.TableData;
using Shell::ActivityCenter;
using Shell::ActivityCenter.LocalContent.Models;
using Shell::AppSign;
using mivaVel.Table.Utilities;
using Xunit;
using Library = Shell::ActivityCenter.LocalContent.Models.ContentDatabaseManager.TableContentWithEvents;

namespace Tests.Shell
{
    /// <summary>The shell's content jobs, run on the models its screens call (ContentInstall's table).</summary>
    [Collection("Shell content")]
    public class ContentJobsTests
    {
        /// <summary>
        /// Each test builds its files in its own subfolder of this root (usb-load, usb-missing,
        /// bundles and so on), so their packs and bundles never overwrite each other.
        /// </summary>
        private readonly string m_Root = ContentInstall.Root;

        /// <summary>
        /// The cast gives the tests the event-raising database type, whose OnActivityOpened and
        /// OnActivityAdded they hook; it throws InvalidCastException if the manager hands back any
        /// other implementation.
        /// </summary>
        private static Library Db
        {
            get { return (Library)ContentDatabaseManager.GetContentDatabase(); }
        }

        /// <summary>
        /// Returns the pack directly in the root folder whose Name is exactly `name`, or null when
        /// there is none; SingleOrDefault throws if two root packs share a name, which is why a
        /// second load of one pack is looked up under "Mazes (2)".
        /// </summary>
        private static ContentPackData InRoot(string name)
        {
            return Db.GetContentPacks(Db.RootFolderId).SingleOrDefault(p => p.Name == name);
        }

        /// <summary>What the host does when a key arrives: the file search walks the drive.</summary>
        private static void KeyArrives(string drive)
        {
            // The handler is attached before PopulateFileList so a walk that ends quickly still
            // sets `done`, and detached afterwards so a later walk on the singleton does not reach
            // this test's event; a walk longer than 20 seconds fails the test.
            FileSearchModel search = FileSearchModel.Instance;
            search.Initialize();
            ManualResetEvent done = new ManualResetEvent(false);
            EventHandler walked = (o, e) => done.Set();
            search.OnWorkerComplete += walked;
            search.PopulateFileList(drive);
            Assert.True(done.WaitOne(20000), "the drive walk did not end");
            search.OnWorkerComplete -= walked;
        }

        /// <summary>LoadFilesFromUSB copies each pack into the temp folder (the shell clears them on exit).</summary>
        private static void RemoveTempCopies(params string[] names)
        {
            // File.Delete does nothing for a name that has no temp copy, so a test may list names
            // it did not load.
            foreach (string name in names) File.Delete(Path.Combine(Path.GetTempPath(), name + ".tableContent"));
        }

        [Fact]
        public void FirstStartBuildsTheLibraryFromArchivesWithDefaultProtectedAndOpensPacks()
        {
            // The database file under _Archives shows that ContentInstall's static constructor
            // already built the library.
            Assert.True(File.Exists(Path.Combine(ContentInstall.Archives, "TableContent.sdf")));
            ContentPackData standard = InRoot("Default"), science = InRoot("Science");
            // The "Default" pack from _Archives is the one the registry names as the default
            // content.
            Assert.Equal(standard.ID, Registry.DefaultContentGuid);
            Assert.Equal(Path.Combine(ContentInstall.Archives, "Science", "Home", "icon.png"), science.Thumbnail);
            Assert.True(Db.IsProtected(standard.ID));
            // The removal call leaves a protected pack in place, so its data is still found
            // afterwards.
            Db.RemoveContentPack(standard.ID, true);
            Assert.NotNull(Db.GetContentPackData(standard.ID));

            // `opened` keeps the ID of the last pack opened; the handler is removed in the finally
            // block so later tests on the shared database do not write to it.
            Guid opened = Guid.Empty;
            EventHandler<Library.TableItemInfo> onOpened = (o, e) => opened = e.ID;
            Db.OnActivityOpened += onOpened;
            try
            {
                Assert.True(Db.RetrieveContentPack(science.ID, ContentInstall.ContentDirectory));
                Assert.True(File.Exists(Path.Combine(ContentInstall.ContentDirectory, "Home", "icon.png")));
                // Science is opened first and Default second, so the event's last ID must be
                // Default's.
                Assert.True(Db.RetrieveContentPack(standard.ID, ContentInstall.ContentDirectory));
                Assert.True(File.Exists(Path.Combine(ContentInstall.ContentDirectory, "Home", "Background.jpg")));
                Assert.Equal(standard.ID, opened);
                // Opening another pack replaces the link, not the files of the pack opened before.
                Assert.True(File.Exists(Path.Combine(ContentInstall.Archives, "Science", "Home", "icon.png")));
                // An ID the library does not hold makes the open return false.
                Assert.False(Db.RetrieveContentPack(Guid.NewGuid(), ContentInstall.ContentDirectory));
            }
            finally
            {
                Db.OnActivityOpened -= onOpened;
            }

            // "CIEN" matches only "Science" among the root packs, so the search finds a part of
            // the name regardless of letter case.
            IAsyncResult search = Db.BeginSearchForContentPack(Db.RootFolderId, "CIEN", r => { }, null);
            Assert.True(search.AsyncWaitHandle.WaitOne(10000));
            Assert.Equal(science.ID, Db.EndSearchForContentPack(search).Single().ID);
        }

        [Fact]
        public void UsbKeyLoadsABundleAndAPackIntoTheLibraryAndOpensThePack()
        {
            string usb = Path.Combine(m_Root, "usb-load");
            // The pack needs Maze 1.0, which the signed bundle provides; both files go in one
            // load, the pack listed first.
            string bundle = ContentInstall.Bundle(usb, "Maze", true);
            string pack = ContentInstall.Pack(Path.Combine(usb, "packs"), "Mazes", "Maze:1.0");
            KeyArrives(usb);

            Assert.True(USBSyncModel.Instance.LoadFilesFromUSB(new List<string> { pack, bundle }, Dispatcher.CurrentDispatcher));

            Assert.True(TableApplicationManager.Instance.IsInstalled("Maze"));
            Assert.True(File.Exists(Path.Combine(m_Root, "Applications", "Maze.app", "Maze.exe")));
            Assert.NotNull(InRoot("Maze")); // the bundle's own content
            ContentPackData mazes = InRoot("Mazes");
            // LastOpenedContent shows the loaded pack was opened, and its activity folder is now
            // in the current content directory.
            Assert.Equal(mazes.ID, Registry.LastOpenedContent);
            Assert.True(File.Exists(Path.Combine(ContentInstall.ContentDirectory, "Maze", "config.xml")));

            // The same pack again takes a name that does not clash.
            Assert.True(USBSyncModel.Instance.LoadFilesFromUSB(new List<string> { pack }, Dispatcher.CurrentDispatcher));
            // The second load of the same file is named "Mazes (2)" and becomes the pack last
            // opened; both temp copies are removed afterwards.
            Assert.Equal(InRoot("Mazes (2)").ID, Registry.LastOpenedContent);
            RemoveTempCopies("Mazes", "Mazes (2)");
        }

        [Fact]
        public void UsbPackInstallsAMissingActivityFoundOnTheKeyAndIsRefusedWhenItIsNowhere()
        {
            string usb = Path.Combine(m_Root, "usb-missing");
            // The Quiz bundle is only on the key, in a subfolder, and is never in the load list;
            // the pack load must find it there to install Quiz.
            ContentInstall.Bundle(Path.Combine(usb, "activities"), "Quiz", true);
            string quizzes = ContentInstall.Pack(usb, "Quizzes", "Quiz:1.0");
            string puzzles = ContentInstall.Pack(usb, "Puzzles", "Puzzle:1.0");
            KeyArrives(usb);

            Assert.True(USBSyncModel.Instance.LoadFilesFromUSB(new List<string> { quizzes }, Dispatcher.CurrentDispatcher));
            Assert.True(TableApplicationManager.Instance.IsInstalled("Quiz"));
            Assert.NotNull(InRoot("Quizzes"));
            // When a bundle is installed for a pack, its own content pack is not added to the
            // library.
            Assert.Null(InRoot("Quiz")); // found for a pack: its own content stays packed

            // No Puzzle activity is installed or on the key, so the load returns false and adds no
            // "Puzzles" pack.
            Assert.False(USBSyncModel.Instance.LoadFilesFromUSB(new List<string> { puzzles }, Dispatcher.CurrentDispatcher));
            Assert.Null(InRoot("Puzzles"));
            RemoveTempCopies("Quizzes", "Puzzles");
        }

        [Fact]
        public void PasteCopiesAPackFromTheKeyOnlyWithItsActivitiesAndMovesWithinTheLibrary()
        {
            Guid ignored;
            // Paint 1.0 is installed beforehand and Sorter 2.0 never is, so Colours has every
            // activity it needs, Shapes has one of two and Sorting has none.
            Assert.True(TableApplicationManager.Instance.AddAppFromTableApplicationFile(
                ContentInstall.Bundle(Path.Combine(m_Root, "paste-apps"), "Paint", true), Guid.Empty, false, out ignored));
            string usb = Path.Combine(m_Root, "usb-paste");
            string colours = ContentInstall.Pack(usb, "Colours", "Paint:1.0");
            string shapes = ContentInstall.Pack(usb, "Shapes", "Paint:1.0", "Sorter:2.0");
            string sorting = ContentInstall.Pack(usb, "Sorting", "Sorter:2.0");
            KeyArrives(usb);
            Guid classFolder = Db.CreateFolder(Db.RootFolderId, "Class 3");
            Guid shelf = Db.CreateFolder(Db.RootFolderId, "Shelf");

            // The paste's check per USB pack (PasteHelper): one runnable activity is enough, and the
            // missing ones are gathered for the report.
            List<string> missing;
            Assert.True(USBSyncModel.Instance.CheckForMissingApps(colours, out missing));
            Assert.Empty(missing);
            Assert.True(USBSyncModel.Instance.CheckForMissingApps(shapes, out missing));
            Assert.Equal(new[] { "Sorter 2.0" }, missing);
            Assert.False(USBSyncModel.Instance.CheckForMissingApps(sorting, out missing));
            Assert.Contains("Sorter 2.0", ContentSyncModel.GetMissingApplicationsMessage(missing));

            // Copy (FileItem.PasteItem): the key's file, copied locally, goes into the target folder under its name.
            List<Guid> added = new List<Guid>();
            // Only adds into the class folder are counted, so the list must hold just the one pack
            // added there.
            EventHandler<Library.TableItemInfo> onAdded = (o, e) => { if (e.ParentFolder == classFolder) added.Add(e.ID); };
            Db.OnActivityAdded += onAdded;
            string localCopy = Path.Combine(m_Root, "LocalCopy1.tableContent");
            File.Copy(colours, localCopy, true);
            Guid copied = Db.AddTableContentFile(localCopy, Guid.Empty, string.Empty, classFolder, "Colours");
            Db.OnActivityAdded -= onAdded;
            Assert.Equal(new[] { copied }, added);
            Assert.Equal("Colours", Db.GetContentPacks(classFolder).Single().Title);
            // Adding the local copy leaves the key's own file in place.
            Assert.True(File.Exists(colours));

            // A copy that cannot be read fails alone (reported as a failed pack).
            Assert.Equal(Guid.Empty, Db.AddTableContentFile(Path.Combine(m_Root, "gone.tableContent"), Guid.Empty, string.Empty, classFolder, "Gone"));

            // Move (CMFileItem/CMFolderItem.PasteItem): the same pack and folder, in the new place.
            Db.MoveContentPack(copied, shelf);
            Db.MoveFolder(classFolder, shelf);
            Assert.Equal(shelf, Db.GetContentPackData(copied).FolderId);
            Assert.Equal(shelf, Db.GetFolderData(classFolder).ParentId);
            // The pack was moved out before its folder moved, so the class folder holds no packs.
            Assert.Empty(Db.GetContentPacks(classFolder));
        }

        [Fact]
        public void BundleIsRefusedUnsignedAndInstalledWithItsContentOnceSignedBySignApplication()
        {
            string bundles = Path.Combine(m_Root, "bundles");
            Guid contentId;
            // The unsigned bundle is refused, nothing is installed, and no Sums.app folder is left
            // behind.
            Assert.False(TableApplicationManager.Instance.AddAppFromTableApplicationFile(
                ContentInstall.Bundle(Path.Combine(bundles, "unsigned"), "Sums", false), Guid.Empty, true, out contentId));
            Assert.False(TableApplicationManager.Instance.IsInstalled("Sums"));
            Assert.False(Directory.Exists(Path.Combine(m_Root, "Applications", "Sums.app")));

            // The new GUID is passed to the install so FindApp can then look the app up by it.
            Guid zalvinexGuid = Guid.NewGuid();
            Assert.True(TableApplicationManager.Instance.AddAppFromTableApplicationFile(
                ContentInstall.Bundle(Path.Combine(bundles, "signed"), "Sums", true), zalvinexGuid, true, out contentId));

            TableApplication app = TableApplicationManager.Instance.FindApp(zalvinexGuid);
            Assert.Equal(AppSigner.SignatureLevel.DEVELOPER_SIGNED, app.SignatureLevel);
            Assert.True(File.Exists(app.ExePath));
            Assert.StartsWith(Path.Combine(m_Root, "Applications"), app.ExePath);
            // The out ID names the bundle's own content pack, and the app's install data records
            // that same pack as its attached content.
            Assert.Equal("Sums", Db.GetContentPackData(contentId).Name);
            Assert.Equal(contentId, TableApplication.InstallDataClass.Load(app.RootFolder).AttachedContent);
            string packFolder = Path.Combine(ContentInstall.Archives, "Sums");
            // SupportsContent is checked against the Sums 1.0 config.xml inside the pack as
            // unpacked under _Archives.
            Assert.True(app.SupportsContent(new ContentSyncModel.ContentVersion(Path.Combine(packFolder, "Sums", "config.xml"), packFolder)));

            // Refresh rereads the installed list, and the app is still found in it.
            TableApplicationManager.Instance.Refresh();
            Assert.True(TableApplicationManager.Instance.IsInstalled("Sums"));
        }

        [Fact]
        public void FileDroppedIntoTheWatchedFolderIsPickedUpAndInstalled()
        {
            string documents = Path.Combine(m_Root, "My Documents");
            Directory.CreateDirectory(documents);
            Dispatcher window = null;
            ManualResetEvent ready = new ManualResetEvent(false), seen = new ManualResetEvent(false);
            // Unlike the install's dispatcher, which never runs, this thread runs its dispatcher
            // loop so work queued on `window` is carried out; `ready` holds the test until
            // `window` is set.
            Thread ui = new Thread(() => { window = Dispatcher.CurrentDispatcher; ready.Set(); Dispatcher.Run(); });
            ui.Start();
            ready.WaitOne();
            string dropped = null;
            EventHandler<DataEventArgs<string>> onFile = (o, e) =>
            {
                // The watcher reports every new file, and only .tableApplication files count here.
                if (FileSystem.IsTableApplicationFile(e.Data)) { dropped = e.Data; seen.Set(); }
            };
            IOHandlerModel.Instance.OnDirWatcherFileCreated += onFile;
            try
            {
                IOHandlerModel.Instance.SetupDirectoryWatcher(documents, window);
                File.Copy(ContentInstall.Bundle(Path.Combine(m_Root, "sent"), "Draw", true), Path.Combine(documents, "Draw.tableApplication"));
                Assert.True(seen.WaitOne(20000), "the dropped file was not seen");
                Assert.Equal(Path.Combine(documents, "Draw.tableApplication"), dropped);

                // The window hands the file on once it is no longer being written.
                Assert.True(USBSyncModel.Instance.LoadFilesFromSynchroneyes(new List<string> { dropped }, window));
                Assert.True(TableApplicationManager.Instance.IsInstalled("Draw"));
                Assert.NotNull(InRoot("Draw"));
                Assert.True(File.Exists(Path.Combine(ContentInstall.ContentDirectory, "Draw", "config.xml")));
                // A file gone before it is installed is reported as failed.
                Assert.False(USBSyncModel.Instance.LoadFilesFromSynchroneyes(new List<string> { Path.Combine(documents, "Gone.tableApplication") }, window));
            }
            finally
            {
                IOHandlerModel.Instance.OnDirWatcherFileCreated -= onFile;
                // InvokeShutdown ends Dispatcher.Run, so the UI thread exits even when an
                // assertion has failed.
                window.InvokeShutdown();
            }
        }
    }
}
