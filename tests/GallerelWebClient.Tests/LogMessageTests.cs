/*
 * Each test starts the Web API behind the licence and seeds its configuration database and two
 * SQLite log databases through AddData. It then opens a WebClientSite on that API and checks the
 * returned HTML, CSV, JSON and zip content. AddData returns the created events in insertion order,
 * and the tests address them by index. Search, Filter and Rows build flow-search URLs and count
 * event rows in the returned pages.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Dapper;
using IBSS.Libraries.Core;
using Mono.Data.Sqlite;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace GallerelWebClient.Tests;

/// <summary>
/// The log pages (log views, search form, flow search results, event details, flows) and the message
/// pages (bodies plain, through stylesheets, downloaded one by one or as a batch, exported), on events
/// made here in two log databases, through the started Web Client behind the licence.
/// </summary>
public class LogMessageTests
{
    /// <summary>
    /// A small XSLT stylesheet that renders an Order/Id as a heading; stylesheet 1 uses it, and the
    /// test expects "&lt;h2&gt;Order A1&lt;/h2&gt;" from it.
    /// </summary>
    private const string Xslt = "<xsl:stylesheet version=\"1.0\" xmlns:xsl=\"http://www.w3.org/1999/XSL/Transform\"><xsl:output method=\"html\"/><xsl:template match=\"/\"><h2>Order <xsl:value-of select=\"Order/Id\"/></h2></xsl:template></xsl:stylesheet>";
    /// <summary>
    /// The lower bound of every search. It lies before the earliest seeded event, so all six events
    /// fall inside it.
    /// </summary>
    private const string From = "2025-01-01T00:00:00Z";

    private static List<(Guid EventId, Guid MessageGuid, int LogDatabaseId)> AddData(WebApiListener api)
    {
        // The first request to the API comes before any SQL, so the configuration database the
        // inserts rely on is already in place.
        api.Host.GetAsync("api/IsAlive").Wait();
        // Seeds one log view, "Orders", with three display fields, one search field (OrderId taken
        // from /Order/Id), and two log databases: 2025 up to 2026-01-01, and 2026 open-ended. It
        // also seeds an endpoint → service → system and integration chain. The SystemParameter
        // sets ProcessingMachineName to "hide" and ProcessName to "mask". The details test expects
        // the first value to be left out and the second to be shown as hidden.
        api.Host.Sql(@"INSERT INTO EventDetail (EventDetailId, Name, DisplayName) VALUES (1,'LogDateTime','Log Date Time'),(2,'ProcessingState','State');
            INSERT INTO SearchField (SearchFieldId, Name, SearchFieldDataTypeId) VALUES (1,'OrderId',1);
            INSERT INTO DisplayField (DisplayFieldId, Name, DisplayFieldType, EventDetailId, SearchFieldId) VALUES (1,'Log Date Time',1,1,NULL),(2,'State',1,2,NULL),(3,'Order id',3,NULL,1);
            INSERT INTO MessageType (MessageTypeId, Name) VALUES (1,'Order');
            INSERT INTO SearchFieldExpression (SearchFieldExpressionId, SearchFieldId, Expression) VALUES (1,1,'/Order/Id');
            INSERT INTO SearchFieldExpressionInMessageType VALUES (1,1);
            INSERT INTO LogDatabase (LogDatabaseId, Server, Database, StartDate, EndDate) VALUES (1,'localhost','Log2025.db','2025-01-01','2026-01-01'),(2,'localhost','Log2026.db','2026-01-01',NULL);
            INSERT INTO TimeIntervalConfig (TimeIntervalConfigId, Name) VALUES (1,'Standard'); INSERT INTO TimeInterval (TimeIntervalId, Quantity, Unit) VALUES (1,2,6); INSERT INTO TimeIntervalInConfig VALUES (1,1);
            INSERT INTO LogView (LogViewId, Name, TimeIntervalConfigId) VALUES (1,'Orders',1); INSERT INTO LogViewInRole VALUES (1,0);
            INSERT INTO DisplayFieldInLogView VALUES (1,1,1,0),(1,2,1,1),(1,3,1,2);
            INSERT INTO System (SystemId, Name) VALUES (1,'ERP'); INSERT INTO Service (ServiceId, Name, SystemId) VALUES (1,'Order intake',1);
            INSERT INTO Integration (IntegrationId, Name) VALUES (1,'Order to cash'); INSERT INTO ServiceInIntegration VALUES (1,1);
            INSERT INTO EndPoint (EndPointId, Name) VALUES (1,'OrdersIn'); INSERT INTO EndPointInService (EndPointId, ServiceId) VALUES (1,1);
            UPDATE SystemParameter SET Value = '{""ProcessingMachineName"":""hide"",""ProcessName"":""mask""}' WHERE [Key] = 'HideAdditionalFieldValuesInLogViews';");
        // Three stylesheets: 1 is XSLT rendered as HTML, 2 is a Liquid template, and 3 is a
        // template cut short that the details test expects to fail.
        api.Host.Sql("INSERT INTO Stylesheet (StylesheetId, Name, TemplateType, RenderAsHTML, Template) VALUES (1,'Html',0,1,@Xslt),(2,'Liquid',1,0,@liquid),(3,'Broken',0,0,'<xsl:stylesheet')",
            new { Xslt, liquid = "Order {{ message.Order.Id }}: {{ body | size }} characters" });

        var events = new List<(Guid, Guid, int)>();
        // Writes one event into the named log file, with an optional body, an OrderId search value
        // and an optional FileName context value. It then records the event's ids and log database
        // id in the list that AddData returns.
        void Add(string database, int logDatabaseId, string when, string orderId, string body, string contentType = "application/xml", string fileName = null)
        {
            using var log = new SqliteConnection("Data Source=" + Path.Combine((string)AppDomain.CurrentDomain.GetData("DataDirectory"), database));
            log.Open();
            // The log schema is applied to the file before every insert, so the first Add for each
            // database creates its tables.
            log.Execute(LogDatabasesManager.LogSchema());
            Guid eventId = Guid.NewGuid(), messageGuid = Guid.NewGuid();
            log.Execute(@"INSERT INTO Event (EventId, LogDateTime, LogAgentValueId, EndPointId, MessageTypeId, OriginalMessageTypeName, MessageGuid, ProcessingState, ProcessingMachineName, ProcessName, LogText)
                          VALUES (@eventId, @when, 1, 1, 1, 'Order', @messageGuid, 1, 'SRV1', 'OrderService', @orderId)", new { eventId, messageGuid, when = DateTime.Parse(when).ToUniversalTime(), orderId });
            if (body != null)
                log.Execute("INSERT INTO MessageBody (MessageGuid, ContentType, Body) VALUES (@messageGuid, @contentType, @body)", new { messageGuid, contentType, body = Encoding.GetEncoding("ISO-8859-1").GetBytes(body) });
            log.Execute("INSERT INTO SearchFieldValue (EventId, SearchFieldId, Value) VALUES (@eventId, 1, @orderId)", new { eventId, orderId });
            if (fileName != null)
                log.Execute("INSERT INTO ContextValue (MessageGuid, ContextKey, Value) VALUES (@messageGuid, 'FileName', @fileName)", new { messageGuid, fileName });
            events.Add((eventId, messageGuid, logDatabaseId));
        }

        // The order fixes the indices the tests use: 0 and 1 are A1 and A2 in 2025 (0 has the file
        // name A1.xml), 2 is A1 again in 2026, 3 is the JSON order B7, 4 is C9 without a body, and
        // 5 is D4 with an image/png body.
        Add("Log2025.db", 1, "2025-12-30T08:00:00Z", "A1", "<Order><Id>A1</Id></Order>", fileName: "A1.xml");
        Add("Log2025.db", 1, "2025-12-31T09:00:00Z", "A2", "<Order><Id>A2</Id></Order>");
        Add("Log2026.db", 2, "2026-03-01T09:30:00Z", "A1", "<Order><Id>A1</Id></Order>");
        Add("Log2026.db", 2, "2026-03-02T11:00:00Z", "B7", "{\"Order\":{\"Id\":\"B7\"}}", "application/json");
        Add("Log2026.db", 2, "2026-03-02T12:00:00Z", "C9", null);
        Add("Log2026.db", 2, "2026-03-03T12:00:00Z", "D4", "\u0089PNG\r\n\u001a\n", "image/png");
        return events;
    }

    /// <summary>
    /// The search object travels as escaped JSON in searchJson. The extra string is appended as raw
    /// query text, such as "&amp;print=-1".
    /// </summary>
    private static string Search(object search, string extra = "") =>
        "Log/FlowSearch?logViewId=1&searchJson=" + Uri.EscapeDataString(JsonConvert.SerializeObject(search)) + extra;

    /// <summary>
    /// One filter group with one filter on search field 1 (OrderId) for the given value.
    /// </summary>
    private static object Filter(string orderId) => new[] { new { Operator = 1, Filters = new[] { new { Type = 3, Id = 1, MathematicalOperatorId = 1, Value = orderId } } } };

    /// <summary>
    /// Counts the rows marked class="event". Splitting on the marker gives one more piece than
    /// there are matches, hence the - 1.
    /// </summary>
    private static int Rows(string page) => page.Split(new[] { "class=\"event\"" }, StringSplitOptions.None).Length - 1;

    [Fact]
    public async Task Search_a_log_view_with_a_filter_and_with_group_by_print_and_csv()
    {
        using var api = new WebApiListener(behindLicence: true);
        AddData(api);
        using var site = new WebClientSite(api.Address);

        var (status, form) = await site.Open("Log/LogView/1");
        // The range shown is that of log database 1, 2025-01-01 to 2026-01-01.
        Assert.Equal((HttpStatusCode.OK, true, true), (status, form.Contains("<h1>Orders</h1>"), form.Contains("2025-01-01 &ndash; 2026-01-01")));
        // The seeded TimeInterval (Quantity 2, Unit 6) is expected to reach the form as 2 Years.
        Assert.Contains("data-quantity=\"2\" data-unit=\"Years\"", form);

        var found = (await site.Open(Search(new { From, FilterGroups = Filter("A1") }))).Page;
        // A1 exists once in each log database, so finding two rows shows that the search spans
        // both databases.
        Assert.Equal((2, true), (Rows(found), found.Contains("2 events found")));
        Assert.Contains("0 events found", (await site.Open(Search(new { From, FilterGroups = Filter("none") }))).Page);

        var groups = (await site.Open(Search(new { From, GroupBy = new[] { new { Type = 3, Id = 1 } } }))).Page;
        // Five order ids give five groups over six event rows. A1's span runs from 2025-12-30
        // 08:00 to 2026-03-01 09:30: 2 days to the new year, plus 31 in January and 28 in
        // February, makes 61d. B7 has a single event, so it has no span (N/A).
        Assert.Equal((6, true, true), (Rows(groups), groups.Contains("OrderId: A1 (2 events, 61d"), groups.Contains("OrderId: B7 (1 events, N/A")));

        // lazy groups: their size, and their events on request by the search their link carries
        var lazy = (await site.Open(Search(new { From, GroupBy = new[] { new { Type = 3, Id = 1 } } }, "&lazyLoading=true"))).Page;
        Assert.Equal((0, true), (Rows(lazy), lazy.Contains("OrderId: A1 (2 events")));
        // Piece [4] after splitting holds the fourth group's search. The two rows expected below
        // show that it is the two-event A1 group.
        string groupSearch = WebUtility.HtmlDecode(lazy.Split(new[] { "data-search-json=\"" }, StringSplitOptions.None)[4].Split('"')[0]);
        var groupEvents = (await site.Open("Log/FlowSearch?logViewId=1&groupNumber=4&searchJson=" + Uri.EscapeDataString(groupSearch))).Page;
        Assert.Equal((2, true), (Rows(groupEvents), groupEvents.Contains("data-group-number=\"4\"")));

        var print = (await site.Open(Search(new { From, NumberOfItems = 2 }, "&print=-1"))).Page;
        // print=-1 prints all six events despite NumberOfItems = 2, in plain table rows without
        // the class="event" marker. The header row and the piece before the first <tr> account for
        // the - 2.
        Assert.Equal((true, false, 6), (print.Contains("<title>Orders - Gallerel</title>"), print.Contains("class=\"event\""), print.Split(new[] { "<tr>" }, StringSplitOptions.None).Length - 2));

        var csv = await site.Client.GetAsync(Search(new { From, GroupBy = new[] { new { Type = 3, Id = 1 } } }, "&csv=-1&csvDelimeter=,"));
        var lines = (await csv.Content.ReadAsStringAsync()).Trim().Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
        Assert.Equal(("Log Date Time,State,Message Type,End Point,Direction,OrderId,Log Text", ".csv"), (lines[0], Path.GetExtension(csv.Content.Headers.ContentDisposition.FileName)));
        // A group line carries the first time, the group label, the span and the event count;
        // event lines follow with their fields.
        Assert.Contains("2025-12-30 08:00:00.000Z,OrderId: A1,61d,# 2", lines);
        Assert.Contains("2026-03-01 09:30:00.000Z,Event processed,Order,OrdersIn,Unknown,A1,A1", lines);
        // lazy groups too: CSV and print list every group with its events
        var lazyCsv = await site.Client.GetStringAsync(Search(new { From, GroupBy = new[] { new { Type = 3, Id = 1 } } }, "&lazyLoading=true&csv=-1&csvDelimeter=,"));
        Assert.Equal(lines, lazyCsv.Trim().Split(new[] { "\r\n", "\n" }, StringSplitOptions.None));
        async Task<int> PrintedTimes(string extra) => (await site.Open(Search(new { From, GroupBy = new[] { new { Type = 3, Id = 1 } } }, extra + "&print=-1"))).Page
            .Split(new[] { "2025-12-30 08:00", "2025-12-31 09:00", "2026-03-0" }, StringSplitOptions.None).Length;
        Assert.Equal(await PrintedTimes(""), await PrintedTimes("&lazyLoading=true"));
        // a log view that locks lazy groups prints them all, page after page
        api.Host.Sql("UPDATE LogView SET LockGroupByFields = 1, GroupByLazyLoading = 1 WHERE LogViewId = 1");
        var locked = (await site.Open(Search(new { From, Page = 2, NumberOfItems = 2, GroupBy = new[] { new { Type = 3, Id = 1 } } }, "&print=3"))).Page;
        // Five groups at two per page: the search's own page 2 through page 3 hold 2 + 1 = 3 group
        // headings.
        Assert.Equal(3, locked.Split(new[] { "OrderId: " }, StringSplitOptions.None).Length - 1);

        // CSV pages: all events in pages of 5,000, or the pages from the search's own to the one asked for
        async Task<int> CsvRows(int page, string pages) =>
            (await site.Client.GetStringAsync(Search(new { From, Page = page, NumberOfItems = 2 }, "&csv=" + pages))).Trim().Split('\n').Length - 1;
        // -1 returns all 6 events. Otherwise the pages run from the search's own page to the one
        // asked for: 1→2 and 2→3 give 4 rows each. Page 3 asked for page 1, which lies before it,
        // so only page 3 comes back, with 2 rows. The header line accounts for the - 1.
        Assert.Equal((6, 4, 4, 2), (await CsvRows(1, "-1"), await CsvRows(1, "2"), await CsvRows(2, "3"), await CsvRows(3, "1")));

        var (unknown, unknownPage) = await site.Open("Log/LogView/99");
        Assert.Equal((HttpStatusCode.NotFound, true), (unknown, unknownPage.Contains("Could not find Log View matching the provided id: 99")));
    }

    [Fact]
    public async Task Open_an_event_its_flow_and_its_body_plain_transformed_and_downloaded()
    {
        using var api = new WebApiListener(behindLicence: true);
        var events = AddData(api);
        using var site = new WebClientSite(api.Address);
        // Builds a message URL from an event's message guid and its log database.
        string View(int n, string extra = "") => $"Message/View?logViewId=1&logDatabaseId={events[n].LogDatabaseId}&messageId={events[n].MessageGuid}{extra}";

        var (status, details) = await site.Open($"Log/ViewDetails?logViewId=1&logDatabaseId=1&eventId={events[0].EventId}");
        Assert.Equal((HttpStatusCode.OK, true, true), (status, details.Contains("<th>OrderId</th>"), details.Contains("<td>FileName</td><td>A1.xml</td>")));
        // SRV1 is missing because ProcessingMachineName is set to "hide", while ProcessName, set
        // to "mask", keeps its row but shows <i>hidden</i>.
        Assert.Equal((false, true), (details.Contains("SRV1"), details.Contains("<td>Process</td><td><i>hidden</i></td>")));
        var panel = (await site.Open($"Log/FlowEvent?logViewId=1&logDatabaseId=1&eventId={events[0].EventId}&header=false")).Page;
        // With header=false the panel has no title. Integration and system are reached through the
        // event's endpoint OrdersIn and its service.
        Assert.Equal((false, true, true), (panel.Contains("<h2>"), panel.Contains("<th>Integrations</th><td>Order to cash</td>"), panel.Contains("<th>Systems</th><td>ERP</td>")));
        // Event 0 is stored only in log database 1, so looking it up in database 2 fails.
        Assert.Contains("The event was not found", (await site.Open($"Log/ViewDetails?logViewId=1&logDatabaseId=2&eventId={events[0].EventId}")).Page);

        var flowEvents = JsonConvert.SerializeObject(new[] { events[2], events[0] }.Select(e => new { e.EventId, e.LogDatabaseId }));
        var flow = (await site.Open("Log/ViewFlow?logViewId=1&events=" + Uri.EscapeDataString(flowEvents))).Page;
        // The events are passed newest first, yet the flow is expected to list them in time order.
        Assert.True(flow.Contains("2 events") && flow.IndexOf("2025-12-30 08:00") < flow.IndexOf("2026-03-01 09:30"));

        Assert.Contains("&lt;Order&gt;&lt;Id&gt;A1&lt;/Id&gt;&lt;/Order&gt;</pre>", (await site.Open(View(0))).Page);
        Assert.Contains("<h2>Order A1</h2>", (await site.Open(View(0, "&stylesheetId=1"))).Page);
        // The Liquid template's size filter counts the JSON body {"Order":{"Id":"B7"}} as 21
        // characters.
        Assert.Contains("<pre>Order B7: 21 characters</pre>", (await site.Open(View(3, "&stylesheetId=2"))).Page);
        var (failed, failedPage) = await site.Open(View(0, "&stylesheetId=3"));
        // The broken stylesheet gives a 500 error page that still shows the template text,
        // escaped.
        Assert.Equal((HttpStatusCode.InternalServerError, true, true), (failed, failedPage.Contains("The message could not be transformed"), failedPage.Contains("&lt;xsl:stylesheet</pre>")));

        var image = await site.Client.GetAsync(View(5));
        // The image body is served raw with its stored content type, so its first byte remains
        // 0x89.
        Assert.Equal(("image/png", 0x89), (image.Content.Headers.ContentType.MediaType, (int)(await image.Content.ReadAsByteArrayAsync())[0]));

        var download = await site.Client.GetAsync($"Message/Download?logViewId=1&logDatabaseId=1&eventId={events[0].EventId}&messageEncodingId=5");
        // The download's file name comes from the event's FileName context value.
        Assert.Equal(("A1.xml", "<Order><Id>A1</Id></Order>"), (download.Content.Headers.ContentDisposition.FileName, await download.Content.ReadAsStringAsync()));
        var export = await site.Client.GetStringAsync($"Message/ExportEvent?logViewId=1&logDatabaseId=1&eventId={events[0].EventId}");
        Assert.Equal("A1", (string)JObject.Parse(export)["LogText"]);
    }

    [Fact]
    public async Task A_batch_of_selected_events_is_a_zip_of_their_details_and_bodies_for_60_seconds()
    {
        using var api = new WebApiListener(behindLicence: true);
        var events = AddData(api);
        using var site = new WebClientSite(api.Address);
        // Posts the picked events as {EventId, LogDatabaseId} pairs and turns the Href in the
        // reply into a path relative to the site, ready for a GET.
        async Task<string> Batch(int type, params int[] picked)
        {
            var body = new StringContent(JsonConvert.SerializeObject(picked.Select(n => new { events[n].EventId, events[n].LogDatabaseId })), Encoding.UTF8, "application/json");
            var reply = await (await site.Client.PostAsync($"Message/DownloadSelected?logViewId=1&type={type}", body)).Content.ReadAsStringAsync();
            return new Uri((string)JObject.Parse(reply)["Collection"]["Items"][0]["Href"]).PathAndQuery.TrimStart('/');
        }

        // Taken before the batch is created, so waiting until started + 61 s is sure to pass the
        // batch's 60-second lifetime.
        var started = DateTime.UtcNow;
        string batch = await Batch(1, 0, 1, 2, 4);
        using (var zip = new ZipArchive(await site.Client.GetStreamAsync(batch)))
        {
            // three bodies (each response from the Web API open until the zip is made), and the event without a body with its details only
            var names = zip.Entries.Select(e => e.FullName).ToList();
            // Four event JSON files and three bodies make 7 entries. Only A1.xml has a known name,
            // because only event 0 has a FileName.
            Assert.Equal((7, true), (names.Count, new[] { 0, 1, 2, 4 }.Select(n => $"event_{events[n].EventId}.json").Append("A1.xml").All(names.Contains)));
            Assert.Equal("C9", (string)JObject.Parse(new StreamReader(zip.GetEntry($"event_{events[4].EventId}.json").Open()).ReadToEnd())["LogText"]);
        }

        // an event whose details can't be had is left out, and the others are still packed
        events.Add((Guid.NewGuid(), Guid.NewGuid(), 1));
        using (var withUnknown = new ZipArchive(await site.Client.GetStreamAsync(await Batch(1, 0, events.Count - 1))))
            Assert.Equal(new[] { "A1.xml", $"event_{events[0].EventId}.json" }, withUnknown.Entries.Select(e => e.FullName).OrderBy(n => n));

        using (var exported = new ZipArchive(await site.Client.GetStreamAsync(await Batch(-1, 0, 2))))
            Assert.Equal(2, exported.Entries.Count(e => e.FullName.EndsWith(".json")));

        var (unknown, unknownPage) = await site.Open("Message/DownloadBatch?downloadId=nothing");
        Assert.Equal((HttpStatusCode.NotFound, true), (unknown, unknownPage.Contains("more than 60 seconds have passed")));

        var wait = started.AddSeconds(61) - DateTime.UtcNow;
        if (wait > TimeSpan.Zero)
            await Task.Delay(wait);
        // The same batch path that worked at the start must be gone once more than 60 seconds have
        // passed.
        Assert.Equal(HttpStatusCode.NotFound, (await site.Open(batch)).Status);
    }
}
