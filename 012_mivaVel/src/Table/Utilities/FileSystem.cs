using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using CuttingEdge.Logging;
using Microsoft.Win32;
using UtilitiesHelper;

namespace mivaVel.Table.Utilities
{
    /// <summary>
    /// This class maintains information about the file system.
    /// </summary>
    public class FileSystem
    {
        #region Private Members
        /// <summary>
        /// These are the value names under the AltaRen registry key that the property setters and
        /// getters below use.
        /// </summary>
        private static string m_ResourcesDirectoryTag = "ResourceDirectory";
        private static string m_ArchivesDirectoryTag = "ArchivesDirectory";
        private static string m_ContentDirectoryTag = "ContentDirectory";
        #endregion

        #region Shared Properties

        /// <summary>
        /// Given a path determins if the path is a content file. 
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public static bool IsTableContentFile(string filename)
        {
            // The check only looks at the extension. It is case-insensitive under the current
            // culture, and a null filename throws.
            return filename.EndsWith(TABLE_CONTENT_EXT, StringComparison.CurrentCultureIgnoreCase);
        }

        /// <summary>
        /// Given a path determines if the path is a table application file. 
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public static bool IsTableApplicationFile(string filename)
        {
            return filename.EndsWith(TABLE_APPLICATION_EXT, StringComparison.CurrentCultureIgnoreCase);
        }

        /// <summary>
        /// DO NOT USE THIS FUNCTION UNLESS YOU SPECIFICALLY NEED TO UNZIP FILES
        /// </summary>
        /// <returns></returns>
        public static List<string> ListZipContent(string sourceZipFile)
        {
            return ZipUtil.ListContent(sourceZipFile);
        }

        /// <summary>
        /// Unzip's the contents of a Zip file into a directory
        /// </summary>
        /// <param name="sourceZipFile">The .ZIP file to open (full path)</param>
        /// <param name="destinationDirectory">directory path to unzip into</param>
        /// <param name="filename"></param>
        public static void Unzip(string sourceZipFile, string destinationDirectory, string filename = "")
        {
            // Both paths are checked first so that a missing input shows up as a plain message
            // before ZipUtil is called.
            if (false == File.Exists(sourceZipFile))
            {
                throw new Exception("Source zip file does not exist");
            }

            if (false == Directory.Exists(destinationDirectory))
            {
                throw new Exception("Destination directory does not exist");
            }

            ZipUtil.Unzip(sourceZipFile, destinationDirectory, filename);
        }
        #endregion


        #region Properties

        /// <summary>
        /// Gets the installation path of the AltaRen UX.
        /// </summary>
        public static string InstallPath
        {
            get
            {
                // Registry.GetValue returns null if the key is missing and "" if only the value is
                // missing. Every path built from RootPath depends on the stored install path
                // ending in a backslash.
                return (string)Microsoft.Win32.Registry.GetValue(Registry.AltaRenRegistryKey + "\\Install Information", "Install Path", "");
            }
        }

        /// <summary>
        /// Gets the root path, which is the Install Path
        /// </summary>
        public static string RootPath
        {
            get
            {
                return InstallPath;
            }
        }

        /// <summary>
        /// Gets the path to the executing assembly.
        /// </summary>
        public static string ExePath
        {
            get
            {
                return System.Reflection.Assembly.GetExecutingAssembly().Location;
            }
        }

        /// <summary>
        /// Gets the path to the "Default Content" folder under the Install Path
        /// </summary>
        public static string DefaultContentDirectory
        {
            get
            {
                return RootPath + @"Default Content\";
            }
        }

        /// <summary>
        /// Gets the path to the "Content" folder under the Install Path
        /// </summary>
        public static string ContentPath
        {
            get
            {
                return RootPath + @"Content\";
            }
        }

