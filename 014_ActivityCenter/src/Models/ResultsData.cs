/*
 * Result holders. Results starts as an empty array, and TotalResults is set separately from its
 * length.
 */
namespace ActivityCenter.Models
{
    public class ResultsDataBase
    {
        public int TotalResults;
    }

    public class ResultsData : ResultsDataBase
    {
        public ItemInfo[] Results;

        public ResultsData()
        {
            Results = new ItemInfo[] {};
        }
    }
}
