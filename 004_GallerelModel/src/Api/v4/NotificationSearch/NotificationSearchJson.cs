using Gallerel.Model.Log.NotificationSearch;

namespace Gallerel.Model.Api.v4.NotificationSearch;

/// <summary>
/// A search of distributed notifications as a client sends it: the window, the page and the data
/// source (alarms, monitor views).
/// </summary>
public class NotificationSearchJson
{
    public DateTimeOffset? From { get; set; }
    public DateTimeOffset? To { get; set; }
    public int Page { get; set; } = 1;
    public int NumberOfItems { get; set; } = 25;
    public NotificationSearchDataSource DataSource { get; set; }
}

public class NotificationSearchDataSource
{
    public List<int> AlarmIds { get; set; }
    public List<int> MonitorViewIds { get; set; }
}

public class NotificationSearchFilterGroup
{
    public int Order { get; set; }
    public LogicalOperatorType Operator { get; set; }
    public List<NotificationSearchFilter> Filters { get; set; }
    public List<NotificationSearchFilterGroup> FilterGroups { get; set; }
}

public class NotificationSearchFilter
{
    public int? Id { get; set; }
    public int Order { get; set; }
    public FilterType Type { get; set; }
    public LogicalOperatorType Operator { get; set; }
    public int MathematicalOperatorId { get; set; }
    public string Value { get; set; }
}

/// <summary>
/// The logical operators by their LogicalOperatorId.
/// </summary>
public enum LogicalOperatorType
{
    And = 1,
    Or = 2
}
