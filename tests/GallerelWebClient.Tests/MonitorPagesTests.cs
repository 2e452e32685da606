/*
 * Seeds two monitor agents with their categories, applications, resources and events through SQL,
 * and creates monitor views and an article through the Web API. Each test then checks the Web
 * Client's pages or its localapi JSON against that data. The first test points the agents at a
 * stubbed product-services host, so a resource action can run end to end. The last test switches
 * the request user to a role with limited permissions. AddData returns the id of the view Orders,
 * and the tests derive the deleted view's id from it.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Gallerel.Stubs.ProductServices;
using Newtonsoft.Json.Linq;
using Xunit;
using static GallerelWebApi.Tests.WebApiHost;

namespace GallerelWebClient.Tests;

/// <summary>
/// The monitor pages and the local monitor API (localapi/MonitorViews) of the started Web Client, on
/// agents North (queues of Orders) and South (folders of Billing) with their resources, events and
/// articles, and the monitor views Orders and (deleted) Old.
/// </summary>
public class MonitorPagesTests
{
    /// <summary>
    /// The domain user the permission test runs as. AddData registers it as user 2 in the Operators
    /// role.
    /// </summary>
    private const string Operator = @"GALLEREL\Operator";

    private static async Task<int> AddData(WebApiListener api)
    {
        var host = api.Host;
        await host.GetAsync("api/IsAlive");
        // Resources 1 and 2 belong to North's application Orders; resource 3 belongs to South's
        // Billing. The monitor events (two on resource 2, one on resource 1) drive the date-filter
        // checks in the local API test.
        host.Sql(@"INSERT INTO MonitorAgent (MonitorAgentId, Name, ServiceURL, AuthenticationEnabled, AuthenticationKey, Server) VALUES (1, 'North', '', 1, 'k1', 'srv-north'), (2, 'South', '', 1, 'k2', 'srv-south');
            INSERT INTO Category (CategoryId, Name, MonitorAgentId) VALUES (1, 'Queues', 1), (2, 'Folders', 2);
            INSERT INTO Application (ApplicationId, Name, MonitorAgentId) VALUES (1, 'Orders', 1), (2, 'Billing', 2);
            INSERT INTO Resource (ResourceId, Name, CategoryId, ApplicationId, MonitorAgentId, StatusCode, LogText) VALUES
                (1, 'orders.in', 1, 1, 1, 0, 'empty'), (2, 'orders.error', 1, 1, 1, 2, '12 waiting'), (3, 'invoices', 2, 2, 2, 1, 'old files');
            INSERT INTO MonitorEvent (ResourceId, LogDateTime, StatusCode, ErrorCode, LogText) VALUES
                (2, '2026-03-01 08:00:00', 0, 0, 'ok'), (2, '2026-03-01 09:30:00', 2, 17, '12 waiting'), (1, '2026-03-02 07:00:00', 1, 0, 'slow');");
        var orders = await host.SendJsonAsync(HttpMethod.Post, "api/MonitorViews", new { Name = "Orders", Applications = new[] { new { ApplicationId = 1 } }, Roles = new[] { new { RoleId = 0 } } });
        // The new view's id is read from the first item of the POST reply.
        int id = (int)JObject.Parse(await orders.Content.ReadAsStringAsync())["Collection"]["Items"][0]["Data"]["MonitorViewId"];
        await host.SendJsonAsync(HttpMethod.Post, "api/MonitorViews", new { Name = "Old", Resources = new[] { new { ResourceId = 3 } }, Roles = new[] { new { RoleId = 0 } } });
        // Deletes the view created just after Orders, taking its id to be one higher.
        await host.SendAsync(HttpMethod.Delete, $"api/MonitorViews/{id + 1}");
        // The article's Markdown bold is expected to come out as <strong> on the article page.
        await host.SendJsonAsync(HttpMethod.Post, "api/Articles", new { Title = "Clearing the error queue", Content = "Resend the **first** message", IsActive = true, Resources = new[] { new { ResourceId = 2 } } });
        return id;
    }

    /// <summary>
    /// Asserts a 200 response before parsing, so a failing call stops the test at this point
    /// instead of at the JSON parse.
    /// </summary>
    private static async Task<JObject> Json(WebClientSite site, string path)
    {
        var response = await site.Client.GetAsync(path);
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        return JObject.Parse(await response.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task The_monitor_pages_show_a_view_a_resource_with_its_articles_and_history_and_run_a_download_action()
    {
        using var api = new WebApiListener(behindLicence: true);
        int id = await AddData(api);
        int port = FreePort();
        using var services = ProductServicesHost.Start(port);
        // Points each agent at the stub, under a path ending in the agent's name, so an action on
        // North's resource reaches a North endpoint.
        api.Host.Sql("UPDATE MonitorAgent SET ServiceURL = 'http://127.0.0.1:' || @port || '/MonitorAgent/' || Name || '/'", new { port });
        using var site = new WebClientSite(api.Address);

        Assert.Contains("localapi/MonitorViews?numberOfItems=25", (await site.Open("Monitor?statusCode=2")).Page);
        var (status, view) = await site.Open($"Monitor/{id}");
        Assert.Equal((HttpStatusCode.OK, true, true), (status, view.Contains("<h1>Orders</h1>"), view.Contains("Download action")));

        var details = (await site.Open($"Monitor/ResourceDetails/2?monitorViewId={id}")).Page;
        Assert.True(details.Contains("Clearing the error queue") && details.Contains($"/Monitor/{id}\">Orders</a>") && details.Contains("12 waiting"));
        Assert.Contains("No articles.", (await site.Open($"Monitor/ResourceDetails/1?monitorViewId={id}")).Page);
        Assert.Contains("<strong>first</strong>", (await site.Open($"Monitor/Article?articleId=1&resourceId=2&monitorViewId={id}")).Page);
        Assert.Contains($"localapi/MonitorViews/{id}/Resources/2/MonitorEvents", (await site.Open($"Monitor/ResourceHistoryDetails/2?monitorViewId={id}")).Page);
        Assert.Contains("No resource with id 9 was found", (await site.Open("Monitor/ResourceHistoryDetailsPartial/9")).Page);
        Assert.Contains("This Monitor View has been deleted", (await site.Open($"Monitor/{id + 1}")).Page);

        var file = await site.Client.GetAsync($"Monitor/ResourceActionDownload?monitorViewId={id}&resourceId=2&actionName=Peek&identifier=m1");
        // The file name is built from the resource and action names. The stub's text names the
        // agent, the action, the resource with its id, and the identifier.
        Assert.Equal(("orders.error-Peek.txt", "Monitoring Agent North ran Peek on resource orders.error (2) for m1"),
            (file.Content.Headers.ContentDisposition.FileName, await file.Content.ReadAsStringAsync()));
        // An empty actionName is turned away with a message rather than passed on to the agent.
        Assert.Contains("actionName must be set", (await site.Open($"Monitor/ResourceActionDownload?monitorViewId={id}&resourceId=2&actionName=")).Page);
    }

    [Fact]
    public async Task The_local_monitor_api_slims_views_and_resources_passes_the_back_ends_headers_and_filters_events_by_date()
    {
        using var api = new WebApiListener(behindLicence: true);
        int id = await AddData(api);
        using var site = new WebClientSite(api.Address);

        // the events first: the model's [Serializable] events are written by their properties before any slimmed reply
        async Task<string[]> Events(string path) =>
            ((JArray)(await Json(site, "localapi/MonitorViews/" + path))["Collection"]["Items"]).Select(i => (string)i["Data"]["LogText"]).ToArray();
        // The window holds only resource 2's two events on 2026-03-01, newest first.
        Assert.Equal(new[] { "12 waiting", "ok" }, await Events($"{id}/MonitorEvents?fromDate=2026-03-01T00:00:00Z&toDate=2026-03-01T23:00:00Z"));
        // Resource 1's "slow" counts as well, because view Orders holds the whole application.
        Assert.Equal(new[] { "slow", "12 waiting" }, await Events($"{id}/MonitorEvents?fromDate=2026-03-01T09:00:00Z"));
        Assert.Equal(new[] { "ok" }, await Events($"{id}/Resources/2/MonitorEvents?toDate=2026-03-01T09:00:00Z"));
        Assert.Empty(await Events($"{id}/MonitorEvents?fromDate=2027-01-01T00:00:00Z"));
        // Without a view, the resource's events come back newest first; orderBy asc reverses that
        // order.
        Assert.Equal(new[] { "12 waiting", "ok" }, await Events("Resources/2/MonitorEvents"));
        Assert.Equal(new[] { "ok", "12 waiting" }, await Events("Resources/2/MonitorEvents?orderBy=LogDateTime%20asc"));

        var list = await site.Client.GetAsync("localapi/MonitorViews");
        // Single() holds because the deleted view Old is not listed. Each remaining item is cut
        // down to exactly these eight properties.
        var view = (JObject)JObject.Parse(await list.Content.ReadAsStringAsync())["Collection"]["Items"].Single()["Data"];
        Assert.Equal(new[] { "MonitorViewId", "Name", "Description", "StatusCode", "LastStatusCodeChange", "UserPermissions", "Integrations", "Tags" }, view.Properties().Select(p => p.Name));
        Assert.Equal("1", list.Headers.GetValues("X-Unfiltered-Number-Of-Items").Single());
        var again = new HttpRequestMessage(HttpMethod.Get, "localapi/MonitorViews");
        again.Headers.IfNoneMatch.Add(list.Headers.ETag);
        // Sending back the ETag in If-None-Match yields 304, because the list has not changed in
        // between.
        Assert.Equal(HttpStatusCode.NotModified, (await site.Client.SendAsync(again)).StatusCode);
        Assert.Equal("Orders", (string)(await Json(site, $"localapi/MonitorViews/{id}"))["Collection"]["Items"][0]["Data"]["Name"]);

        var resources = (JArray)(await Json(site, $"localapi/MonitorViews/{id}/Resources?statusCode=2"))["Collection"]["Items"];
        var agent = (JObject)resources.Single()["Data"]["MonitorAgent"];
        // A filter on status 2 leaves only orders.error. Its agent object is cut down to nine
        // properties and still includes Server.
        Assert.Equal(("orders.error", 9, "srv-north"), ((string)resources[0]["Data"]["Name"], agent.Count, (string)agent["Server"]));
        Assert.Equal("North", (string)(await Json(site, $"localapi/MonitorViews/{id}/MonitorAgents"))["Collection"]["Items"].Single()["Data"]["Name"]);
        // Asking for both agents still yields only Queues, since South's category has no resource
        // in this view.
        Assert.Equal("Queues", (string)(await Json(site, $"localapi/MonitorViews/{id}/Categories?monitorAgents=1&monitorAgents=2"))["Collection"]["Items"].Single()["Data"]["Name"]);
        Assert.Equal("Orders", (string)(await Json(site, $"localapi/MonitorViews/{id}/Applications"))["Collection"]["Items"].Single()["Data"]["Name"]);

        // Resource 3 belongs only to the deleted view, so it is not found through view Orders.
        Assert.Equal(HttpStatusCode.NotFound, (await site.Client.GetAsync($"localapi/MonitorViews/{id}/Resources/3/MonitorEvents")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await site.Client.GetAsync("localapi/MonitorViews/99")).StatusCode);
    }

    [Fact]
    public async Task A_user_without_the_monitor_view_permission_gets_the_unauthorized_page_and_no_articles_without_a_view()
    {
        using var api = new WebApiListener(behindLicence: true);
        int id = await AddData(api);
        api.Host.Sql(@"INSERT INTO Role (RoleId, Name) VALUES (1, 'Operators');
            INSERT INTO User (UserId, Domain, Name, DomainUserName) VALUES (2, 'GALLEREL', 'Operator', 'GALLEREL\Operator'); INSERT INTO UserInRole VALUES (2, 1);
            INSERT INTO Permission (PermissionId, RoleId, ObjectType, Permitted) VALUES (100, 1, 200, 1); INSERT INTO MonitorViewInRole VALUES (@id, 1);", new { id });
        // From here on, requests reach the API as the Operator user, who is in role Operators but
        // not in role 0, which the views were given.
        api.User = Operator;
        using var site = new WebClientSite(api.Address);

        Assert.Contains("You are not authorized to access this Monitor View", (await site.Open($"Monitor/{id}")).Page);
        var details = (await site.Open("Monitor/ResourceDetails/2")).Page;
        // Without a view id, the resource itself is shown, but its articles are withheld.
        Assert.True(details.Contains("orders.error") && details.Contains("You may not read the articles of this resource.") && !details.Contains("Clearing the error queue"));

        // A child permission on this view (object id @id) under permission 100 grants access to
        // the view. The page then opens, but it shows no download action.
        api.Host.Sql("INSERT INTO Permission (PermissionId, ParentPermissionId, RoleId, ObjectType, ObjectId, Permitted) VALUES (101, 100, 1, 210, @id, 1)", new { id });
        var (status, view) = await site.Open($"Monitor/{id}");
        Assert.Equal((HttpStatusCode.OK, true, false), (status, view.Contains("<h1>Orders</h1>"), view.Contains("Download action")));
    }
}
