namespace Gallerel.Model.Queries;

/// <summary>
/// One page of a result in an order ("Name asc"); a page size or page of -1 gives all.
/// </summary>
public class OrderedPagedResult
{
    public OrderedPagedResult(int numberOfItems, int page, string orderBy)
    {
        NumberOfItems = numberOfItems;
        Page = page;
        OrderBy = orderBy;
    }

    public int NumberOfItems { get; set; }

    public int Page { get; set; }

    public string OrderBy { get; set; }
}
