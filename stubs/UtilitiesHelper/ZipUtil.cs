// Stand-in for UtilitiesHelper.ZipUtil (outside zip helper used by mivaVel's FileSystem): hands on to System.IO.Compression.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UtilitiesHelper
{
    public static class ZipUtil
    {
        /// <summary>The entry names of the archive, folders included, as stored.</summary>
        public static List<string> ListContent(string sourceZipFile)
        {
            List<string> names = new List<string>();
            using (ZipArchive archive = ZipFile.OpenRead(sourceZipFile))
            {
                foreach (ZipArchiveEntry entry in archive.Entries)
                {
                    names.Add(entry.FullName);
                }
            }
            return names;
        }

        /// <summary>
        /// Extracts every entry (an empty filename) or only the entries whose path or file name is
        /// filename (a pack's config.xml in each of its folders) into destinationDirectory, keeping
        /// the entries' folders and overwriting files already there.
        /// </summary>
        public static void Unzip(string sourceZipFile, string destinationDirectory, string filename)
        {
            using (ZipArchive archive = ZipFile.OpenRead(sourceZipFile))
            {
                foreach (ZipArchiveEntry entry in archive.Entries)
                {
                    if (!string.IsNullOrEmpty(filename) && !string.Equals(entry.FullName, filename, StringComparison.OrdinalIgnoreCase)
                        && !string.Equals(entry.Name, filename, StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }

                    string target = Path.Combine(destinationDirectory, entry.FullName.Replace('\\', '/').Replace('/', Path.DirectorySeparatorChar));
                    if (entry.FullName.EndsWith("/") || entry.FullName.EndsWith("\\"))
                    {
                        Directory.CreateDirectory(target);
                        continue;
                    }

                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    entry.ExtractToFile(target, true);
                }
            }
        }
    }
}
