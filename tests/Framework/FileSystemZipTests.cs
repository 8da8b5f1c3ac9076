/*
 * Checks FileSystem's zip helpers against a two-entry archive built in a fresh, randomly named
 * temporary folder. The tests cover listing, extracting all entries or only one named entry, and
 * refusing missing paths.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using mivaVel.Table.Utilities;
using Xunit;

namespace Tests.Framework
{
    public class FileSystemZipTests
    {
        private static string NewDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            return dir;
        }

        private static string MakeZip()
        {
            string zip = Path.Combine(NewDir(), "pack.zip");
            using (ZipArchive archive = ZipFile.Open(zip, ZipArchiveMode.Create))
            {
                using (StreamWriter w = new StreamWriter(archive.CreateEntry("config.xml").Open())) w.Write("<config />");
                // The entry name uses a forward slash, which extraction is expected to turn into a
                // Media subfolder.
                using (StreamWriter w = new StreamWriter(archive.CreateEntry("Media/song.txt").Open())) w.Write("la");
            }
            return zip;
        }

        [Fact]
        public void UnzipsAllEntriesOrJustTheNamedOne()
        {
            string zip = MakeZip();
            // Sorted because the test does not rely on the order of the listing.
            Assert.Equal(new[] { "config.xml", "Media/song.txt" }, FileSystem.ListZipContent(zip).OrderBy(n => n).ToArray());

            string all = NewDir();
            // An empty entry name extracts every entry; a given name extracts only that entry.
            FileSystem.Unzip(zip, all, "");
            Assert.Equal("<config />", File.ReadAllText(Path.Combine(all, "config.xml")));
            Assert.Equal("la", File.ReadAllText(Path.Combine(all, "Media", "song.txt")));

            string one = NewDir();
            FileSystem.Unzip(zip, one, "config.xml");
            Assert.True(File.Exists(Path.Combine(one, "config.xml")));
            Assert.False(Directory.Exists(Path.Combine(one, "Media")));
        }

        [Fact]
        public void UnzipRefusesAMissingArchiveOrDestination()
        {
            // Assert.Throws passes only for exactly System.Exception, not a subclass, so both
            // refusals must throw that base type.
            Assert.Throws<Exception>(() => FileSystem.Unzip(Path.Combine(NewDir(), "none.zip"), NewDir()));
            Assert.Throws<Exception>(() => FileSystem.Unzip(MakeZip(), Path.Combine(NewDir(), "none")));
        }
    }
}
