using System;
using System.Collections.Generic;
using ActivityCenter.Controls;

namespace ActivityCenter.LocalContent.Models
{
    /// <summary>
    /// Interface for copy-paste items in the local content module
    /// </summary>
    public interface IPasteItem
    {
        /// <summary>
        /// The type of file (folder,file) this is
        /// </summary>
        PasteHelper.ItemType Type
        {
            // Says whether the item is a folder or a file.
            get;
        }

        /// <summary>
        /// The unique id of this item
        /// </summary>
        Guid ID
        {
            get;
        }

        /// <summary>
        /// The unique id of this item's parent folder
        /// </summary>
        Guid ParentID
        {
            // The parent folder's id, to go with the item's own ID.
            get;
        }

        /// <summary>
        /// Create a new item with the current parameters
        /// </summary>
        /// <param name="targetFolderId">The id of the target folder</param>
        /// <param name="folderDictionary">dictionary of folders, i = 0 refers to the background folder</param>
        /// <returns></returns>
        Guid PasteTo(Guid targetFolderId, Dictionary<string, Guid> folderDictionary);

        /// <summary>
        /// The file or folder title
        /// </summary>
        string Title
        {
            get;
        }

        /// <summary>
        /// The complete path of the file/folder (excluding base paths)
        /// </summary>
        string Path
        {
            get;
        }

        /// <summary>
        /// Build an item base from this pasteitem
        /// </summary>
        /// <returns>item base based on this paste item</returns>
        ItemBase BuildItemBase();

        /// <summary>
        /// Represents the given itembase with this paste item
        /// </summary>
        /// <param name="other">the item base to compare with</param>
        /// <returns>represents or doesn't</returns>
        bool RepresentsTheSame(ItemBase other);
    }
}
