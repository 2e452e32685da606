/*
 * Answers two authenticated GET requests over the log databases that a log view reaches: a flow
 * search and one event in detail. FlowSearch checks access to the view and parses the searchJson
 * query value. CreateSearch then merges that value with the view's time intervals, restrictions,
 * repository items and group-by fields into one FlowSearchParameters. Without group-by fields,
 * Events counts and pages single events. Otherwise Groups buckets the matching rows by their
 * values and returns each group either with its events or, lazily, with its size and a link from
 * GroupEventsHref that reruns the search for that group alone. FlowEvent loads one event and
 * attaches its related repository items and search field values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;
using Gallerel.Model.Api.v4.FlowEventDetails;
using Gallerel.Model.Api.v4.FlowSearch;
using Gallerel.Model.Api.v4.FlowSearchResult;
using Gallerel.Model.Config;
using Gallerel.WebApi.Attributes;
using Gallerel.WebApi.Helper;
using IBSS.Libraries.Core;
using IBSS.Libraries.Models.Generic.Api.Collection_Json;
using Newtonsoft.Json;
using Swagger.Net.Annotations;

namespace Gallerel.WebApi.ApiControllers
{
    /// <summary>
    /// The flow search over the log databases through a log view, and one event in detail.
    /// </summary>
    [RoutePrefix("api/Search")]
    [GallerelAuthorization(ProtectionLevels.Authenticated)]
    public class SearchController : BaseApiController
    {
        /// <summary>
        /// GroupEventsHref joins this to BaseUrlApiPath to build the group links, so it has to lead
        /// to this controller's FlowSearch route.
        /// </summary>
        internal static string RoutePrefix = "Search";

        /// <summary>
        /// In the events mode this is the sum of the per-database counts. In the group mode it is
        /// the sum of the group sizes after deduplication and the count filter.
        /// </summary>
        internal const string TotalNumberOfEventsHeader = "X-Total-Number-Of-Events";
        /// <summary>
        /// Set only when at least one group survives the count filter, as is the min header below.
        /// </summary>
        internal const string MaxNumberOfEventsPerGroupHeader = "X-Max-Number-Of-Events-Per-Group";
        internal const string MinNumberOfEventsPerGroupHeader = "X-Min-Number-Of-Events-Per-Group";

        /// <summary>
        /// The events of the log view's window that match its restrictions and the search, newest
        /// first; or, with group-by fields (the search's, or the view's when it locks them), the groups
        /// of events sharing their values, with their events or, lazily, their size and a link to
        /// their events. The X- headers give the number of events (and per group).
        /// </summary>
        [Route("FlowSearch")]
        [HttpGet]
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(IEnumerable<FlowSearchResultEvent>))]
        [SwaggerResponse(HttpStatusCode.BadRequest, Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.NotFound, Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Type = typeof(Error))]
        public async Task<HttpResponseMessage> FlowSearch(int logViewId, string searchJson, bool lazyLoading = false)
        {
            // Access refusals, bad JSON and a missing search leave early with their own responses.
            // Anything thrown after that is sorted by the two catch blocks.
            try
            {
                // A non-null result is the finished refusal response. On success it is null and
                // the view comes back through the out parameter.
                var refused = GetLogViewIfUserHaveAccess(logViewId, out LogView logView);
                if (refused != null)
                    return refused;

                FlowSearchJson flowSearch;
                try
                {
                    // A null searchJson becomes an empty string, which Json.NET reads as null, so
                    // the null check below reports it as missing instead of as a parse error.
                    flowSearch = JsonConvert.DeserializeObject<FlowSearchJson>(searchJson ?? string.Empty);
                }
                catch (JsonException e)
                {
                    // Malformed JSON is the client's error, and the parser's message is passed
                    // through.
                    return Response_BadRequest("400", "Bad Request", $"searchJson is not a flow search: {e.Message}");
                }

                if (flowSearch == null)
                    return Response_BadRequest("400", "Bad Request", "searchJson is missing");

                // CreateSearch can throw, for example ArgumentException, which the catch below
                // answers with a 400.
                var search = await CreateSearch(logView, flowSearch);

                // GroupBy stays null when the view locks no fields, the search names none, or the
                // search is one group's own link (IsPartOfGroup).
                if (search.GroupBy == null)
                    return Events(search, flowSearch);

                // Lazy loading comes either from the request or from a view that both locks its
                // group-by fields and asks for lazy loading; a view with unlocked fields never
                // forces it. For example, lazyLoading=false with LockGroupByFields and
                // GroupByLazyLoading both true still gives lazy groups.
                return Groups(search, flowSearch, logViewId, lazyLoading || (logView.LockGroupByFields && logView.GroupByLazyLoading));
            }
            catch (ArgumentException e)
            {
                // Argument errors raised while building or running the search are answered as bad
                // requests carrying their message. Every other exception goes to
                // Response_Exception.
                return Response_BadRequest("400", "Bad Request", e.Message);
            }
            catch (Exception e)
            {
                return Response_Exception(e, "Could not search the events");
            }
        }

        /// <summary>
        /// One event with its message type, end point, context, comments and search field values (at
        /// most numberOfSearchFieldValues of each, all when negative).
        /// </summary>
        [Route("FlowEvent")]
        [HttpGet]
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(FlowEventDetailsEvent))]
        [SwaggerResponse(HttpStatusCode.NotFound, Type = typeof(Error))]
        public HttpResponseMessage FlowEvent(int logViewId, Guid eventId, int logDatabaseId, int numberOfSearchFieldValues = -1)
        {
            try
            {
                // The same access check as FlowSearch; the event itself is looked up by the
                // database id from the request.
                var refused = GetLogViewIfUserHaveAccess(logViewId, out LogView logView);
                if (refused != null)
                    return refused;

                var logDatabase = LogDatabasesManager.GetById(logDatabaseId);
                // An unknown database id and an unknown event both end in the same 404.
                var flowEvent = logDatabase == null ? null : LogSearchManager.FlowEvent(eventId, logDatabase);
                if (flowEvent == null)
                    return Response_NotFound("404", "Not Found", $"No event {eventId} in the log database with id {logDatabaseId}");

                flowEvent.MessageType = MessageTypeManager.GetById(flowEvent.MessageTypeId);
                flowEvent.EndPoint = EndPointManager.GetById(flowEvent.EndpointId);
                // Without a message GUID the context is an empty dictionary, not null.
                flowEvent.Context = flowEvent.MessageGuid.HasValue ? MessageManager.GetMessageContext(flowEvent.MessageGuid.Value, logDatabase) : new Dictionary<string, object>();
                flowEvent.Comments = LogSearchManager.GetComments(eventId, logDatabase);
                // the event's repository items: its log agent, and the services of its end point with their integrations, systems and contracts
                flowEvent.LogAgent = LogAgentManager.GetByLogAgentValueId(flowEvent.AgentSourceId);
                // The light list gives the service ids for the end point, and each is then loaded
                // in full; every light service is expected to carry a ServiceId.
                flowEvent.Services = ServiceManager.GetAllLightByEndPointId(flowEvent.EndpointId).Select(s => ServiceManager.GetById(s.ServiceId.Value)).ToList();
                // Must run before the next two lines, which read each service's Integrations and
                // System.
                flowEvent.Services.ForEach(s => s.Integrations = IntegrationManager.GetAllByServiceId(s.ServiceId.Value));
                // Integrations shared by several services appear once, keeping the first copy; two
                // services both using integration 7 yield one entry.
                flowEvent.Integrations = flowEvent.Services.SelectMany(s => s.Integrations).GroupBy(i => i.IntegrationId).Select(g => g.First()).ToList();
                // Services without a system are skipped, and systems are deduplicated by SystemId
                // the same way.
                flowEvent.Systems = flowEvent.Services.Where(s => s.System != null).GroupBy(s => s.System.SystemId).Select(g => g.First().System).ToList();
                flowEvent.Contracts = flowEvent.Services.SelectMany(s => ContractManager.GetLightByService(s.ServiceId.Value)).ToList();
                // Values are grouped per search field. The total counts every value before the
                // limit is applied; a negative limit takes all of them and zero takes none. For
                // example, 5 values with numberOfSearchFieldValues 2 give
                // TotalNumberOfSearchFieldValues 5 and two values.
                flowEvent.EventDetailsSearchFields = LogSearchManager.GetSearchFieldValues(eventId, logDatabase).GroupBy(v => v.SearchFieldId)
                    .Select(values => new FlowEventDetailsSearchField
                    {
                        SearchFieldId = values.Key,
                        TotalNumberOfSearchFieldValues = values.Count(),
                        SearchFieldValues = values.Take(numberOfSearchFieldValues < 0 ? int.MaxValue : numberOfSearchFieldValues)
                            .Select(v => new FlowEventDetailsSearchFieldValue { Value = v.Value }).ToList()
                    }).ToList();

                // The search field details are refined only when the event's message type exists;
                // otherwise the list built above is discarded.
                if (flowEvent.MessageType != null)
                {
                    flowEvent.MessageType.SearchFields = MessageTypeManager.GetSearchFields(flowEvent.MessageTypeId);
                    // Collects the search fields behind the view's available display fields,
                    // customized columns and available search fields. Null lists count as empty,
                    // entries without a search field are dropped and duplicates are kept.
                    var searchFieldsInLogView = new[] { logView.AvailableDisplayFields, logView.CustomizedColumns, logView.AvailableSearchFields }
                        .SelectMany(fields => fields ?? new List<DisplayField>()).Where(f => f.SearchField != null).Select(f => f.SearchField).ToList();
                    LogEventHelper.UpdateSearchFieldsForEvent(flowEvent, searchFieldsInLogView, CurrentUserIsAdministrator);
                }
                else
                {
                    // without a message type no search field is known to be extracted
                    flowEvent.EventDetailsSearchFields = new List<FlowEventDetailsSearchField>();
                }

                return Response_Ok_WithEtag(CreateCollection_SingleOk(flowEvent));
            }
            catch (Exception e)
            {
                return Response_Exception(e, $"Could not get the event {eventId}");
            }
        }

        private HttpResponseMessage Events(FlowSearchParameters search, FlowSearchJson flowSearch)
        {
            // Per-database event counts, keyed by LogDatabaseId.
            var counts = LogSearchManager.CountFlowEvents(search);
            long total = counts.Values.Sum();
            // The indexer needs a count for every searched database. Databases without hits are
            // dropped so the page query only touches those with events.
            search.LogDatabases = search.LogDatabases.Where(d => counts[d.LogDatabaseId.Value] > 0).ToList();

            // When nothing matched, the page query is skipped and an empty list is returned.
            var collection = CreateCollection_MultiOk(total == 0 ? new List<FlowSearchResultEvent>() : LogSearchManager.FlowSearch(search, flowSearch.Page, flowSearch.NumberOfItems));
            // Page and page size are echoed from the request, and the total is the number of
            // events.
            collection.Pagination = new Pagination { Page = flowSearch.Page, NumberOfItems = flowSearch.NumberOfItems, TotalNumberOfItemsAvailable = total };

            return Response_Ok_WithEtag(collection, new Dictionary<string, string> { { TotalNumberOfEventsHeader, total.ToString() } });
        }

        private HttpResponseMessage Groups(FlowSearchParameters search, FlowSearchJson flowSearch, int logViewId, bool lazy)
        {
            // Without a filter from the client, a default GroupCountFilter is used.
            var countFilter = flowSearch.GroupCountFilter ?? new GroupCountFilter();
            var groups = LogSearchManager.FlowSearchGroupRows(search)
                .GroupBy(row => string.Join("\u001f", row.Values))
                .Select(rows => rows.GroupBy(r => (r.EventId, r.LogDatabaseId)).Select(r => r.First()).ToList())
                .Where(rows => rows.Count >= countFilter.From && (countFilter.To <= 0 || rows.Count <= countFilter.To))
                .ToList();

            // A group is placed by its latest event when GroupHeaderLastEvent is set, otherwise by
            // its earliest.
            Func<List<FlowSearchGroupRow>, DateTime> sortKey = rows => flowSearch.GroupHeaderLastEvent ? rows.Max(r => r.LogDateTime) : rows.Min(r => r.LogDateTime);
            groups = (flowSearch.GroupSortByDescending ? groups.OrderByDescending(sortKey) : groups.OrderBy(sortKey)).ToList();

            var headers = new Dictionary<string, string> { { TotalNumberOfEventsHeader, groups.Sum(g => g.Count).ToString() } };
            // Max and Min throw on an empty sequence, so both headers are left out when no group
            // remains.
            if (groups.Count > 0)
            {
                headers[MaxNumberOfEventsPerGroupHeader] = groups.Max(g => g.Count).ToString();
                headers[MinNumberOfEventsPerGroupHeader] = groups.Min(g => g.Count).ToString();
            }

            // A page size of 0 or less disables paging, and a page below 1 counts as page 1. For
            // example, size 10 and page 3 skip 20 groups.
            int skip = flowSearch.NumberOfItems > 0 ? flowSearch.NumberOfItems * (Math.Max(flowSearch.Page, 1) - 1) : 0;
            var onPage = (flowSearch.NumberOfItems > 0 ? groups.Skip(skip).Take(flowSearch.NumberOfItems) : groups).ToList();
            // Starts with no items; the branch below fills Items.
            var collection = CreateCollection_MultiOk(new object[0]);
            // The total counts groups, not events; the events header carries their count.
            collection.Pagination = new Pagination { Page = flowSearch.Page, NumberOfItems = flowSearch.NumberOfItems, TotalNumberOfItemsAvailable = groups.Count };

            if (lazy)
            {
                // Each lazy item gives the group's values from its first row, its size, and its
                // first and last event times marked as UTC. The next link searches only that
                // group's events.
                collection.Items = onPage.Select(rows => new Item
                {
                    Data = new FlowSearchResultLazyGroupBy
                    {
                        Values = rows[0].Values,
                        NumberOfEvents = rows.Count,
                        FirstLogDateTime = DateTime.SpecifyKind(rows.Min(r => r.LogDateTime), DateTimeKind.Utc),
                        LastLogDateTime = DateTime.SpecifyKind(rows.Max(r => r.LogDateTime), DateTimeKind.Utc)
                    },
                    Links = new List<Link> { new Link { Rel = "events", Name = "next", Href = GroupEventsHref(logViewId, flowSearch, search, rows[0].Values) } }
                }).ToList();
            }
            else
            {
                // One query loads the events of every group on the page by their (event, database)
                // pairs.
                var events = LogSearchManager.GetFlowEvents(onPage.SelectMany(rows => rows.Select(r => (r.EventId, r.LogDatabaseId))), search.LogDatabases);
                // Group numbers continue across pages: with size 10 on page 3, the first group is
                // number 21. The loaded events are matched back to their group by event and
                // database ids.
                collection.Items = onPage.Select((rows, i) => new Item
                {
                    Data = new FlowSearchResultGroupBy
                    {
                        GroupNumber = skip + i + 1,
                        Values = rows[0].Values,
                        Events = events.Where(e => rows.Any(r => r.EventId == e.EventId && r.LogDatabaseId == e.LogDatabaseId)).ToList()
                    }
                }).ToList();
            }

            return Response_Ok_WithEtag(collection, headers);
        }

        /// <summary>
        /// The search of one group's events: the same window and filters, and the group's values.
        /// </summary>
        private Uri GroupEventsHref(int logViewId, FlowSearchJson flowSearch, FlowSearchParameters search, List<string> values)
        {
            // The JSON round trip copies the request's search, so the caller's flowSearch stays
            // unchanged while the copy is edited.
            var groupSearch = JsonConvert.DeserializeObject<FlowSearchJson>(JsonConvert.SerializeObject(flowSearch));
            // The id of the "=" operator; First throws if no such operator exists.
            int equals = MathematicalOperatorsManager.GetAll().First(o => o.Operator == "=").MathematicalOperatorId;

            // The resolved window is written in, so a link made from a search without From or To
            // keeps this window instead of moving with the current time.
            groupSearch.From = new DateTimeOffset(search.From, TimeSpan.Zero);
            groupSearch.To = new DateTimeOffset(search.To, TimeSpan.Zero);
            groupSearch.Page = 1;
            // With IsPartOfGroup set, CreateSearch sets no group-by, not even the view's locked
            // fields, so the link returns plain events.
            groupSearch.IsPartOfGroup = true;
            groupSearch.GroupBy = null;
            // Adds one AND group ordered last, with an equality filter per group-by field paired
            // by index with the group's values. For example, fields [4, 9] with values ["A","B"]
            // give field 4 = "A" and field 9 = "B".
            groupSearch.FilterGroups = (groupSearch.FilterGroups ?? new List<FlowSearchFilterGroup>()).Append(new FlowSearchFilterGroup
            {
                Order = int.MaxValue,
                Operator = FlowSearchLogicalOperator.And,
                Filters = search.GroupBy.Select((g, i) => new FlowSearchFilter { Id = g.Id, Type = g.Type, Order = i, MathematicalOperatorId = equals, Value = values[i] }).ToList()
            }).ToList();

            // The whole search JSON is escaped into a single query value.
            return new Uri($"{BaseUrlApiPath}{RoutePrefix}/FlowSearch?logViewId={logViewId}&searchJson={Uri.EscapeDataString(JsonConvert.SerializeObject(groupSearch))}");
        }

        /// <summary>
        /// The search through the log view: its window in the log databases that cover it, the user's
        /// filters and the view's restrictions, the repository items (the view's where it doesn't let
        /// the user choose), and the fields to group by.
        /// </summary>
        private async Task<FlowSearchParameters> CreateSearch(LogView logView, FlowSearchJson flowSearch)
        {
            int logViewId = logView.LogViewId.Value;
            // Without a To the window ends now, in UTC.
            var to = flowSearch.To?.UtcDateTime ?? DateTime.UtcNow;
            // Each configured interval is subtracted from To and the latest result is kept, which
            // is the shortest interval. For example, To 12:00 with intervals of 1 hour and 1 day
            // gives 11:00. Without intervals the result is DateTime.MinValue.
            var shortest = logView.TimeIntervalConfig?.TimeIntervals?.Select(t => Before(to, t)).DefaultIfEmpty(DateTime.MinValue).Max() ?? DateTime.MinValue;
            var from = flowSearch.From?.UtcDateTime ?? shortest;

            var helper = new SearchControllerHelper(GallerelConfigDatabaseConnectionString, currentUserName);
            // Each call loads the items active in the view and lets the matching GetXForView
            // choose from them by the user's selection and the view's settings.
            var endPoints = helper.GetEndPointsForView(flowSearch.EndPoints, logView, false, await helper.GetAllActiveEndPointsByMessageViewIdAsync(logViewId));
            var messageTypes = helper.GetMessageTypesForView(flowSearch.MessageTypes, logView, false, await helper.GetAllActiveMessageTypesByMessageViewIdAsync(logViewId));
            var services = helper.GetServicesForView(flowSearch.Services, logView, false, await helper.GetAllServicesActiveByMessageViewIdAsync(logViewId));
            var systems = helper.GetSystemsForView(flowSearch.Systems, logView, false, await helper.GetAllSystemsActiveByMessageViewIdAsync(logViewId));
            var integrations = helper.GetIntegrationsForView(flowSearch.Integrations, logView, false, await helper.GetAllIntegrationsActiveByMessageViewIdAsync(logViewId));
            var logAgents = helper.GetLogAgentsForView(flowSearch.LogAgents, logView, false, await helper.GetAllLogAgentsActiveByMessageViewIdAsync(logViewId));

            // FilterGroups receives two entries, the user's groups and the view's restrictions,
            // and either may be null. Message type and log agent ids stay null, not empty, when no
            // item was chosen.
            var search = new FlowSearchParameters
            {
                From = from,
                To = to,
                LogDatabases = LogDatabasesManager.SelectLogDatabasesInInterval(from, to, true).ToList(),
                FilterGroups = { flowSearch.FilterGroups, ToFlowSearch(logView.Restrictions) },
                MessageTypeIds = messageTypes.Count > 0 ? messageTypes.Where(m => m != null).Select(m => m.MessageTypeId.Value).ToList() : null,
                LogAgentValueIds = logAgents.Count > 0 ? logAgents.Where(a => a != null).Select(a => a.LogAgentValueId).ToList() : null
            };

            // EndPointIds holds one list per kind of choice; end points chosen directly form the
            // first.
            if (endPoints.Count > 0)
                search.EndPointIds.Add(endPoints.Where(e => e != null).Select(e => e.EndPointId.Value).ToList());

            // The active services of each chosen system.
            var servicesOfSystems = systems.Where(s => s != null)
                .SelectMany(s => ServiceManager.GetAllActive(-1, -1, null, null, null, s.SystemId, null, false)).ToList();
            // An integration that is not found contributes no services.
            var servicesOfIntegrations = integrations.Where(i => i != null)
                .SelectMany(i => IntegrationManager.GetById(i.IntegrationId.Value, true)?.Services ?? new List<Service>()).ToList();

            // A kind with a choice always adds its list, even an empty one. For example, a chosen
            // system whose services have no end points adds an empty list.
            foreach (var (chosen, ofServices) in new[] { (services.Count > 0, services), (systems.Count > 0, servicesOfSystems), (integrations.Count > 0, servicesOfIntegrations) })
            {
                if (chosen)
                    search.EndPointIds.Add(ofServices.Where(s => s != null).SelectMany(s => EndPointManager.GetAllActiveByServiceId(s.ServiceId.Value)).Select(e => e.EndPointId.Value).Distinct().ToList());
            }

            if (!flowSearch.IsPartOfGroup)
            {
                // A view that locks non-empty group-by fields overrides the search's own. Each
                // field's id comes from its search field, event detail or event comment, in that
                // order, and is 0 when it has none.
                if (logView.LockGroupByFields && logView.GroupByFields != null && logView.GroupByFields.Count > 0)
                    search.GroupBy = logView.GroupByFields.Select(f => new FlowSearchGroupBy
                    {
                        Type = (FilterType)(int)f.DisplayFieldType,
                        Id = f.SearchField?.SearchFieldId ?? f.EventDetail?.EventDetailId ?? f.EventComment?.EventCommentId ?? 0
                    }).ToList();
                else if (flowSearch.GroupBy != null && flowSearch.GroupBy.Count > 0)
                    search.GroupBy = flowSearch.GroupBy;
            }

            return search;
        }

        private static DateTime Before(DateTime to, TimeInterval interval)
        {
            // Weeks are 7 days each, and any unit not listed is taken as years. AddMonths clamps
            // the day, so March 31 minus one month is the last day of February.
            switch (interval.Unit)
            {
                case TimeUnit.Seconds: return to.AddSeconds(-interval.Quantity);
                case TimeUnit.Minutes: return to.AddMinutes(-interval.Quantity);
                case TimeUnit.Hours: return to.AddHours(-interval.Quantity);
                case TimeUnit.Days: return to.AddDays(-interval.Quantity);
                case TimeUnit.Weeks: return to.AddDays(-7 * interval.Quantity);
                case TimeUnit.Months: return to.AddMonths(-interval.Quantity);
                default: return to.AddYears(-interval.Quantity);
            }
        }

        /// <summary>
        /// The log view's filter groups as the search's.
        /// </summary>
        private static List<FlowSearchFilterGroup> ToFlowSearch(List<FilterGroup> filterGroups)
        {
            // Null restrictions give null. Nested groups convert recursively. A filter's id and
            // type come from the first id that is set, checking search field, then event detail,
            // then event comment.
            return filterGroups?.Select(g => new FlowSearchFilterGroup
            {
                Order = g.DisplayOrder,
                Operator = (FlowSearchLogicalOperator)g.LogicalOperatorId,
                Filters = g.Filters?.Select(f => new FlowSearchFilter
                {
                    Id = f.SearchFieldId ?? f.EventDetailId ?? f.EventCommentId,
                    Type = f.SearchFieldId.HasValue ? FilterType.SearchField : f.EventDetailId.HasValue ? FilterType.EventDetail : FilterType.EventComment,
                    Order = f.DisplayOrder,
                    Operator = (FlowSearchLogicalOperator)f.LogicalOperatorId,
                    MathematicalOperatorId = f.MathematicalOperatorId,
                    Value = f.Value
                }).ToList(),
                FilterGroups = ToFlowSearch(g.FilterGroups)
            }).ToList();
        }
    }
}