        /// <summary>
        /// Gets the path to the parent content folder under which Home and applications store their content 
        /// </summary>
        public static string ContentRootPath
        {
            get
            {
                // If the key or the value is missing, the result is an empty path and no directory
                // is created.
                object dir = Microsoft.Win32.Registry.GetValue(Registry.AltaRenRegistryKey, "ContentDirectory", null);
                if (dir == null)
                {
                    return "";
                }

                string result = dir as string;

                int retries = 0;
                // Directory creation is retried up to 10 times, in case the folder does not show
                // up straight away. After the last try the path is returned even if the folder
                // still does not exist.
                while (false == Directory.Exists(result) && retries < 10)
                {
                    Directory.CreateDirectory(result);
                    ++retries;
                }

                return result;
            }
        }

        /// <summary>
        /// Gets the path to Home's content folder
        /// </summary>
        public static string HomeContentRootPath
        {
            get
            {
                return ContentRootPath + @"Home\";
            }
        }

        /// <summary>
        /// Gets the path to the directory which contains graphics and fonts made
        /// available by all content authors. 
        /// </summary>
        public static string ResourceRootPath
        {
            get
            {
                return RootPath + @"Shared\";
            }
        }

        /// <summary>
        /// Gets the path to the root level of "Applications"
        /// </summary>
        public static string ApplicationRootPath
        {
            get
            {
                return RootPath + "Applications" + Path.DirectorySeparatorChar;
            }
        }

        /// <summary>
        /// Gets the path to the root level "archives"
        /// </summary>
        public static string ArchivesRootPath
        {
            get
            {
                return RootPath + "_Archives" + Path.DirectorySeparatorChar;
            }
        }

        /// <summary>
        /// Gets the path to the root level of "Activity Center"
        /// </summary>
        public static string ActivityCenterRootPath
        {
            get
            {
                return RootPath + "Table Activities" + Path.DirectorySeparatorChar;
            }
        }

        /// <summary>
        /// Gets the path to an empty system/content extraction folder.
        /// </summary>
        public static string ContentTempPath
        {
            get
            {
                return RootPath + "tmp" + Path.DirectorySeparatorChar + "contentroot" + Path.DirectorySeparatorChar;
            }
        }

        /// <summary>
        /// Gets the path to an empty application source extraction folder.
        /// </summary>
        public static string AppTempPath
        {
            get
            {
                return RootPath + "tmp" + Path.DirectorySeparatorChar + "approot" + Path.DirectorySeparatorChar;
            }
        }

        /// <summary>
        /// Gets the path to the eulaManager folder.
        /// </summary>
        public static string EulaManagerRootPath
        {
            get
            {
                return ActivityCenterRootPath + @"EulaManager\";
            }
        }

        /// <summary>
        /// Gets the path to the EULA folder.
        /// </summary>
        public static string EulaRootPath
        {
            get
            {
                return RootPath + @"EULAs\";
            }
        }

        /// <summary>
        /// Gets the database name for the EULA database
        /// </summary>
        public static string EulaDatabase
        {
            get
            {
                return EulaRootPath + @"EulaData.sdf";
            }
        }

        /// <summary>
        /// Gets the path to the diagnostics state file in the current directory
        /// </summary>
        public static string ErrorDiagnosticsState
        {
            get
            {
                // This path depends on the process's current directory, not on the install path,
                // so it can change when the working directory changes.
                return Path.Combine(Environment.CurrentDirectory, "DiagnosticsState.xml");
            }
        }
        #endregion

        #region Temporary Directories

        /// <summary>
        /// Empties the temporary content directory.
        /// </summary>
        public static void EmptyTempContentDirectory()
        {
            // Deleting and then recreating the folder leaves it empty. The delete throws if any
            // file inside is still open.
            if (Directory.Exists(ContentTempPath))
            {
                Directory.Delete(ContentTempPath, true);
            }

            Directory.CreateDirectory(ContentTempPath);
        }

