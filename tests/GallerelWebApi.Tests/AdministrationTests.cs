/*
 * Runs the administration routes end to end through a WebApiHost behind the licence, seeding rows
 * with Sql and reading Collection+JSON replies with Read. The tests cover paging links,
 * case-insensitive name clashes, soft delete and restore, lookups across services and contracts,
 * system parameters and access to time intervals through log views.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Gallerel.Model.Config;
using IBSS.Libraries.Models.Generic.Api.Collection_Json;
using Xunit;
using static GallerelWebApi.Tests.WebApiHost;

namespace GallerelWebApi.Tests;

/// <summary>
/// The administration jobs through their routes, behind the licence.
/// </summary>
public class AdministrationTests
{
    /// <summary>
    /// Seeds two monitor agents, three categories (Orders and Invoices on agent 3, Files on agent
    /// 4) and two applications (ERP on agent 3, CRM on agent 4). The tests address ERP as
    /// application 1 and CRM as application 2.
    /// </summary>
    private static async Task<WebApiHost> HostWithAgentItems()
    {
        var host = new WebApiHost(behindLicence: true);
        // A request is made before the first Sql call, as the authorization tests also do before
        // seeding rows.
        await host.GetAsync("api/IsAlive");
        host.Sql("INSERT INTO MonitorAgent (MonitorAgentId, Name) VALUES (3, 'BizTalk agent'), (4, 'File agent')");
        host.Sql("INSERT INTO Category (Name, Description, MonitorAgentId) VALUES ('Orders', 'Order flow', 3), ('Invoices', 'Invoice flow', 3), ('Files', 'File drops', 4)");
        host.Sql("INSERT INTO Application (Name, MonitorAgentId) VALUES ('ERP', 3), ('CRM', 4)");
        return host;
    }

    [Fact]
    public async Task Manage_categories()
    {
        using var host = await HostWithAgentItems();

        // Agent 3 has two categories; with one per page, page 2 holds one of them, Orders, and the
        // total counts both.
        var (status, reply) = await Read(host.GetAsync("api/Categories?monitorAgentIds=3&numberOfItems=1&page=2"));
        Assert.Equal(HttpStatusCode.OK, status);
        Assert.Equal("Orders", Assert.Single(reply.ToObject<List<Category>>()).Name);
        Assert.Equal(2, reply.Collection.Pagination.TotalNumberOfItemsAvailable);
        // Page 2 is the last page, so the links are first, prev and last, with no next.
        Assert.Equal(new[] { "first", "prev", "last" }, reply.Collection.Links.Select(l => l.Rel));
        // The prev link keeps the agent filter and the page size and points at page 1.
        Assert.Contains("monitorAgentIds=3&numberOfItems=1&page=1", reply.Collection.Links[1].Href.Query);

        // Three categories at two per page end on page 2, so page 3 is empty while the total still
        // reads 3.
        var pastTheEnd = (await Read(host.GetAsync("api/Categories?numberOfItems=2&page=3"))).Reply;
        Assert.Empty(pastTheEnd.Collection.Items);
        Assert.Equal(3, pastTheEnd.Collection.Pagination.TotalNumberOfItemsAvailable);

        var orders = reply.ToObject<List<Category>>()[0];
        orders.Name = "invoices";
        // "invoices" clashes with the other category Invoices whatever the case, so the rename is
        // refused.
        Assert.Equal(HttpStatusCode.BadRequest, (await host.SendJsonAsync(HttpMethod.Put, $"api/Categories/{orders.CategoryId}", orders)).StatusCode);
        orders.Name = "ORDERS";
        // Changing only the case of its own name is allowed.
        Assert.Equal("ORDERS", (await Read(host.SendJsonAsync(HttpMethod.Put, $"api/Categories/{orders.CategoryId}", orders))).Reply.ToObject<Category>().Name);

        // Deletion is soft: the list drops to two, includeDeleted still shows three, and Restore
        // brings the category back.
        Assert.Equal("Successful", (await Read(host.SendAsync(HttpMethod.Delete, $"api/Categories/{orders.CategoryId}"))).Reply.ToObject<string>());
        Assert.Equal(2, (await Read(host.GetAsync("api/Categories"))).Reply.Collection.Items.Count);
        Assert.Equal(3, (await Read(host.GetAsync("api/Categories?includeDeleted=true"))).Reply.Collection.Items.Count);
        await host.SendAsync(HttpMethod.Put, $"api/Categories/{orders.CategoryId}/Restore");
        Assert.Equal(3, (await Read(host.GetAsync("api/Categories"))).Reply.Collection.Items.Count);

        // A non-numeric id in the list is a bad request; an unknown id is not found.
        Assert.Equal(HttpStatusCode.BadRequest, (await host.GetAsync("api/Categories?monitorAgentIds=3,x")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await host.GetAsync("api/Categories/999")).StatusCode);
    }

    [Fact]
    public async Task Manage_applications_and_find_them_through_services_and_contracts()
    {
        using var host = await HostWithAgentItems();
        // Queue A (application 1, ERP) is in service 10 and Share B (application 2, CRM) is in
        // contract 20, so the lookup finds one application by each path.
        host.Sql("INSERT INTO Resource (ResourceId, Name, ApplicationId, CategoryId) VALUES (1, 'Queue A', 1, 1), (2, 'Share B', 2, 3)");
        host.Sql("INSERT INTO ResourceInService (ResourceId, ServiceId) VALUES (1, 10); INSERT INTO ResourceInContract (ResourceId, ContractId) VALUES (2, 20)");

        var applications = (await Read(host.GetAsync("api/Applications/GetByServiceIdsOrContractIds?serviceIds=10&contractIds=20"))).Reply.ToObject<List<Application>>();
        Assert.Equal(new[] { "CRM", "ERP" }, applications.Select(a => a.Name).OrderBy(n => n));
        Assert.Equal("File agent", applications.Single(a => a.Name == "CRM").MonitorAgent.Name);

        // Name availability ignores case: "erp" is taken by ERP. With id 1, the application's own
        // name does not count against it, and an empty name is a bad request.
        Assert.False((await Read(host.GetAsync("api/Applications/IsNameAvailable?name=erp"))).Reply.ToBolean());
        Assert.True((await Read(host.GetAsync("api/Applications/1/IsNameAvailable?name=erp"))).Reply.ToBolean());
        Assert.Equal(HttpStatusCode.BadRequest, (await host.GetAsync("api/Applications/IsNameAvailable?name=")).StatusCode);
        // The header reports the count before the filter: 1, the one application on agent 3.
        Assert.Equal("1", (await host.GetAsync("api/Applications?monitorAgentIds=3&filter=none")).Headers.GetValues("X-Unfiltered-Number-Of-Items").Single());
    }

    [Fact]
    public async Task Map_active_directory_groups_to_roles()
    {
        using var host = new WebApiHost(behindLicence: true);
        // Role 0 is given by id only; the reply shows the link was saved.
        var operators = new ActiveDirectoryGroup { Domain = "GALLEREL", Name = "Operators", Description = "Night shift", Roles = new List<Role> { new() { RoleId = 0 } } };

        var (created, reply) = await Read(host.SendJsonAsync(HttpMethod.Post, "api/ActiveDirectoryGroups", operators));
        Assert.Equal(HttpStatusCode.Created, created);
        var saved = reply.ToObject<ActiveDirectoryGroup>();
        Assert.Equal(0, Assert.Single(saved.Roles).RoleId);

        // A domain and name that differ only in case from the saved group count as a duplicate.
        Assert.Equal(HttpStatusCode.BadRequest, (await host.SendJsonAsync(HttpMethod.Post, "api/ActiveDirectoryGroups", new ActiveDirectoryGroup { Domain = "gallerel", Name = "OPERATORS" })).StatusCode);
        // GetByFullName takes the domain and name joined by a backslash.
        Assert.Equal(saved.ActiveDirectoryGroupId, (await Read(host.GetAsync(@"api/ActiveDirectoryGroups/GetByFullName?name=GALLEREL\Operators"))).Reply.ToObject<ActiveDirectoryGroup>().ActiveDirectoryGroupId);

        await host.SendAsync(HttpMethod.Delete, $"api/ActiveDirectoryGroups/{saved.ActiveDirectoryGroupId}");
        Assert.Empty((await Read(host.GetAsync("api/ActiveDirectoryGroups"))).Reply.Collection.Items);
    }

    [Fact]
    public async Task Read_and_set_system_parameters()
    {
        using var host = new WebApiHost(behindLicence: true);

        // Defaults before any change: Active Directory groups off, 30 days of message data,
        // maintenance mode off.
        Assert.False((await Read(host.GetAsync("api/SystemParameters/UseActiveDirectoryGroups"))).Reply.ToBolean());
        Assert.Equal(30, (await Read(host.GetAsync("api/SystemParameters/DaysToKeepMessageDataDefault"))).Reply.ToObject<int>());
        Assert.False((await Read(host.GetAsync("api/SystemParameters/MaintenanceMode"))).Reply.ToBolean());

        await host.SendJsonAsync(HttpMethod.Put, "api/SystemParameters/MaintenanceMode", true);

        Assert.True((await Read(host.GetAsync("api/SystemParameters/MaintenanceMode"))).Reply.ToBolean());
        var parameters = (await Read(host.GetAsync("api/SystemParameters"))).Reply.ToObject<List<SystemParameter>>();
        // The list holds the value as the string "true".
        Assert.Equal("true", parameters.Single(p => p.Key == "MaintenanceMode").Value);
        await host.SendJsonAsync(HttpMethod.Put, "api/SystemParameters/MaintenanceMode", false);
    }

    [Fact]
    public async Task List_logical_and_mathematical_operators()
    {
        using var host = new WebApiHost(behindLicence: true);

        var logical = (await Read(host.GetAsync("api/LogicalOperators"))).Reply.ToObject<List<LogicalOperator>>();
        var mathematical = (await Read(host.GetAsync("api/MathematicalOperators"))).Reply.ToObject<List<MathematicalOperator>>();

        // Exactly AND and OR, in that order.
        Assert.Equal(new[] { "AND", "OR" }, logical.Select(o => o.Operator));
        Assert.Contains(mathematical, o => o.SearchFieldDataTypeId == 2 && o.Operator == ">");
    }

    [Fact]
    public async Task Manage_time_intervals_and_their_configurations()
    {
        using var host = new WebApiHost(behindLicence: true);
        var configuration = (await Read(host.SendJsonAsync(HttpMethod.Post, "api/TimeIntervalConfigurations", new TimeIntervalConfig { Name = "Short", TimeIntervals = new List<TimeInterval>() }))).Reply.ToObject<TimeIntervalConfig>();

        // Intervals are added to the configuration named in the query string; the third post,
        // which leaves it out, is refused.
        var (created, reply) = await Read(host.SendJsonAsync(HttpMethod.Post, $"api/TimeIntervals?timeIntervalConfigurationId={configuration.TimeIntervalConfigId}", new TimeInterval { Quantity = 15, Unit = TimeUnit.Minutes }));
        Assert.Equal(HttpStatusCode.Created, created);
        await host.SendJsonAsync(HttpMethod.Post, $"api/TimeIntervals?timeIntervalConfigurationId={configuration.TimeIntervalConfigId}", new TimeInterval { Quantity = 1, Unit = TimeUnit.Hours });
        Assert.Equal(HttpStatusCode.BadRequest, (await host.SendJsonAsync(HttpMethod.Post, "api/TimeIntervals", new TimeInterval { Quantity = 15, Unit = TimeUnit.Minutes })).StatusCode);
        // "short" clashes with "Short" whatever the case.
        Assert.Equal(HttpStatusCode.BadRequest, (await host.SendJsonAsync(HttpMethod.Post, "api/TimeIntervalConfigurations", new TimeIntervalConfig { Name = "short" })).StatusCode);

        var intervals = (await Read(host.GetAsync($"api/TimeIntervalConfigurations/{configuration.TimeIntervalConfigId}/TimeIntervals"))).Reply.ToObject<List<TimeInterval>>();
        // Intervals read back in the order they were added: 15 minutes, then 1 hour.
        Assert.Equal(new[] { 15, 1 }, intervals.Select(i => i.Quantity));

        // Reader is a user in role 5 only, with no administrator role.
        host.Sql(@"INSERT INTO User (UserId, Domain, Name, DomainUserName) VALUES (2, 'GALLEREL', 'Reader', 'GALLEREL\Reader');
                   INSERT INTO Role (RoleId, Name) VALUES (5, 'Readers'); INSERT INTO UserInRole VALUES (2, 5);");
        // Reader gets 401, not 403, while no log view of their role uses this configuration.
        Assert.Equal(HttpStatusCode.Unauthorized, (await host.GetAsync($"api/TimeIntervalConfigurations/{configuration.TimeIntervalConfigId}/TimeIntervals", @"GALLEREL\Reader")).StatusCode);
        // Log view 7 uses the configuration and is in role 5; @id is filled from the anonymous
        // object.
        host.Sql("INSERT INTO LogView (LogViewId, Name, TimeIntervalConfigId) VALUES (7, 'Orders', @id); INSERT INTO LogViewInRole VALUES (7, 5);", new { id = configuration.TimeIntervalConfigId });
        Assert.Equal(HttpStatusCode.OK, (await host.GetAsync($"api/TimeIntervalConfigurations/{configuration.TimeIntervalConfigId}/TimeIntervals", @"GALLEREL\Reader")).StatusCode);
    }
}
