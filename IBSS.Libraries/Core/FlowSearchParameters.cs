using System;
using System.Collections.Generic;
using Gallerel.Model.Api.v4.FlowSearch;
using Gallerel.Model.Config;

namespace IBSS.Libraries.Core
{
    /// <summary>
    /// What a flow search keeps to: the window (UTC), the log databases, the filter groups (all must
    /// match), the end points, message types and log agents (each list given must hold the event's),
    /// and the fields to group by.
    /// </summary>
    public class FlowSearchParameters
    {
        public DateTime From { get; set; } = DateTime.MinValue;
        public DateTime To { get; set; } = DateTime.MaxValue;
        public List<LogDatabase> LogDatabases { get; set; } = new List<LogDatabase>();
        public List<List<FlowSearchFilterGroup>> FilterGroups { get; set; } = new List<List<FlowSearchFilterGroup>>();
        public List<List<int>> EndPointIds { get; set; } = new List<List<int>>();
        public List<int> MessageTypeIds { get; set; }
        public List<long> LogAgentValueIds { get; set; }
        public List<FlowSearchGroupBy> GroupBy { get; set; }
    }

    /// <summary>
    /// An event found by a grouped search, with its values of the group-by fields.
    /// </summary>
    public class FlowSearchGroupRow
    {
        public Guid EventId { get; set; }
        public int LogDatabaseId { get; set; }
        public DateTime LogDateTime { get; set; }
        public List<string> Values { get; set; }
    }
}
