/*
 * Seeds one log view, three end points and a log database row in the web host's configuration,
 * then writes events straight into a SQLite log file that the host reads, and drives the Message
 * API routes over that data. The web host is started behind the licence. The ProductServicesHost
 * on a free port answers as the Logging Service, the webhook target and the token endpoint, and it
 * records the requests it receives. Each test builds its events through AddEvent or AddOrder,
 * calls routes through Post or the host, and then checks either the JSON reply, the files written
 * to the output folder, or the rows left in the log database.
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
using Gallerel.Model.Api.v4.MessageControl;
using Gallerel.Model.Config.SystemParameters;
using Gallerel.Stubs.ProductServices;
using ICSharpCode.SharpZipLib.Zip;
using IBSS.Libraries.Contracts.LogRestApi;
using Mono.Data.Sqlite;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;
using static GallerelWebApi.Tests.WebApiHost;

namespace GallerelWebApi.Tests;

/// <summary>
/// The messages of events in a log database made here (the Logging Service that writes them is not
/// here), through the routes of the Message API behind the licence, with the stand-in of the
/// product's other programs as the Logging Service, webhook and token service.
/// </summary>
public sealed class MessageTests : IDisposable
{
    /// <summary>
    /// These ids match the EndPoint rows the constructor inserts, so an event's EndPointId selects
    /// which configured URI its destination is built from.
    /// </summary>
    private const int FileEndPoint = 1, ActiveMqEndPoint = 2, MsmqEndPoint = 3;
    /// <summary>
    /// One free port is shared by the services host and every URI the tests configure, so the web
    /// API's outbound calls reach that host.
    /// </summary>
    private readonly int _port = FreePort();
    private readonly ProductServicesHost _services;
    private readonly WebApiHost _host = new(behindLicence: true);
    /// <summary>
    /// Created once per test instance under the host's DataDirectory; resend and repair write their
    /// files here, and the tests find them by listing this folder.
    /// </summary>
    private readonly string _folder = Directory.CreateDirectory(Path.Combine((string)AppDomain.CurrentDomain.GetData("DataDirectory"), "out")).FullName;
    /// <summary>
    /// Stays open for the life of the instance so every helper and assertion writes to and reads
    /// from the same log file the host sees.
    /// </summary>
    private readonly SqliteConnection _log;

    public MessageTests()
    {
        // Started before any SQL runs, because the port it binds is written into the configuration
        // just below.
        _services = ProductServicesHost.Start(_port);
        // Blocks until the host answers one request before its configuration database is edited.
        _host.GetAsync("api/IsAlive").Wait();
        // Points ProductArtifactsPath at the services host's port. It registers Log2026.db as log
        // database 1, which is the LogDatabaseId every EventItem here uses, and adds log view 1
        // with the three end points the constants name.
        _host.Sql(@"UPDATE SystemParameter SET Value = replace(Value, '127.0.0.1:8095', @address) WHERE [Key] = 'ProductArtifactsPath';
                    INSERT INTO LogDatabase (LogDatabaseId, Server, Database, StartDate) VALUES (1, 'localhost', 'Log2026.db', '2026-01-01');
                    INSERT INTO LogView (LogViewId, Name) VALUES (1, 'Orders');
                    INSERT INTO EndPoint (EndPointId, Name, URI, EndPointTypeId) VALUES (1, 'Orders out', '/data/out/orders', 1),
                        (2, 'Orders queue', 'server=tcp://127.0.0.1:61613;queue=Orders', 11), (3, 'Orders MSMQ', '.\private$\orders', 10);",
            new { address = $"127.0.0.1:{_port}" });
        // Opens the same file name that the LogDatabase row registers, inside the same
        // DataDirectory, so rows inserted here are visible to the API.
        _log = new SqliteConnection("Data Source=" + Path.Combine((string)AppDomain.CurrentDomain.GetData("DataDirectory"), "Log2026.db"));
        _log.Open();
        // Creates the log tables from the library's schema so that the Event, MessageBody,
        // ContextValue and Comment tables exist before any test writes.
        _log.Execute(IBSS.Libraries.Core.LogDatabasesManager.LogSchema());
    }

    /// <summary>
    /// Releases the log connection first, then stops the web host, then the services host it may
    /// still be calling.
    /// </summary>
    public void Dispose()
    {
        _log.Dispose();
        _host.Dispose();
        _services.Dispose();
    }

    /// <summary>
    /// Inserts one Event row, its MessageBody and one ContextValue row per context pair, all linked
    /// by a fresh MessageGuid. It returns only the EventId, so a caller needing the MessageGuid
    /// must query it back. Every event gets the same fixed UTC time, agent value 1, name 'Orders'
    /// and type 1, whatever end point it names. Size is the character count of the body, which
    /// equals its UTF-8 byte count for the ASCII bodies used here.
    /// </summary>
    private Guid AddEvent(int endPointId, string body, Dictionary<string, string> context, Guid? localInterchangeId = null)
    {
        var eventId = Guid.NewGuid();
        var messageGuid = Guid.NewGuid();
        _log.Execute(@"INSERT INTO Event (EventId, LogDateTime, LogAgentValueId, EndPointId, EndPointName, EndPointTypeId, OriginalMessageTypeName, MessageGuid, LocalInterchangeId, Size)
                       VALUES (@eventId, @logDateTime, 1, @endPointId, 'Orders', 1, 'Order', @messageGuid, @localInterchangeId, @size)",
            new { eventId, logDateTime = new DateTime(2026, 3, 1, 9, 30, 0, DateTimeKind.Utc), endPointId, messageGuid, localInterchangeId, size = body.Length });
        // The body is stored as UTF-8 bytes, so exports and resends return exactly these bytes.
        _log.Execute("INSERT INTO MessageBody (MessageGuid, Body) VALUES (@messageGuid, @body)", new { messageGuid, body = Encoding.UTF8.GetBytes(body) });
        // An empty dictionary writes no context rows, which leaves the destination lookup without
        // a file name or URI to go on.
        foreach (var pair in context)
            _log.Execute("INSERT INTO ContextValue (MessageGuid, ContextKey, Value) VALUES (@messageGuid, @Key, @Value)", new { messageGuid, pair.Key, pair.Value });
        return eventId;
    }

    /// <summary>
    /// A 25-character order body on the file end point, with its FileName in context. The
    /// destination route splits that FileName into folder and name.
    /// </summary>
    private Guid AddOrder(string fileName = "/data/in/order1.xml") =>
        AddEvent(FileEndPoint, "<Order><Id>1</Id></Order>", new Dictionary<string, string> { { "FileName", fileName } });

    private static EventItem Item(Guid eventId) => new() { EventId = eventId, LogDatabaseId = 1 };

    /// <summary>
    /// The null-conditional chain lets a non-OK reply without a collection come back as a null Data
    /// list, so permission tests can check the status alone.
    /// </summary>
    private async Task<(HttpStatusCode Status, List<JToken> Data)> Post(string path, object body, string userName = Administrator)
    {
        var (status, reply) = await Read(_host.SendJsonAsync(HttpMethod.Post, path, body, userName));
        return (status, reply?.Collection?.Items?.Select(i => JToken.FromObject(i.Data)).ToList());
    }

    /// <summary>
    /// Stores ResendWebhookSettings with one enabled webhook that uses client-credentials
    /// authentication, one disabled webhook, and a context-value rule that matches the key
    /// EndPointUri exactly. That rule is how an event carrying an EndPointUri value is sent to a
    /// webhook.
    /// </summary>
    private void EnableWebhook(bool editableUri = false)
    {
        // The client secret is stored DPAPI-protected at machine scope, which is the form
        // Protected = true pairs with, so the host on the same machine can unprotect it.
        var secret = Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes("s3cret"), null, DataProtectionScope.LocalMachine));
        var settings = new
        {
            Enabled = true, EditableURI = editableUri,
            ExtractContextValues = new[] { new { KeyRegEx = "^EndPointUri$", KeyGroup = 0 } },
            Webhooks = new[]
            {
                new { DisplayName = "Orders", URI = $"http://127.0.0.1:{_port}/Webhook/orders", Enabled = true, Order = 1, Authentication = (object)new
                {
                    Type = "client_credentials", Enabled = true, Protected = true, ClientId = "gallerel", ClientSecret = secret,
                    OpenIdEndpointConfiguration = $"http://127.0.0.1:{_port}/.well-known/openid-configuration"
                } },
                new { DisplayName = "Off", URI = $"http://127.0.0.1:{_port}/Webhook/off", Enabled = false, Order = 0, Authentication = (object)null }
            }
        };
        // Serialized with Newtonsoft into the single SystemParameter row the host reads for
        // webhook resends. Calling this again overwrites the earlier settings.
        _host.Sql("UPDATE SystemParameter SET Value = @value WHERE [Key] = 'ResendWebhookSettings'", new { value = JsonConvert.SerializeObject(settings) });
    }

    [Fact]
    public async Task Read_an_events_field_values_and_context()
    {
        var eventId = AddOrder();
        // Field values arrive as Key/Value items and are turned into a dictionary so that single
        // fields can be checked by name.
        var fields = (await Read(_host.GetAsync($"api/Message/GetMessageFieldValues?logViewId=1&eventId={eventId}&logDatabaseId=1"))).Reply.Collection.Items
            .Select(i => JToken.FromObject(i.Data)).ToDictionary(d => (string)d["Key"], d => d["Value"]);
        Assert.Equal("Order", (string)fields["OriginalMessageTypeName"]);
        // TotalSize is the event's Size, which is the length of the order body: 7 + 4 + 1 + 5 + 8
        // = 25.
        Assert.Equal(25, (int)fields["TotalSize"]);

        // The context route is keyed by MessageGuid rather than EventId, so it is read back from
        // the Event row AddOrder wrote.
        var messageGuid = _log.ExecuteScalar<Guid>("SELECT MessageGuid FROM Event WHERE EventId = @eventId", new { eventId });
        var context = (await Read(_host.GetAsync($"api/Message/GetMessageContext?logViewId=1&messageId={messageGuid}&logDatabaseId=1"))).Reply.ToObject<MessageContext>();
        Assert.Equal(("FileName", "/data/in/order1.xml"), (context.Key, (string)context.Value));
    }

    [Fact]
    public async Task Export_one_event_as_json_and_several_as_a_zip_of_one_json_file_each()
    {
        Guid first = AddOrder(), second = AddOrder("/data/in/order2.xml");

        // A single item is exported as one JSON file named after its event, with the body as bytes
        // and the context as a dictionary.
        var single = await _host.SendJsonAsync(HttpMethod.Post, "api/Message/ExportEvents?logViewId=1", new[] { Item(first) });
        Assert.Equal($"event_{first}.json", single.Content.Headers.ContentDisposition.FileName.Trim('"'));
        var logEvent = JsonConvert.DeserializeObject<LogEvent>(await single.Content.ReadAsStringAsync());
        Assert.Equal("<Order><Id>1</Id></Order>", Encoding.UTF8.GetString(logEvent.Body));
        Assert.Equal("/data/in/order1.xml", logEvent.Context["FileName"]);

        // With two items the reply is a zip holding one entry per event, in the order the items
        // were sent. The second entry is read to show that each file carries its own context.
        var zip = await _host.SendJsonAsync(HttpMethod.Post, "api/Message/ExportEvents?logViewId=1", new[] { Item(first), Item(second) });
        using var archive = new ZipFile(await zip.Content.ReadAsStreamAsync());
        var entries = archive.Cast<ZipEntry>().ToList();
        Assert.Equal(new[] { $"event_{first}.json", $"event_{second}.json" }, entries.Select(e => e.Name));
        using var reader = new StreamReader(archive.GetInputStream(entries[1]));
        Assert.Equal("/data/in/order2.xml", JsonConvert.DeserializeObject<LogEvent>(reader.ReadToEnd()).Context["FileName"]);
    }

    [Fact]
    public async Task Reindex_hands_the_events_to_the_logging_service()
    {
        var eventId = AddOrder();
        var reply = await Post("api/Message/Reindex?logViewId=1", new[] { Item(eventId) });
        Assert.Equal(HttpStatusCode.OK, reply.Status);
        // The reply text names the event and its log database, and it comes back as the single
        // item of the collection.
        Assert.Equal($"Event {eventId} of log database 1 queued for re-indexing", reply.Data.Single().ToObject<string>());
    }

    [Fact]
    public async Task Remove_deletes_the_events_with_their_messages_and_leaves_the_others()
    {
        Guid removed = AddOrder(), kept = AddOrder();
        // DELETE carries the items in its body, and the reply lists the same items, each with a
        // comment saying whether it was removed.
        var response = await _host.SendJsonAsync(HttpMethod.Delete, "api/Message/Remove?logViewId=1", new[] { Item(removed) });
        Assert.Equal("Event was removed", (await Read(Task.FromResult(response))).Reply.ToObject<List<EventItem>>().Single().Comment);

        // Only the kept event remains. Since AddOrder writes one body and one context row per
        // event, one of each is left when the removed event's message data is deleted with it.
        Assert.Equal(new[] { kept }, _log.Query<Guid>("SELECT EventId FROM Event"));
        Assert.Equal(1, _log.ExecuteScalar<int>("SELECT COUNT(*) FROM MessageBody"));
        Assert.Equal(1, _log.ExecuteScalar<int>("SELECT COUNT(*) FROM ContextValue"));
    }

    [Fact]
    public async Task Resend_to_a_folder_and_a_webhook_and_repair_to_a_folder()
    {
        Guid order = AddOrder();
        var webhookUri = $"http://127.0.0.1:{_port}/Webhook/orders";
        // A file end point event whose EndPointUri context value equals the enabled webhook's URI.
        // The EndPointUri rule makes its resend go to that webhook instead of a folder.
        Guid hooked = AddEvent(FileEndPoint, "{\"id\":2}", new Dictionary<string, string> { { "EndPointUri", webhookUri } });
        EnableWebhook();

        // editedDestination redirects the file event to the output folder. The webhook event
        // ignores it, and a Comment on a destination is stored against that event.
        var resent = await Post($"api/Message/Resend?logViewId=1&editedDestination={Uri.EscapeDataString(_folder)}",
            new[] { new MessageDestination { EventId = order, LogDatabaseId = 1, Comment = "Sent again" }, new MessageDestination { EventId = hooked, LogDatabaseId = 1 } });
        Assert.All(resent.Data, d => Assert.True(d.ToObject<RequestStatus>().StatusOk, d.ToString()));
        Assert.Equal("<Order><Id>1</Id></Order>", File.ReadAllText(Directory.GetFiles(_folder, "*.xml").Single()));
        Assert.Equal("Sent again", _log.ExecuteScalar<string>("SELECT Text FROM Comment WHERE EventId = @order", new { order }));
        // The services host logs each request as one line. The webhook call has to carry a bearer
        // token the token endpoint issued to client gallerel, and its body has to end with the
        // original bytes serialized by Newtonsoft, which writes a byte array as a base64 JSON
        // string.
        Assert.Contains(_services.Received, r => r.StartsWith("POST /Webhook/orders Authorization: Bearer ") && r.Contains("(issued to client gallerel)")
            && r.EndsWith(JsonConvert.SerializeObject(Encoding.UTF8.GetBytes("{\"id\":2}"))));

        // Repair writes the edited body given in the request, not the logged one, to the named
        // file.
        var repaired = await Post("api/Message/Repair?logViewId=1", new MessageDestination
        {
            EventId = order, LogDatabaseId = 1, DestinationType = MessageDestinationType.File,
            File = new MessageToFile { Path = _folder, Filename = "repaired.xml", Body = Encoding.UTF8.GetBytes("<Order><Id>2</Id></Order>") }
        });
        Assert.True(repaired.Data.Single().ToObject<RequestStatus>().StatusOk);
        Assert.Equal("<Order><Id>2</Id></Order>", File.ReadAllText(Path.Combine(_folder, "repaired.xml")));
        // A second repair to the same folder and file name is expected to report StatusOk false.
        Assert.False((await Post("api/Message/Repair?logViewId=1", new MessageDestination
        {
            EventId = order, LogDatabaseId = 1, DestinationType = MessageDestinationType.File,
            File = new MessageToFile { Path = _folder, Filename = "repaired.xml", Body = new byte[1] }
        })).Data.Single().ToObject<RequestStatus>().StatusOk);
    }

    [Fact]
    public async Task List_destinations_with_their_warnings_and_the_enabled_webhooks_without_their_authentication()
    {
        // An empty file already sits at the path that the first two events will both target.
        File.WriteAllText(Path.Combine(_folder, "order1.xml"), "");
        Guid first = AddOrder(Path.Combine(_folder, "order1.xml")), second = AddOrder(Path.Combine(_folder, "order1.xml")), elsewhere = AddOrder("/nowhere/order3.xml");
        var destinations = (await Post("api/Message/Destinations?logViewId=1&useOriginalFilename=true",
            new[] { first, second, elsewhere }.Select(e => new MessageDestination { EventId = e, LogDatabaseId = 1 }))).Data;
        // The first of two events bound for an existing path gets one warning that covers both
        // conditions, and the count counts the other event that writes there.
        Assert.Equal("File already exists at the specified path, and 1 file will be written to the same path", (string)destinations[0]["Warning"]);
        Assert.Equal("Destination path does not exist", (string)destinations[2]["Warning"]);
        // an event of an end point that isn't configured, without a file name in its context
        var unknownEndPoint = AddEvent(9, "<Order/>", new Dictionary<string, string>());
        // An end point id with no EndPoint row and no FileName in context still yields an OK
        // reply.
        Assert.Equal(HttpStatusCode.OK, (await Post("api/Message/Destinations?logViewId=1", new[] { new MessageDestination { EventId = unknownEndPoint, LogDatabaseId = 1 } })).Status);

        EnableWebhook();
        var settings = (await Read(_host.GetAsync("api/Message/GetResendWebhookSettings"))).Reply.ToObject<ResendWebhookSettings>();
        Assert.Equal("Orders", settings.Webhooks.Single().DisplayName);
        // The reply lists only the enabled webhook and omits its authentication, so the client
        // secret is not returned.
        Assert.Null(settings.Webhooks.Single().Authentication);
    }

    [Fact]
    public async Task The_destination_is_chosen_from_the_events_end_point_and_context()
    {
        var interchange = Guid.NewGuid();
        // The ActiveMQ event carries a LocalInterchangeId, which becomes the correlation id of its
        // destination.
        Guid file = AddOrder(), queue = AddEvent(ActiveMqEndPoint, "<Order/>", new() { { "JMSType", "Order" } }, interchange),
            msmq = AddEvent(MsmqEndPoint, "<Order/>", new() { { "Label", "Order" } }),
            hook = AddEvent(FileEndPoint, "{}", new() { { "EndPointUri", $"http://127.0.0.1:{_port}/Webhook/orders" } });
        EnableWebhook();

        // Reads the destination the host derives for one event of log database 1.
        async Task<MessageDestination> Destination(Guid eventId) =>
            (await Read(_host.GetAsync($"api/Message/Destination?logViewId=1&eventId={eventId}&logDatabaseId=1"))).Reply.ToObject<MessageDestination>();

        var toFile = await Destination(file);
        // The FileName context value is split into folder and file name.
        Assert.Equal((MessageDestinationType.File, "/data/in", "order1.xml"), (toFile.DestinationType, toFile.File.Path, toFile.File.Filename));
        var toQueue = await Destination(queue);
        // The connection string and queue name are both parsed from the end point URI, which holds
        // both parts separated by a semicolon.
        Assert.Equal((MessageDestinationType.ActiveMQ, "tcp://127.0.0.1:61613", "Orders", interchange.ToString()),
            (toQueue.DestinationType, toQueue.ActiveMq.ConnectionString, toQueue.ActiveMq.Destination, toQueue.ActiveMq.CorrelationId));
        var toMsmq = await Destination(msmq);
        // For the MSMQ end point the URI is used as the destination unchanged.
        Assert.Equal((MessageDestinationType.Msmq, @".\private$\orders"), (toMsmq.DestinationType, toMsmq.Msmq.Destination));
        var toHook = await Destination(hook);
        Assert.Equal((MessageDestinationType.Webhook, $"http://127.0.0.1:{_port}/Webhook/orders"), (toHook.DestinationType, toHook.Webhook.Uri));
        // An event id that is absent from the log database gives NotFound.
        Assert.Equal(HttpStatusCode.NotFound, (await _host.GetAsync($"api/Message/Destination?logViewId=1&eventId={Guid.NewGuid()}&logDatabaseId=1")).StatusCode);
    }

    [Fact]
    public async Task A_log_view_must_exist_and_be_permitted_and_resend_and_repair_need_their_own_permissions()
    {
        var order = AddOrder();
        // Operators get a top-level permission row, a row for object 1 with one child, and a row
        // for object 2 without a child. Guests get only a top-level row of the first object type.
        // Log view 2 exists but carries no child permission.
        _host.Sql(@"INSERT INTO User (UserId, Domain, Name, DomainUserName) VALUES (2, 'GALLEREL', 'Operator', 'GALLEREL\Operator'), (3, 'GALLEREL', 'Guest', 'GALLEREL\Guest');
                    INSERT INTO Role (RoleId, Name) VALUES (5, 'Operators'), (6, 'Guests'); INSERT INTO UserInRole VALUES (2, 5), (3, 6);
                    INSERT INTO Permission (PermissionId, ParentPermissionId, RoleId, ObjectType, ObjectId, Permitted) VALUES
                        (100, NULL, 5, 100, NULL, 1), (101, NULL, 5, 110, 1, 1), (102, 101, 5, 1102, NULL, 1), (103, NULL, 6, 100, NULL, 1), (104, NULL, 5, 110, 2, 1);
                    INSERT INTO LogView (LogViewId, Name) VALUES (2, 'Customs');");
        var resend = new[] { new MessageDestination { EventId = order, LogDatabaseId = 1 } };
        var repair = new MessageDestination { EventId = order, LogDatabaseId = 1, DestinationType = MessageDestinationType.File, File = new MessageToFile { Path = _folder, Filename = "r.xml", Body = new byte[1] } };

        // An unknown log view is refused before any permission is checked.
        Assert.Equal(HttpStatusCode.NotFound, (await Post("api/Message/Resend?logViewId=9", resend)).Status);
        Assert.Equal(HttpStatusCode.Unauthorized, (await Post("api/Message/Resend?logViewId=1", resend, @"GALLEREL\Guest")).Status);
        Assert.Equal(HttpStatusCode.OK, (await Post($"api/Message/Resend?logViewId=1&editedDestination={Uri.EscapeDataString(_folder)}", resend, @"GALLEREL\Operator")).Status);
        // Operator may resend through view 1 but not through view 2, whose permission row lacks
        // the child view 1 has. Repair is refused to Operator, while the administrator can run the
        // same repair.
        Assert.Equal(HttpStatusCode.BadRequest, (await Post("api/Message/Resend?logViewId=2", resend, @"GALLEREL\Operator")).Status);
        Assert.Equal(HttpStatusCode.BadRequest, (await Post("api/Message/Repair?logViewId=1", repair, @"GALLEREL\Operator")).Status);
        Assert.Equal(HttpStatusCode.OK, (await Post("api/Message/Repair?logViewId=1", repair)).Status);
    }
}
