/*
 * Creates SQLite log database files in the AppDomain's DataDirectory with the schema from
 * LogDatabasesManager.LogSchema. It then registers, reads, changes and deletes them through the
 * LogDatabases routes of a WebApiHost with the licence passed. Files are made before they are
 * posted, because the routes refuse a missing file or one without the log schema. The distributed
 * notification search reads rows from a log file and names their alarms from rows written into the
 * host's database. The message encoding test writes a deleted row straight into the table before
 * listing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Dapper;
using Gallerel.Model.Api.v4.LogDatabaseReport;
using Gallerel.Model.Config;
using IBSS.Libraries.Core;
using Mono.Data.Sqlite;
using Newtonsoft.Json.Linq;
using Xunit;
using static GallerelWebApi.Tests.WebApiHost;

namespace GallerelWebApi.Tests;

/// <summary>
/// Log databases (SQLite files the Logging Service would write, made here with the log schema) and
/// message encodings, through their routes, behind the licence.
/// </summary>
public class LogDatabaseTests
{
    /// <summary>
    /// Opening a SqliteConnection on a file that isn't there creates the file. This method then
    /// applies the full log schema and adds one Event per given time, so with no times the file has
    /// the schema and no events.
    /// </summary>
    private static void CreateLogDatabase(string database, params DateTime[] events)
    {
        using var connection = new SqliteConnection("Data Source=" + Path.Combine((string)AppDomain.CurrentDomain.GetData("DataDirectory"), database));
        connection.Open();
        connection.Execute(LogDatabasesManager.LogSchema());
        foreach (var logDateTime in events)
            connection.Execute("INSERT INTO Event (EventId, LogDateTime, LogText) VALUES (@eventId, @logDateTime, 'Order received')", new { eventId = Guid.NewGuid(), logDateTime });
    }

    /// <summary>
    /// An archive is read-only, ends on 1 June 2026 and carries the property Archive=true.
    /// Otherwise the end date is DateTime.MinValue, there are no properties and the file is not
    /// read-only. Every one starts on 1 January 2026 (UTC).
    /// </summary>
    private static LogDatabase NewLogDatabase(string database, bool archive = false) => new()
    {
        Server = "localhost", Database = database, StartDate = new DateTime(2026, 1, 1, 0, 0, 0, DateTimeKind.Utc), IsReadOnly = archive,
        EndDate = archive ? new DateTime(2026, 6, 1, 0, 0, 0, DateTimeKind.Utc) : DateTime.MinValue,
        DatabaseProperties = archive ? new List<KeyValuePair<string, string>> { new("Archive", "true") } : new List<KeyValuePair<string, string>>()
    };

    [Fact]
    public async Task Manage_log_databases_and_read_their_dates_availability_properties_and_report()
    {
        using var host = new WebApiHost(behindLicence: true);
        CreateLogDatabase("Log2026.db");
        // The archive file gets two events, on 1 February and on 1 March, the later one at 9:30.
        CreateLogDatabase("Archive2026.db", new DateTime(2026, 2, 1, 8, 0, 0), new DateTime(2026, 3, 1, 9, 30, 0));

        var (status, reply) = await Read(host.SendJsonAsync(HttpMethod.Post, "api/LogDatabases", NewLogDatabase("Log2026.db")));
        Assert.Equal(HttpStatusCode.Created, status);
        var active = reply.ToObject<LogDatabase>();
        var archive = (await Read(host.SendJsonAsync(HttpMethod.Post, "api/LogDatabases", NewLogDatabase("Archive2026.db", archive: true)))).Reply.ToObject<LogDatabase>();
        // This name differs from Log2026.db only by case, and it is refused.
        Assert.Equal(HttpStatusCode.BadRequest, (await host.SendJsonAsync(HttpMethod.Post, "api/LogDatabases", NewLogDatabase("LOG2026.db"))).StatusCode);

        // Both entries of the dates list come back with Server unset.
        Assert.Equal(2, (await Read(host.GetAsync("api/LogDatabases/Dates"))).Reply.ToObject<List<LogDatabase>>().Count(ld => ld.Server == null));
        // The database without an end date, the non-archive one, is the active one.
        Assert.Equal(active.LogDatabaseId, (await Read(host.GetAsync("api/LogDatabases/Active"))).Reply.ToObject<LogDatabase>().LogDatabaseId);
        Assert.True((await Read(host.GetAsync($"api/LogDatabases/{archive.LogDatabaseId}/IsAvailable"))).Reply.ToBolean());
        // The archive was posted with only Archive=true, so the encoding property is not among
        // what was posted, yet the route returns it.
        Assert.Contains(new KeyValuePair<string, string>("encoding", "UTF-8"),
            (await Read(host.GetAsync($"api/LogDatabases/{archive.LogDatabaseId}/DatabaseProperties"))).Reply.ToObject<LogDatabase>().DatabaseProperties);

        var report = (await Read(host.GetAsync($"api/LogDatabases/{archive.LogDatabaseId}/Report"))).Reply.ToObject<LogDatabaseReport>();
        // The two events written into the archive give two rows in its Event table.
        Assert.Equal(2, report.RowsPerTable["Event"]);
        // LastEvent is the later of the two event times.
        Assert.Equal(new DateTime(2026, 3, 1, 9, 30, 0), report.LastEvent);
        Assert.True((await Read(host.GetAsync($"api/LogDatabases/{archive.LogDatabaseId}/Report/Server"))).Reply.ToObject<LogDatabaseReportServer>().SizeInBytes > 0);

        active.Description = "Current";
        Assert.Equal("Current", (await Read(host.SendJsonAsync(HttpMethod.Put, $"api/LogDatabases/{active.LogDatabaseId}", active))).Reply.ToObject<LogDatabase>().Description);
        // Once the active database is deleted, Active answers 404 and one database, the archive,
        // is left.
        await host.SendAsync(HttpMethod.Delete, $"api/LogDatabases/{active.LogDatabaseId}");
        Assert.Equal(HttpStatusCode.NotFound, (await host.GetAsync("api/LogDatabases/Active")).StatusCode);
        Assert.Equal(1, (await Read(host.GetAsync("api/LogDatabases"))).Reply.Collection.Pagination.TotalNumberOfItemsAvailable);
    }

    [Fact]
    public async Task A_log_database_is_added_only_when_its_file_is_there_with_the_log_schema_and_only_an_archive_with_events_may_be_read_only()
    {
        using var host = new WebApiHost(behindLicence: true);
        CreateLogDatabase("Empty.db");
        // Other.db holds an Event table of one column and none of the log schema. The using block
        // closes it before it is posted.
        using (var other = new SqliteConnection("Data Source=" + Path.Combine((string)AppDomain.CurrentDomain.GetData("DataDirectory"), "Other.db")))
        {
            other.Open();
            other.Execute("CREATE TABLE Event (EventId INTEGER)");
        }

        // Missing.db has no file at all.
        Assert.Equal(HttpStatusCode.BadRequest, (await host.SendJsonAsync(HttpMethod.Post, "api/LogDatabases", NewLogDatabase("Missing.db"))).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await host.SendJsonAsync(HttpMethod.Post, "api/LogDatabases", NewLogDatabase("Other.db"))).StatusCode);
        // Empty.db has the log schema but no events, so it is refused as a read-only archive.
        Assert.Equal(HttpStatusCode.BadRequest, (await host.SendJsonAsync(HttpMethod.Post, "api/LogDatabases", NewLogDatabase("Empty.db", archive: true))).StatusCode);

        var readOnlyActive = NewLogDatabase("Empty.db");
        readOnlyActive.IsReadOnly = true;
        // A read-only database with neither an end date nor the Archive property is refused too.
        Assert.Equal(HttpStatusCode.BadRequest, (await host.SendJsonAsync(HttpMethod.Post, "api/LogDatabases", readOnlyActive)).StatusCode);

        var added = (await Read(host.SendJsonAsync(HttpMethod.Post, "api/LogDatabases", NewLogDatabase("Empty.db")))).Reply.ToObject<LogDatabase>();
        added.IsReadOnly = true;
        // The same rule holds for an update, so the added database can't be made read-only.
        Assert.Equal(HttpStatusCode.BadRequest, (await host.SendJsonAsync(HttpMethod.Put, $"api/LogDatabases/{added.LogDatabaseId}", added)).StatusCode);
    }

    [Fact]
    public async Task Search_distributed_notifications_in_a_window_and_from_the_alarms_asked_for()
    {
        using var host = new WebApiHost(behindLicence: true);
        CreateLogDatabase("Log2026.db");
        await host.SendJsonAsync(HttpMethod.Post, "api/LogDatabases", NewLogDatabase("Log2026.db"));
        // Alarms are written into the host's database and the notifications into the log file. The
        // replies name each alarm from its AlarmId.
        host.Sql("INSERT INTO Alarm (AlarmId, Name, PluginVersion) VALUES (1, 'Mail the night shift', '2.1'), (2, 'Call the on-duty phone', '1.0')");
        using (var log = new SqliteConnection("Data Source=" + Path.Combine((string)AppDomain.CurrentDomain.GetData("DataDirectory"), "Log2026.db")))
        {
            log.Open();
            // The notifications are alarm 1 on 2 and 3 March, alarm 2 on 4 March and alarm 1 on 20
            // March, all at 8:00.
            foreach (var (alarmId, day, text) in new[] { (1, 2, "Queue full"), (1, 3, "Queue full again"), (2, 4, "Disk low"), (1, 20, "Too late") })
                log.Execute("INSERT INTO DistributedNotification (AlarmId, StatusCode, LogText, LogDateTime) VALUES (@alarmId, 2, @text, @date)", new { alarmId, text, date = new DateTime(2026, 3, day, 8, 0, 0) });
        }

        // Returns the total from the pagination together with the items of the page.
        async Task<(long Total, List<JObject> Items)> Search(string searchJson)
        {
            var reply = (await Read(host.GetAsync("api/DistributedNotifications/Search?searchJson=" + Uri.EscapeDataString(searchJson)))).Reply;
            return (reply.Collection.Pagination.TotalNumberOfItemsAvailable, reply.ToObject<List<JObject>>());
        }

        // The window 1 to 10 March holds three notifications, since 20 March falls outside it.
        // Page 1 of 2 items takes the newest two.
        var (total, items) = await Search("{\"From\":\"2026-03-01T00:00:00Z\",\"To\":\"2026-03-10T00:00:00Z\",\"Page\":1,\"NumberOfItems\":2}");
        Assert.Equal(3, total);
        // Newest first: 4 March, then 3 March.
        Assert.Equal(new[] { "Disk low", "Queue full again" }, items.Select(n => (string)n["LogText"]));
        // The alarm's name comes from the host's Alarm row for AlarmId 2.
        Assert.Equal("Call the on-duty phone", (string)items[0]["Alarm"]["Name"]);

        (total, items) = await Search("{\"From\":\"2026-03-01T00:00:00Z\",\"To\":\"2026-03-10T00:00:00Z\",\"Page\":1,\"NumberOfItems\":25,\"DataSource\":{\"AlarmIds\":[1]}}");
        // Only the two alarm 1 notifications in the window remain, newest first.
        Assert.Equal(new[] { "Queue full again", "Queue full" }, items.Select(n => (string)n["LogText"]));
        // A window with no notifications gives a total of 0.
        Assert.Equal(0, (await Search("{\"From\":\"2025-01-01T00:00:00Z\",\"To\":\"2025-02-01T00:00:00Z\",\"Page\":1,\"NumberOfItems\":25}")).Total);
    }

    [Fact]
    public async Task List_message_encodings_with_the_plugins_synced_into_the_table_once()
    {
        using var host = new WebApiHost(behindLicence: true);
        await host.GetAsync("api/IsAlive");
        // Base64 goes in with a plugin GUID and IsDeleted 1.
        host.Sql("INSERT INTO MessageEncoding (PluginGUID, Name, Version, IsDeleted) VALUES (@guid, 'Base64', '1.0', 1)", new { guid = Guid.NewGuid() });

        // The first listing is made and its reply dropped, so the second one shows whether listing
        // twice repeats the plugin's row.
        await host.GetAsync("api/MessageEncodings");
        var listed = (await Read(host.GetAsync("api/MessageEncodings"))).Reply.ToObject<List<MessageEncoding>>();
        // Exactly one listed encoding has a plugin GUID. Base64 is left out as deleted, and UTF-16
        // has no GUID.
        var plugin = Assert.Single(listed, e => e.PluginGUID != null);
        Assert.Equal(("UTF-8 text", new Guid("0d7a4c2e-5b61-4e8f-9c3a-7e2f1b6d8a45")), (plugin.Name, plugin.PluginGUID.Value));
        Assert.Contains("UTF-16", listed.Select(e => e.Name));
        // The deleted Base64 shows up once includeDeleted is true.
        Assert.Contains("Base64", (await Read(host.GetAsync("api/MessageEncodings?includeDeleted=true&orderBy=Name"))).Reply.ToObject<List<MessageEncoding>>().Select(e => e.Name));
    }
}
