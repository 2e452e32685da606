using Gallerel.Model.Log;

namespace Gallerel.Model.Api.v4.NotificationSearchResult;

/// <summary>
/// A distributed notification found by a search.
/// </summary>
[Serializable]
public class NotificationSearchResultDistributedNotification : DistributedNotification
{
}

/// <summary>
/// The number of notifications a search finds, in all and per log database.
/// </summary>
public class NotificationSearchCount
{
    public List<SearchCountInLogDatabase> SearchCountInLogDatabases { get; set; } = new List<SearchCountInLogDatabase>();
    public int TotalNumberOfItemsAvailable => SearchCountInLogDatabases.Sum(c => c.TotalNumberOfItemsAvailable);
}

public class SearchCountInLogDatabase
{
    public int LogDatabaseId { get; set; }
    public int TotalNumberOfItemsAvailable { get; set; }
}
