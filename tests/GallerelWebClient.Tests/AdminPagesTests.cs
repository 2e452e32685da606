/*
 * Each test starts its own Web API listener behind the licence, seeds its configuration database
 * with SQL or API calls, then opens a Web Client site on the listener's address. The tests judge
 * pages by status code and by substrings of the returned HTML or JSON, not by parsing it. Seeding
 * comes before the site is created, because the site caches the user's settings and the system
 * parameters. The Api, Json and Preview helpers build the listener and the request bodies, and
 * every listener and site is disposed through using.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Xunit;
using static GallerelWebApi.Tests.WebApiHost;

namespace GallerelWebClient.Tests;

/// <summary>
/// The administration pages (users, roles, views, agents and settings), the audit log, the widgets
/// and user notifications, against a Web API the test starts behind the licence; each test has a
/// Web Client of its own, as the pre-flight caches the user's settings and the system parameters.
/// </summary>
public class AdminPagesTests
{
    /// <summary>
    /// Asks for api/IsAlive before running the SQL because the configuration database's schema only
    /// exists after the first request; without it the SQL would find no tables. The caller owns the
    /// returned listener, whose User is set to the given name.
    /// </summary>
    private static async Task<WebApiListener> Api(string user, string sql)
    {
        var api = new WebApiListener(behindLicence: true) { User = user };
        await api.Host.GetAsync("api/IsAlive");
        api.Host.Sql(sql);
        return api;
    }

    /// <summary>
    /// Serializes the object with Newtonsoft into UTF-8 application/json content, for the bodies
    /// these tests post and put through the Web Client.
    /// </summary>
    private static StringContent Json(object item) => new(JsonConvert.SerializeObject(item), Encoding.UTF8, "application/json");

    /// <summary>
    /// Posts the template and the message as a two-element values array with renderAsHTML and
    /// templateType; here 0 goes with XSLT stylesheets and 1 with {{ }} templates.
    /// </summary>
    private static Task<HttpResponseMessage> Preview(WebClientSite site, string template, string message, int templateType, bool renderAsHtml = true) =>
        site.Client.PostAsync("Admin/StylesheetPreviewXslt", Json(new { values = new[] { template, message }, renderAsHTML = renderAsHtml, templateType }));

    /// <summary>
    /// A composite format string: {0} goes inside xsl:stylesheet ahead of xsl:output (a script
    /// block or nothing), and {1} is the XPath whose value ends up in the h1.
    /// </summary>
    private const string Xslt = "<xsl:stylesheet version=\"1.0\" xmlns:xsl=\"http://www.w3.org/1999/XSL/Transform\" xmlns:msxsl=\"urn:schemas-microsoft-com:xslt\" xmlns:user=\"urn:user\">{0}" +
        "<xsl:output method=\"html\"/><xsl:template match=\"/\"><h1><xsl:value-of select=\"{1}\"/></h1></xsl:template></xsl:stylesheet>";

    /// <summary>
    /// Fills {0} with a script defining user:Shout and {1} with a call of it on Order/Id, so a
    /// message with Id abc gives ABC only if the script runs. The C# braces come in as an argument,
    /// so string.Format does not treat them as placeholders.
    /// </summary>
    private static readonly string ScriptXslt = string.Format(Xslt, "<msxsl:script language=\"C#\" implements-prefix=\"user\">public string Shout(string s) { return s.ToUpper(); }</msxsl:script>", "user:Shout(string(Order/Id))");

    [Fact]
    public async Task Admin_pages_name_their_resources_new_views_start_with_the_default_roles_and_agents_give_their_files()
    {
        // The two parameters make the Active Directory group pages open rather than redirect, and
        // let the last preview run its script. Alarm 1 and message type 1 back Admin/AlarmPlugin/1
        // and the search field's expression.
        using var api = await Api(Administrator, @"
            UPDATE SystemParameter SET Value = 'true' WHERE Key IN ('UseActiveDirectoryGroups', 'StylesheetScriptsEnabled');
            INSERT INTO Alarm (AlarmId, Name) VALUES (1, 'Mail the night shift');
            INSERT INTO MessageType (MessageTypeId, Name) VALUES (1, 'Order');");
        // Added through the API, this view gets id 1 with an empty Roles list, which the
        // Admin/LogView/1 entry below checks. A view opened new from its page instead starts with
        // the default roles.
        await api.Host.SendJsonAsync(HttpMethod.Post, "api/LogViews", new { Name = "Orders" });
        // an agent that doesn't answer, with a configuration backup and an application
        await api.Host.SendJsonAsync(HttpMethod.Post, "api/MonitorAgents", new { Name = "North", ServiceURL = $"http://127.0.0.1:{FreePort()}/", AuthenticationEnabled = true, AuthenticationKey = "north" });
        // The backup's blob is exactly what the download returns. The application is tied to agent
        // 1, North, for the MonitorView?applicationId=1 check.
        api.Host.Sql(@"INSERT INTO MonitorAgentConfigurationBackup (MonitorAgentId, Configuration, Created) VALUES (1, CAST('{""Version"":""2""}' AS BLOB), '2026-12-01');
            INSERT INTO Application (ApplicationId, Name, MonitorAgentId) VALUES (1, 'Order service', 1);");
        // Created only after all the seeding, so its cached parameters include the ones set above.
        using var site = new WebClientSite(api.Address);

        // Maps each page to a substring it must contain, mostly the resource name passed to the
        // page script. An id of '' marks an add page, and a trailing { marks a list's options.
        var pages = new Dictionary<string, string>
        {
            ["Admin"] = "/Admin/UserNotifications", ["Admin/Overview"] = "'Status/overview'", ["Admin/Port"] = "/Export?type=USER",
            ["Admin/Users"] = "'Users', {", ["Admin/User/1"] = "'Users', '1'", ["Admin/Roles"] = "'Roles', {", ["Admin/Role"] = "'Roles', ''",
            ["Admin/ActiveDirectoryGroups"] = "'ActiveDirectoryGroups', {", ["Admin/ActiveDirectoryGroup"] = "'ActiveDirectoryGroups', ''",
            ["Admin/AlarmPlugins"] = "add: false", ["Admin/AlarmPlugin/1"] = "'Alarms', '1'",
            ["Admin/ExternalInstances"] = "'ExternalInstances', {", ["Admin/ExternalInstance"] = "'ExternalInstances', ''",
            ["Admin/TimeIntervals"] = "'TimeIntervals', {", ["Admin/TimeInterval?timeIntervalConfigurationId=3"] = "query: '?timeIntervalConfigurationId=3'",
            ["Admin/TimeIntervalConfigurations"] = "'TimeIntervalConfigurations', {", ["Admin/TimeIntervalConfiguration/3"] = "'TimeIntervalConfigurations/3/TimeIntervals'",
            ["Admin/MonitorAgents"] = "'MonitorAgents', {", ["Admin/MonitorAgent/1"] = "'MonitorAgents/1/Backups'",
            ["Admin/DisplayFieldConfigurations"] = "'DisplayFieldConfigurations', {", ["Admin/DisplayFieldConfiguration"] = "'DisplayFieldConfigurations', ''",
            ["Admin/SearchFields"] = "'SearchFields', {", ["Admin/SearchField/1"] = "'SearchFields', '1'",
            ["Admin/Stylesheets"] = "'Stylesheets', {", ["Admin/Stylesheet"] = "/Admin/StylesheetPreviewXslt'",
            ["Admin/MonitorViews"] = "'MonitorViews', {", ["Admin/LogViews"] = "'LogViews', {", ["Admin/LogView/1"] = "\"Roles\":[]",
            ["Admin/LogDatabases"] = "'LogDatabases', {", ["Admin/LogDatabase"] = "'LogDatabases', ''",
            ["Admin/UserNotifications"] = "'UserNotifications', {", ["Admin/UserNotification"] = "'UserNotifications', ''",
            ["Admin/LogAgents"] = "'LogAgents', {", ["Admin/LogAgent/1"] = "'LogAgents', '1'"
        };
        // Failures are gathered instead of asserted one at a time, so a single run reports every
        // failing page with its status code.
        var failed = new List<string>();
        foreach (var page in pages)
        {
            var (status, html) = await site.Open(page.Key);
            // The page may encode apostrophes as &#39;, while the expected substrings write them
            // as '.
            if (status != HttpStatusCode.OK || !html.Replace("&#39;", "'").Contains(page.Value))
                failed.Add($"{page.Key}: {(int)status}");
        }
        Assert.Empty(failed);

        // a new view gets the default roles with the permissions the page gives them, and the application or agent it was added from
        var monitorView = (await site.Open("Admin/MonitorView?applicationId=1")).Page;
        // The view opened from application 1 starts with the Administrators role, permissions of
        // both object types the page gives, and the application itself.
        Assert.Equal((true, true, true, true), (monitorView.Contains("\"Name\":\"Administrators\""), monitorView.Contains("\"ObjectType\":210"), monitorView.Contains("\"ObjectType\":2100"), monitorView.Contains("\"Name\":\"Order service\"")));
        var logView = (await site.Open("Admin/LogView")).Page;
        Assert.Equal((true, true, true), (logView.Contains("\"Name\":\"Administrators\""), logView.Contains("\"ObjectType\":110"), logView.Contains("\"ObjectType\":1105")));
        // Opened from agent 1, the new view names that agent.
        Assert.Contains("\"Name\":\"North\"", (await site.Open("Admin/MonitorView?monitorAgentId=1")).Page);

        // the agent's backup as a file; its diagnostics, with the agent down, as the error page
        var backup = await site.Client.GetAsync("Admin/MonitorAgentBackupConfigurationDownload/1");
        // The file name joins the agent name, "-configuration-" and the backup id, and the body is
        // the stored blob byte for byte.
        Assert.Equal((HttpStatusCode.OK, "North-configuration-1.json", "{\"Version\":\"2\"}"), (backup.StatusCode, backup.Content.Headers.ContentDisposition?.FileName, await backup.Content.ReadAsStringAsync()));
        var diagnostics = await site.Client.GetAsync("Admin/MonitorAgentDiagnosticsDownload/1");
        // The agent's URL is a port that FreePort closed again, so nothing answers there, and the
        // client replies 500 with its error text.
        Assert.Equal((HttpStatusCode.InternalServerError, true), (diagnostics.StatusCode, (await diagnostics.Content.ReadAsStringAsync()).Contains("The diagnostics could not be downloaded")));

        // the search fields the pages edit: kept with their expressions; a name in use is refused
        var searchField = new { Name = "OrderId", SearchFieldExpressions = new[] { new { Expression = "/Order/Id", SearchFieldExpressionType = new { SearchFieldExpressionTypeId = 3 }, MessageTypes = new[] { new { MessageTypeId = 1 } } } } };
        Assert.Equal(HttpStatusCode.Created, (await site.Client.PostAsync("api/SearchFields", Json(searchField))).StatusCode);
        // A name differing from "OrderId" only in case is refused, so the uniqueness check ignores
        // case.
        Assert.Equal(HttpStatusCode.BadRequest, (await site.Client.PostAsync("api/SearchFields", Json(new { Name = "orderid" }))).StatusCode);
        // The update carries only a Name, yet the GET below shows the expressions kept.
        Assert.Equal(HttpStatusCode.OK, (await site.Client.PutAsync("api/SearchFields/1", Json(new { Name = "Order number" }))).StatusCode);
        var stored = await (await site.Client.GetAsync("api/SearchFields/1")).Content.ReadAsStringAsync();
        // Checks the new name, the expression type's name and the message type's name.
        Assert.Equal((true, true, true), (stored.Contains("\"Name\":\"Order number\""), stored.Contains("\"Name\":\"XPath\""), stored.Contains("\"Name\":\"Order\"")));

        // with StylesheetScriptsEnabled an XSLT stylesheet's script runs
        Assert.Contains(">ABC</h1>", await (await Preview(site, ScriptXslt, "<Order><Id>abc</Id></Order>", 0)).Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task A_user_added_with_the_fields_of_its_page_signs_in_as_its_domain_and_name()
    {
        // Nothing needs seeding; the query only satisfies the SQL step of Api.
        using var api = await Api(Administrator, "SELECT 1");
        using var site = new WebClientSite(api.Address);
        using var browser = new Browser();

        // Save fills the named fields of the page and returns its outcome text.
        Assert.Equal("Saved", await browser.Save(site.Client.BaseAddress + "Admin/User", ("Domain", "CUSTOMS"), ("Name", "omar.haddad")));
        // Asked directly as the new user, the API's CurrentUser has a DomainUserName of the domain
        // and name joined with a backslash.
        var settings = (await Read(api.Host.GetAsync("api/settings", @"CUSTOMS\omar.haddad"))).Reply.ToObject<Newtonsoft.Json.Linq.JObject>();
        Assert.Equal(@"CUSTOMS\omar.haddad", (string)settings["CurrentUser"]["DomainUserName"]);
    }

    [Fact]
    public async Task Stylesheet_previews_transform_the_message_and_run_no_scripts_unless_enabled()
    {
        using var api = await Api(Administrator, "SELECT 1");
        using var site = new WebClientSite(api.Address);

        // With no script block and Order/Id as the XPath, message Id 42 ends up as >42</h1>.
        var xslt = await Preview(site, string.Format(Xslt, "", "Order/Id"), "<Order><Id>42</Id></Order>", 0);
        Assert.Equal((HttpStatusCode.OK, true), (xslt.StatusCode, (await xslt.Content.ReadAsStringAsync()).Contains(">42</h1>")));
        // a message that isn't XML is wrapped in <string>, and its line breaks shown as such
        var text = await (await Preview(site, string.Format(Xslt, "", "string"), "a\nb", 0, renderAsHtml: false)).Content.ReadAsStringAsync();
        // Without HTML rendering the result is shown escaped inside a pre, with the line break as
        // an escaped br element.
        Assert.Contains("&gt;a&lt;br /&gt;b&lt;/h1&gt;</pre>", text);
        var markup = await Preview(site, string.Format(Xslt, "", "string"), "1 < 2 & 3", 0);
        // A non-XML message is wrapped, and its < and & come out escaped in the result.
        Assert.Equal((HttpStatusCode.OK, true), (markup.StatusCode, (await markup.Content.ReadAsStringAsync()).Contains(">1 &lt; 2 &amp; 3</h1>")));

        // The message is parsed as JSON for message.Order.Id, and body is the raw text:
        // {"Order":{"Id":43}} is 19 characters, hence <p>19</p>. The expected output has no script
        // element.
        var liquid = await Preview(site, "<h1>Order {{ message.Order.Id }}</h1><script>alert(1)</script><p>{{ body | size }}</p>", "{\"Order\":{\"Id\":43}}", 1);
        Assert.Equal((HttpStatusCode.OK, "<h1>Order 43</h1><p>19</p>"), (liquid.StatusCode, (await liquid.Content.ReadAsStringAsync()).Trim()));

        var script = await Preview(site, ScriptXslt, "<Order><Id>abc</Id></Order>", 0);
        // The same script stylesheet as in the first test, but with scripts not enabled the
        // preview fails with 500.
        Assert.Equal((HttpStatusCode.InternalServerError, true), (script.StatusCode, (await script.Content.ReadAsStringAsync()).Contains("The message could not be transformed")));
        var broken = await Preview(site, "<h1>{{ message </h1>", "{}", 1);
        // An unclosed {{ cannot be loaded as a template and gives 500.
        Assert.Equal((HttpStatusCode.InternalServerError, true), (broken.StatusCode, (await broken.Content.ReadAsStringAsync()).Contains("The stylesheet could not be loaded")));
    }

    [Fact]
    public async Task The_audit_log_is_searched_page_by_page_and_the_widgets_read_it()
    {
        // Thirty rows, one per day, with Level i % 3 + 1 cycling 2, 3, 1, so there are 10 rows of
        // each level. Level 3 rows are i = 2, 5, …, 29.
        using var api = await Api(Administrator, string.Concat(Enumerable.Range(1, 30).Select(i =>
            $"INSERT INTO LogAudit (LogDateTime, UserName, Action, Status, Level, Duration) VALUES ('2026-12-{i:00} 10:00:00', 'GALLEREL\\Administrator', 'Resend {i}', 2, {i % 3 + 1}, {10 * i});")));
        using var site = new WebClientSite(api.Address);

        Assert.Contains("id=\"logAuditSearch\"", (await site.Open("LogAudit")).Page);
        string Search(object search) => "LogAudit/Search?searchJson=" + WebUtility.UrlEncode(JsonConvert.SerializeObject(search));
        // With 25 per page, page 2 holds the last 5 rows. Resend 5 is among them only if rows come
        // newest first: page 1 holds 30 down to 6.
        var second = (await site.Open(Search(new { Page = 2, NumberOfItems = 25 }))).Page;
        Assert.Equal((true, true, false, true), (second.Contains("Showing 5 of 30 Log Audits, on page 2 of 2"), second.Contains("data-page=\"1\">Previous"), second.Contains(">Next<"), second.Contains("Resend 5</td>")));
        var errors = (await site.Open(Search(new { Level = "Error", Page = 1, NumberOfItems = 4 }))).Page;
        // 10 matching rows at 4 per page make 3 pages (4, 4, 2), so page 1 offers Next to page 2.
        Assert.Equal((true, true), (errors.Contains("Showing 4 of 10 Log Audits, on page 1 of 3"), errors.Contains("data-page=\"2\">Next")));
        // Page 0 is not a valid page and yields the error page.
        Assert.Contains("500 Internal Server Error", (await site.Open(Search(new { Page = 0 }))).Page);

        var widgets = (await site.Open("Widget")).Page;
        Assert.Equal((true, true, true, true), (widgets.Contains("id=\"statusSummary\""), widgets.Contains("id=\"lastAuditLogs\""), widgets.Contains("id=\"logAuditCount\""), widgets.Contains("id=\"ResponseTimeChartWidget\"")));
        var top = JsonConvert.DeserializeObject<List<Gallerel.Model.Log.LogAudit>>((await site.Open("Widget/GetTopXLogAuditsByLevel?top=2&level=3")).Page);
        // Of the level 3 rows, the two latest are i = 29 and 26.
        Assert.Equal(new[] { "Resend 29", "Resend 26" }, top.Select(a => a.Action));
    }

    [Fact]
    public async Task Others_than_administrators_get_the_403_page_and_read_only_their_roles_notifications()
    {
        // The operator is user 2, in role 1. Notification 1 goes to role 0 and notification 2 to
        // role 1, so only the second is for the operator.
        using var api = await Api(@"GALLEREL\Operator", @"
            INSERT INTO Role (RoleId, Name) VALUES (1, 'Operators');
            INSERT INTO User (UserId, Domain, Name, DomainUserName) VALUES (2, 'GALLEREL', 'Operator', 'GALLEREL\Operator');
            INSERT INTO UserInRole VALUES (2, 1);
            INSERT INTO UserNotification (UserNotificationId, Title, Content, StartDate, EndDate) VALUES (1, 'Maintenance', 'For administrators', '2026-12-01', '2026-12-31'), (2, 'Welcome', 'For operators', '2026-12-01', '2026-12-31');
            INSERT INTO UserNotificationInRole VALUES (1, 0), (2, 1);");
        using var site = new WebClientSite(api.Address);

        var audit = (await site.Open("LogAudit")).Page;
        // The audit page answers with the 403 page in place of the search form.
        Assert.Equal((true, false), (audit.Contains("403 Forbidden"), audit.Contains("logAuditSearch")));
        Assert.Equal(HttpStatusCode.Forbidden, (await site.Open("Admin/Roles")).Status);
        Assert.Contains("For operators", (await site.Open("UserNotifications/2/View")).Page);
        var refused = (await site.Open("UserNotifications/1/View")).Page;
        // The refused notification explains why and does not leak its content.
        Assert.Equal((true, false), (refused.Contains("is not meant for your roles"), refused.Contains("For administrators")));
    }

    [Fact]
    public async Task An_admin_page_merges_the_users_permissions_with_a_denial_winning_and_hides_ad_groups_when_unused()
    {
        // an administrator whose other role denies contracts (a permission of its own, outside the repository's)
        using var api = await Api(Administrator, @"
            INSERT INTO Role (RoleId, Name) VALUES (1, 'No contracts');
            INSERT INTO Permission (RoleId, ObjectType, Permitted) VALUES (1, 370, 0);
            INSERT INTO UserInRole VALUES (1, 1);");
        using var site = new WebClientSite(api.Address);

        // Administration pages still open, as the user remains an administrator.
        Assert.Equal(HttpStatusCode.OK, (await site.Open("Admin/Users")).Status);
        var (status, contracts) = await site.Open("Admin/Contracts");
        // The denial wins over the administrator's rights, and the 403 page names the permission
        // concerned.
        Assert.Equal((HttpStatusCode.Forbidden, true), (status, contracts.Contains("Repository_Contracts")));

        // Without the parameter update of the first test, both group pages redirect to the site
        // root. The Location may be relative, so it is resolved against the base address.
        foreach (var page in new[] { "Admin/ActiveDirectoryGroups", "Admin/ActiveDirectoryGroup/1" })
            Assert.Equal("/", new System.Uri(site.Client.BaseAddress, (await site.Client.GetAsync(page)).Headers.Location).AbsolutePath);
        Assert.DoesNotContain("ActiveDirectoryGroups", (await site.Open("Admin")).Page);
    }
}
