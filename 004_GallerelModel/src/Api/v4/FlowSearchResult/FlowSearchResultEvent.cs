using Gallerel.Model.Api.v4.FlowEventDetails;
using Gallerel.Model.Config;
using Gallerel.Model.Log;

namespace Gallerel.Model.Api.v4.FlowSearchResult;

/// <summary>
/// An event found by a flow search, with its search field values, how many values each search field
/// has, and its comments.
/// </summary>
[Serializable]
public class FlowSearchResultEvent : FlowEventDetailsEvent
{
    public List<SearchFieldValue> SearchFieldValues { get; set; }
    public List<SearchFieldValuesCount> SearchFieldValuesCount { get; set; }
    public LogStatusCode LogStatusCode { get; set; }
}

/// <summary>
/// An event of a group.
/// </summary>
[Serializable]
public class FlowSearchResultGroupByEvent : FlowSearchResultEvent
{
}

/// <summary>
/// The events that share the values of the group-by fields (Values in the order of the fields);
/// GroupNumber is the group's place among all groups of the search (from 1).
/// </summary>
public class FlowSearchResultGroupBy
{
    public long GroupNumber { get; set; }
    public List<string> Values { get; set; }
    public List<FlowSearchResultGroupByEvent> Events { get; set; }
}

/// <summary>
/// A group without its events: how many there are and when the first and last were logged.
/// </summary>
public class FlowSearchResultLazyGroupBy
{
    public List<string> Values { get; set; }
    public long NumberOfEvents { get; set; }
    public DateTimeOffset FirstLogDateTime { get; set; }
    public DateTimeOffset LastLogDateTime { get; set; }
}
