extern alias Shell;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Shell::ActivityCenter.ZALVINEX;
using Tests.Shell;
using mivaVel.Table.Utilities;
using mivaVel.Web;
using Xunit;
using Library = Shell::ActivityCenter.LocalContent.Models.ContentDatabaseManager;
using ZALVINEXServer;

namespace Tests.Online
{
    /// <summary>
    /// The content exchange stand-in on a free 127.0.0.1 port, named in the registry and handed to the
    /// client as the shell's window does (QueryBuilder.OverwriteExchangeAddress(Registry.ZALVINEXServer)),
    /// with the search filters a teacher saved (en_US, Mathematics, Grade 3).
    /// </summary>
    public class Exchange : IDisposable
    {
        public readonly CatalogueServer Server = new CatalogueServer(CatalogueServer.DefaultFolder);

        public Exchange()
        {
            Server.Start(FreePort());
            Microsoft.Win32.Registry.SetValue(Registry.SMARTTableRegistryKey, "ZALVINEXServer", Server.BaseAddress);
            Microsoft.Win32.Registry.SetValue(Registry.SMARTTableRegistryKey, "DownloadQueryResponseTimeout", "2");
            Registry.DefaultQueryLocales = new[] { "en_US" };
            Registry.DefaultQuerySubjects = new[] { "math" };
            Registry.DefaultQueryGrades = new[] { "grade3" };
            QueryBuilder.OverwriteExchangeAddress(Registry.ZALVINEXServer);
        }

        public static int FreePort()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        public void Dispose()
        {
            Server.Dispose();
        }
    }

    /// <summary>
    /// The online tab's jobs on the classes its screens call. Build() leaves out the locale parameters here:
    /// with locales it reads the table locale from mivaVel's TableManager, whose WPF framework does not load
    /// under Mono. The library is ContentInstall's, shared with the content jobs (hence their collection).
    /// </summary>
    [Collection("Shell content")]
    public class OnlineTabTests : IClassFixture<Exchange>
    {
        private readonly Exchange m_Exchange;

        public OnlineTabTests(Exchange exchange)
        {
            m_Exchange = exchange;
        }

        /// <summary>The filter popup: a QueryFilter, polled until its lists are in, then the saved defaults.</summary>
        private static QueryFilter LoadedFilter()
        {
            QueryFilter filter = new QueryFilter();
            Stopwatch clock = Stopwatch.StartNew();
            while (!filter.IsOK)
            {
                Assert.True(clock.Elapsed < TimeSpan.FromSeconds(20), "the filter lists never loaded");
                Thread.Sleep(100);
            }
            filter.ResetToDefaults();
            return filter;
        }

        private static ResultsData Search(QueryBuilder builder)
        {
            builder.Locales.Clear();
            Query query = new Query(builder.Build());
            query.ResponseTimeout = Registry.Download.QueryResponseTimeout;
            return query.GetResults();
        }

        private static ResultItem Find(string term)
        {
            QueryBuilder builder = new QueryBuilder { SearchTerm = term, PageSize = 10 };
            return Search(builder).results.Single();
        }

        [Fact]
        public void FilterListsLoadFromTheServerWithTheSavedDefaultsSelected()
        {
            QueryFilter filter = LoadedFilter();

            Assert.Equal(new[] { "en_US", "fr_CA" }, filter.Locales.Select(l => l.CodeName));
            Assert.Equal("Canada (Français)", filter.Locales[1].DisplayName);
            Assert.Equal("en_US", filter.Locales.Single(l => l.IsSelected).CodeName);
            Assert.Equal(new[] { "Mathematics", "Science", "Language Arts" }, filter.Subjects.Select(s => s.DisplayName));
            Assert.Equal(new[] { "grade1", "grade2", "grade3", "grade4" }, filter.Grades.Select(g => g.CodeName));
            Assert.Equal("math", filter.Subjects.Single(s => s.IsSelected).CodeName);
            Assert.Equal("grade3", filter.Grades.Single(g => g.IsSelected).CodeName);
        }

        [Fact]
        public void SearchWithATermAndTheFilterGivesTheMatchesPageByPage()
        {
            QueryFilter filter = LoadedFilter();
            QueryBuilder builder = filter.GetFilterQueryBuilder();
            builder.SearchTerm = "fraction";
            builder.PageSize = 1;

            // The tab's probe: one result per page, so TotalResults is the page count.
            ResultsData first = Search(builder);
            Assert.Equal(2, first.TotalResults);
            Assert.Equal("Fractions Pizza", first.results.Single().title);

            builder = filter.GetFilterQueryBuilder();
            builder.SearchTerm = "fraction";
            builder.PageSize = 1;
            builder.PageNo = 1;
            ResultItem second = Search(builder).results.Single();
            Assert.Equal("Fraction Strips", second.title);
            Assert.Equal(new Guid("3f1c2a6e-8b1d-4c55-9a0e-2d7f5b9c1a05"), second.ZalvinexGuid);

            // Activity packs only.
            filter.UpdateFileTypesSelection(new[] { MediaType.TableContent });
            builder = filter.GetFilterQueryBuilder();
            builder.SearchTerm = "fraction";
            builder.PageSize = 10;
            Assert.Equal(new[] { "Fractions Pizza" }, Search(builder).results.Select(r => r.title));
        }

