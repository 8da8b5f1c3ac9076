/*
 * Represents a folder on a removable USB drive as a list item that opens on double tap and shows
 * the folder icon. It has no data to copy to the temp area. Its paste item carries only a title
 * and path, and uses empty Guids because a USB folder has no database identity. Pasting it is done
 * through the FolderInClipboard that BuildItemBase returns; calling PasteTo directly throws.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using ActivityCenter.Controls;
using ActivityCenter.LocalContent.Models;

namespace ActivityCenter.LocalContent.UI
{
    /// <summary>
    /// Represents a folder from removable USB directory structure
    /// </summary>
    ///
    public class FolderItem : USBResultItem
    {
        public FolderItem(ItemBase.Type type, string foldername, string title)
            : base(new ItemView(), type, foldername, title)
        {
            // Double tap is what opens the folder, unlike file items, which hold media.
            IsDoubleTapEnabled = true;
            ThumbnailSource = kSpecialPathToFolderIcon;
        }

        protected override bool DoCopyToTmp(string targetFilename)
        {
            //there is nothing to copy. This call is used for media. This 
            //item represents a folder, it does not contain any data.
            return true;
        }

        public override IPasteItem BuildPasteItem()
        {
            return new PasteItem(this);
        }

        private class PasteItem : IPasteItem
        {
            public PasteItem(FolderItem source)
            {
                Title = source.TitleText;
                Path = source.FileName;
            }

            public PasteHelper.ItemType Type
            {
                get { return PasteHelper.ItemType.USBFolder; }
            }

            public System.Guid ID
            {
                // A USB folder has no database ID, so both ID and ParentID are Guid.Empty.
                get { return System.Guid.Empty; }
            }

            public System.Guid ParentID
            {
                get { return System.Guid.Empty; }
            }

            public System.Guid PasteTo(System.Guid targetFolderId, Dictionary<string, System.Guid> folderDictionary)
            {
                // Calling this throws NotSupportedException for every input.
                throw new System.NotSupportedException();
            }

            public string Title
            {
                get;
                private set;
            }

            public string Path
            {
                get;
                private set;
            }

            public ItemBase BuildItemBase()
            {
                // Rebuilds the item as a FolderInClipboard from the stored path and title.
                return new FolderInClipboard(Path, Title);
            }

            public bool RepresentsTheSame(ItemBase other)
            {
                FolderItem otherType = other as FolderItem;
                if (otherType == null)
                {
                    return false;
                }
                // Matches only FolderItem instances, comparing the file name with the stored path.
                return otherType.FileName == Path;
            }
        }
    }
}
