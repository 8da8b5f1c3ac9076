/*
 * Plain data holders for the results screen grid: ResultsData pairs a total count with an ItemInfo
 * array that starts empty, and each ItemInfo carries a file name, title and item type.
 */
using System;
using ActivityCenter.LocalContent.Models;

namespace ActivityCenter.Controls
{
    //actual data for the rows to the ResultsScreen Grid
    public class ResultsDataBase
    {
        public int TotalResults;
    }

    public class ResultsData : ResultsDataBase
    {
        public ItemInfo[] Results;

        public ResultsData()
        {
            Results = new ItemInfo[0];
        }
    }

    public class ItemInfo
    {
        public virtual ItemBase.Type ItemType { get { return type; } set { this.type = value; } }
        public string fileName;
        public string title;
        public ItemBase.Type type = ItemBase.Type.Unknown;
    }
}
