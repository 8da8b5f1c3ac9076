/*
 * Represents a folder taken from USB storage for pasting into the table's content store.
 * DoCopyToTmp captures the folder's directory tree and copies each table content file to a local
 * temporary name. BuildPasteItems then turns that state into one folder-structure paste item
 * followed by one file paste item per copied file. The nested PasteFolderStructure recreates the
 * tree as content folders and records each source directory path against its new folder id in the
 * caller's dictionary.
 */
using System.Collections.Generic;
using ActivityCenter.Controls;
using ActivityCenter.LocalContent.Models;
using CM;
using mivaVel.IO;
using mivaVel.Table.Utilities;
using System;
namespace ActivityCenter.LocalContent.UI
{
    internal class FolderInClipboard : USBResultItem
    {
        public FolderInClipboard(string filename, string title) : base(new ItemView(), ItemBase.Type.Folder, filename, title)
        {
            ThumbnailSource = kSpecialPathToFolderIcon;
        }

        public override IPasteItem BuildPasteItem()
        {
            // Single-item pasting does not apply to a folder; callers use BuildPasteItems instead.
            throw new NotSupportedException();
        }

        public IEnumerable<IPasteItem> BuildPasteItems()
        {
            // Depends on DoCopyToTmp having run, because before that SourceStructure and
            // LocalCopies are null. The folder item goes first in the list, ahead of the files, so
            // a folder with three content files yields four items.
            var pasteItems = new List<IPasteItem> {new PasteFolderStructure(SourceStructure)};
            foreach (var copy in LocalCopies)
            {
                // The title comes from the source path: a source ending in lesson.pdf gives
                // lesson.
                var title = System.IO.Path.GetFileNameWithoutExtension(copy.Key);
                pasteItems.Add(new FileItem.PasteItem(title, copy.Key, copy.Value));
            }

            return pasteItems;
        }

        DirectoryStructure SourceStructure { get; set; }

        List<KeyValuePair<string, string>> LocalCopies { get; set; }

        protected override bool DoCopyToTmp(string targetFilename)
        {
            // Each call rebuilds both the tree and the copy list, discarding earlier results.
            SourceStructure = new DirectoryStructure(FileName);
            LocalCopies = new List<KeyValuePair<string, string>>();
            CopyFiles(SourceStructure.Root);
            return true;
        }

        void CopyFiles(DirectoryStructure.Directory directory)
        {
            foreach (var file in directory.Files)
            {
                // A file that fails to copy is skipped and left out of LocalCopies, and the method
                // still returns true.
                try
                {
                    if (FileSystem.IsTableContentFile(file.Info.Name))
                    {
                        var localname = BuildLocalFilename();
                        System.IO.File.Copy(file.Info.FullName, localname, true);
                        LocalCopies.Add(new KeyValuePair<string, string>(file.Info.FullName, localname));
                    }
                }
                catch (System.Exception)
                {
                }
            }
            // The files of a directory are copied before descending into its subdirectories, depth
            // first.
            foreach (var subdir in directory.Directories)
            {
                CopyFiles(subdir);
            }
        }

        class PasteFolderStructure : IPasteItem
        {
            public PasteFolderStructure(DirectoryStructure sourceStructure)
            {
                SourceStructure = sourceStructure;
                Path = SourceStructure.Root.Info.FullName;
            }

            public PasteHelper.ItemType Type
            {
                get { return PasteHelper.ItemType.USBFolderStructure; }
            }

            public System.Guid ID
            {
                get { return System.Guid.Empty; }
            }

            public System.Guid ParentID
            {
                get { return System.Guid.Empty; }
            }

            public System.Guid PasteTo(System.Guid targetFolderId, Dictionary<string, System.Guid> folderDictionary)
            {
                return BuildDirectories(targetFolderId, SourceStructure.Root, folderDictionary);
            }

            System.Guid BuildDirectories(System.Guid targetFolderId, DirectoryStructure.Directory directory, Dictionary<string, System.Guid> folderDictionary)
            {
                var folderName = directory.Info.Name;
                // The root folder goes under targetFolderId, and each subfolder goes under the id
                // just created for its parent.
                var folderId = Engine.CreateFolder(targetFolderId, folderName);

                // Keyed by the source full path. Add throws if that path is already present, so
                // each paste needs a dictionary that does not yet hold these paths.
                folderDictionary.Add(directory.Info.FullName, folderId);

                foreach (var subdir in directory.Directories)
                {
                    BuildDirectories(folderId, subdir, folderDictionary);
                }

                return folderId;
            }

            ITableContent Engine
            {
                get
                {
                    return ContentDatabaseManager.GetContentDatabase();
                }
            }

            public string Title
            {
                get { return mivaVel.Resources.StringLibrary.CreatingFolders; }
            }

            public string Path { get; private set; }

            DirectoryStructure SourceStructure { get; set; }

            public ItemBase BuildItemBase()
            {
                throw new System.NotSupportedException();
            }

            public bool RepresentsTheSame(ItemBase other)
            {
                // Matches only on exact string equality with the root folder's full path, and
                // other must not be null.
                return other.FileName == Path;
            }
        }
    }
}