        /// <summary>
        /// Empties the temporary application directory.
        /// </summary>
        public static void EmptyTempAppDirectory()
        {
            if (Directory.Exists(AppTempPath))
            {
                Directory.Delete(AppTempPath, true);
            }

            Directory.CreateDirectory(AppTempPath);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Verifies a local directory exists.
        /// </summary>
        /// <param name="dir"></param>
        public static void VerifyDirectoryExists(string dir)
        {
            VerifyDirectoryExists(dir, "");
        }

        /// <summary>
        /// Verifies a local directory exists.
        /// </summary>
        /// <param name="dir"></param>
        /// <param name="type"></param>
        public static void VerifyDirectoryExists(string dir, string type)
        {
            // The type label gets a trailing space so the message reads, for example, "Source
            // Directory does not exist...".
            if (type.Length > 0) type += " ";
            if (!Directory.Exists(dir))
                throw new Exception(type + "Directory does not exist, looking for: " + dir);
        }

        /// <summary>
        /// Verifies a local file exists
        /// </summary>
        /// <param name="file"></param>
        public static void VerifyFileExists(string file)
        {
            VerifyFileExists(file, "");
        }

        /// <summary>
        /// Verifies a local file exists
        /// </summary>
        /// <param name="file"></param>
        /// <param name="type"></param>
        public static void VerifyFileExists(string file, string type)
        {
            if (type.Length > 0) type += " ";
            if (!File.Exists(file))
                throw new Exception(type + "file does not exist, looking for: " + file);
        }

        /// <summary>
        /// Copies a source folder of any internal structure to a destination folder.
        /// </summary>
        /// <param name="folder">Source folder to be copied</param>
        /// <param name="destinationFolder">Destination folder</param>
        public static void CopyFolderToFolder(string folder, string destinationFolder)
        {
            VerifyDirectoryExists(folder);
            CopyFolderContentsToFolder(folder, destinationFolder);
        }


        /// <summary>
        /// Subfolders are moved before files, and there is no check that the source exists. A name
        /// that already exists in the target makes Move throw partway through, with some items
        /// already moved.
        /// </summary>
        public static void MoveFolderContentsToFolder(string sourceFolder, string targetFolder)
        {
            string[] subFolders = Directory.GetDirectories(sourceFolder);
            foreach (string folder in subFolders)
            {
                DirectoryInfo d = new DirectoryInfo(folder);
                Directory.Move(folder, System.IO.Path.Combine(targetFolder, d.Name));
            }

            string[] files = Directory.GetFiles(sourceFolder);
            foreach (string file in files)
            {
                FileInfo f = new FileInfo(file);
                File.Move(file, System.IO.Path.Combine(targetFolder, f.Name));
            }
        }


        /// <summary>
        /// Verifies that Src is an existing directory, creates Dst if needed, then calls helper function
        /// </summary>
        /// <param name="folder">The folder to be copied</param>
        /// <param name="destinationFolder">Folder in which the proper folders are created and files are copied to</param>
        public static void CopyFolderContentsToFolder(string folder, string destinationFolder)
        {
            VerifyDirectoryExists(folder, "Source");//We can handle the error differently poper if we sense here


            //we want to call recusively for anything other than the parent folder
            //BUT THE PARENT FOLDER IS ITSELF A FOLDER
            //Finding where the '\'(which should only appear in a folder's name) appeared
            //allows us to forestall a recusive call for the first folder.
            string firstFolder = folder.Substring(folder.LastIndexOf(Path.DirectorySeparatorChar));

            if (firstFolder.Length > 1)
            {
                destinationFolder += firstFolder + Path.DirectorySeparatorChar;
            }

            if (false == Directory.Exists(destinationFolder))
            {
                Directory.CreateDirectory(destinationFolder);
            }

            // This call does the recursive copy itself.
            _copyDirectoryRaw(folder, destinationFolder);//Begins the recursive calls

        }

        private static void _copyDirectoryRaw(string Src, string Dst)
        {
            //Verify the destination contains a trailing backslash
            if (Dst[Dst.Length - 1] != System.IO.Path.DirectorySeparatorChar)
            {
                Dst = Dst + System.IO.Path.DirectorySeparatorChar;
            }

            //If for some reason the destination folder didnt get the requested path
            if (false == Directory.Exists(Dst))
            {
                Directory.CreateDirectory(Dst);
            }

            //Opens an array of all files and folders
            String[] filesAndFolders = Directory.GetFileSystemEntries(Src);

            //Iterates through the staying files and folders
            foreach (string file in filesAndFolders)
            {
                // Any entry whose full path contains ".svn" is skipped, including ordinary names
                // that merely contain that text.
                if (-1 != file.IndexOf(".svn"))
                {
                    continue;
                }

                //Are we a folder or a file?
                if (Directory.Exists(file))
                {
                    //Recursively calling with folder.
                    _copyDirectoryRaw(file, Dst + System.IO.Path.GetFileName(file));
                    continue;
                }

                //else file, we safely can copy it
                System.IO.File.Copy(file, Dst + System.IO.Path.GetFileName(file), true);

            }

        }

        /// <summary>
        /// Finds all files in sourceFolder matching the pattern, and sends to destinationFolder
        /// </summary>
        /// <param name="sourceFolder"></param>
        /// <param name="pattern"></param>
        /// <param name="destinationFolder"></param>
        public static void CopyFilesInFolderMatchingPatternToFolder(string sourceFolder, string pattern, string destinationFolder)
        {
            // Verify both folders exist and are in order
            VerifyDirectoryExists(sourceFolder, "Source");
            VerifyDirectoryExists(destinationFolder, "Destination");

            //Copying in files with pattern in filenames
            String[] filesInTemp = Directory.GetFiles(sourceFolder, pattern);

            foreach (string fileName in filesInTemp)
            {
                // The destination is joined by plain concatenation, so destinationFolder must end
                // in a separator.
                System.IO.File.Copy(fileName, destinationFolder + System.IO.Path.GetFileName(fileName), true);
            }
        }

        /// <summary>
        /// Returns the expected content directory for whatever app is running, in order to avoid collisions
        /// with other processes' content and/or dll assets, such as HomeScreen which shares with table
        /// </summary>
        public static string ApplicationContentDirectory
        {
            get
            {
                string ContentDirectory = ContentRootPath;

                // The executable name is taken from the command line. For example, "C:\x\App.exe"
                // gives ContentRoot + "App\". Under the debugger host, ".vshost.exe" is cut off
                // first so that App.vshost maps to App. A command line without ".exe" makes
                // Substring throw.
                string appName = Environment.CommandLine;
                int startLoc = appName.IndexOf(".vshost.exe");
                if (-1 == startLoc)
                {
                    startLoc = appName.IndexOf(".exe");
                }

                string justPath = appName.Substring(0, startLoc);
                int cutFromHere = justPath.LastIndexOf(@"\") + 1;

                string justName = appName.Substring(cutFromHere, startLoc - cutFromHere);

                ContentDirectory = ContentDirectory + justName + "\\";

                return ContentDirectory;
            }
        }

        #endregion

        #region Public Members
        /// <summary>
        /// This returns the default location of images and other shared resources, as defined by the AltaRen UX installer.
        /// </summary>
        public static String SharedResourcesDirectory
        {
            set
            {
                String resDir = value;
                // An empty value is ignored, so the registry value is never cleared by these
                // setters.
                if (resDir.Length > 0)
                {
                    Microsoft.Win32.Registry.SetValue(
                        Registry.AltaRenRegistryKey,
                        m_ResourcesDirectoryTag,
                        resDir,
                        Microsoft.Win32.RegistryValueKind.String);
                }
            }

            get
            {
                object dir = Microsoft.Win32.Registry.GetValue(
                                Registry.AltaRenRegistryKey,
                                m_ResourcesDirectoryTag,
                                null);

                if (dir != null)
                {
                    return (string)dir;
                }

                return "";
            }
        }

        /// <summary>
        /// This returns the default location of where content archives are to be placed
        /// by the AltaRen UX GUI installer.
        /// </summary>
        public static String ArchivesDirectory
        {
            set
            {
                String archDir = value;
                if (archDir.Length > 0)
                {
                    Microsoft.Win32.Registry.SetValue(
                        Registry.AltaRenRegistryKey,
                        m_ArchivesDirectoryTag,
                        archDir,
                        Microsoft.Win32.RegistryValueKind.String);
                }
            }

            get
            {
                object dir = Microsoft.Win32.Registry.GetValue(
                                Registry.AltaRenRegistryKey,
                                m_ArchivesDirectoryTag,
                                null);

                if (dir != null)
                {
                    return (string)dir;
                }

                return "";
            }
        }

        /// <summary>
        /// This returns the default location of where content archives have been placed
        /// </summary>
        public static string ContentDirectory
        {
            set
            {
                String contentDir = value;
                if (contentDir.Length > 0)
                {
                    Microsoft.Win32.Registry.SetValue(
                        Registry.AltaRenRegistryKey,
                        m_ContentDirectoryTag,
                        contentDir,
                        Microsoft.Win32.RegistryValueKind.String);
                }
            }

            get
            {
                object dir = Microsoft.Win32.Registry.GetValue(
                                Registry.AltaRenRegistryKey,
                                m_ContentDirectoryTag,
                                null);

                if (dir != null)
                {
                    return (string)dir;
                }

                return "";
            }
        }
        #endregion

        #region File/Folder OPS

        /// <summary>
        /// For files that may still be written to elsewhere, such as Windows Explorer or 7ZipExplorer Explode
        /// This function allows you to check if the file is still copying yet. Use it in a while loop.
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public static bool CanOpenFile(string filename)
        {
            try
            {
                // Opening for reading shares only reading. The open fails while another process
                // still writes the file, and also when the file is missing, so false does not
                // always mean "still copying".
                using (new FileStream(filename, FileMode.Open, FileAccess.Read))
                {
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Creates a directory called name at location. If a directory with
        /// name exists already, it creates name (x) where x is some number.
        /// </summary>
        /// <param name="location">Parent directory for name</param>
        /// <param name="name">New directory to be created inside location</param>
        /// <returns>This function returns null if it was impossible to create a directory.</returns>
        public static string CreateUniqueFolderName(string location, string name)
        {
            String Desired_Directory_String;
            Desired_Directory_String = Path.Combine(location, name);

            // If the plain name is free it is used. Otherwise the numbered names start at "name
            // (2)" and go up to "name (9998)".
            if (false == Directory.Exists(Desired_Directory_String))
            {
                Directory.CreateDirectory(Desired_Directory_String);
                return Desired_Directory_String;
            }

            //Else
            for (int i = 2; i < 9999; i++)//Largest Folder of Index 9999, why not?
            {
                String Alt_Directory_String = string.Format("{0} ({1})", name, i);
                Desired_Directory_String = Path.Combine(location, Alt_Directory_String);

                if (false == Directory.Exists(Desired_Directory_String))
                {
                    Directory.CreateDirectory(Desired_Directory_String);
                    return Desired_Directory_String;
                }
            }

            return null;
        }

        /// <summary>
        /// This function tries to delete a folder until it either succeeds or fails
        /// too many times.
        /// </summary>
        /// <param name="path"></param>
        public static void BruteForceDelete(string path)
        {
            // Each failed try decrements attemptsLeft while attempt increments, so the loop ends
            // after about 50 failures, not 100, with roughly a 0.1 s wait between tries. The final
            // failure is only logged, not thrown, so callers cannot tell whether the folder is
            // gone.
            for (int attemptsLeft = kBruteForceMagicNumber, attempt = 0; attempt < attemptsLeft; attempt++)
            {
                try
                {
                    Directory.Delete(path, true);
                }

                // IO exception means there is a file in the directory that is open
                catch (IOException e)
                {
                    // log attempt
                    Logger.Log(LoggingEventType.Error, "Caught Exception", e, System.Reflection.MethodInfo.GetCurrentMethod());
                    --attemptsLeft;
                    Thread.Sleep(TimeSpan.FromSeconds(.1));

                    // go to the next iteration
                    continue;
                }
                // UnauthorizedAccessException means there is a file in the directory that is read-only
                catch (UnauthorizedAccessException e)
                {
                    // log attempt
                    Logger.Log(LoggingEventType.Error, "Caught Exception", e, System.Reflection.MethodInfo.GetCurrentMethod());
                    --attemptsLeft;
                    Thread.Sleep(TimeSpan.FromSeconds(.1));

                    // go to the next iteration
                    continue;
                }

                // break from loop if delete was successful
                break;
            }
        }

        /// <summary>
        /// This class assists FileSystem.CompareFolders in ignoring a given file name
        /// for a designated directory.
        /// </summary>
        private class FilenameComparer : IEqualityComparer<string>
        {
            /// <summary>
            /// This checks if two filenames are the same for the given directory:
            /// This lets the original function ignore specific files, ie "Utility Files"
            /// inside a content package, while the content is changed in another.
            /// </summary>
            /// <param name="name"></param>
            /// <param name="path"></param>
            /// <returns></returns>
            public bool Equals(string name, string path)
            {
                // Only the last path segment is compared, with an ordinal, case-sensitive match.
                // This lets full paths from two different roots count as equal, and lets bare
                // ignore names match full paths.
                return (Path.GetFileName(path) == Path.GetFileName(name));
            }

            public int GetHashCode(string obj)
            {
                return Path.GetFileName(obj).GetHashCode();
            }
        }

        /// <summary>
        /// This function attempts to compare two folders, to see if they are the same.
        /// The folders are recursively traversed, to see if their files are the same.
        /// This works only with this particular design of folders, for utility folders,
        /// and will not work if stuff changes in non-LRU way, in the future.
        /// </summary>
        /// <param name="folderA"></param>
        /// <param name="folderB"></param>
        /// <param name="ignoredFolders"></param>
        /// <param name="ignoredFiles"></param>
        /// <returns></returns>
        public static bool CompareFolders(string folderA, string folderB, string[] ignoredFolders, string[] ignoredFiles)
        {
            //Compare sub folders of folderA
            String[] foldersA = Directory.GetDirectories(folderA);
            FilenameComparer filenameComparer = new FilenameComparer();
            // Except also removes duplicates, but directory entries in one folder never share a
            // name, so only the ignored names are dropped.
            IEnumerable<String> subFolderA = foldersA.Except(ignoredFolders, filenameComparer);

            //Compare to sub folders of folderB
            String[] foldersB = Directory.GetDirectories(folderB);
            IEnumerable<String> subFolderB = foldersB.Except(ignoredFolders, filenameComparer);

            if (subFolderA.Count() != subFolderB.Count())
            {
                return false;
            }

            //Order the lists
            subFolderA = subFolderA.OrderBy(item => item);
            // Both lists are sorted by full path. Since the two roots differ, the order matches by
            // name only when both lists sit in their own parent folder, which is true for the
            // entries of a single directory.
            subFolderB = subFolderB.OrderBy(item => item);

            // Count() and ElementAt() re-enumerate the sorted sequence each time, so this loop is
            // quadratic in the number of entries.
            for (int i = 0; i < subFolderA.Count(); i++)
            {
                //Because the count's are the same, if the pairs have the same names
                //then every name has a pair
                if (false == filenameComparer.Equals(subFolderA.ElementAt(i), subFolderB.ElementAt(i)))
                {
                    return false;
                }

                //Recursive call to check sub-directories
                if (false == FileSystem.CompareFolders(subFolderA.ElementAt(i), subFolderB.ElementAt(i), ignoredFolders, ignoredFiles))
                {
                    return false;
                }
            }

            //Compare files of folderA
            String[] filesA = Directory.GetFiles(folderA);
            IEnumerable<String> fileMatchA = filesA.Except(ignoredFiles, filenameComparer);

            //Compare to files of folderB
            String[] filesB = Directory.GetFiles(folderB);
            IEnumerable<String> fileMatchB = filesB.Except(ignoredFiles, filenameComparer);

            if (fileMatchA.Count() != fileMatchB.Count())
            {
                return false;
            }

            //Order the lists
            fileMatchA = fileMatchA.OrderBy(item => item);
            fileMatchB = fileMatchB.OrderBy(item => item);

            for (int i = 0; i < fileMatchA.Count(); i++)
            {
                //Same counts mean we just need to check names
                if (false == filenameComparer.Equals(fileMatchA.ElementAt(i), fileMatchB.ElementAt(i)))
                {
                    return false;
                }

                //Are the files basically the same content (byte for byte)
                FileInfo fileA = new FileInfo(fileMatchA.ElementAt(i));
                FileInfo fileB = new FileInfo(fileMatchB.ElementAt(i));

                //Do quick checks about file sizes, as a quick filter
                if (fileA.Length != fileB.Length)
                {
                    return false;
                }

                //Deep check, look at the actual contents
                if (false == CompareFileContents(fileA, fileB))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// This function compares the first 10 kilobytes of file contents, or less if file is smaller, of
        /// two files and return whether the bytes are the same or not.
        /// </summary>
        /// <param name="fileA"></param>
        /// <param name="fileB"></param>
        /// <returns></returns>
        private static bool CompareFileContents(FileInfo fileA, FileInfo fileB)
        {
            //Must check byte content, deep check
            int count = 10 * 1024;//10KBs

            //File might be smaller then that, so checking
            count = Math.Min(count, (int)fileA.Length);

            //Special case for xml files, which should read entirely
            //(limiting to 100 kilobytes, at least)
            if (fileA.Extension.Equals(".xml", StringComparison.CurrentCultureIgnoreCase))
            {
                // This replaces the 10 KB limit for XML. The (int) cast assumes files under 2 GB.
                count = Math.Min((int)fileA.Length, 100 * 1024);//100 KB limit
            }

            byte[] byteListA = new byte[count];
            byte[] byteListB = new byte[count];

            //Reading in bytes
            using (FileStream fsA = new FileStream(fileA.FullName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                using (FileStream fsB = new FileStream(fileB.FullName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    // A single Read call is assumed to fill the buffer. Both streams are opened
                    // for reading only and allow other processes to keep the files open.
                    fsA.Read(byteListA, 0, count);
                    fsB.Read(byteListB, 0, count);
                }
            }

            //Compare bytes
            for (int i = 0; i < count; i++)
            {
                if (byteListA[i] != byteListB[i])
                {
                    return false;
                }
            }

            return true;
        }

        #endregion

        #region Temporary Directories

        /// <summary>
        /// Class creates a temporary directory in temp path for the life of the class.
        /// Useful for testing, and other situations where a temporary directory is
        /// needed for the life of object.
        /// </summary>
        public class TemporaryDirectory : IDisposable
        {
            private string m_Path;
            /// <summary>
            /// The counter is static and shared by all instances, and it is not synchronised
            /// between threads. It starts again at 0 in each process, so names that already exist
            /// from earlier runs are skipped by the Exists check.
            /// </summary>
            private static int m_Counter;

            /// <summary>
            /// Creates a temporary directory with an unique path name (TempFolder_1,
            /// TempFolder_2 ... etc.)
            /// </summary>
            public TemporaryDirectory()
            {
                m_Path = CreateUniqueTempFolder();
            }

            /// <summary>
            /// Creates a unique temporary folder with the Temp Path, which can be
            /// later accessed by the Temp member parameter.
            /// </summary>
            /// <returns>Returns the path to the created unique TempFolder</returns>
            private string CreateUniqueTempFolder()
            {
                string path = string.Empty;
                bool directoryCreated = false;
                do
                {
                    m_Counter++;
                    path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), string.Format(
                        "TempFolder_{0}", m_Counter));
                    // An IOException from a racing create is swallowed and the loop tries the next
                    // number. Any other exception escapes the constructor.
                    if (!Directory.Exists(path))
                    {
                        try
                        {
                            Directory.CreateDirectory(path);
                            directoryCreated = true;
                        }
                        catch (IOException)
                        {

                        }
                    }
                }
                while (!directoryCreated);
                return path;
            }

            /// <summary>
            /// Deletes the temporary directory created by the class.
            /// </summary>
            public void Dispose()
            {
                // This throws if a file inside is still open, and it is not guarded against being
                // called twice.
                Directory.Delete(m_Path, true);
            }

            /// <summary>
            /// The path of the temporary directory.
            /// </summary>
            public string Path
            {
                get
                {
                    return m_Path;
                }
            }
        }

        #endregion

        #region File Constants

        private const string TABLE_CONTENT_EXT = ".TABLECONTENT";
        private const string TABLE_APPLICATION_EXT = ".TABLEAPPLICATION";
        /// <summary>
        /// This is the starting attempt budget for BruteForceDelete. Because that loop counts from
        /// both ends, it allows about half this many tries.
        /// </summary>
        private const int kBruteForceMagicNumber = 100;

        #endregion
    }
}
