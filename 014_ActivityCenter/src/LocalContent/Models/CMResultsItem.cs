using System;
using System.Linq;
using CM.TableData;

namespace ActivityCenter.LocalContent.Models
{
    /// <summary>
    /// A single result from a query for results on the Content Management database
    /// - This type of object isn't typically added to a User Control or otherwise
    /// displayed directly.  It is abstracted into other objects as needed.
    /// </summary>
    public class CMResultsItem
    {
        private Guid m_Guid;
        private Guid m_ParentFolderGuid;
        private string m_Title;

        /// <summary>
        /// Initialize the values for this item.
        /// </summary>
        /// <param name="guid">The GUID that represents this item and links it
        /// to other content</param>
        /// <param name="parentFolderGuid">The GUID that links this object to
        /// its parent folder</param>
        /// <param name="title">The Title of this folder.</param>
        public CMResultsItem(Guid guid, Guid parentFolderGuid, string title)
        {
            m_Guid = guid;
            m_ParentFolderGuid = parentFolderGuid;
            m_Title = title;
        }

        /// <summary>
        /// Gets this item's database ID
        /// </summary>
        public Guid ID
        {
            get
            {
                return m_Guid;
            }
        }

        /// <summary>
        /// Gets the ID of the parent of this item.
        /// </summary>
        public Guid ParentFolderId
        {
            get
            {
                return m_ParentFolderGuid;
            }
        }

        /// <summary>
        /// Gets the Title of this folder
        /// </summary>
        public string Title 
        {
            get 
            {
                return m_Title;
            }
        }
    }

    /// <summary>
    /// A single folder's worth of content descriptions
    /// that were returned from a database query
    /// </summary>
    public class CMFolderItem : CMResultsItem
    {
        /// <summary>
        /// Create a new item from the given data.
        /// </summary>
        /// <param name="source"></param>
        public CMFolderItem(FolderData source)
            : base(source.ID, source.ParentId, source.Title)
        {
        }
    }

    /// <summary>
    /// A single activity's worth of content descriptions
    /// that were returned from a database query
    /// </summary>
    public class CMActivityPackItem : CMResultsItem
    {
        private string m_FileSystemFolder;
        private string m_Thumbnail;

        public CMActivityPackItem(ContentPackData source)
            : base(source.ID, source.FolderId, source.Title)
        {
            // For content packs, the file-system folder is the pack's Name and is not derived from
            // the title.
            m_FileSystemFolder = source.Name;
            m_Thumbnail = source.Thumbnail;
        }

        public string FileSystemFolder
        {
            get
            {
                return m_FileSystemFolder;
            }
        }

        public string Thumbnail
        {
            get
            {
                return m_Thumbnail;
            }
        }
    }

    /// <summary>
    /// One query page's worth of descriptions collected from the Content Management database.
    /// </summary>
    public class CMResultsData : Controls.ResultsDataBase
    {
        /// <summary>
        /// Holds the results for one page, while TotalResults counts the whole query.
        /// </summary>
        public CMResultsItem[] m_Results;

        /// <summary>
        /// Initialize this class with the given data and results
        /// </summary>
        /// <param name="iTotalItems"></param>
        /// <param name="results"></param>
        public CMResultsData(int iTotalItems, CMResultsItem[] results)
        {
            TotalResults = iTotalItems;
            m_Results = results;
        }
    }
}
