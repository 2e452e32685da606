namespace IBSS.Libraries.Models.Generic.Api.Collection_Json
{
    /// <summary>
    /// The page of a collection and the number of items there are in all.
    /// </summary>
    public class Pagination
    {
        public int Page { get; set; }

        public int NumberOfItems { get; set; }

        public long TotalNumberOfItemsAvailable { get; set; }
    }
}
