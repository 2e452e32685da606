/*
 * Gives every test an in-process WebApiHost with the licence passed and a common seed.
 * Configuration rows go into the host's database: event details, search fields, display fields,
 * message types, two log databases, a role with one reader user and two log views. AddEvents
 * writes five events into the SQLite files Log2025.db and Log2026.db. xUnit builds a new instance
 * for each test and disposes it afterwards, so every test starts from this same seed. _events
 * keeps the ids in writing order, tests pick events by index, and requests go out as Administrator
 * unless a test passes Reader.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Dapper;
using Gallerel.Model.Api.v4.FlowEventDetails;
using Gallerel.Model.Api.v4.FlowSearchResult;
using Gallerel.Model.Config;
using Gallerel.Model.Config.Permissions;
using IBSS.Libraries.Common.Generic;
using IBSS.Libraries.Core;
using IBSS.Libraries.Models.Generic.Api.Collection_Json;
using Mono.Data.Sqlite;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;
using static GallerelWebApi.Tests.WebApiHost;

namespace GallerelWebApi.Tests;

/// <summary>
/// Log views, the flow search and event details over two log databases made here (events, bodies,
/// context, comments and the search field values the Logging Service would extract), and the bodies
/// of log events, through their routes behind the licence.
/// </summary>
public sealed class LogViewSearchTests : IDisposable
{
    /// <summary>
    /// Domain user name of the seeded User 2, who is in role Readers.
    /// </summary>
    private const string Reader = @"GALLEREL\Reader";
    /// <summary>
    /// Ids of seeded rows. OrderId and Amount are search fields, Interchange, State and LogDateTime
    /// are event details, and CommentText is the event comment. One number can name rows of
    /// different tables: State and Amount are both 2.
    /// </summary>
    private const int OrderId = 1, Amount = 2, Interchange = 4, State = 2, LogDateTime = 1, CommentText = 1;
    /// <summary>
    /// Field initialisers run before the constructor body, so the host exists when the seed is
    /// written.
    /// </summary>
    private readonly WebApiHost _host = new(behindLicence: true);
    private readonly Guid _interchange = Guid.NewGuid();
    /// <summary>
    /// AddEvents fills this in writing order: entries 0 and 1 are in Log2025.db (database 1),
    /// entries 2 to 4 in Log2026.db (database 2).
    /// </summary>
    private readonly List<(Guid EventId, Guid MessageGuid, int LogDatabaseId)> _events = new();

    public LogViewSearchTests()
    {
        // A constructor can't await, so the first request blocks with Wait before the seed is
        // written.
        _host.GetAsync("api/IsAlive").Wait();
        // Display fields of type 1 point at event details, type 3 at search fields and type 4 at
        // the comment. View 1 shows only display field 3 (Order id). The one Permission row names
        // role 1 and object 1, and the tests show the reader may open view 1 but not view 2.
        // Database 1 covers 2025, and database 2 starts in 2026 with no end.
        _host.Sql(@"INSERT INTO EventDetail (EventDetailId, Name, DisplayName) VALUES (1,'LogDateTime','Log Date Time'),(2,'ProcessingState','State'),(4,'LocalInterchangeId','Interchange');
            INSERT INTO SearchField (SearchFieldId, Name, SearchFieldDataTypeId) VALUES (1,'OrderId',1),(2,'Amount',6);
            INSERT INTO EventComment (EventCommentId, Name, DisplayName) VALUES (1,'Text','Comment');
            INSERT INTO DisplayField (DisplayFieldId, Name, DisplayFieldType, EventDetailId, SearchFieldId, EventCommentId) VALUES
                (1,'Log Date Time',1,1,NULL,NULL),(2,'State',1,2,NULL,NULL),(3,'Order id',3,NULL,1,NULL),(4,'Amount',3,NULL,2,NULL),(5,'Comment',4,NULL,NULL,1);
            INSERT INTO MessageType (MessageTypeId, Name) VALUES (1,'Order'),(2,'Invoice');
            INSERT INTO SearchFieldExpression (SearchFieldExpressionId, SearchFieldId, Expression) VALUES (1,1,'/Order/Id'),(2,2,'/Order/Amount');
            INSERT INTO SearchFieldExpressionInMessageType VALUES (1,1),(2,1);
            INSERT INTO LogDatabase (LogDatabaseId, Server, Database, StartDate, EndDate) VALUES (1,'localhost','Log2025.db','2025-01-01','2026-01-01'),(2,'localhost','Log2026.db','2026-01-01',NULL);
            INSERT INTO Stylesheet (StylesheetId, Name) VALUES (1,'Plain');
            INSERT INTO Role (RoleId, Name) VALUES (1,'Readers');
            INSERT INTO User (UserId, Domain, Name, DomainUserName) VALUES (2,'GALLEREL','Reader','GALLEREL\Reader');
            INSERT INTO UserInRole VALUES (2,1);
            INSERT INTO LogView (LogViewId, Name) VALUES (1,'Orders'),(2,'Invoices');
            INSERT INTO LogViewInRole VALUES (1,1),(2,1);
            INSERT INTO Permission (RoleId, ObjectType, ObjectId, Permitted) VALUES (1,110,1,1);
            INSERT INTO DisplayFieldInLogView VALUES (1,3,1,0);");

        // A1 is processed on 30 December, with a FileName context value and the shared interchange
        // id. A2 follows on 31 December in state 3, with the comment late.
        AddEvents("Log2025.db", 1,
            (new DateTime(2025, 12, 30, 8, 0, 0, DateTimeKind.Utc), 1, ProcessingStateProcessed, "<Order><Id>A1</Id></Order>", new[] { (OrderId, "A1"), (Amount, "10.5") }, "C:\\In\\A1.xml", null, _interchange),
            (new DateTime(2025, 12, 31, 9, 0, 0, DateTimeKind.Utc), 1, 3, "<Order><Id>A2</Id></Order>", new[] { (OrderId, "A2"), (Amount, "99") }, null, "late", null));
        // A1 comes again on 1 March with a second OrderId, A1-b, and the same interchange id. Then
        // an invoice (type 2) with no search values, and B7 on 2 March.
        AddEvents("Log2026.db", 2,
            (new DateTime(2026, 3, 1, 9, 30, 0, DateTimeKind.Utc), 1, ProcessingStateProcessed, "<Order><Id>A1</Id></Order>", new[] { (OrderId, "A1"), (Amount, "10.5"), (OrderId, "A1-b") }, null, null, _interchange),
            (new DateTime(2026, 3, 1, 10, 0, 0, DateTimeKind.Utc), 2, ProcessingStateProcessed, "Fakt\u00fcra", new (int, string)[0], null, null, null),
            (new DateTime(2026, 3, 2, 11, 0, 0, DateTimeKind.Utc), 1, ProcessingStateProcessed, "<Order><Id>B7</Id></Order>", new[] { (OrderId, "B7"), (Amount, "250") }, null, null, null));
    }

    /// <summary>
    /// The state of every event but the second, which uses 3.
    /// </summary>
    private const int ProcessingStateProcessed = 1;

    public void Dispose() => _host.Dispose();

    /// <summary>
    /// Each tuple becomes one event with fresh event and message GUIDs, its body and its search
    /// field values, plus a FileName context value and a comment when they are given.
    /// </summary>
    private void AddEvents(string database, int logDatabaseId,
        params (DateTime When, int MessageTypeId, int ProcessingState, string Body, (int SearchFieldId, string Value)[] Values, string FileName, string Comment, Guid? Interchange)[] events)
    {
        using var log = new SqliteConnection("Data Source=" + Path.Combine((string)AppDomain.CurrentDomain.GetData("DataDirectory"), database));
        log.Open();
        // Opening the connection creates the file, and the schema goes in before any row.
        log.Execute(LogDatabasesManager.LogSchema());
        foreach (var e in events)
        {
            Guid eventId = Guid.NewGuid(), messageGuid = Guid.NewGuid();
            // Every event gets LogAgentValueId 1, EndPointId 1 and OriginalMessageTypeName Order,
            // whatever its message type.
            log.Execute(@"INSERT INTO Event (EventId, LogDateTime, LogAgentValueId, EndPointId, MessageTypeId, OriginalMessageTypeName, MessageGuid, ProcessingState, LocalInterchangeId)
                          VALUES (@eventId, @When, 1, 1, @MessageTypeId, 'Order', @messageGuid, @ProcessingState, @Interchange)", new { eventId, messageGuid, e.When, e.MessageTypeId, e.ProcessingState, e.Interchange });
            // Bodies are stored as ISO-8859-1 bytes, so the ü of the invoice takes one byte.
            log.Execute("INSERT INTO MessageBody (MessageGuid, ContentType, Body) VALUES (@messageGuid, 'application/xml', @body)", new { messageGuid, body = Encoding.GetEncoding("ISO-8859-1").GetBytes(e.Body) });
            // Dapper runs the insert once per element, so an empty array writes no rows.
            log.Execute("INSERT INTO SearchFieldValue (EventId, SearchFieldId, Value) VALUES (@eventId, @SearchFieldId, @Value)", e.Values.Select(v => new { eventId, v.SearchFieldId, v.Value }));
            if (e.FileName != null)
                log.Execute("INSERT INTO ContextValue (MessageGuid, ContextKey, Value) VALUES (@messageGuid, 'FileName', @FileName)", new { messageGuid, e.FileName });
            if (e.Comment != null)
                log.Execute("INSERT INTO Comment (EventId, Text) VALUES (@eventId, @Comment)", new { eventId, e.Comment });
            // Records the ids in writing order, so the indexes used by the tests follow the tuple
            // order above.
            _events.Add((eventId, messageGuid, logDatabaseId));
        }
    }

    /// <summary>
    /// Type 1, 3 or 4 picks an event detail, a search field or the comment, in the same way as the
    /// display field types. The counts in the filter test show logical operator 1 joining by and,
    /// and 2 by or.
    /// </summary>
    private static object Filter(int type, int id, int mathematicalOperatorId, string value, int logicalOperator = 1) =>
        new { Type = type, Id = id, MathematicalOperatorId = mathematicalOperatorId, Value = value, Operator = logicalOperator };

    /// <summary>
    /// With no From and a To in 2027, every seeded event is covered. The filters go into one filter
    /// group.
    /// </summary>
    private static object Search(object filters = null, object groupBy = null, int page = 1, int numberOfItems = 25, object groupCountFilter = null) => new
    {
        To = "2027-01-01T00:00:00Z", Page = page, NumberOfItems = numberOfItems, GroupBy = groupBy, GroupCountFilter = groupCountFilter,
        FilterGroups = filters == null ? null : new[] { new { Operator = 1, Filters = filters } }
    };

    /// <summary>
    /// A string is sent as it is, so malformed JSON can be tried. Anything else is serialized with
    /// Json.NET and escaped into the query.
    /// </summary>
    private Task<HttpResponseMessage> FlowSearch(object search, int logViewId = 1, string extra = "", string userName = Administrator) =>
        _host.GetAsync($"api/Search/FlowSearch?logViewId={logViewId}&searchJson={Uri.EscapeDataString(search as string ?? JsonConvert.SerializeObject(search))}{extra}", userName);

    private async Task<List<FlowSearchResultEvent>> Events(object search, int logViewId = 1) =>
        (await Read(FlowSearch(search, logViewId))).Reply.ToObject<List<FlowSearchResultEvent>>();

    [Fact]
    public async Task Manage_log_views_with_their_roles_fields_filters_and_time_intervals()
    {
        // Display fields are given as 4 then 3. Group-by field 3 is Order id, and the restriction
        // filters on State (event detail 2).
        var view = new
        {
            Name = "Failures", Roles = new[] { new { RoleId = 1 } }, TimeIntervalConfig = new { TimeIntervalConfigId = (int?)null },
            AvailableDisplayFields = new[] { new { DisplayFieldId = 4 }, new { DisplayFieldId = 3 } }, GroupByFields = new[] { new { DisplayFieldId = 3 } },
            GroupCountFilter = new { From = 2, To = 5 }, MessageTypes = new[] { new { MessageTypeId = 1 } },
            Restrictions = new[] { new { LogicalOperatorId = 1, Filters = new[] { new { EventDetailId = State, FilterType = 1, MathematicalOperatorId = 4, Value = "3" } } } }
        };
        var (status, reply) = await Read(_host.SendJsonAsync(HttpMethod.Post, "api/LogViews", view));
        Assert.Equal(HttpStatusCode.Created, status);
        // LogViewId is nullable in the model, and the created view has one.
        int id = reply.ToObject<LogView>().LogViewId.Value;
        // A name that differs from Failures only by case is refused.
        Assert.Equal(HttpStatusCode.BadRequest, (await _host.SendJsonAsync(HttpMethod.Post, "api/LogViews", new { Name = "FAILURES" })).StatusCode);

        var saved = (await Read(_host.GetAsync($"api/LogViews/{id}"))).Reply.ToObject<LogView>();
        Assert.True(saved.IsPermitted(PermissionObjectTypes.LogView));
        // The field order 4,3 is kept, and group-by display field 3 resolves to search field
        // OrderId.
        Assert.Equal(("4,3", OrderId, "Readers", 2, 5), (string.Join(",", saved.AvailableDisplayFields.Select(f => f.DisplayFieldId)), saved.GroupByFields.Single().SearchField.SearchFieldId.Value,
            saved.Roles.Single().Name, saved.GroupCountFilter.From, saved.GroupCountFilter.To));
        // Message type 1 reads back by name, and the restriction keeps its value as text.
        Assert.Equal(("Order", "3"), (saved.MessageTypes.Single().Name, saved.Restrictions.Single().Filters.Single().Value));

        Assert.Equal(HttpStatusCode.OK, (await _host.SendJsonAsync(HttpMethod.Put, $"api/LogViews/{id}", new { Name = "Failed orders" })).StatusCode);
        // After the delete, the view is gone from the list but can be restored under its new name,
        // so deleting keeps the view.
        Assert.Equal(HttpStatusCode.OK, (await _host.SendAsync(HttpMethod.Delete, $"api/LogViews/{id}")).StatusCode);
        Assert.DoesNotContain("Failed orders", (await Read(_host.GetAsync("api/LogViews"))).Reply.ToObject<List<LogView>>().Select(v => v.Name));
        Assert.Equal(HttpStatusCode.OK, (await _host.SendAsync(HttpMethod.Put, $"api/LogViews/{id}/Restore")).StatusCode);
        Assert.Contains("Failed orders", (await Read(_host.GetAsync("api/LogViews"))).Reply.ToObject<List<LogView>>().Select(v => v.Name));
    }

    [Fact]
    public async Task A_user_lists_the_views_of_their_roles_and_opens_only_those_they_are_permitted()
    {
        // With byRole, the reader lists the views of role Readers: Invoices, then Orders.
        Assert.Equal(new[] { "Invoices", "Orders" }, (await Read(_host.GetAsync("api/LogViews?byRole=true", Reader))).Reply.ToObject<List<LogView>>().Select(v => v.Name));
        // Without byRole, the reader is refused.
        Assert.Equal(HttpStatusCode.Unauthorized, (await _host.GetAsync("api/LogViews", Reader)).StatusCode);
        Assert.True((await Read(_host.GetAsync("api/LogViews/1", Reader))).Reply.ToObject<LogView>().IsPermitted(PermissionObjectTypes.LogView, 1));
        // View 2 is in the reader's role but has no Permission row, so both opening it and
        // searching it are refused.
        Assert.Equal(HttpStatusCode.Unauthorized, (await _host.GetAsync("api/LogViews/2", Reader)).StatusCode);
        Assert.Equal(HttpStatusCode.Unauthorized, (await FlowSearch(Search(), 2, userName: Reader)).StatusCode);
        // As Administrator, an unknown view id answers 404.
        Assert.Equal(HttpStatusCode.NotFound, (await _host.GetAsync("api/LogViews/9")).StatusCode);
        // The reader may not create views, and the answer is 403, not 401.
        Assert.Equal(HttpStatusCode.Forbidden, (await _host.SendJsonAsync(HttpMethod.Post, "api/LogViews", new { Name = "Mine" }, Reader)).StatusCode);
    }

    [Fact]
    public async Task List_a_views_fields_with_their_data_types_and_operators()
    {
        // Items are read as raw JSON; each one holds a display field with its search field.
        var fields = (await Read(_host.GetAsync("api/LogViews/1/Fields"))).Reply.Collection.Items.Select(i => JObject.FromObject(i.Data)).ToList();
        var orderId = fields.Single()["SearchField"];
        // View 1 has only Order id, and its data type 1 offers the three operators named.
        Assert.Equal((1, "Equals,Not equals,Contains"), ((int)orderId["SearchFieldDataType"]["SearchFieldDataTypeId"], string.Join(",", orderId["MathematicalOperators"].Select(o => (string)o["DisplayName"]))));
        // includeAll returns all five seeded display fields, not just the one in the view.
        Assert.Equal(5, (await Read(_host.GetAsync("api/LogViews/1/Fields?includeAll=true"))).Reply.Collection.Items.Count);
    }

    [Fact]
    public async Task Flow_search_with_a_filter_over_two_log_databases_newest_first_with_paging()
    {
        // OrderId equal to A1 matches event 2 (database 2, March) and event 0 (database 1,
        // December).
        var response = await FlowSearch(Search(new[] { Filter(3, OrderId, 1, "A1") }));
        var found = (await Read(Task.FromResult(response))).Reply.ToObject<List<FlowSearchResultEvent>>();
        // Results come newest first across both files, so database 2 comes before database 1.
        Assert.Equal(new[] { 2, 1 }, found.Select(e => e.LogDatabaseId));
        // Event 2 carries two OrderId values, A1 and A1-b, and the header counts the two matched
        // events.
        Assert.Equal(("Order", 2, "2"), (found[0].MessageType.Name, found[0].SearchFieldValuesCount.Single(c => c.SearchFieldId == OrderId).TotalNumberOfValues,
            response.Headers.GetValues("X-Total-Number-Of-Events").Single()));

        // All five events, newest first, are 2 March, 1 March 10:00, 1 March 9:30, 31 December and
        // 30 December. Page 2 of size 2 is the third and the fourth.
        var (_, page) = await Read(FlowSearch(Search(page: 2, numberOfItems: 2)));
        Assert.Equal((5L, "2,1"), (page.Collection.Pagination.TotalNumberOfItemsAvailable, string.Join(",", page.ToObject<List<FlowSearchResultEvent>>().Select(e => e.LogDatabaseId))));
        // The fourth event overall, on 31 December at 9:00 UTC.
        Assert.Equal(new DateTimeOffset(2025, 12, 31, 9, 0, 0, TimeSpan.Zero), page.ToObject<List<FlowSearchResultEvent>>()[1].LogDateTime);
    }

    [Fact]
    public async Task Filters_compare_by_each_operator_and_join_by_and_or_or()
    {
        async Task<int> Count(params object[] filters) => (await Events(Search(filters))).Count;

        // A1 is in events 0 and 2.
        Assert.Equal(2, await Count(Filter(3, OrderId, 1, "A1")));
        Assert.Equal(3, await Count(Filter(3, OrderId, 2, "A1")));             // not equals: events without an A1 value
        Assert.Equal(3, await Count(Filter(3, OrderId, 3, "A")));              // contains
        Assert.Equal(2, await Count(Filter(3, Amount, 15, "50")));             // greater than, as numbers (250 and 99)
        // BerthNo is added with data type 2, and the values 7 and 12 go on events 2 and 4 in
        // Log2026.db. Dapper opens the closed connection for the one insert.
        _host.Sql("INSERT INTO SearchField (SearchFieldId, Name, SearchFieldDataTypeId) VALUES (3, 'BerthNo', 2)");
        using (var log = new SqliteConnection("Data Source=" + Path.Combine((string)AppDomain.CurrentDomain.GetData("DataDirectory"), "Log2026.db")))
            log.Execute("INSERT INTO SearchFieldValue (EventId, SearchFieldId, Value) VALUES (@seven, 3, '7'), (@twelve, 3, '12')", new { seven = _events[2].EventId, twelve = _events[4].EventId });
        Assert.Equal(2, await Count(Filter(3, 3, 7, "5")));                    // an integer field compares as numbers (7 and 12)
        // Of 7 and 12, only one passes against 10.
        Assert.Equal(1, await Count(Filter(3, 3, 6, "10")));
        // These are the two events written with the shared interchange id.
        Assert.Equal(2, await Count(Filter(1, Interchange, 13, _interchange.ToString())));
        // These are the three events dated 2026, all in Log2026.db.
        Assert.Equal(3, await Count(Filter(1, LogDateTime, 17, "2026-01-01T00:00:00Z")));
        // The comment late is on event 1 alone.
        Assert.Equal(1, await Count(Filter(4, CommentText, 1, "late")));
        // Amount over 200 is B7 alone, and joining it by or with OrderId A1 (events 0 and 2) makes
        // 3.
        Assert.Equal(3, await Count(Filter(3, Amount, 15, "200"), Filter(3, OrderId, 1, "A1", logicalOperator: 2)));
        // Amount over 50 matches A2's 99 and B7's 250. Joined by and with the State filter, it
        // leaves A2, the one event in state 3.
        Assert.Equal(1, await Count(Filter(3, Amount, 15, "50"), Filter(1, State, 4, "3")));

        // A filter group on State and a MessageTypeInLogView row restrict view 1 itself. Out of
        // five events, the invoice drops out by message type and A2 by its state 3, which leaves
        // 3.
        _host.Sql("INSERT INTO FilterGroup (FilterGroupId, MessageViewId, Usage) VALUES (1, 1, 1); INSERT INTO Filter (FilterGroupId, EventDetailId, FilterType, MathematicalOperatorId, Value) VALUES (1, 2, 1, 5, '3');" +
                  "INSERT INTO MessageTypeInLogView VALUES (1, 1);");
        Assert.Equal(3, await Count());                                        // the view's restriction and message types

        // A value that isn't a date, a search field id that doesn't exist and cut-off JSON each
        // answer 400.
        Assert.Equal(HttpStatusCode.BadRequest, (await FlowSearch(Search(new[] { Filter(1, LogDateTime, 17, "yesterday") }))).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await FlowSearch(Search(new[] { Filter(3, 99, 1, "A1") }))).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await FlowSearch("{\"Page\":")).StatusCode);
    }

    [Fact]
    public async Task Group_by_counts_the_events_of_each_group_and_sends_the_min_and_max()
    {
        var response = await FlowSearch(Search(groupBy: new[] { new { Type = 3, Id = OrderId } }));
        var groups = (await Read(Task.FromResult(response))).Reply.ToObject<List<FlowSearchResultGroupBy>>();
        // Each OrderId value makes one group. Event 2 falls into both A1 and A1-b, and the
        // invoice, which has no OrderId, falls into none.
        Assert.Equal(new[] { "B7", "A1", "A1-b", "A2" }, groups.Select(g => g.Values.Single()));
        // The A1 group holds events 0 and 2.
        Assert.Equal(2, groups[1].Events.Count);
        // The headers give 5 events in all, 2 in the largest group (A1) and 1 in the smallest.
        Assert.Equal(("5", "2", "1"), (response.Headers.GetValues("X-Total-Number-Of-Events").Single(),
            response.Headers.GetValues("X-Max-Number-Of-Events-Per-Group").Single(), response.Headers.GetValues("X-Min-Number-Of-Events-Per-Group").Single()));

        // Groups by State and OrderId. From 2 with To 0 keeps groups of two or more events and
        // sets no upper bound here.
        var (_, filtered) = await Read(FlowSearch(Search(groupBy: new[] { new { Type = 1, Id = State }, new { Type = 3, Id = OrderId } }, groupCountFilter: new { From = 2, To = 0 })));
        // Only state 1 with A1 has two events (0 and 2), since A2 is in state 3.
        Assert.Equal((1L, "1|A1"), (filtered.Collection.Pagination.TotalNumberOfItemsAvailable, string.Join("|", filtered.ToObject<List<FlowSearchResultGroupBy>>().Single().Values)));

        // LockGroupByFields on view 1, together with a second DisplayFieldInLogView row for Order
        // id, makes the view's own grouping win.
        _host.Sql("UPDATE LogView SET LockGroupByFields = 1 WHERE LogViewId = 1; INSERT INTO DisplayFieldInLogView VALUES (1,3,2,0);");
        var locked = (await Read(FlowSearch(Search(groupBy: new[] { new { Type = 1, Id = State } })))).Reply.ToObject<List<FlowSearchResultGroupBy>>();
        // The groups are by Order id, although State was asked for.
        Assert.Equal(new[] { "B7", "A1", "A1-b", "A2" }, locked.Select(g => g.Values.Single()));
    }

    [Fact]
    public async Task Lazy_groups_link_to_the_search_of_their_events()
    {
        // With lazyLoading, each group sends its count, its values and links to the search of its
        // events.
        var (_, reply) = await Read(FlowSearch(Search(groupBy: new[] { new { Type = 3, Id = OrderId } }), extra: "&lazyLoading=true"));
        var group = reply.Collection.Items[1];
        // Item 1 is the A1 group, with two events.
        Assert.Equal((2L, "A1"), (JObject.FromObject(group.Data).ToObject<FlowSearchResultLazyGroupBy>().NumberOfEvents, JObject.FromObject(group.Data).ToObject<FlowSearchResultLazyGroupBy>().Values.Single()));

        // The href is absolute. Its path and query, without the leading slash, suit the host's
        // relative GetAsync.
        var next = group.Links.Single(l => l.Rel == "events" && l.Name == "next").Href;
        var events = (await Read(_host.GetAsync(next.PathAndQuery.TrimStart('/')))).Reply.ToObject<List<FlowSearchResultEvent>>();
        // Following the link gives the A1 events, database 2 before database 1.
        Assert.Equal(new[] { 2, 1 }, events.Select(e => e.LogDatabaseId));
    }

    [Fact]
    public async Task Read_one_events_details_with_its_search_fields_context_and_comments()
    {
        // Event 1 is A2, in state 3, with the comment late.
        var failed = _events[1];
        var flowEvent = (await Read(_host.GetAsync($"api/Search/FlowEvent?logViewId=1&eventId={failed.EventId}&logDatabaseId=1"))).Reply.ToObject<FlowEventDetailsEvent>();
        Assert.Equal(("late", 1), (flowEvent.Comments.Single().Text, flowEvent.NumberOfMessageBodies));
        // State 3 is reported as failed or ignored, on top of the field having a value.
        Assert.Equal(FlowEventDetailsSearchFieldState.HasValue | FlowEventDetailsSearchFieldState.ProcessingStateIsFailedOrIgnored,
            flowEvent.EventDetailsSearchFields.Single(f => f.Name == "OrderId").SearchFieldState);

        var twice = _events[2];
        // As the reader, asking for one value per field, on event 2, whose OrderId has two values.
        var limited = (await Read(_host.GetAsync($"api/Search/FlowEvent?logViewId=1&eventId={twice.EventId}&logDatabaseId=2&numberOfSearchFieldValues=1", Reader))).Reply.ToObject<FlowEventDetailsEvent>();
        var orderId = limited.EventDetailsSearchFields.Single(f => f.Name == "OrderId");
        // The total counts both values, though only one is sent.
        Assert.Equal((2, 1), (orderId.TotalNumberOfSearchFieldValues, orderId.SearchFieldValues.Count));
        Assert.Empty(limited.EventDetailsSearchFields.Single(f => f.Name == "Amount").SearchFieldValues);   // not in the reader's view

        var first = _events[0];
        // The FileName context value of event 0.
        Assert.Equal("C:\\In\\A1.xml", (await Read(_host.GetAsync($"api/Search/FlowEvent?logViewId=1&eventId={first.EventId}&logDatabaseId=1"))).Reply.ToObject<FlowEventDetailsEvent>().Context["FileName"]);
        // Event 0 is in database 1, so asking for it in database 2 answers 404.
        Assert.Equal(HttpStatusCode.NotFound, (await _host.GetAsync($"api/Search/FlowEvent?logViewId=1&eventId={first.EventId}&logDatabaseId=2")).StatusCode);
    }

    [Fact]
    public async Task Download_a_body_decoded_or_found_in_any_log_database()
    {
        var first = _events[0];
        var body = await _host.GetAsync($"api/LogEvents/Body?logViewId=1&eventId={first.EventId}&logDatabaseId=1");
        // The file name is the last part of the FileName context path, and the media type comes
        // from MessageBody. The header names the database the body was found in.
        Assert.Equal(("<Order><Id>A1</Id></Order>", "A1.xml", "application/xml", "1"), (await body.Content.ReadAsStringAsync(), body.Content.Headers.ContentDisposition.FileName,
            body.Content.Headers.ContentType.MediaType, body.Headers.GetValues("Gallerel-LogDatabaseId").Single()));

        var invoice = _events[3];
        // With logDatabaseId null, the invoice is found by its message id in database 2. With
        // messageEncodingId 5, the reply holds the UTF-8 bytes of Faktüra.
        var decoded = await _host.GetAsync($"api/LogEvents/Body?logViewId=1&messageId={invoice.MessageGuid}&logDatabaseId=null&messageEncodingId=5");
        Assert.Equal(("Fakt\u00fcra", "2"), (Encoding.UTF8.GetString(await decoded.Content.ReadAsByteArrayAsync()), decoded.Headers.GetValues("Gallerel-LogDatabaseId").Single()));

        // A body id that isn't there answers 404, and so does an event asked for in a database
        // that doesn't hold it.
        Assert.Equal(HttpStatusCode.NotFound, (await _host.GetAsync($"api/LogEvents/Body?logViewId=1&messageId={invoice.MessageGuid}&logDatabaseId=null&bodyId=1")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await _host.GetAsync($"api/LogEvents/Body?logViewId=1&eventId={first.EventId}&logDatabaseId=2")).StatusCode);
    }

    [Fact]
    public async Task A_safe_body_is_what_the_web_clients_decrypt_with_the_message_id_gives_back()
    {
        var order = _events[4];
        // With stylesheet 1, BodySafe returns the body in encrypted form, so the order id doesn't
        // appear in its bytes.
        var safe = await _host.GetAsync($"api/LogEvents/BodySafe?logViewId=1&messageId={order.MessageGuid}&logDatabaseId=2&stylesheetId=1");
        byte[] cipher = await safe.Content.ReadAsByteArrayAsync();
        Assert.DoesNotContain("B7", Encoding.UTF8.GetString(cipher));

        // The Decrypt extension, keyed with the message GUID with its dashes removed, gives the
        // plain body back.
        using var plain = new MemoryStream(cipher).Decrypt(order.MessageGuid.ToString().Replace("-", ""));
        Assert.Equal("<Order><Id>B7</Id></Order>", new StreamReader(plain).ReadToEnd());
        // Any other GUID as the key fails with a CryptographicException.
        Assert.Throws<CryptographicException>(() => new MemoryStream(cipher).Decrypt(Guid.NewGuid().ToString("N")));
        // An unknown stylesheet id answers 404.
        Assert.Equal(HttpStatusCode.NotFound, (await _host.GetAsync($"api/LogEvents/BodySafe?logViewId=1&messageId={order.MessageGuid}&logDatabaseId=2&stylesheetId=9")).StatusCode);
    }
}
