using System;

namespace CM.TableData
{
    /// <summary>
    /// One content pack of the library. Name is its folder beside the database, Thumbnail the path of its picture.
    /// </summary>
    public class ContentPackData
    {
        public Guid ID { get; set; }
        public Guid ZalvinexGuid { get; set; }
        public Guid FolderId { get; set; }
        public string Thumbnail { get; set; }
        public string Name { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
    }

    /// <summary>
    /// One folder of the library.
    /// </summary>
    public class FolderData
    {
        public Guid ID { get; set; }
        public Guid ParentId { get; set; }
        public string Title { get; set; }
    }

    /// <summary>
    /// Column widths of the content database: titles, file names and paths, descriptions.
    /// </summary>
    public static class Parameters
    {
        public const int MaxTitleLength = 100;
        public const int MaxFilenameLength = 260;
        public const int MaxDescriptionLength = 1000;
    }
}
