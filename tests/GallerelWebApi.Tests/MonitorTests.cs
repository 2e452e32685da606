/*
 * Seeds two monitor agents with their categories, applications, four resources and three monitor
 * events, then checks through the licensed web host how monitor views select and filter resources
 * and events. It also covers how role permissions limit what the Operator user may read or do, and
 * the CRUD of resources, articles, integrations and message types. Views are created through the
 * API with AddView, and AddOperator adds the restricted user afterwards. Only the download-action
 * test starts a ProductServicesHost, and it repoints the agents' service URLs at that host.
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
using Gallerel.Model.Api.v4.LiveMonitor;
using Gallerel.Model.Config;
using Gallerel.Model.Config.Permissions;
using Gallerel.Model.Log;
using Gallerel.Stubs.ProductServices;
using Newtonsoft.Json.Linq;
using Xunit;
using static GallerelWebApi.Tests.WebApiHost;

namespace GallerelWebApi.Tests;

/// <summary>
/// Monitor views, resources and their events and download actions, articles, integrations and message
/// types through their routes, behind the licence.
/// </summary>
public sealed class MonitorTests : IDisposable
{
    /// <summary>
    /// The user AddOperator inserts; routes called as it are limited by its role's permission rows.
    /// </summary>
    private const string Operator = @"GALLEREL\Operator";

    private readonly WebApiHost _host = new(behindLicence: true);

    /// <summary>
    /// Agents North (queues of Orders) and South (folders of Billing), each with two resources, and
    /// the events of orders.error and invoices; the agents answer on the port given.
    /// </summary>
    public MonitorTests()
    {
        _host.GetAsync("api/IsAlive").Wait();
        // North owns category Queues, application Orders and resources 1 and 2. South owns
        // category Folders, application Billing and resources 3 and 4. The three events get ids 1
        // to 3 in insertion order: two on orders.error an hour and a half apart, and one on
        // invoices the next day.
        _host.Sql(@"INSERT INTO MonitorAgent (MonitorAgentId, Name, ServiceURL, AuthenticationEnabled, AuthenticationKey) VALUES (1, 'North', '', 1, 'k1'), (2, 'South', '', 1, 'k2');
            INSERT INTO Category (CategoryId, Name, MonitorAgentId) VALUES (1, 'Queues', 1), (2, 'Folders', 2);
            INSERT INTO Application (ApplicationId, Name, MonitorAgentId) VALUES (1, 'Orders', 1), (2, 'Billing', 2);
            INSERT INTO Resource (ResourceId, Name, CategoryId, ApplicationId, MonitorAgentId, StatusCode, LogText) VALUES
                (1, 'orders.in', 1, 1, 1, 0, 'empty'), (2, 'orders.error', 1, 1, 1, 2, '12 waiting'), (3, 'invoices', 2, 2, 2, 1, 'old files'), (4, 'archive', 2, 2, 2, 0, 'fine');
            INSERT INTO MonitorEvent (ResourceId, LogDateTime, StatusCode, ErrorCode, LogText) VALUES
                (2, '2026-03-01 08:00:00', 0, 0, 'ok'), (2, '2026-03-01 09:30:00', 2, 17, '12 waiting'), (3, '2026-03-02 10:00:00', 1, 0, 'old files');");
    }

    public void Dispose() => _host.Dispose();

    /// <summary>
    /// Sends a JSON body and converts the reply into T, as the administrator unless another user is
    /// given.
    /// </summary>
    private async Task<T> Send<T>(HttpMethod method, string route, object body, string user = Administrator) =>
        (await Read(_host.SendJsonAsync(method, route, body, user))).Reply.ToObject<T>();

    /// <summary>
    /// Reads the Name of each collection item in the order returned, which for these routes is the
    /// order the assertions expect.
    /// </summary>
    private async Task<List<string>> Names(string route, string user = Administrator) =>
        (await Read(_host.GetAsync(route, user))).Reply.Collection.Items.Select(i => (string)((JObject)i.Data)["Name"]).ToList();

    /// <summary>
    /// A view of the administrators' role showing what the links name.
    /// </summary>
    private Task<MonitorView> AddView(string name, object links)
    {
        // The links object is copied into the view's JSON, so callers pass only the Applications,
        // Categories, MonitorAgents, Resources or ExcludedResources they want.
        var view = JObject.FromObject(links);
        view["Name"] = name;
        view["Roles"] = JArray.FromObject(new[] { new { RoleId = 0 } });
        return Send<MonitorView>(HttpMethod.Post, "api/MonitorViews", view);
    }

    /// <summary>
    /// The Operators role (id 1) with the user Operator, seeing the monitor views, on view 1 the
    /// historical events and articles (added after the views: saving a view without the role takes
    /// the role's permissions on it).
    /// </summary>
    private void AddOperator() => _host.Sql(@"INSERT INTO Role (RoleId, Name) VALUES (1, 'Operators');
        INSERT INTO User (UserId, Domain, Name, DomainUserName) VALUES (2, 'GALLEREL', 'Operator', 'GALLEREL\Operator'); INSERT INTO UserInRole VALUES (2, 1);
        INSERT INTO Permission (PermissionId, ParentPermissionId, RoleId, ObjectType, ObjectId, Permitted) VALUES (100, NULL, 1, 200, NULL, 1), (101, 100, 1, 210, 1, 1), (102, 101, 1, 2101, NULL, 1), (103, 101, 1, 2103, NULL, 1);");

    [Fact]
    public async Task Manage_monitor_views_and_read_one_with_its_fields_resources_agents_categories_applications_and_events()
    {
        // Orders links to application 1, so it covers resources 1 and 2. Billing links to agent
        // South.
        var orders = await AddView("Orders", new { Applications = new[] { new { ApplicationId = 1 } } });
        await AddView("Billing", new { MonitorAgents = new[] { new { MonitorAgentId = 2 } } });
        // A name that differs from an existing view only in letter case is rejected.
        Assert.Equal(HttpStatusCode.BadRequest, (await _host.SendJsonAsync(HttpMethod.Post, "api/MonitorViews", new { Name = "orders" })).StatusCode);
        // Two display fields are added, only one of which refers to a resource detail.
        _host.Sql(@"INSERT INTO ResourceDetail (ResourceDetailId, Name) VALUES (1, 'LogText');
            INSERT INTO DisplayField (DisplayFieldId, Name, DisplayFieldType, ResourceDetailId) VALUES (1, 'Log text', 10, 1), (2, 'Message type', 1, NULL);");
        int id = orders.MonitorViewId.Value;

        Assert.Equal(new[] { "Billing", "Orders" }, await Names("api/MonitorViews?byRole=true&includeIntegrations=true"));
        var view = (await Read(_host.GetAsync($"api/MonitorViews/{id}?extractCustomValues=true"))).Reply.ToObject<MonitorView>();
        Assert.Equal(("Orders", "Orders", 0), (view.Name, view.Applications.Single().Name, view.Roles.Single().RoleId.Value));
        Assert.NotEmpty(view.UserPermissions);

        // Only one field comes back, the one tied to the LogText detail, and its operators include
        // Contains.
        var field = Assert.Single((await Read(_host.GetAsync($"api/MonitorViews/{id}/Fields"))).Reply.ToObject<List<DisplayField>>());
        Assert.Contains("Contains", field.ResourceDetail.MathematicalOperators.Select(o => o.DisplayName));
        Assert.Equal(new[] { "orders.error", "orders.in" }, await Names($"api/MonitorViews/{id}/Resources"));
        // The log text and status filters are combined, so only orders.error, with status 2 and
        // '12 waiting', remains.
        Assert.Equal(new[] { "orders.error" }, await Names($"api/MonitorViews/{id}/Resources?logText=waiting&statusCode=2"));
        Assert.Equal(new[] { "North" }, await Names($"api/MonitorViews/{id}/MonitorAgents"));
        // Both agents are given, but the view covers only the Orders application, so only its
        // category is listed. Agent 2's applications are likewise outside it.
        Assert.Equal(new[] { "Queues" }, await Names($"api/MonitorViews/{id}/Categories?monitorAgents=1&monitorAgents=2"));
        Assert.Empty(await Names($"api/MonitorViews/{id}/Applications?monitorAgents=2"));
        // The first event is the newest event of a resource in the view, on orders.error.
        var events = (await Read(_host.GetAsync($"api/MonitorViews/{id}/MonitorEvents"))).Reply.ToObject<List<MonitorEvent>>();
        Assert.Equal(("orders.error", "North", "Queues"), (events[0].Resource.Name, events[0].Resource.MonitorAgent.Name, events[0].Resource.Category.Name));

        // The update renames the view and adds category 2. The next assertion still lists the
        // Orders resources next to South's, so the body's missing Applications left that link in
        // place.
        await Send<MonitorView>(HttpMethod.Put, $"api/MonitorViews/{id}", new { Name = "Order flow", Categories = new[] { new { CategoryId = 2 } } });
        Assert.Equal(new[] { "archive", "invoices", "orders.error", "orders.in" }, await Names($"api/MonitorViews/{id}/Resources"));
        // A deleted view drops out of the list, and Restore brings it back under its new name.
        await _host.SendAsync(HttpMethod.Delete, $"api/MonitorViews/{id}");
        Assert.Equal(new[] { "Billing" }, await Names("api/MonitorViews"));
        await _host.SendAsync(HttpMethod.Put, $"api/MonitorViews/{id}/Restore");
        Assert.Equal(new[] { "Billing", "Order flow" }, await Names("api/MonitorViews"));
    }

    [Fact]
    public async Task A_view_shows_its_picked_resources_and_those_of_its_agents_categories_and_applications_less_the_excluded_ones()
    {
        // Resource 1 is picked directly and category 2 adds resources 3 and 4. Resource 4 is
        // excluded with only a note, and resource 3's exclusion ended a day ago, so only 4 is
        // hidden.
        var view = await AddView("All", new
        {
            Resources = new[] { new { ResourceId = 1 } },
            Categories = new[] { new { CategoryId = 2 } },
            ExcludedResources = new object[] { new { ResourceId = 4, ExcludeNote = "retired" }, new { ResourceId = 3, ExcludeUntilDateTime = DateTime.UtcNow.AddDays(-1) } }
        });
        var agent = await AddView("North", new { MonitorAgents = new[] { new { MonitorAgentId = 1 } } });

        Assert.Equal(new[] { "invoices", "orders.in" }, await Names($"api/MonitorViews/{view.MonitorViewId}/Resources"));
        Assert.Equal(new[] { "orders.error", "orders.in" }, await Names($"api/MonitorViews/{agent.MonitorViewId}/Resources"));
        Assert.Equal(new[] { "All" }, await Names("api/Resources/3/MonitorViews"));
        // The counts come in name order: archive 0 because it is excluded, invoices 1 (All),
        // orders.error 1 (North) and orders.in 2 (All and North).
        Assert.Equal(new[] { 0, 1, 1, 2 }, (await Read(_host.GetAsync("api/Resources?includeMonitorViewsCount=true"))).Reply.ToObject<List<Resource>>().Select(r => r.MonitorViewsCount.Value));
        // An excluded resource's events cannot be read through the view that excludes it.
        Assert.Equal(HttpStatusCode.NotFound, (await _host.GetAsync($"api/Resources/4/MonitorEvents?monitorViewId={view.MonitorViewId}")).StatusCode);
    }

    [Fact]
    public async Task A_user_reads_only_the_views_of_its_roles_and_what_its_permissions_allow()
    {
        var orders = await AddView("Orders", new { Applications = new[] { new { ApplicationId = 1 } } });
        var billing = await AddView("Billing", new { MonitorAgents = new[] { new { MonitorAgentId = 2 } } });
        AddOperator();
        // Links only the Orders view to the Operators role.
        _host.Sql("INSERT INTO MonitorViewInRole VALUES (@id, 1)", new { id = orders.MonitorViewId });

        // Only views linked to one of the user's roles are listed.
        Assert.Equal(new[] { "Orders" }, await Names("api/MonitorViews", Operator));
        Assert.Equal(HttpStatusCode.Unauthorized, (await _host.GetAsync($"api/MonitorViews/{billing.MonitorViewId}/Resources", Operator)).StatusCode);
        // Resource 2 is reachable through a view the role sees, resource 3 is not. Without a
        // monitorViewId, reading events is refused even for resource 2.
        Assert.Equal(HttpStatusCode.OK, (await _host.GetAsync("api/Resources/2", Operator)).StatusCode);
        Assert.Equal(HttpStatusCode.Unauthorized, (await _host.GetAsync("api/Resources/3", Operator)).StatusCode);
        Assert.Equal(HttpStatusCode.Unauthorized, (await _host.GetAsync("api/Resources/2/MonitorEvents", Operator)).StatusCode);
        // The view is visible, but no permission row grants download actions, so the action is
        // forbidden rather than unauthorized.
        Assert.Equal(HttpStatusCode.Forbidden, (await _host.GetAsync($"api/Resources/2/ExecuteDownloadAction?monitorViewId={orders.MonitorViewId}&actionName=Peek", Operator)).StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, (await _host.SendJsonAsync(HttpMethod.Post, "api/MonitorViews", new { Name = "Mine" }, Operator)).StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, (await _host.GetAsync("api/Integrations", Operator)).StatusCode);
    }

    [Fact]
    public async Task A_permission_on_one_view_holds_for_that_view_only()
    {
        var orders = await AddView("Orders", new { Applications = new[] { new { ApplicationId = 1 } } });
        var all = await AddView("All", new { MonitorAgents = new[] { new { MonitorAgentId = 1 } } });
        AddOperator();
        // Both views are linked to the role, but AddOperator's child permissions name object 1,
        // which is the Orders view, the first view created here.
        _host.Sql("INSERT INTO MonitorViewInRole VALUES (@orders, 1), (@all, 1)", new { orders = orders.MonitorViewId, all = all.MonitorViewId });

        Assert.Equal(HttpStatusCode.OK, (await _host.GetAsync($"api/MonitorViews/{orders.MonitorViewId}/MonitorEvents", Operator)).StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, (await _host.GetAsync($"api/MonitorViews/{all.MonitorViewId}/MonitorEvents", Operator)).StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, (await _host.GetAsync($"api/Articles/ListByResource?resourceId=2&monitorViewId={all.MonitorViewId}", Operator)).StatusCode);
        // The view can still be read, and its returned permission flags show neither the view
        // permission nor historical events.
        var view = (await Read(_host.GetAsync($"api/MonitorViews/{all.MonitorViewId}", Operator))).Reply.ToObject<MonitorView>();
        Assert.False(view.IsPermitted(PermissionObjectTypes.MonitorView) || view.IsPermitted(PermissionObjectTypes.MonitorView_ViewHistoricalEvents));
    }

    [Fact]
    public async Task The_roles_a_view_page_gives_with_their_permissions_are_stored_for_that_view()
    {
        _host.Sql(@"INSERT INTO Role (RoleId, Name) VALUES (1, 'Operators');
            INSERT INTO User (UserId, Domain, Name, DomainUserName) VALUES (2, 'GALLEREL', 'Operator', 'GALLEREL\Operator'); INSERT INTO UserInRole VALUES (2, 1);");
        // Builds a roles array for role 1 with one permitted object and one permitted child under
        // it, in the shape a view page posts.
        object Roles(PermissionObjectTypes view, PermissionObjectTypes child) => new[] { new { RoleId = 1, Permissions = new[] { new { ObjectType = view, Permitted = true, Permissions = new[] { new { ObjectType = child, Permitted = true } } } } } };
        var monitorView = await Send<MonitorView>(HttpMethod.Post, "api/MonitorViews", new { Name = "Orders", Roles = Roles(PermissionObjectTypes.MonitorView, PermissionObjectTypes.MonitorView_ViewHistoricalEvents) });
        var logView = await Send<LogView>(HttpMethod.Post, "api/LogViews", new { Name = "Orders", Roles = Roles(PermissionObjectTypes.LogView, PermissionObjectTypes.ShowLogViewLinks) });

        Assert.Equal(HttpStatusCode.OK, (await _host.GetAsync($"api/MonitorViews/{monitorView.MonitorViewId}/MonitorEvents", Operator)).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await _host.GetAsync($"api/LogViews/{logView.LogViewId}", Operator)).StatusCode);
        var stored = (await Read(_host.GetAsync($"api/MonitorViews/{monitorView.MonitorViewId}"))).Reply.ToObject<MonitorView>().Roles.Single().Permissions.Single();
        // The stored permission is tied to the id of the view that was just created, not to an id
        // taken from the request.
        Assert.Equal((PermissionObjectTypes.MonitorView, monitorView.MonitorViewId), (stored.ObjectType, stored.ObjectId));

        // Saving either view with roles that no longer include role 1 removes every permission
        // role 1 had.
        await Send<MonitorView>(HttpMethod.Put, $"api/MonitorViews/{monitorView.MonitorViewId}", new { Name = "Orders", Roles = new[] { new { RoleId = 0 } } });
        await Send<LogView>(HttpMethod.Put, $"api/LogViews/{logView.LogViewId}", new { Name = "Orders", Roles = new object[0] });
        Assert.Empty((await Read(_host.GetAsync("api/Roles/1"))).Reply.ToObject<Role>().Permissions);
    }

    [Fact]
    public async Task A_deleted_view_is_given_but_its_content_is_not()
    {
        var view = await AddView("Orders", new { Applications = new[] { new { ApplicationId = 1 } } });
        await _host.SendAsync(HttpMethod.Delete, $"api/MonitorViews/{view.MonitorViewId}");

        // Reading the view itself still works and reports it as deleted, but its resources and the
        // events under it give NotFound.
        Assert.True((await Read(_host.GetAsync($"api/MonitorViews/{view.MonitorViewId}"))).Reply.ToObject<MonitorView>().IsDeleted);
        Assert.Equal(HttpStatusCode.NotFound, (await _host.GetAsync($"api/MonitorViews/{view.MonitorViewId}/Resources")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await _host.GetAsync($"api/Resources/2/MonitorEvents?monitorViewId={view.MonitorViewId}")).StatusCode);
    }

    [Fact]
    public async Task Events_are_read_in_their_date_window_newest_first_unless_asked_otherwise()
    {
        var view = await AddView("All", new { MonitorAgents = new[] { new { MonitorAgentId = 1 }, new { MonitorAgentId = 2 } } });

        // Reads only the event ids, which are 1 to 3 in seed order.
        async Task<List<long>> Ids(string route) => (await Read(_host.GetAsync(route))).Reply.ToObject<List<MonitorEvent>>().Select(e => e.MonitorEventId).ToList();
        // With no window or order given, all three come newest first.
        Assert.Equal(new long[] { 3, 2, 1 }, await Ids($"api/MonitorViews/{view.MonitorViewId}/MonitorEvents"));
        // The window includes both its ends, since events 2 and 3 sit exactly on them, and
        // ascending order was asked for.
        Assert.Equal(new long[] { 2, 3 }, await Ids($"api/MonitorViews/{view.MonitorViewId}/MonitorEvents?fromDate=2026-03-01T09:30:00Z&toDate=2026-03-02T10:00:00Z&orderBy=LogDateTime%20asc"));
        // Only event 1 on resource 2 is earlier than the given upper bound.
        Assert.Equal(new long[] { 1 }, await Ids("api/Resources/2/MonitorEvents?toDate=2026-03-01T09:00:00Z"));
        // A date that cannot be parsed, and a window whose start is after its end, are both
        // rejected.
        Assert.Equal(HttpStatusCode.BadRequest, (await _host.GetAsync($"api/MonitorViews/{view.MonitorViewId}/MonitorEvents?fromDate=yesterday")).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await _host.GetAsync("api/Resources/2/MonitorEvents?fromDate=2026-03-02&toDate=2026-03-01")).StatusCode);
    }

    [Fact]
    public async Task Manage_resources_and_read_their_events()
    {
        // Creates the only custom metadata for resources here, which the update below then refers
        // to as id 1.
        await Send<CustomMetaData>(HttpMethod.Post, "api/CustomMetaDatas", new CustomMetaData { Name = "Owner", RepositoryTypes = CustomMetaDataRepositoryTypes.Resource, CustomValues = new List<CustomValue>() });

        Assert.Equal(new[] { "invoices", "archive" }, await Names("api/Resources?monitorAgentIds=2&orderBy=Name%20desc"));
        // Every id in the list has to be numeric, or the whole request is rejected.
        Assert.Equal(HttpStatusCode.BadRequest, (await _host.GetAsync("api/Resources?categoryIds=1,x")).StatusCode);
        Assert.Equal("Owner", Assert.Single(await Names("api/Resources/CustomMetaDatas")));

        // The update sets the expected status through ExpectedWarningStatusCode. The reply is read
        // back through ExpectedStatusCode and the agent's name.
        var edited = await Send<Resource>(HttpMethod.Put, "api/Resources/3", new Resource
        {
            Name = "invoices", Description = "Incoming invoices", ExpectedWarningStatusCode = MonitorStatusCode.OK,
            CustomMetaDatas = new List<CustomMetaData> { new() { CustomMetaDataId = 1, CustomValues = new List<CustomValue> { new() { Value = "Finance" } } } }
        });
        Assert.Equal(("Incoming invoices", MonitorStatusCode.OK, "South", "Finance"), (edited.Description, edited.ExpectedStatusCode, edited.MonitorAgent.Name, edited.CustomMetaDatas.Single().CustomValues.Single().Value));
        // Updating a resource id with no row gives NotFound.
        Assert.Equal(HttpStatusCode.NotFound, (await _host.SendJsonAsync(HttpMethod.Put, "api/Resources/9", new Resource { Name = "x" })).StatusCode);

        var events = (await Read(_host.GetAsync("api/Resources/3/MonitorEvents"))).Reply.ToObject<List<MonitorEvent>>();
        Assert.Equal(("old files", "invoices"), (Assert.Single(events).LogText, events[0].Resource.Name));
    }

    [Fact]
    public async Task Run_a_resources_download_action_on_its_agent_and_get_the_file_gzipped()
    {
        int port = FreePort();
        using var services = ProductServicesHost.Start(port);
        // Each agent's ServiceURL becomes the services host's address followed by the agent name,
        // so South's call names South in the reply.
        _host.Sql("UPDATE MonitorAgent SET ServiceURL = 'http://127.0.0.1:' || @port || '/MonitorAgent/' || Name || '/'", new { port });
        var view = await AddView("Billing", new { MonitorAgents = new[] { new { MonitorAgentId = 2 } } });

        var response = await _host.GetAsync($"api/Resources/3/ExecuteDownloadAction?monitorViewId={view.MonitorViewId}&actionName=ListFiles&identifier=invoice-17.xml");
        // The file is named after the resource and the action and is served as plain text with a
        // gzip body, decompressed below.
        Assert.Equal(("text/plain", "invoices-ListFiles.txt"), (response.Content.Headers.ContentType.MediaType, response.Content.Headers.ContentDisposition.FileName));
        using (var gzip = new GZipStream(await response.Content.ReadAsStreamAsync(), CompressionMode.Decompress))
            Assert.Equal("Monitoring Agent South ran ListFiles on resource invoices (3) for invoice-17.xml", new StreamReader(gzip, Encoding.UTF8).ReadToEnd());

        // A call without actionName is a bad request, and resource 1 of agent North is not in the
        // South-only Billing view, so it gives NotFound.
        Assert.Equal(HttpStatusCode.BadRequest, (await _host.GetAsync($"api/Resources/3/ExecuteDownloadAction?monitorViewId={view.MonitorViewId}")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await _host.GetAsync($"api/Resources/1/ExecuteDownloadAction?monitorViewId={view.MonitorViewId}&actionName=Peek")).StatusCode);
    }

    [Fact]
    public async Task Manage_articles_and_read_those_of_a_resource_through_a_view()
    {
        var orders = await AddView("Orders", new { Applications = new[] { new { ApplicationId = 1 } } });
        AddOperator();
        _host.Sql("INSERT INTO MonitorViewInRole VALUES (@id, 1)", new { id = orders.MonitorViewId });

        // One article is linked to resource 2 directly, and two are linked by category: Queues
        // covers resource 2 and Folders does not.
        var queue = await Send<Article>(HttpMethod.Post, "api/Articles", new Article { Title = "Clearing the error queue", IsActive = true, Resources = new List<Resource> { new() { ResourceId = 2 } } });
        await Send<Article>(HttpMethod.Post, "api/Articles", new Article { Title = "Queues in general", IsActive = true, Categories = new List<Category> { new() { CategoryId = 1 } } });
        await Send<Article>(HttpMethod.Post, "api/Articles", new Article { Title = "Folders", IsActive = true, Categories = new List<Category> { new() { CategoryId = 2 } } });
        Assert.Equal(HttpStatusCode.BadRequest, (await _host.SendJsonAsync(HttpMethod.Post, "api/Articles", new Article { Content = "no title" })).StatusCode);

        var articles = (await Read(_host.GetAsync($"api/Articles/ListByResource?resourceId=2&monitorViewId={orders.MonitorViewId}", Operator))).Reply.ToObject<List<Article>>();
        // The listing shows the directly linked article first and marks it as related by resource.
        // The category article is listed as not related by resource, and the Folders article is
        // left out.
        Assert.Equal(new[] { ("Clearing the error queue", true), ("Queues in general", false) }, articles.Select(a => (a.Title, a.IsRelatedByResource.Value)));
        // An empty monitorViewId is refused for a user whose access comes through a view.
        Assert.Equal(HttpStatusCode.Unauthorized, (await _host.GetAsync("api/Articles/ListByResource?resourceId=2&monitorViewId=", Operator)).StatusCode);
        Assert.Equal("Clearing the error queue", (await Read(_host.GetAsync($"api/Articles/{queue.ArticleId}?resourceId=2&monitorViewId={orders.MonitorViewId}", Operator))).Reply.ToObject<Article>().Title);
        // The article is linked to resource 2, not resource 1, so it cannot be read through
        // resource 1.
        Assert.Equal(HttpStatusCode.NotFound, (await _host.GetAsync($"api/Articles/{queue.ArticleId}?resourceId=1&monitorViewId={orders.MonitorViewId}", Operator)).StatusCode);

        await _host.SendAsync(HttpMethod.Delete, $"api/Articles/{queue.ArticleId}");
        // The administrator can list without a view, and the deleted article no longer appears.
        Assert.Equal(new[] { "Queues in general" }, (await Read(_host.GetAsync("api/Articles/ListByResource?resourceId=2"))).Reply.ToObject<List<Article>>().Select(a => a.Title));
    }

    [Fact]
    public async Task An_article_added_with_the_fields_of_its_page_is_listed_and_counted_for_its_resource()
    {
        var view = await AddView("Orders", new { Applications = new[] { new { ApplicationId = 1 } } });
        // Posts the empty content and tag list an article page sends, linked only to resource 2.
        await Send<Article>(HttpMethod.Post, "api/Articles", new Article { Title = "Error queue overflowing", Content = "", ArticleTags = new List<ArticleTag>(), Resources = new List<Resource> { new() { ResourceId = 2 } } });

        Assert.Equal("Error queue overflowing", Assert.Single((await Read(_host.GetAsync($"api/Articles/ListByResource?resourceId=2&monitorViewId={view.MonitorViewId}"))).Reply.ToObject<List<Article>>()).Title);
        var resources = (await Read(_host.GetAsync($"api/MonitorViews/{view.MonitorViewId}/Resources"))).Reply.ToObject<List<LiveResource>>();
        // The counts follow the name order orders.error then orders.in, and only orders.error has
        // the article.
        Assert.Equal(new[] { 1, 0 }, resources.Select(r => r.ArticleCount));
    }

    [Fact]
    public async Task Manage_integrations_and_message_types_with_their_custom_metadata()
    {
        // One metadata entry is registered for both integrations and message types through the
        // flags, so it is listed on both routes.
        var team = await Send<CustomMetaData>(HttpMethod.Post, "api/CustomMetaDatas", new CustomMetaData
        {
            Name = "Team", RepositoryTypes = CustomMetaDataRepositoryTypes.Integrations | CustomMetaDataRepositoryTypes.MessageTypes, CustomValues = new List<CustomValue>()
        });
        var sales = new List<CustomMetaData> { new() { CustomMetaDataId = team.CustomMetaDataId, CustomValues = new List<CustomValue> { new() { Value = "Sales" } } } };

        // Runs the same add, duplicate check, filter, delete and restore cycle on both routes,
        // each with its own two names.
        foreach (var (route, first, second) in new[] { ("api/Integrations", "Order to cash", "Procure to pay"), ("api/MessageTypes", "Order", "Invoice") })
        {
            Assert.Equal("Team", Assert.Single(await Names(route + "/CustomMetaDatas")));
            var added = await Send<JObject>(HttpMethod.Post, route, new { Name = first, CustomMetaDatas = sales });
            await Send<JObject>(HttpMethod.Post, route, new { Name = second });
            // An upper-cased copy of an existing name is rejected.
            Assert.Equal(HttpStatusCode.BadRequest, (await _host.SendJsonAsync(HttpMethod.Post, route, new { Name = first.ToUpper() })).StatusCode);

            // The id property is found as the first one whose name ends in Id, so the same code
            // works on both entity types.
            string id = (string)added.Properties().First(p => p.Name.EndsWith("Id")).Value;
            // The filter value Sal matches the stored value Sales, so a partial value is enough,
            // and the item without metadata is left out.
            Assert.Equal(new[] { first }, await Names(route + "?customMetaDataFiltersJson=" + Uri.EscapeDataString($"[{{\"Id\":{team.CustomMetaDataId},\"Value\":\"Sal\"}}]")));
            await _host.SendAsync(HttpMethod.Delete, $"{route}/{id}");
            Assert.Equal(new[] { second }, await Names(route));
            await _host.SendAsync(HttpMethod.Put, $"{route}/{id}/Restore");
            // After Restore, the item still carries the custom value it was created with.
            Assert.Equal("Sales", (string)(await Read(_host.GetAsync($"{route}/{id}"))).Reply.ToObject<JObject>()["CustomMetaDatas"][0]["CustomValues"][0]["Value"]);
        }
    }
}

