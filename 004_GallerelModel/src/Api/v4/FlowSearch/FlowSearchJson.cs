using Gallerel.Model.Config;

namespace Gallerel.Model.Api.v4.FlowSearch;

/// <summary>
/// A flow search as a client sends it: the window (when From is missing, the shortest time interval
/// of the log view counts back from To), the page, the filters, the repository items to keep to
/// (used where the log view shows their choice) and the fields to group by.
/// </summary>
public class FlowSearchJson
{
    public DateTimeOffset? From { get; set; }
    public DateTimeOffset? To { get; set; }
    public int Page { get; set; } = 1;
    public int NumberOfItems { get; set; } = 25;
    public List<FlowSearchFilterGroup> FilterGroups { get; set; }

    public List<MessageType> MessageTypes { get; set; }
    public List<EndPoint> EndPoints { get; set; }
    public List<Service> Services { get; set; }
    public List<Config.System> Systems { get; set; }
    public List<Integration> Integrations { get; set; }
    public List<LogAgent> LogAgents { get; set; }

    public List<FlowSearchGroupBy> GroupBy { get; set; }
    /// <summary>
    /// Keeps the groups with From..To events (To 0: no upper limit; 0..0: all groups).
    /// </summary>
    public GroupCountFilter GroupCountFilter { get; set; } = new GroupCountFilter();
    /// <summary>
    /// The search of one group's events (the "next" link of a lazy group): no grouping.
    /// </summary>
    public bool IsPartOfGroup { get; set; }
    /// <summary>
    /// Groups are ordered by their last event (else their first).
    /// </summary>
    public bool GroupHeaderLastEvent { get; set; } = true;
    public bool GroupSortByDescending { get; set; } = true;
}

/// <summary>
/// Filters and groups joined in order, each to the ones before it by its Operator.
/// </summary>
public class FlowSearchFilterGroup
{
    public int Order { get; set; }
    public FlowSearchLogicalOperator Operator { get; set; } = FlowSearchLogicalOperator.And;
    public List<FlowSearchFilter> Filters { get; set; }
    public List<FlowSearchFilterGroup> FilterGroups { get; set; }
}

/// <summary>
/// One comparison: the field (an event detail, search field or event comment by its id), the
/// mathematical operator and the value.
/// </summary>
public class FlowSearchFilter
{
    public int? Id { get; set; }
    public int Order { get; set; }
    public FilterType Type { get; set; }
    public FlowSearchLogicalOperator Operator { get; set; } = FlowSearchLogicalOperator.And;
    public int MathematicalOperatorId { get; set; }
    public string Value { get; set; }
}

/// <summary>
/// A field to group by: an event detail, search field or event comment by its id.
/// </summary>
public class FlowSearchGroupBy
{
    public FilterType Type { get; set; }
    public int Id { get; set; }
}

/// <summary>
/// The logical operators by their LogicalOperatorId.
/// </summary>
public enum FlowSearchLogicalOperator
{
    And = 1,
    Or = 2
}
