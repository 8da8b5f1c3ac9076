/*
 * Supplies fixed media type strings for table applications, table content and notebook files
 * through static read-only properties.
 */
namespace ActivityCenter.ZALVINEX
{
    public class MediaType
    {
        public static string TableApplication
        {
            get { return "application/x-melvinor-table-application"; }
        }

        public static string TableContent
        {
            get { return "application/x-melvinor-table-content"; }
        }

        public static string NotebookFile
        {
            get { return "application/x-melvinor-notebook"; }
        }
    }
}
