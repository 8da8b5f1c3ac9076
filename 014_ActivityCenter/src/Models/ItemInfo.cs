/*
 * Plain record of an item's file name, title and kind. ItemType wraps the public type field, which
 * starts as Unknown, and subclasses can override it.
 */
namespace ActivityCenter.Models
{
    public class ItemInfo
    {
        public enum Type
        {
            TableApplication,
            TableContent,
            Folder,
            SpecialFolder,
            NotebookFile,
            Unknown
        }
        public string fileName;
        public string title;
        virtual public Type ItemType
        {
            get { return type; }
            set { type = value; }
        }
        public Type type = Type.Unknown;
    }
}
