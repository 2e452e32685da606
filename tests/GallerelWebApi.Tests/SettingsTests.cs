/*
 * Exercises the settings, user, role, user notification, audit log and monitor agent backup routes
 * against a fresh host for each test. The Staff fixture posts two roles that give opposite answers
 * for log view 1, and a user who holds both roles. Tests then call routes either as the default
 * caller or as that user, who is passed as the second argument of GetAsync. The class sits in the
 * Plugins xUnit collection, so it never runs in parallel with other classes in that collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Gallerel.Model.Api.v5;
using Gallerel.Model.Config;
using Gallerel.Model.Config.Permissions;
using Gallerel.Model.Log;
using Newtonsoft.Json.Linq;
using Xunit;
using static GallerelWebApi.Tests.WebApiHost;

namespace GallerelWebApi.Tests;

/// <summary>
/// What the Web Client asks before each page (settings) and the administration of users, roles,
/// user notifications, the audit log and agent backup files, through the routes, behind the licence.
/// </summary>
[Collection("Plugins")]
public class SettingsTests
{
    /// <summary>
    /// Domain-qualified name of the user that Staff registers and that the tests impersonate.
    /// </summary>
    private const string Operator = @"GALLEREL\Operator";

    /// <summary>
    /// Sends the body as JSON with the given method and returns the reply converted to T.
    /// </summary>
    private static async Task<T> Send<T>(WebApiHost host, HttpMethod method, string route, object body) =>
        (await Read(host.SendJsonAsync(method, route, body))).Reply.ToObject<T>();

    /// <summary>
    /// The Operators role (log views and log view 1 permitted, monitor views denied), the Auditors role (LogView 1
    /// denied) and the user GALLEREL\Operator in both.
    /// </summary>
    private static async Task<(WebApiHost Host, Role Operators, Role Auditors, User User)> Staff()
    {
        // The host is not disposed here; ownership passes to whoever calls Staff.
        var host = new WebApiHost(behindLicence: true);
        // Operators allows the log views, allows log view 1 in particular, and denies the monitor
        // views.
        var operators = await Send<Role>(host, HttpMethod.Post, "api/Roles", new Role
        {
            Name = "Operators",
            Permissions = new List<Permission>
            {
                new() { ObjectType = PermissionObjectTypes.LogViews, Permitted = true, Permissions = new List<Permission> { new() { ObjectType = PermissionObjectTypes.LogView, ObjectId = 1, Permitted = true } } },
                new() { ObjectType = PermissionObjectTypes.MonitorViews, Permitted = false }
            }
        });
        // Auditors also allows the log views but denies log view 1, which conflicts with
        // Operators.
        var auditors = await Send<Role>(host, HttpMethod.Post, "api/Roles", new Role
        {
            Name = "Auditors",
            Permissions = new List<Permission> { new() { ObjectType = PermissionObjectTypes.LogViews, Permitted = true, Permissions = new List<Permission> { new() { ObjectType = PermissionObjectTypes.LogView, ObjectId = 1, Permitted = false } } } }
        });
        // DomainUserName matches Operator, so requests made as Operator are resolved to this user.
        var user = await Send<User>(host, HttpMethod.Post, "api/Users", new User { Domain = "GALLEREL", Name = "Operator", DomainUserName = Operator, Roles = new List<Role> { operators, auditors } });
        return (host, operators, auditors, user);
    }

    [Fact]
    public async Task Read_my_settings_permissions_active_parts_repository_order_and_branding()
    {
        var (host, _, _, _) = await Staff();
        using (host)
        {
            // The settings are wrapped as the Data of the first collection item and are read as a
            // JObject.
            var settings = JObject.FromObject((await Read(host.GetAsync("api/settings", Operator))).Reply.Collection.Items[0].Data);
            Assert.Equal(new[] { "Operators", "Auditors" }, settings["CurrentUser"]["Roles"].Select(r => (string)r["Name"]));
            Assert.Equal("", (string)settings["CustomerName"]);
            // Assert.Null passes only when the key is missing, because Newtonsoft returns a JSON
            // null as a JValue and not as null.
            Assert.Null(settings["EnvironmentColor"]);

            // the permissions of both roles, one per object type and object, a denial winning
            var permissions = settings["UserPermissions"].ToObject<List<Permission>>();
            // The merged list holds one LogViews entry; its single child for log view 1 is denied,
            // since the Auditors denial beats the Operators permit.
            var log = Assert.Single(permissions, p => p.ObjectType == PermissionObjectTypes.LogViews);
            Assert.False(Assert.Single(log.Permissions).Permitted);
            // Only Operators mentions the monitor views, and it denies them.
            Assert.False(Permission.IsPermitted(permissions, PermissionObjectTypes.MonitorViews));

            // Neither role grants repository permissions, so that list is empty.
            Assert.Empty((await Read(host.GetAsync("api/settings/repository/permissions", Operator))).Reply.ToObject<Settings>().UserPermissions);
            Assert.Equal(0, (await Read(host.GetAsync("api/settings/ActiveParts", Operator))).Reply.ToObject<int>());
            var order = (await Read(host.GetAsync("api/settings/RepositoryOrder", Operator))).Reply.ToObject<Gallerel.Model.Config.RepositoryParameters.RepositoryTypesOrder>();
            // Integration is expected in the second position of the repository order.
            Assert.Equal(RepositoryTypes.Integration, order.Order[1]);
            var (brandingStatus, branding) = await Read(host.GetAsync("api/settings/Branding", Operator));
            // Branding answers OK with one item, and that item's Data is null.
            Assert.Equal((HttpStatusCode.OK, null), (brandingStatus, Assert.Single(branding.Collection.Items).Data));

            // A user with no account is refused with Unauthorized rather than Forbidden.
            Assert.Equal(HttpStatusCode.Unauthorized, (await host.GetAsync("api/settings", @"GALLEREL\Stranger")).StatusCode);
        }
    }

    [Fact]
    public async Task Manage_users()
    {
        var (host, operators, _, user) = await Staff();
        using (host)
        {
            // The domain and name differ from the fixture user only in case, so the post is
            // refused as a duplicate.
            Assert.Equal(HttpStatusCode.BadRequest, (await host.SendJsonAsync(HttpMethod.Post, "api/Users", new User { Domain = "gallerel", Name = "OPERATOR" })).StatusCode);

            user.Roles = new List<Role> { operators };
            user.MailAddress = "operator@example.com";
            // A PUT replaces the user's roles, leaving only Operators, and stores the mail
            // address.
            var edited = await Send<User>(host, HttpMethod.Put, $"api/Users/{user.UserId}", user);
            Assert.Equal(("operator@example.com", "Operators"), (edited.MailAddress, Assert.Single(edited.Roles).Name));

            await host.SendAsync(HttpMethod.Delete, $"api/Users/{user.UserId}");
            // After the delete, one user is still listed by default.
            Assert.Single((await Read(host.GetAsync("api/Users"))).Reply.Collection.Items);
            // With includeDeleted, the deleted user is listed again, so the filter finds two.
            Assert.Equal(2, (await Read(host.GetAsync("api/Users?includeDeleted=true&filter=GALLEREL"))).Reply.Collection.Items.Count);
            // The deleted user, calling as itself, is refused with Forbidden.
            Assert.Equal(HttpStatusCode.Forbidden, (await host.GetAsync("api/Users", Operator)).StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, (await host.GetAsync("api/Users/99")).StatusCode);
        }
    }

    [Fact]
    public async Task Manage_roles_and_their_permissions_and_read_the_default_roles_in_views()
    {
        var (host, operators, _, _) = await Staff();
        using (host)
        {
            var read = (await Read(host.GetAsync($"api/Roles/{operators.RoleId}"))).Reply.ToObject<Role>();
            // A role read by id carries its members.
            Assert.Equal(Operator, Assert.Single(read.Users).DomainUserName);
            // Taken on its own, Operators permits log view 1.
            Assert.True(Permission.IsPermitted(read.Permissions, PermissionObjectTypes.LogView, 1));

            read.Name = "Night operators";
            // Permissions are replaced by a single MonitorViews entry, and Users is set to null.
            read.Permissions = new List<Permission> { new() { ObjectType = PermissionObjectTypes.MonitorViews, Permitted = true } };
            read.Users = null;
            var edited = await Send<Role>(host, HttpMethod.Put, $"api/Roles/{operators.RoleId}", read);
            Assert.Equal(PermissionObjectTypes.MonitorViews, Assert.Single(edited.Permissions).ObjectType);
            // With Users null in the PUT, the membership is left as it was, and the one user
            // remains.
            Assert.Single(edited.Users);
            // "auditors" clashes with Auditors, ignoring case.
            Assert.Equal(HttpStatusCode.BadRequest, (await host.SendJsonAsync(HttpMethod.Post, "api/Roles", new Role { Name = "auditors" })).StatusCode);

            // Exactly one default role is expected, and it has role id 0.
            Assert.Equal(0, Assert.Single((await Read(host.GetAsync("api/Roles/DefaultRolesInViews"))).Reply.ToObject<List<Role>>()).RoleId);
        }
    }

    [Fact]
    public async Task Manage_user_notifications_and_read_one_only_when_it_is_for_my_roles()
    {
        var (host, operators, _, _) = await Staff();
        using (host)
        {
            // Builds a notification that is active from one day before now until one day after.
            UserNotification Notification(string title, bool global, params Role[] roles) =>
                new() { Title = title, IsGlobal = global, StartDate = DateTime.UtcNow.AddDays(-1), EndDate = DateTime.UtcNow.AddDays(1), Roles = roles.ToList() };

            var forOperators = await Send<UserNotification>(host, HttpMethod.Post, "api/UserNotifications", Notification("Queue maintenance", false, operators));
            // This one targets role id 0, which the user does not hold.
            var forAdministrators = await Send<UserNotification>(host, HttpMethod.Post, "api/UserNotifications", Notification("Upgrade", false, new Role { RoleId = 0 }));
            var global = await Send<UserNotification>(host, HttpMethod.Post, "api/UserNotifications", Notification("Welcome", true));
            // A notification with no title is refused.
            Assert.Equal(HttpStatusCode.BadRequest, (await host.SendJsonAsync(HttpMethod.Post, "api/UserNotifications", Notification(null, true))).StatusCode);

            forOperators.Content = "Tonight at ten";
            Assert.Equal("Tonight at ten", (await Send<UserNotification>(host, HttpMethod.Put, $"api/UserNotifications/{forOperators.UserNotificationId}", forOperators)).Content);

            Assert.Equal(HttpStatusCode.OK, (await host.GetAsync($"api/UserNotifications/{forOperators.UserNotificationId}", Operator)).StatusCode);
            Assert.Equal(HttpStatusCode.OK, (await host.GetAsync($"api/UserNotifications/{global.UserNotificationId}", Operator)).StatusCode);
            // The Operator user may read notifications for its own roles and global ones; a
            // notification for another role is Forbidden.
            Assert.Equal(HttpStatusCode.Forbidden, (await host.GetAsync($"api/UserNotifications/{forAdministrators.UserNotificationId}", Operator)).StatusCode);

            await host.SendAsync(HttpMethod.Delete, $"api/UserNotifications/{global.UserNotificationId}");
            // Once the global notification is deleted, the two role-bound ones remain.
            Assert.Equal(2, (await Read(host.GetAsync("api/UserNotifications"))).Reply.Collection.Items.Count);
        }
    }

    [Fact]
    public async Task Read_the_latest_audit_entries_and_search_them_in_pages()
    {
        using var host = new WebApiHost(behindLicence: true);
        // The host is woken before the audit rows are seeded.
        await host.GetAsync("api/IsAlive");
        // Seven entries are seeded, one per day for days 1 to 7 of one month, at 10:00; days 3 and
        // 6 are logged at Error and the rest at Information.
        for (int day = 1; day <= 7; day++)
            host.Sql("INSERT INTO LogAudit (LogDateTime, UserName, Action, Message, Status, Level) VALUES (@date, 'GALLEREL\\Administrator', 'Resend', @message, 1, @level)",
                new { date = new DateTime(2026, 12, day, 10, 0, 0), message = $"entry {day}", level = day % 3 == 0 ? LogAuditLevel.Error : LogAuditLevel.Information });

        // top returns the newest entries first, here days 7 and 6.
        Assert.Equal(new[] { "entry 7", "entry 6" }, (await Read(host.GetAsync("api/LogAudits?top=2"))).Reply.ToObject<List<LogAudit>>().Select(a => a.Message));
        // Only days 6 and 3 are at Error, so top=5 still yields just those two, newest first.
        Assert.Equal(new[] { "entry 6", "entry 3" }, (await Read(host.GetAsync("api/LogAudits?top=5&level=Error"))).Reply.ToObject<List<LogAudit>>().Select(a => a.Message));

        // Builds the search route with the JSON URL-escaped into searchJson.
        string search(string json) => "api/LogAudits/Search?searchJson=" + Uri.EscapeDataString(json);
        // From day 2 onwards, six entries remain, namely days 2 to 7. With pages of three, newest
        // first, page 1 holds days 7 to 5 and page 2 holds days 4 to 2, so pages are counted from
        // 1.
        var (status, reply) = await Read(host.GetAsync(search("{\"Page\":2,\"NumberOfItems\":3,\"From\":\"2026-12-02T00:00:00\"}")));
        Assert.Equal(new[] { "entry 4", "entry 3", "entry 2" }, reply.ToObject<List<LogAudit>>().Select(a => a.Message));
        Assert.Equal(6, reply.Collection.Pagination.TotalNumberOfItemsAvailable);
        // The six entries fill exactly two pages, so page 3 is empty.
        Assert.Empty((await Read(host.GetAsync(search("{\"Page\":3,\"NumberOfItems\":3,\"From\":\"2026-12-02T00:00:00\"}")))).Reply.Collection.Items);
        // searchJson that is not valid JSON is answered with BadRequest.
        Assert.Equal(HttpStatusCode.BadRequest, (await host.GetAsync(search("{not json"))).StatusCode);
    }

    [Fact]
    public async Task Download_a_monitor_agents_configuration_backup()
    {
        using var host = new WebApiHost(behindLicence: true);
        await host.GetAsync("api/IsAlive");
        // Monitor agent 7 is seeded with the name used in the file name of its download.
        host.Sql("INSERT INTO MonitorAgent (MonitorAgentId, Name, ServiceURL) VALUES (7, 'Agent A', 'http://127.0.0.1:1/')");
        // The backup's configuration is stored as UTF-8 bytes of a JSON text.
        host.Sql("INSERT INTO MonitorAgentConfigurationBackup (MonitorAgentConfigurationBackupId, MonitorAgentId, Configuration, Created) VALUES (3, 7, @configuration, CURRENT_TIMESTAMP)",
            new { configuration = Encoding.UTF8.GetBytes("{\"PollingInterval\":60}") });

        var file = await host.GetAsync("api/MonitorAgentConfigurationBackups/3/File");
        // The download is served as JSON. Its file name joins the agent name, "-configuration-",
        // the backup id and ".json", and surrounding quotes are trimmed before comparing.
        Assert.Equal(("application/json", "Agent A-configuration-3.json"), (file.Content.Headers.ContentType.MediaType, file.Content.Headers.ContentDisposition.FileName.Trim((char)34)));
        Assert.Equal("{\"PollingInterval\":60}", await file.Content.ReadAsStringAsync());
        // No backup with id 4 was seeded, so its file answers NotFound.
        Assert.Equal(HttpStatusCode.NotFound, (await host.GetAsync("api/MonitorAgentConfigurationBackups/4/File")).StatusCode);
    }
}