        [Fact]
        public void SearchTermWithAHashIsSentWhole()
        {
            // Sent as it is, '#' would start a fragment and cut pageNum and maxResults off the query.
            Assert.Equal(0, Search(new QueryBuilder { SearchTerm = "pizza #1", PageSize = 10 }).TotalResults);
        }

        [Fact]
        public void ThumbnailDownloadsToItsFile()
        {
            ResultItem item = Find("bugs");
            string thumbnail = null;
            ManualResetEvent done = new ManualResetEvent(false);

            ThumbnailDownloader.Instance.AddRequest(item.smallImagePreviews[0].downloadLocation, location => { thumbnail = location; done.Set(); });

            Assert.True(done.WaitOne(20000), "the thumbnail never arrived");
            Assert.Equal(Path.GetTempPath(), Path.GetDirectoryName(thumbnail) + Path.DirectorySeparatorChar);
            Assert.Equal(File.ReadAllBytes(Path.Combine(CatalogueServer.DefaultFolder, "files", "counting-bugs.png")), File.ReadAllBytes(thumbnail));
            File.Delete(thumbnail);
        }

        [Fact]
        public void DownloadReportsProgressAndThePackLandsInTheLibraryWithItsZalvinexGuid()
        {
            ResultItem item = Find("thirds");
            string root = ContentInstall.Root; // the table's library

            // DownloadPanel.StartDownload, on the location Item hands it.
            DownloadHandler download = new DownloadHandler();
            download.MaxDownloadDelay = Registry.Download.MaxDelay;
            download.CancelTimeout = Registry.Download.CancelTimeout;
            download.URL = Uri.UnescapeDataString(item.downloadLocation);
            download.TargetPath = Path.GetTempPath();
            List<DownloadHandler.ProgressEventArgs> reports = Tests.Shell.DownloadHandlerTests.Run(download);

            // (the test's synchronization context may hand reports on out of order)
            Assert.Contains(reports, r => r.IsFinished);
            Assert.DoesNotContain(reports, r => r.IsError);
            Assert.Contains(reports, r => !r.IsFinished && r.DownloadedPercent > 0 && r.DownloadedPercent < 100);
            Assert.Equal(item.fileName, download.OriginalName);
            Assert.Equal(item.fileSize, new FileInfo(download.OutputFilename).Length);

            // Item.OnFinishedDownload for a .tableContent, then Item.RetrieveCMID as the tab rebuilds it.
            CM.ITableContent library = Library.GetContentDatabase();
            Guid id = library.AddTableContentFile(download.OutputFilename, item.ZalvinexGuid, string.Empty, library.RootFolderId, Path.GetFileNameWithoutExtension(item.fileName));
            Assert.NotEqual(Guid.Empty, id);
            library.RenameContentPack(id, item.title);

            CM.TableData.ContentPackData pack = library.GetContentPackByZalvinexGuid(item.ZalvinexGuid);
            Assert.Equal(id, pack.ID);
            Assert.Equal("Fractions Pizza", pack.Title);
            Assert.True(File.Exists(Path.Combine(ContentInstall.Archives, pack.Name, "Home", "Background.jpg")));
            File.Delete(download.OutputFilename);

            // Open (Item.OnOpenActivity): the pack becomes the current content; it needs no activity.
            Directory.CreateDirectory(Path.GetDirectoryName(FileSystem.ContentDirectory)); // the install's Content folder
            Assert.True(library.RetrieveContentPack(id, FileSystem.ContentDirectory));
            Assert.True(File.Exists(Path.Combine(FileSystem.ContentDirectory, "Home", "Background.jpg")));
            Assert.True(string.IsNullOrEmpty(new Shell::ActivityCenter.LocalContent.Models.ContentSyncModel().GetMissingApplicationsMessage(FileSystem.ContentDirectory)));
        }

        [Fact]
        public void SearchAnsweredWithAnErrorOrNotAtAllEndsInTheErrorPath()
        {
            TcpListener silent = new TcpListener(IPAddress.Loopback, Exchange.FreePort());
            silent.Start();
            TcpClient caller = null;
            silent.BeginAcceptTcpClient(r => caller = silent.EndAcceptTcpClient(r), null);
            try
            {
                // The server answers a route it lacks with 404.
                QueryBuilder.OverwriteExchangeAddress(m_Exchange.Server.BaseAddress + "retired/");
                WebException error = Assert.Throws<WebException>(() => Search(new QueryBuilder()));
                Assert.Equal(HttpStatusCode.NotFound, ((HttpWebResponse)error.Response).StatusCode);
                Assert.Empty(new Query(new QueryBuilder().BuildGetLocalesQuery()).GetLocalesNoThrow());

                // A server that takes the connection and never answers: the registry's response timeout.
                QueryBuilder.OverwriteExchangeAddress("http://127.0.0.1:" + ((IPEndPoint)silent.LocalEndpoint).Port + "/");
                Stopwatch clock = Stopwatch.StartNew();
                error = Assert.Throws<WebException>(() => Search(new QueryBuilder()));
                Assert.True(error.Status == WebExceptionStatus.Timeout, error.ToString());
                Assert.True(clock.Elapsed < TimeSpan.FromSeconds(10));
            }
            finally
            {
                QueryBuilder.OverwriteExchangeAddress(m_Exchange.Server.BaseAddress);
                silent.Stop();
                if (caller != null) caller.Close();
            }
        }
    }
}
