/*
 * Runs event lookups and flow searches directly against the SQLite log databases, using the
 * configuration database for field definitions, operators, message types and end points. Where
 * builds one SQL condition from FlowSearchParameters, expanding nested filter groups through
 * Group, Join and Filter and resolving each field through Field. It is called once per log
 * database because Field reads that database's Event columns. FlowSearch and GetFlowEvents merge
 * the rows of several databases in memory and pass them to Complete, which adds search field
 * values, comments, message type and end point to each event.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using Dapper;
using Gallerel.Model.Api.v4.FlowEventDetails;
using Gallerel.Model.Api.v4.FlowSearch;
using Gallerel.Model.Api.v4.FlowSearchResult;
using Gallerel.Model.Config;
using Gallerel.Model.Log;

namespace IBSS.Libraries.Core
{
    /// <summary>
    /// Reads the events of the log databases: one event, and the flow search (events in a window that
    /// match filters on event details, search field values and event comments, newest first, or
    /// grouped by the values of some of those fields).
    /// </summary>
    public class LogSearchManager : ConfigDatabaseManager
    {
        private const string EventColumns = "e.*, @logDatabaseId AS LogDatabaseId, e.LogAgentValueId AS AgentSourceId, e.LogStatus AS LogStatusId, " +
            "(SELECT COUNT(*) FROM MessageBody b WHERE b.MessageGuid = e.MessageGuid) AS NumberOfMessageBodies";

        /// <summary>
        /// Event details whose Event column has another name.
        /// </summary>
        private static readonly Dictionary<string, string> EventDetailColumns = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "LogStatusId", "LogStatus" }, { "AgentSourceId", "LogAgentValueId" }, { "MessageTypeName", "OriginalMessageTypeName" }
        };

        /// <summary>
        /// The comparisons a filter may use, matched case-insensitively against the trimmed
        /// operator text from the configuration; in Filter, LIKE becomes a substring match and
        /// &amp; a bit test.
        /// </summary>
        private static readonly string[] Comparisons = { "=", "<>", "<", ">", "LIKE", "&" };

        public LogSearchManager(string connectionString, string userName) : base(connectionString, userName)
        {
        }

        /// <summary>
        /// The event with all it was logged with and the number of its message bodies, or null when
        /// the log database holds no such event (or it is deleted).
        /// </summary>
        public FlowEventDetailsEvent FlowEvent(Guid eventId, LogDatabase logDatabase)
        {
            using (var connection = LogDatabasesManager.OpenLog(logDatabase))
            {
                return connection.Query<FlowEventDetailsEvent>($"SELECT {EventColumns} FROM Event e WHERE e.EventId = @eventId AND e.IsDeleted = 0",
                    new { eventId, logDatabaseId = logDatabase.LogDatabaseId }).SingleOrDefault();
            }
        }

        /// <summary>
        /// The search field values of the event, by search field in the order they were extracted.
        /// </summary>
        public List<SearchFieldValue> GetSearchFieldValues(Guid eventId, LogDatabase logDatabase)
        {
            using (var connection = LogDatabasesManager.OpenLog(logDatabase))
                return connection.Query<SearchFieldValue>("SELECT SearchFieldId, Value FROM SearchFieldValue WHERE EventId = @eventId ORDER BY SearchFieldId, rowid", new { eventId }).ToList();
        }

        /// <summary>
        /// The comments on the event, newest first.
        /// </summary>
        public List<Comment> GetComments(Guid eventId, LogDatabase logDatabase)
        {
            using (var connection = LogDatabasesManager.OpenLog(logDatabase))
                return connection.Query<Comment>("SELECT * FROM Comment WHERE EventId = @eventId ORDER BY CommentId DESC", new { eventId }).ToList();
        }

        /// <summary>
        /// The number of events that match, per log database (by its id).
        /// </summary>
        public Dictionary<int, int> CountFlowEvents(FlowSearchParameters search)
        {
            var counts = new Dictionary<int, int>();

            foreach (var logDatabase in search.LogDatabases)
            {
                // Where is rebuilt for each database because its columns come from that database's
                // Event table; LogDatabaseId must be set or .Value throws.
                using (var connection = LogDatabasesManager.OpenLog(logDatabase))
                    counts[logDatabase.LogDatabaseId.Value] = connection.ExecuteScalar<int>("SELECT COUNT(*) FROM Event e" + Where(connection, search, out var parameters), parameters);
            }

            return counts;
        }

        /// <summary>
        /// One page of the events that match, newest first over all the log databases, with their
        /// search field values, comments, message type and end point; a page size of 0 or less gives all.
        /// </summary>
        public List<FlowSearchResultEvent> FlowSearch(FlowSearchParameters search, int page, int numberOfItems)
        {
            var events = new List<FlowSearchResultEvent>();
            // The global offset: page is raised to at least 1, so 25 items on page 3 gives skip
            // 50; with no page size nothing is skipped.
            long skip = numberOfItems > 0 ? (long)numberOfItems * (Math.Max(page, 1) - 1) : 0;

            foreach (var logDatabase in search.LogDatabases)
            {
                using (var connection = LogDatabasesManager.OpenLog(logDatabase))
                {
                    string where = Where(connection, search, out var parameters);
                    parameters.Add("logDatabaseId", logDatabase.LogDatabaseId);
                    // Each database returns only its newest skip + numberOfItems rows (75 in the
                    // example), enough because no row ranked lower in its own database can reach
                    // the merged page; -1 is SQLite's no limit.
                    parameters.Add("take", numberOfItems > 0 ? skip + numberOfItems : -1);
                    events.AddRange(connection.Query<FlowSearchResultEvent>($"SELECT {EventColumns} FROM Event e{where} ORDER BY e.LogDateTime DESC LIMIT @take", parameters));
                }
            }

            // The per-database lists are merged and sorted again by time before the global skip
            // and page size are applied.
            var onPage = events.OrderByDescending(e => e.LogDateTime).Skip((int)skip);
            return Complete((numberOfItems > 0 ? onPage.Take(numberOfItems) : onPage).ToList());
        }

        /// <summary>
        /// Every matching event once for each combination of its values of the group-by fields; an
        /// event without a value for one of them is left out.
        /// </summary>
        public List<FlowSearchGroupRow> FlowSearchGroupRows(FlowSearchParameters search)
        {
            var rows = new List<FlowSearchGroupRow>();

            foreach (var logDatabase in search.LogDatabases)
            {
                using (var connection = LogDatabasesManager.OpenLog(logDatabase))
                {
                    string where = Where(connection, search, out var parameters);
                    var keys = new List<string>();
                    string joins = string.Empty;

                    for (int i = 0; i < search.GroupBy.Count; i++)
                    {
                        // Field returns x.-prefixed SQL for search fields and comments; it is
                        // rewritten to the field's own alias g0, g1, … so each multivalued field
                        // gets a separate join.
                        string key = Field(connection, search.GroupBy[i].Type, search.GroupBy[i].Id, parameters, out _, out bool multiValued);
                        if (multiValued)
                        {
                            // Joining SearchFieldValue or Comment yields one row per value, so an
                            // event with two values for a group-by field appears twice, and with
                            // two such fields the rows multiply.
                            joins += search.GroupBy[i].Type == FilterType.SearchField
                                ? $" JOIN SearchFieldValue g{i} ON g{i}.EventId = e.EventId AND g{i}.SearchFieldId = @groupBy{i}"
                                : $" JOIN Comment g{i} ON g{i}.EventId = e.EventId";
                            key = key.Replace("x.", $"g{i}.");
                            // Added for every multivalued field, though only the search field join
                            // refers to it.
                            parameters.Add($"groupBy{i}", search.GroupBy[i].Id);
                        }

                        keys.Add(key);
                    }

                    // Each key is selected as K0, K1, … and required to be non-null, which is how
                    // events missing a value drop out; where already starts with WHERE, so these
                    // tests follow with AND.
                    string sql = $"SELECT e.EventId, e.LogDateTime{string.Concat(keys.Select((k, i) => $", {k} AS K{i}"))} FROM Event e{joins}{where}" +
                        string.Concat(keys.Select(k => $" AND {k} IS NOT NULL"));

                    foreach (var row in connection.Query(sql, parameters).Cast<IDictionary<string, object>>())
                    {
                        rows.Add(new FlowSearchGroupRow
                        {
                            EventId = (Guid)row["EventId"],
                            LogDatabaseId = logDatabase.LogDatabaseId.Value,
                            LogDateTime = Convert.ToDateTime(row["LogDateTime"], CultureInfo.InvariantCulture),
                            Values = keys.Select((k, i) => Text(row["K" + i])).ToList()
                        });
                    }
                }
            }

            return rows;
        }

        /// <summary>
        /// The events (by id and log database), with what a search result carries, oldest first.
        /// </summary>
        public List<FlowSearchResultGroupByEvent> GetFlowEvents(IEnumerable<(Guid EventId, int LogDatabaseId)> eventIds, List<LogDatabase> logDatabases)
        {
            var events = new List<FlowSearchResultGroupByEvent>();

            // Duplicate pairs are removed and ids grouped so each log database opens once; Single
            // throws when a group's id is missing from logDatabases or appears there twice.
            foreach (var inDatabase in eventIds.Distinct().GroupBy(e => e.LogDatabaseId))
            {
                var logDatabase = logDatabases.Single(d => d.LogDatabaseId == inDatabase.Key);
                using (var connection = LogDatabasesManager.OpenLog(logDatabase))
                {
                    // No IsDeleted or time window test is applied here; any listed id present in
                    // the file is returned.
                    events.AddRange(connection.Query<FlowSearchResultGroupByEvent>($"SELECT {EventColumns} FROM Event e WHERE e.EventId IN @eventIds",
                        new { eventIds = inDatabase.Select(e => e.EventId).ToList(), logDatabaseId = inDatabase.Key }));
                }
            }

            return Complete(events.OrderBy(e => e.LogDateTime).ToList());
        }

        /// <summary>
        /// Adds to each event its search field values (with their number per search field), its
        /// comments, its message type and its end point.
        /// </summary>
        private List<T> Complete<T>(List<T> events) where T : FlowSearchResultEvent
        {
            // The two caches make one configuration lookup per distinct message type and end point
            // id across the batch; search field values and comments are still read per event, each
            // call reopening its log database.
            var messageTypes = new Dictionary<int, MessageType>();
            var endPoints = new Dictionary<int, EndPoint>();
            var logDatabases = new LogDatabasesManager(ConnectionString, UserName);

            foreach (var e in events)
            {
                // Maps the event's LogDatabaseId back to the LogDatabase that GetSearchFieldValues
                // and GetComments need to open the file.
                var logDatabase = logDatabases.GetById(e.LogDatabaseId);
                e.SearchFieldValues = GetSearchFieldValues(e.EventId, logDatabase);
                e.SearchFieldValuesCount = e.SearchFieldValues.GroupBy(v => v.SearchFieldId)
                    .Select(g => new SearchFieldValuesCount { SearchFieldId = g.Key, TotalNumberOfValues = g.Count() }).ToList();
                e.Comments = GetComments(e.EventId, logDatabase);

                if (!messageTypes.ContainsKey(e.MessageTypeId))
                    messageTypes[e.MessageTypeId] = new MessageTypeManager(ConnectionString, UserName).GetById(e.MessageTypeId);
                if (!endPoints.ContainsKey(e.EndpointId))
                    endPoints[e.EndpointId] = new EndPointManager(ConnectionString, UserName).GetById(e.EndpointId);

                e.MessageType = messageTypes[e.MessageTypeId];
                e.EndPoint = endPoints[e.EndpointId];
            }

            return events;
        }

        /// <summary>
        /// The conditions of the search on the events "e" of a log database. A filter on an unknown
        /// field or operator, or with a value that is not of the field's type, throws ArgumentException.
        /// </summary>
        private string Where(IDbConnection log, FlowSearchParameters search, out DynamicParameters dynamicParameters)
        {
            // The same parameters object goes to the caller through the out argument, and every
            // condition below adds its values to it, so names must stay distinct; Filter names its
            // values by how many already exist.
            var parameters = dynamicParameters = new DynamicParameters(new { from = search.From, to = search.To });
            var conditions = new List<string> { "e.IsDeleted = 0", "e.LogDateTime >= @from", "e.LogDateTime <= @to" };

            // Each inner list becomes its own IN condition and all are ANDed, so the event's end
            // point must be in every list.
            for (int i = 0; i < search.EndPointIds.Count; i++)
            {
                conditions.Add($"e.EndPointId IN @endPointIds{i}");
                parameters.Add($"endPointIds{i}", search.EndPointIds[i]);
            }

            if (search.MessageTypeIds != null)
            {
                conditions.Add("e.MessageTypeId IN @messageTypeIds");
                parameters.Add("messageTypeIds", search.MessageTypeIds);
            }

            if (search.LogAgentValueIds != null)
            {
                conditions.Add("e.LogAgentValueId IN @logAgentValueIds");
                parameters.Add("logAgentValueIds", search.LogAgentValueIds);
            }

            var operators = new MathematicalOperatorsManager(ConnectionString, UserName).GetAll();
            foreach (var filterGroups in search.FilterGroups)
            {
                // Each element of FilterGroups is joined by its groups' own operators and order
                // into one condition, and these are ANDed; a null or fully empty element adds
                // nothing.
                string condition = Join(filterGroups?.Select(g => ((int)g.Operator, g.Order, Group(log, g, operators, parameters))));
                if (condition != null)
                    conditions.Add(condition);
            }

            return " WHERE " + string.Join(" AND ", conditions);
        }

        private string Group(IDbConnection log, FlowSearchFilterGroup group, List<MathematicalOperator> operators, DynamicParameters parameters)
        {
            // A group's direct filters and nested groups are mixed and sorted together by Order,
            // so a nested group sits among the filters where its Order puts it; recursion handles
            // any depth.
            var items = (group.Filters ?? new List<FlowSearchFilter>()).Select(f => ((int)f.Operator, f.Order, Filter(log, f, operators, parameters)))
                .Concat((group.FilterGroups ?? new List<FlowSearchFilterGroup>()).Select(g => ((int)g.Operator, g.Order, Group(log, g, operators, parameters))));
            return Join(items);
        }

        /// <summary>
        /// The conditions in their order, each joined to those before it by its logical operator
        /// (1 AND, 2 OR); null when there are none.
        /// </summary>
        private static string Join(IEnumerable<(int Operator, int Order, string Condition)> items)
        {
            // The first condition's operator is ignored and each later one wraps all before it, so
            // A, B (OR), C (AND) gives (((A) OR (B)) AND (C)), evaluated left to right with no
            // AND-before-OR precedence.
            string joined = null;
            foreach (var item in (items ?? Enumerable.Empty<(int, int, string)>()).Where(i => i.Condition != null).OrderBy(i => i.Order))
                joined = joined == null ? $"({item.Condition})" : $"({joined} {(item.Operator == (int)FlowSearchLogicalOperator.Or ? "OR" : "AND")} ({item.Condition}))";
            return joined;
        }

        private string Filter(IDbConnection log, FlowSearchFilter filter, List<MathematicalOperator> operators, DynamicParameters parameters)
        {
            // A missing operator id, an operator text not in Comparisons, or a filter without a
            // field id all throw.
            var mathematicalOperator = operators.FirstOrDefault(o => o.MathematicalOperatorId == filter.MathematicalOperatorId);
            string comparison = Comparisons.FirstOrDefault(c => string.Equals(c, mathematicalOperator?.Operator?.Trim(), StringComparison.OrdinalIgnoreCase));
            if (comparison == null || !filter.Id.HasValue)
                throw new ArgumentException($"A filter has no field or an unknown mathematical operator ({filter.MathematicalOperatorId})");

            // Names like p3 come from the current parameter count, unique because each filter adds
            // exactly one value before the next name is made.
            string name = "p" + parameters.ParameterNames.Count();
            string field = Field(log, filter.Type, filter.Id.Value, parameters, out var type, out bool multiValued);
            parameters.Add(name, Value(filter.Value, type, comparison));

            // Multivalued values are cast so numeric and bitwise comparisons compare numbers; for
            // example > on a Double search field becomes CAST(x.Value AS REAL) > @p3.
            if (type == typeof(double) && multiValued)
                field = $"CAST({field} AS REAL)";
            else if ((comparison == "&" || type == typeof(long)) && multiValued)
                field = $"CAST({field} AS INTEGER)";

            // LIKE matches the value anywhere in the field; & keeps fields that have every bit of
            // the value set, so with value 6 a field of 7 matches (7 & 6 = 6) and 5 does not (5 &
            // 6 = 4).
            string Compare(string op) => op == "LIKE" ? $"{field} LIKE '%' || @{name} || '%'" : op == "&" ? $"({field} & @{name}) = @{name}" : $"{field} {op} @{name}";

            if (!multiValued)
                return Compare(comparison);

            string from = filter.Type == FilterType.SearchField
                ? $"SearchFieldValue x WHERE x.EventId = e.EventId AND x.SearchFieldId = {filter.Id.Value}"
                : "Comment x WHERE x.EventId = e.EventId";
            // For multivalued fields EXISTS asks whether any of the event's rows matches; <>
            // becomes NOT EXISTS with =, meaning no value equals the filter, so an event without
            // any values also matches.
            return comparison == "<>" ? $"NOT EXISTS (SELECT 1 FROM {from} AND {Compare("=")})" : $"EXISTS (SELECT 1 FROM {from} AND {Compare(comparison)})";
        }

        /// <summary>
        /// The SQL of a field's value for an event "e" and the type of its values; for a search field
        /// value or a comment (multiValued) the value of the row "x".
        /// </summary>
        private string Field(IDbConnection log, FilterType fieldType, int id, DynamicParameters parameters, out Type type, out bool multiValued)
        {
            using (var connection = Open())
            {
                switch (fieldType)
                {
                    case FilterType.EventDetail:
                        // A missing detail gives an empty name, which no Event column matches, so
                        // it ends in the ArgumentException below.
                        string name = connection.ExecuteScalar<string>("SELECT Name FROM EventDetail WHERE EventDetailId = @id", new { id }) ?? string.Empty;
                        string column = EventDetailColumns.TryGetValue(name, out var renamed) ? renamed : name;
                        // The column must exist in this log database's Event table; its declared
                        // type picks the value type, and any type other than the three named, for
                        // example INTEGER, is treated as long.
                        var declared = log.Query<(string Name, string Type)>("SELECT name, type FROM pragma_table_info('Event')")
                            .FirstOrDefault(c => string.Equals(c.Name, column, StringComparison.OrdinalIgnoreCase));
                        if (declared.Name == null)
                            throw new ArgumentException($"There is no event detail {id} that events have");

                        multiValued = false;
                        type = declared.Type == "UNIQUEIDENTIFIER" ? typeof(Guid) : declared.Type == "DATETIME" ? typeof(DateTime) : declared.Type == "TEXT" ? typeof(string) : typeof(long);
                        return $"e.[{declared.Name}]";

                    case FilterType.SearchField:
                        int? dataType = connection.ExecuteScalar<int?>("SELECT SearchFieldDataTypeId FROM SearchField WHERE SearchFieldId = @id", new { id });
                        if (!dataType.HasValue)
                            throw new ArgumentException($"There is no search field {id}");

                        multiValued = true;
                        type = ValueType((KnownSearchFieldDataTypes)dataType.Value);
                        return "x.Value";

                    case FilterType.EventComment:
                        var comment = connection.QueryFirstOrDefault<EventComment>("SELECT * FROM EventComment WHERE EventCommentId = @id", new { id });
                        if (comment == null || !new[] { "Text", "TextLatest", "CreatedBy", "Created" }.Contains(comment.Name))
                            throw new ArgumentException($"There is no event comment {id} that comments have");

                        // TextLatest is single-valued, read from the comment with the highest
                        // CommentId; the other three test or group over every comment of the
                        // event.
                        multiValued = comment.Name != "TextLatest";
                        type = comment.Name == "Created" ? typeof(DateTime) : typeof(string);
                        return multiValued ? $"x.[{comment.Name}]" : "(SELECT c.Text FROM Comment c WHERE c.EventId = e.EventId ORDER BY c.CommentId DESC LIMIT 1)";

                    default:
                        throw new ArgumentException($"Events can't be searched by a field of type {fieldType}");
                }
            }
        }

        /// <summary>
        /// Picks the value type used for parsing and casting; any data type not listed is compared
        /// as text.
        /// </summary>
        private static Type ValueType(KnownSearchFieldDataTypes dataType)
        {
            switch (dataType)
            {
                case KnownSearchFieldDataTypes.Integer:
                case KnownSearchFieldDataTypes.LongInteger:
                case KnownSearchFieldDataTypes.BitwiseInteger:
                    return typeof(long);
                case KnownSearchFieldDataTypes.Double:
                case KnownSearchFieldDataTypes.RealNumberWith2Decimals:
                    return typeof(double);
                default:
                    return typeof(string);
            }
        }

        /// <summary>
        /// The filter's value as the type of the field's values (any text for LIKE).
        /// </summary>
        private static object Value(string value, Type type, string comparison)
        {
            try
            {
                // LIKE always takes the text as given, even for numeric fields; a null value
                // becomes an empty string, so the pattern is '%%' and any non-null value matches.
                if (comparison == "LIKE" || type == typeof(string))
                    return value ?? string.Empty;
                if (type == typeof(long))
                    return long.Parse(value, CultureInfo.InvariantCulture);
                if (type == typeof(double))
                    return double.Parse(value, CultureInfo.InvariantCulture);
                if (type == typeof(Guid))
                    return Guid.Parse(value);
                // The remaining case is DateTime: the text may carry an offset and is converted to
                // UTC before comparison.
                return DateTimeOffset.Parse(value, CultureInfo.InvariantCulture).UtcDateTime;
            }
            catch (Exception e) when (e is FormatException || e is ArgumentNullException || e is OverflowException)
            {
                // Parse failures are rethrown as ArgumentException, the failure type the class
                // documents for bad filters.
                throw new ArgumentException($"The value '{value}' is not a {type.Name}", e);
            }
        }

        /// <summary>
        /// Turns a grouped value into text: a DateTime in round-trip format, a 16-byte blob as a
        /// Guid, anything else by invariant conversion.
        /// </summary>
        private static string Text(object value)
        {
            switch (value)
            {
                case DateTime dateTime:
                    return dateTime.ToString("o", CultureInfo.InvariantCulture);
                case byte[] bytes when bytes.Length == 16:
                    return new Guid(bytes).ToString();
                default:
                    return Convert.ToString(value, CultureInfo.InvariantCulture);
            }
        }
    }
}
