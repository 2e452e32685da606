/*
 * Integration tests that drive the Web API over HTTP against a local host that answers for the
 * product's other programs on a free port. The constructor starts that host and waits until the
 * API answers. It then rewrites the ProductArtifactsPath parameter so that artifact addresses lead
 * to that port. Tests seed rows with Sql, read Collection+JSON replies through Read, and use
 * FreePort to get addresses where nothing listens, which exercises the offline and unavailable
 * paths. Dispose stops the API host first and then the services host.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Gallerel.Model.Api.v4.SearchFieldExpressions;
using Gallerel.Model.Config;
using Gallerel.Stubs.ProductServices;
using Newtonsoft.Json.Linq;
using Xunit;
using static GallerelWebApi.Tests.WebApiHost;

namespace GallerelWebApi.Tests;

/// <summary>
/// Monitor agents, alarms, external instances, the status board and overview, search field
/// expressions and the widget proxy, with the stand-in of the product's other programs started here.
/// </summary>
public sealed class ProductServicesTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for each test, so every test gets its own port, services host
    /// and API host.
    /// </summary>
    private readonly int _port = FreePort();
    private readonly ProductServicesHost _services;
    private readonly WebApiHost _host = new(behindLicence: true);

    public ProductServicesTests()
    {
        _services = ProductServicesHost.Start(_port);
        // The constructor cannot be async, so Wait blocks until the API answers before its
        // database is edited.
        _host.GetAsync("api/IsAlive").Wait();
        PointArtifactsAt(_port);
    }

    public void Dispose()
    {
        _host.Dispose();
        _services.Dispose();
    }

    private void PointArtifactsAt(int port) =>
        _host.Sql("UPDATE SystemParameter SET Value = replace(Value, '127.0.0.1:8095', @address) WHERE [Key] = 'ProductArtifactsPath'", new { address = $"127.0.0.1:{port}" });

    private string Url(string path) => $"http://127.0.0.1:{_port}/{path}";

    /// <summary>
    /// Each agent has authentication switched on and its service address under MonitorAgent/{name}/
    /// on the services host. The agent is returned as read back from the create reply.
    /// </summary>
    private async Task<MonitorAgent> AddAgent(string name) =>
        (await Read(_host.SendJsonAsync(HttpMethod.Post, "api/MonitorAgents",
            new MonitorAgent { Name = name, ServiceURL = Url($"MonitorAgent/{name}/"), AuthenticationEnabled = true, AuthenticationKey = "secret" }))).Reply.ToObject<MonitorAgent>();

    [Fact]
    public async Task Manage_monitor_agents_their_status_configuration_backups_diagnostics_and_sync()
    {
        var agent = await AddAgent("A");
        await AddAgent("B");
        int id = agent.MonitorAgentId.Value;
        // "a" differs from the existing "A" only in case, and the test expects the create request
        // to be rejected.
        Assert.Equal(HttpStatusCode.BadRequest, (await _host.SendJsonAsync(HttpMethod.Post, "api/MonitorAgents", new MonitorAgent { Name = "a", ServiceURL = Url("MonitorAgent/a/") })).StatusCode);

        Assert.True((await Read(_host.GetAsync($"api/MonitorAgents/{id}/Status"))).Reply.ToObject<MonitorAgent>().IsAlive);
        // The services host reports configuration version "1" for a new agent.
        Assert.Equal("1", (await Read(_host.GetAsync($"api/MonitorAgents/{id}/ConfigurationVersion"))).Reply.ToObject<string>());

        // The first save carries version "1", matching the version read above, and is accepted. A
        // second save with "2" is expected to return BadRequest.
        var (saved, _) = await Read(_host.SendJsonAsync(HttpMethod.Put, $"api/MonitorAgents/{id}/SaveConfiguration", "{\"Version\":\"1\",\"PollingInterval\":30}"));
        Assert.Equal(HttpStatusCode.OK, saved);
        Assert.Equal(HttpStatusCode.BadRequest, (await _host.SendJsonAsync(HttpMethod.Put, $"api/MonitorAgents/{id}/SaveConfiguration", "{\"Version\":\"2\",\"PollingInterval\":30}")).StatusCode);
        Assert.Contains("30", (await Read(_host.GetAsync($"api/MonitorAgents/{id}/Configuration"))).Reply.ToObject<JObject>()["Settings"].ToString());

        // The backup row is inserted directly with id 5 and a configuration with PollingInterval
        // 90. It is stored as bytes through Encoding.Default.
        _host.Sql("INSERT INTO MonitorAgentConfigurationBackup (MonitorAgentConfigurationBackupId, MonitorAgentId, Configuration, Created) VALUES (5, @id, @configuration, CURRENT_TIMESTAMP)",
            new { id, configuration = Encoding.Default.GetBytes("{\"Version\":\"1\",\"PollingInterval\":90}") });
        Assert.Single((await Read(_host.GetAsync($"api/MonitorAgents/{id}/Backups"))).Reply.Collection.Items);
        // The body is just the backup id, 5. The configuration read afterwards must show the
        // restored 90.
        await _host.SendJsonAsync(HttpMethod.Put, $"api/MonitorAgents/{id}/RestoreConfiguration", 5);
        Assert.Contains("90", (await Read(_host.GetAsync($"api/MonitorAgents/{id}/Configuration"))).Reply.ToObject<JObject>()["Settings"].ToString());
        // Backup 5 belongs to the agent above, and the same restore requested through agent 2 is
        // expected to fail.
        Assert.Equal(HttpStatusCode.BadRequest, (await _host.SendJsonAsync(HttpMethod.Put, "api/MonitorAgents/2/RestoreConfiguration", 5)).StatusCode);

        var diagnostics = await _host.GetAsync($"api/MonitorAgents/{id}/DiagnosticsDownload");
        // The download's file name is built from the agent's name, and its content includes the
        // restored configuration.
        Assert.Equal("A-diagnostics.txt", diagnostics.Content.Headers.ContentDisposition.FileName);
        Assert.Contains("PollingInterval\":90", await diagnostics.Content.ReadAsStringAsync());

        Assert.Equal($"Monitoring Agent {id} synchronized", (await Read(_host.SendAsync(HttpMethod.Post, $"api/MonitorAgents/{id}/Sync"))).Reply.ToObject<string>());
        // Received holds the request lines that the services host saw, so this shows the sync was
        // passed on to SyncMonitorAgent.
        Assert.Contains(_services.Received, r => r.StartsWith("POST /MonitoringService/SyncMonitorAgent"));
    }

    [Fact]
    public async Task A_stopped_agent_is_reported_offline_and_its_configuration_unavailable()
    {
        var agent = await AddAgent("A");
        // With no WHERE clause, every agent row is pointed at a free port where nothing listens.
        _host.Sql("UPDATE MonitorAgent SET ServiceURL = @url", new { url = $"http://127.0.0.1:{FreePort()}/MonitorAgent/A/" });

        Assert.False((await Read(_host.GetAsync($"api/MonitorAgents/{agent.MonitorAgentId}/IsAlive"))).Reply.ToBolean());
        Assert.Equal(HttpStatusCode.ServiceUnavailable, (await _host.GetAsync($"api/MonitorAgents/{agent.MonitorAgentId}/Configuration")).StatusCode);
    }

    [Fact]
    public async Task Manage_alarms_and_run_an_alarm_test()
    {
        // Alarm 1 has a settings schema and alarm 2 has none. The schema is what WithFields
        // returns as Fields.
        _host.Sql("INSERT INTO Alarm (AlarmId, Name, SettingsSchema) VALUES (1, 'Mail the night shift', '{\"type\":\"object\"}'), (2, 'Call the on-duty phone', NULL)");

        Assert.Equal(2, (await Read(_host.GetAsync("api/Alarms"))).Reply.Collection.Items.Count);
        Assert.Equal("{\"type\":\"object\"}", (string)(await Read(_host.GetAsync("api/Alarms/1/WithFields"))).Reply.ToObject<JObject>()["Fields"]);

        var alarm = (await Read(_host.GetAsync("api/Alarms/1"))).Reply.ToObject<Alarm>();
        // The posted body pairs the fetched alarm with a status, and the reply shows the status as
        // its number, 2.
        var result = await Read(_host.SendJsonAsync(HttpMethod.Post, "api/Alarms/1/ExecuteTest", new { alarm, status = MonitorStatusCode.ERROR }));
        Assert.Equal("Alarm 'Mail the night shift' tested for status 2", result.Reply.ToObject<string>());

        await _host.SendAsync(HttpMethod.Delete, "api/Alarms/2");
        Assert.Single((await Read(_host.GetAsync("api/Alarms"))).Reply.Collection.Items);
    }

    [Fact]
    public async Task Manage_external_instances_and_check_that_one_is_alive()
    {
        var alive = (await Read(_host.SendJsonAsync(HttpMethod.Post, "api/ExternalInstances", new ExternalInstance { Name = "Test", URI = Url("Instance/") }))).Reply.ToObject<ExternalInstance>();
        // A free port with no listener, so this instance is expected to report not alive.
        var gone = (await Read(_host.SendJsonAsync(HttpMethod.Post, "api/ExternalInstances", new ExternalInstance { Name = "Old", URI = $"http://127.0.0.1:{FreePort()}/" }))).Reply.ToObject<ExternalInstance>();
        Assert.Equal(HttpStatusCode.BadRequest, (await _host.SendJsonAsync(HttpMethod.Post, "api/ExternalInstances", new ExternalInstance { Name = "test", URI = Url("Instance/") })).StatusCode);

        Assert.True((await Read(_host.GetAsync($"api/ExternalInstances/{alive.ExternalInstanceId}/IsAlive"))).Reply.ToBolean());
        Assert.False((await Read(_host.GetAsync($"api/ExternalInstances/{gone.ExternalInstanceId}/IsAlive"))).Reply.ToBolean());
    }

    [Fact]
    public async Task Read_the_status_board_and_the_overview()
    {
        var board = (await Read(_host.GetAsync("api/Status"))).Reply.ToObject<JObject>();
        // Maps each module's name to the messages of its parts, for example "Log" to its
        // logging-service messages.
        var parts = board["Modules"].ToDictionary(m => (string)m["Name"], m => m["Parts"].Select(p => (string)p["Message"]).ToList());
        Assert.Contains("Logging Service is now online", parts["Log"]);
        Assert.Contains("Product key not valid", parts["Gallerel"]);

        var overview = (await Read(_host.GetAsync("api/Status/overview"))).Reply.ToObject<List<JObject>>();
        // Overview entries are picked by artifact name. The database and logging service answer,
        // and the web client is expected offline.
        Assert.True((bool)overview.Single(a => (string)a["Artifact"]["Name"] == "Configuration Database")["IsAlive"]);
        Assert.True((bool)overview.Single(a => (string)a["Artifact"]["Name"] == "Logging Service")["IsAlive"]);
        Assert.False((bool)overview.Single(a => (string)a["Artifact"]["Name"] == "Web Client")["IsAlive"]);
    }

    [Fact]
    public async Task A_stopped_logging_service_shows_offline_on_the_status_board()
    {
        PointArtifactsAt(FreePort());
        // Replaces the services port with another free port, so every artifact address now refuses
        // connections.
        _host.Sql("UPDATE SystemParameter SET Value = replace(Value, '127.0.0.1:" + _port + "', '127.0.0.1:" + FreePort() + "') WHERE [Key] = 'ProductArtifactsPath'");

        var board = (await Read(_host.GetAsync("api/Status"))).Reply.ToObject<JObject>();

        Assert.Contains("Logging Service is now offline", board["Modules"].Single(m => (string)m["Name"] == "Log")["Parts"].Select(p => (string)p["Message"]));
        // With the services unreachable, testing an expression of type 2 is expected to answer
        // 503.
        Assert.Equal(HttpStatusCode.ServiceUnavailable, (await _host.SendJsonAsync(HttpMethod.Post, "api/SearchFieldExpressionTypes/Test", new ExpressionTest { SearchFieldExpressionTypeId = 2, Expression = "x" })).StatusCode);
    }

    [Fact]
    public async Task List_search_field_types_and_test_and_resolve_expressions()
    {
        Assert.Contains("Text", (await Read(_host.GetAsync("api/SearchFieldDataTypes"))).Reply.ToObject<List<SearchFieldDataType>>().Select(t => t.Name));
        // Three expression types are listed, and ids 1 to 3 are used below.
        Assert.Equal(3, (await Read(_host.GetAsync("api/SearchFieldExpressionTypes"))).Reply.Collection.Items.Count);

        const string message = "<Order><Id>17</Id><Id>18</Id></Order>";
        // The expression's capture group matches both Id elements, so the values come back in
        // order as 17 and 18.
        var test = (await Read(_host.SendJsonAsync(HttpMethod.Post, "api/SearchFieldExpressionTypes/Test", new ExpressionTest { SearchFieldExpressionTypeId = 2, Expression = "<Id>(\\d+)</Id>", Message = message }))).Reply.ToObject<ExpressionTestResult>();
        Assert.Equal(new[] { "17", "18" }, test.Values);

        // For type 3, the path /Order/Id selects the two Id elements, giving NumberOfValues 2.
        var resolved = (await Read(_host.SendJsonAsync(HttpMethod.Post, "api/SearchFieldExpressionTypes/Resolve", new ResolveExpressions { SearchFieldExpressionTypeId = 3, Expressions = new List<string> { "/Order/Id" }, Message = message }))).Reply.ToObject<List<ResolveExpressionsResult>>();
        Assert.Equal(2, Assert.Single(resolved).NumberOfValues);

        // No message is sent here. The value is taken from the context dictionary under the
        // selected key, "OrderId" giving "17".
        var context = (await Read(_host.SendJsonAsync(HttpMethod.Post, "api/SearchFieldExpressionTypes/Resolve", new ResolveExpressions { SearchFieldExpressionTypeId = 1, ContextKeySelected = "OrderId", Context = new Dictionary<string, object> { { "OrderId", "17" } } }))).Reply.ToObject<List<ResolveExpressionsResult>>();
        Assert.Equal(new[] { "17" }, Assert.Single(context).Values);
        // An expression type id with no match, 9, is expected to answer 404.
        Assert.Equal(HttpStatusCode.NotFound, (await _host.SendJsonAsync(HttpMethod.Post, "api/SearchFieldExpressionTypes/Test", new ExpressionTest { SearchFieldExpressionTypeId = 9 })).StatusCode);
    }

    [Fact]
    public async Task Call_an_external_api_through_the_widget_proxy()
    {
        // The target address is escaped into the url query parameter. The services host echoes the
        // method, path and query it received.
        var response = await _host.GetAsync("api/Widgets/ExternalApi?url=" + Uri.EscapeDataString(Url("Widget/orders?top=5")));
        var echo = JObject.Parse(await response.Content.ReadAsStringAsync());

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Equal(("GET", "/Widget/orders", "?top=5"), ((string)echo["method"], (string)echo["path"], (string)echo["query"]));

        // a PUT is passed on as a PUT, with its body
        var put = JObject.Parse(await (await _host.SendJsonAsync(HttpMethod.Put, "api/Widgets/ExternalApi?url=" + Uri.EscapeDataString(Url("Widget/orders/7")), "{\"top\":5}")).Content.ReadAsStringAsync());
        Assert.Equal(("PUT", "{\"top\":5}"), ((string)put["method"], (string)put["body"]));

        // an address that doesn't answer: 503 with the connection failure's message
        var refused = await _host.GetAsync("api/Widgets/ExternalApi?url=" + Uri.EscapeDataString($"http://127.0.0.1:{FreePort()}/"));
        Assert.Equal(HttpStatusCode.ServiceUnavailable, refused.StatusCode);
        Assert.NotEmpty(await refused.Content.ReadAsStringAsync());

        // a user who is not an administrator may not use the proxy
        _host.Sql(@"INSERT INTO User (Domain, Name, DomainUserName) VALUES ('GALLEREL', 'Operator', 'GALLEREL\Operator')");
        Assert.Equal(HttpStatusCode.Forbidden, (await _host.GetAsync("api/Widgets/ExternalApi?url=" + Uri.EscapeDataString(Url("Widget/orders?top=5")), @"GALLEREL\Operator")).StatusCode);
    }
}
