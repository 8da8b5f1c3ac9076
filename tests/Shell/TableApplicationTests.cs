/*
 * Tests that TableApplication reads an app bundle folder's info.xml into its display name, exe,
 * icon, version, customization and content paths. It covers both the legacy TableApplicationInfo
 * layout and the newer TableApplication layout. Each test builds a "<name>.app" folder under a
 * per-instance temp root through Bundle, loads it with Read, and asserts on the properties;
 * Dispose deletes the whole root. The last test checks that AppSigner tells an unsigned exe from a
 * signed one, and that it falls back to unsigned once the signed file changes.
 */
extern alias Shell;
using System;
using System.IO;
using Shell::ActivityCenter;
using Shell::ActivityCenter.LocalContent.Models;
using Shell::AppSign;
using Xunit;

namespace Tests.Shell
{
    public class TableApplicationTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own GUID-named root
        /// and tests never share bundle folders.
        /// </summary>
        private readonly string m_root = Path.Combine(Path.GetTempPath(), "shell-apps-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            // The recursive delete removes every bundle the test wrote; the Exists check covers a
            // test that never created the root.
            if (Directory.Exists(m_root)) Directory.Delete(m_root, true);
        }

        private string Bundle(string name, string infoXml)
        {
            // CreateDirectory also creates m_root on first use, so the class needs no separate
            // setup step.
            string folder = Path.Combine(m_root, name + ".app");
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "info.xml"), infoXml);
            return folder;
        }

        private TableApplication Read(string folder)
        {
            TableApplication app = new TableApplication();
            // Properties are filled by InitializeFromFolder, so tests assert on the instance only
            // after this call.
            app.InitializeFromFolder(folder);
            return app;
        }

        [Fact]
        public void LegacyInfoXmlGivesNameAndDefaults()
        {
            // The padded legacy name comes back as "Maze Game", so it is trimmed. With no other
            // elements, the exe defaults to the bundle name without ".app" plus ".exe" (Maze.exe),
            // the icon to icon.png and the version to 1.0.
            string folder = Bundle("Maze", "<TableApplicationInfo><applicationDisplayName> Maze Game </applicationDisplayName></TableApplicationInfo>");
            TableApplication app = Read(folder);

            Assert.Equal("Maze Game", app.DisplayName);
            Assert.Equal(Path.Combine(folder, "Maze.exe"), app.ExePath);
            Assert.Equal(Path.Combine(folder, "icon.png"), app.IconPath);
            Assert.Equal("1.0", app.Version);
            Assert.False(app.ValidApplication); // no icon, no exe
        }

        [Fact]
        public void NewInfoXmlOverridesExeIconAndContentFolder()
        {
            // In the new layout Exe and Icon are joined to the bundle folder as written, so
            // "bin/quiz.exe" keeps its forward slash. A ContentFolder of
            // "QuizPack.tableContentPack" gives a ContentPath ending in "QuizPack", without the
            // extension.
            string folder = Bundle("Quiz", "<TableApplication><DisplayName>Quiz</DisplayName><Exe>bin/quiz.exe</Exe><Version>2.1</Version>" +
                                           "<HasCustomization>true</HasCustomization><ContentFolder>QuizPack.tableContentPack</ContentFolder><Icon>art.png</Icon></TableApplication>");
            TableApplication app = Read(folder);

            Assert.Equal("Quiz", app.DisplayName);
            Assert.Equal(Path.Combine(folder, "bin/quiz.exe"), app.ExePath);
            Assert.Equal(Path.Combine(folder, "art.png"), app.IconPath);
            Assert.Equal("2.1", app.Version);
            Assert.True(app.HasCustomization);
            Assert.EndsWith("QuizPack", app.ContentPath);
        }

        [Fact]
        public void NewInfoXmlWithoutVersionOrWrongRootIsRefused()
        {
            // A new-layout file without Version is invalid, yet Version still reads the default
            // 1.0. A root element other than the two known ones leaves DisplayName null.
            TableApplication noVersion = Read(Bundle("A", "<TableApplication><DisplayName>A</DisplayName><Exe>a.exe</Exe><HasCustomization>false</HasCustomization></TableApplication>"));
            Assert.False(noVersion.ValidApplication);
            Assert.Equal("1.0", noVersion.Version);

            TableApplication wrongRoot = Read(Bundle("B", "<Application><DisplayName>B</DisplayName></Application>"));
            Assert.False(wrongRoot.ValidApplication);
            Assert.Null(wrongRoot.DisplayName);
        }

        [Fact]
        public void SupportsContentMatchesNameThenNeedsAtLeastTheContentVersion()
        {
            TableApplication app = Read(Bundle("Addition", "<TableApplication><DisplayName>Adding Up</DisplayName><Exe>Sums.exe</Exe><Version>2.0.0</Version><HasCustomization>false</HasCustomization></TableApplication>"));

            // Matches through the first argument against DisplayName; content version 1.5 is below
            // the app's 2.0.0.
            Assert.True(app.SupportsContent(new ContentSyncModel.ContentVersion("Adding Up", "1.5", "whatever")));
            // The third argument matches the bundle name "Addition" regardless of case.
            Assert.True(app.SupportsContent(new ContentSyncModel.ContentVersion("x", "2", "ADDITION")));
            // "sums" matches the exe name without its extension, and "2.0" counts as equal to
            // "2.0.0".
            Assert.True(app.SupportsContent(new ContentSyncModel.ContentVersion("x", "2.0", "sums")));
            // The names match, but 2.1 is above the app's 2.0.0, so the content is refused.
            Assert.False(app.SupportsContent(new ContentSyncModel.ContentVersion("Adding Up", "2.1", "Addition")));
            Assert.False(app.SupportsContent(new ContentSyncModel.ContentVersion("Puzzle", "1.0", "Puzzle")));
        }

        [Fact]
        public void AppSignerRefusesAnUnsignedExeAndKnowsASignedOne()
        {
            string folder = Bundle("Signed", "<TableApplication><DisplayName>Signed</DisplayName></TableApplication>");
            string exe = Path.Combine(folder, "Signed.exe");
            // The file only has to exist with some bytes for it to be signed; the test never runs
            // it.
            File.WriteAllBytes(exe, new byte[] { 0x4D, 0x5A, 1, 2, 3, 4, 5, 6, 7, 8 });

            Assert.Equal(AppSigner.SignatureLevel.UNSIGNED, AppSigner.GetSignatureLevel(exe));

            // SignApplication works on the file in place, so the next check on the same path
            // reports DEVELOPER_SIGNED.
            AppSigner.SignApplication(exe, AppSigner.SignatureLevel.DEVELOPER_SIGNED);
            Assert.Equal(AppSigner.SignatureLevel.DEVELOPER_SIGNED, AppSigner.GetSignatureLevel(exe));

            // Appending after signing must drop the level back to UNSIGNED, which shows the level
            // depends on the file's bytes and is not just remembered for the path.
            File.AppendAllText(exe, "changed");
            Assert.Equal(AppSigner.SignatureLevel.UNSIGNED, AppSigner.GetSignatureLevel(exe));
        }
    }
}
