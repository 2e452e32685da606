namespace Gallerel.Model.Log.NotificationSearch;

/// <summary>
/// Filters (and groups of filters) joined by one logical operator.
/// </summary>
public class FilterGroup
{
    public int DisplayOrder { get; set; }
    public int LogicalOperatorId { get; set; }
    public List<Filter> Filters { get; set; }
    public List<FilterGroup> FilterGroups { get; set; }
}

/// <summary>
/// One condition of a search: a value compared by a mathematical operator.
/// </summary>
public class Filter
{
    public int DisplayOrder { get; set; }
    public FilterType FilterType { get; set; }
    public int LogicalOperatorId { get; set; }
    public int MathematicalOperatorId { get; set; }
    public string Value { get; set; }
    public int? ResourceDetailId { get; set; }
}

/// <summary>
/// What a filter compares.
/// </summary>
public enum FilterType
{
    LogText = 0,
    CustomProperty_Key = 1
}
