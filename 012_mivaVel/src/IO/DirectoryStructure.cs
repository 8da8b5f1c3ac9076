/*
 * Builds an in-memory tree of a folder for browsing and searching. Each Directory scans its
 * subfolders recursively when constructed, keeping only those not hidden and not starting with
 * '.', plus the files FileSystem accepts as table application or content files that are not
 * hidden. A static sentinel, Directory.Root, is the parent of each top-level directory, so IsRoot
 * is a reference comparison. DirectoryStructure holds the top Directory, built from a folder path,
 * from a list of file paths, or left null. Searches walk the tree depth-first, subfolders before a
 * folder's own files.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using mivaVel.Table.Utilities;

namespace mivaVel.IO
{
    public class DirectoryStructure
    {
        #region Single Files

        public class File
        {
            public FileInfo Info
            {
                get;
                private set;
            }

            public File(string path)
            {
                Info = new FileInfo(path);
            }

            public bool NameContains(string searchPattern)
            {
                // Case-insensitive substring test on the name without its extension; for example
                // "Photo.JPG" matches "OTO" but not "jpg".
                return Path.GetFileNameWithoutExtension(Info.Name).IndexOf(searchPattern, StringComparison.OrdinalIgnoreCase) != -1;
            }
        }

        #endregion

        #region Directory
        
        public class Directory
        {
            public static Directory Root
            {
                get
                {
                    return root;
                }
            }

            /// <summary>
            /// The sentinel is made with the private constructor, so its Files, Directories, Info
            /// and ParentFolder stay null.
            /// </summary>
            static Directory root = new Directory();

            private Directory()
            {
            }

            public Directory(string path, Directory parent)
            {
                ParentFolder = parent;
                Info = new DirectoryInfo(path);
                Directories = new List<Directory>();
                // Any exception while listing subfolders, such as UnauthorizedAccessException, is
                // swallowed, leaving Directories with whatever was added before it.
                try
				{
	                // Sorting on the upper-cased path gives a case-insensitive alphabetical order.
	                var directoryEntries = from item in System.IO.Directory.GetDirectories(path) orderby item.ToUpper() select item;
	
	                foreach (var directoryEntry in directoryEntries)
	                {
	                    // The child, with its whole subtree, is built before the filter below, so
	                    // dot-prefixed and hidden folders are still scanned and then dropped.
	                    var dirInfo = new Directory(directoryEntry, this);
	                    // exclude directories that start with a '.'
	                    if ((dirInfo.Info.Name[0] != '.') &&
	                        ((dirInfo.Info.Attributes & FileAttributes.Hidden) != FileAttributes.Hidden))
	                    {
	                        Directories.Add(dirInfo);
	                    }
	                }
                }
                catch (Exception){}

                // Files are listed in a separate try, so a failure listing subfolders doesn't stop
                // the file scan.
                Files = new List<File>();
                try
				{
	                var fileEntries = from item in System.IO.Directory.GetFiles(path) orderby item.ToUpper() select item;
	
	                foreach (var fileEntry in fileEntries)
	                {
	                    var file = new File(fileEntry);
	
	                    // only show files that are supportted types
	                    if (FileSystem.IsTableApplicationFile(file.Info.Name) || FileSystem.IsTableContentFile(file.Info.Name))
	                    {
	                        // exclude hidden files
	                        if ((file.Info.Attributes & FileAttributes.Hidden) != FileAttributes.Hidden)
	                        {
	                            Files.Add(file);
	                        }
	                    }
	
	                }
                }
                catch (Exception){}
            }

            /// <summary>
            /// Builds a flat folder from explicit paths, with no type or hidden filtering and no
            /// subfolders.
            /// </summary>
            public Directory(string path, string[] files)
            {
                ParentFolder = Root;
                Info = new DirectoryInfo(path);
                Files = new List<File>();

                foreach (var file in files)
                {
                    Files.Add(new File(file));
                }

                Directories = new List<Directory>();
            }

            public IEnumerable<File> FindFiles(string filename)
            {
                var matchedFiles = new List<File>();
                foreach (var subFolder in Directories)
                {
                    matchedFiles.AddRange(subFolder.FindFiles(filename));
                }

                foreach (var file in Files)
                {
                    if (file.NameContains(filename))
                    {
                        matchedFiles.Add(file);
                    }
                }

                return matchedFiles;
            }

            /// <summary>
            /// Counts folders and files together, the range GetItemAt indexes over.
            /// </summary>
            public int Entries
            {
                get
                {
                    return Files.Count + Directories.Count;
                }
            }

            public int GetIndexOf(string filename)
            {
                return 0;
            }

            public List<File> Files
            {
                get;
                private set;
            }

            public List<Directory> Directories
            {
                get;
                private set;
            }
            public DirectoryInfo Info
            {
                get;
                private set;
            }

            public Directory ParentFolder
            {
                get;
                private set;
            }

            public bool IsRoot
            {
                get
                {
                    // True for directories whose parent is the shared sentinel, which is how
                    // DirectoryStructure's path and file-list constructors create their top
                    // folder.
                    return (ParentFolder == Root);
                }
            }

            /// <summary>
            /// Folders come first, then files: with 2 folders and 3 files, index 1 returns
            /// Directories[1] and index 3 returns Files[1]; an index of Entries or more throws from
            /// the List indexer.
            /// </summary>
            public FileSystemInfo GetItemAt(int index)
            {
                if (index < Directories.Count)
                    return Directories[index].Info;

                index -= Directories.Count;
                return Files[index].Info;
            }

            /// <summary>
            /// Only direct children are checked, by exact case-sensitive FullName comparison;
            /// returns null when none match.
            /// </summary>
            public Directory FindDirectory(string path)
            {
                foreach (Directory d in Directories)
                {
                    if (d.Info.FullName == path)
                        return d;
                }

                return null;
            }
        }

        #endregion

        public DirectoryStructure()
        {
            Root = null;
        }

        public DirectoryStructure(string path)
        {
            Root = new Directory(path, Directory.Root);
        }

        /// <summary>
        /// The root folder comes from the first entry's directory, so entries must hold at least
        /// one path.
        /// </summary>
        public DirectoryStructure(string[] entries)
        {
            // create the root path
            var fi = new FileInfo(entries[0]);

            Root = new Directory(fi.DirectoryName, entries);
        }

        public bool IsEmpty
        {
            get
            {
                // This returns true when no root exists.
                return Root == null;
            }
        }

        /// <summary>
        /// Requires a non-null Root; check IsEmpty first.
        /// </summary>
        public IEnumerable<File> FindFiles(string filename)
        {            
            return Root.FindFiles(filename);
        }

        /// <summary>
        /// An instance property distinct from the static Directory.Root sentinel, which is this
        /// Root's ParentFolder.
        /// </summary>
        public Directory Root
        {
            get;
            set;
        }
    }
}
