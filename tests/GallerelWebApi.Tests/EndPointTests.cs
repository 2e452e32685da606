/*
 * Drives the end point, log point, metric graph and custom field type routes of an in-process
 * WebApiHost with the licence passed, and checks the replies through the static Read helper. Each
 * test builds its own host and posts what it can through the API. Other rows, such as log points,
 * metrics, metric values and custom field types, go straight into the host's database with Sql.
 * The custom field type test also puts an unreadable file into the Plugins folder beside the test
 * binaries and removes it in a finally block before going on.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Gallerel.Model.Config;
using Newtonsoft.Json.Linq;
using Xunit;
using static GallerelWebApi.Tests.WebApiHost;
using EndPoint = Gallerel.Model.Config.EndPoint;

namespace GallerelWebApi.Tests;

/// <summary>
/// End points, their log points and metrics graph, and the custom field types of plugins, through
/// their routes, behind the licence.
/// </summary>
[Collection("Plugins")]
public class EndPointTests
{
    /// <summary>
    /// Builds a receiving end point whose URI is its name under C:\in\, so two different names give
    /// two different URIs. Only the type id is set on EndPointType, and the reply fills in the
    /// type's name.
    /// </summary>
    private static EndPoint NewEndPoint(string name, int endPointTypeId) =>
        new() { Name = name, URI = "C:\\in\\" + name, DirectionId = Direction.Receive, EndPointType = new EndPointType { EndPointTypeId = endPointTypeId } };

    [Fact]
    public async Task Manage_end_points_and_their_log_points_and_list_the_end_point_types_in_use()
    {
        using var host = new WebApiHost(behindLicence: true);
        // Read gives back the status and the parsed reply. The created end point comes back with
        // its id, which the routes below use.
        var orders = (await Read(host.SendJsonAsync(HttpMethod.Post, "api/EndPoints", NewEndPoint("Orders in", 1)))).Reply.ToObject<EndPoint>();
        await host.SendJsonAsync(HttpMethod.Post, "api/EndPoints", NewEndPoint("Invoices in", 1));

        // "orders IN" differs from the first end point only by case, in both name and URI, and it
        // is refused.
        Assert.Equal(HttpStatusCode.BadRequest, (await host.SendJsonAsync(HttpMethod.Post, "api/EndPoints", NewEndPoint("orders IN", 1))).StatusCode);
        // With no id in the path, the exact values of Orders in count as taken.
        Assert.False((await Read(host.GetAsync($"api/EndPoints/IsUnique?name=Orders%20in&uri={Uri.EscapeDataString(orders.URI)}&direction=Receive&endPointTypeId=1&logAgentId="))).Reply.ToBolean());
        // With the id of Orders in in the path, the same values are unique, so an end point is not
        // counted against itself.
        Assert.True((await Read(host.GetAsync($"api/EndPoints/{orders.EndPointId}/IsUnique?name=Orders%20in&uri={Uri.EscapeDataString(orders.URI)}&direction=Receive&endPointTypeId=1&logAgentId="))).Reply.ToBolean());
        // Changing only the direction to Send makes the values unique again, so direction is part
        // of what must differ.
        Assert.True((await Read(host.GetAsync($"api/EndPoints/IsUnique?name=Orders%20in&uri={Uri.EscapeDataString(orders.URI)}&direction=Send&endPointTypeId=1&logAgentId="))).Reply.ToBolean());
        // Type id 1 is read back with its name filled in as FILE.
        Assert.Equal("FILE", (await Read(host.GetAsync($"api/EndPoints/{orders.EndPointId}"))).Reply.ToObject<EndPoint>().EndPointType.Name);

        // an update of an id that doesn't exist creates nothing
        Assert.NotEqual(HttpStatusCode.OK, (await host.SendJsonAsync(HttpMethod.Put, "api/EndPoints/99", NewEndPoint("Refunds in", 1))).StatusCode);
        Assert.Equal(2, (await Read(host.GetAsync("api/EndPoints"))).Reply.Collection.Items.Count);

        // The log point row goes straight into the database with a Count of 12, and the LogPoints
        // route must return that count unchanged for this end point.
        host.Sql("INSERT INTO LogPoint (LogPointId, EndPointId, Count) VALUES (1, @id, 12)", new { id = orders.EndPointId });
        Assert.Equal(12, Assert.Single((await Read(host.GetAsync($"api/EndPoints/{orders.EndPointId}/LogPoints"))).Reply.ToObject<List<LogPoint>>()).Count);

        // Both end points use type 1, so the list of types in use holds FILE alone.
        Assert.Equal(new[] { "FILE" }, (await Read(host.GetAsync("api/EndPoints/EndPointTypes"))).Reply.ToObject<List<EndPointType>>().Select(t => t.Name));
        // The second delete is aimed at Invoices in by id 2. The empty list that follows shows
        // that no end point in use is left, while including deleted end points brings FILE back.
        await host.SendAsync(HttpMethod.Delete, $"api/EndPoints/{orders.EndPointId}");
        await host.SendAsync(HttpMethod.Delete, "api/EndPoints/2");
        Assert.Empty((await Read(host.GetAsync("api/EndPoints/EndPointTypes"))).Reply.Collection.Items);
        Assert.Single((await Read(host.GetAsync("api/EndPoints/EndPointTypes?includeDeletedEndPoints=true"))).Reply.Collection.Items);
    }

    [Fact]
    public async Task See_an_end_points_message_count_graph_from_stored_metric_values()
    {
        using var host = new WebApiHost(behindLicence: true);
        var orders = (await Read(host.SendJsonAsync(HttpMethod.Post, "api/EndPoints", NewEndPoint("Orders in", 1)))).Reply.ToObject<EndPoint>();
        // Log point 1 belongs to Orders in, and metric 7 belongs to that log point. The value rows
        // below repeat metric 7 and the same 2 in their third column.
        host.Sql("INSERT INTO LogPoint (LogPointId, EndPointId) VALUES (1, @id); INSERT INTO Metric (MetricId, LogPointId, Name, MetricIntervalTypes) VALUES (7, 1, 'Events', 2);", new { id = orders.EndPointId });
        // Each value is a long stored as its BitConverter bytes, one per day: 5 on the 2nd, 7 on
        // the 3rd and 1 on the 10th of November.
        foreach (var (day, count) in new[] { (2, 5L), (3, 7L), (10, 1L) })
            host.Sql("INSERT INTO MetricValue VALUES (@id, 7, 2, @date, @value)", new { id = Guid.NewGuid(), date = new DateTime(2026, 11, day), value = BitConverter.GetBytes(count) });

        // The window of 1 to 14 November travels inside the query string as escaped JSON.
        var options = Uri.EscapeDataString("{\"StartDate\":\"2026-11-01\",\"EndDate\":\"2026-11-14\",\"TimeRange\":\"weekly\"}");
        var graph = (await Read(host.GetAsync($"api/EndPoints/Graph?metricIds=7&metricIntervalType=Daily&options={options}"))).Reply.ToObject<JObject>();

        // These are the points of the one dataset, for metric 7, in day order.
        var data = graph["Datasets"].Single()["data"].Select(v => (long)v).ToList();
        // The dataset carries the end point's name as its label, not the metric's name Events.
        Assert.Equal("Orders in", (string)graph["Datasets"].Single()["label"]);
        Assert.Equal(14, graph["Labels"].Count());
        // A point's index is its date minus 1 November, so the 2nd lands at 1, the 3rd at 2 and
        // the 10th at 9. Every day with no stored value is 0.
        Assert.Equal(new long[] { 0, 5, 7, 0, 0, 0, 0, 0, 0, 1, 0, 0, 0, 0 }, data);
        // A metric id list with a non-number in it is refused as a bad request.
        Assert.Equal(HttpStatusCode.BadRequest, (await host.GetAsync("api/EndPoints/Graph?metricIds=7,x&metricIntervalType=Daily")).StatusCode);
    }

    [Fact]
    public async Task List_custom_field_types_and_get_a_plugin_types_default_values_and_configuration()
    {
        using var host = new WebApiHost(behindLicence: true);
        await host.GetAsync("api/IsAlive");
        // Custom field type 100 is written straight into the database, with Settings holding two
        // values and a description, and with its SettingsSchema JSON.
        host.Sql("INSERT INTO CustomFieldType (CustomFieldTypeId, PluginGUID, Name, Settings, SettingsSchema) VALUES (100, @guid, 'Priority list', @settings, '{\"type\":\"object\"}')",
            new { guid = new Guid("6f1c9c55-0c3e-4f55-9a8e-3b1b2f7c6a10"), settings = "{\"Values\":[\"Low\",\"High\"],\"Description\":\"Priority\"}" });
        // Three bytes that are not an assembly are placed in the Plugins folder beside the test
        // binaries, and the listing must still work with them there.
        string broken = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Plugins", "broken.dll");
        File.WriteAllBytes(broken, new byte[] { 1, 2, 3 });

        try
        {
            // With the broken file present, the listing holds exactly Embedded file and Priority
            // list, in that order.
            Assert.Equal(new[] { "Embedded file", "Priority list" }, (await Read(host.GetAsync("api/CustomFieldTypes"))).Reply.ToObject<List<CustomFieldType>>().Select(t => t.Name));
        }
        finally
        {
            // The file is removed even when the assertion fails, so later tests don't meet it.
            File.Delete(broken);
        }

        // Each entry of Settings.Values becomes one default value, and every one of them carries
        // the description from Settings.
        var defaults = (await Read(host.GetAsync("api/CustomFieldTypes/100/DefaultValues"))).Reply.ToObject<List<CustomValue>>();
        Assert.Equal(new[] { "Low", "High" }, defaults.Select(v => v.Value));
        Assert.All(defaults, v => Assert.Equal("Priority", v.Description));

        // Configuration hands SettingsSchema back as a string under Schema.
        var configuration = (await Read(host.GetAsync("api/CustomFieldTypes/100/Configuration"))).Reply.ToObject<JObject>();
        Assert.Equal("{\"type\":\"object\"}", (string)configuration["Schema"]);
        // An unknown type id answers 404.
        Assert.Equal(HttpStatusCode.NotFound, (await host.GetAsync("api/CustomFieldTypes/999/DefaultValues")).StatusCode);
    }
}
