/*
 * Drives the repository settings routes through an in-process WebApiHost created behind the
 * licence, with a fresh host for each test. Bodies are posted as JSON, and replies come back
 * through the static Read helper, whose Reply is turned into model objects or JObjects. Rows the
 * routes cannot create are seeded with host.Sql. A test that seeds rows before making any other
 * request first calls api/IsAlive. Each test follows one resource from creation, through the
 * rejection of a duplicate name and its lookups, to its removal.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Gallerel.Model.Config;
using Newtonsoft.Json.Linq;
using Xunit;
using static GallerelWebApi.Tests.WebApiHost;

namespace GallerelWebApi.Tests;

/// <summary>
/// Article tags, BPMs, domains, display fields, stylesheets, end point types and log agents through
/// their routes, behind the licence.
/// </summary>
public class RepositorySettingsTests
{
    /// <summary>
    /// Tag names are expected to be unique regardless of case, so "urgent" is refused once "Urgent"
    /// exists. Clear is expected to drop a tag's links to articles but keep the tag, and HardDelete
    /// to remove the tag outright.
    /// </summary>
    [Fact]
    public async Task Manage_article_tags_and_see_where_they_are_used()
    {
        using var host = new WebApiHost(behindLicence: true);
        var urgent = (await Read(host.SendJsonAsync(HttpMethod.Post, "api/ArticleTags", new ArticleTag { Name = "Urgent" }))).Reply.ToObject<ArticleTag>();
        await host.SendJsonAsync(HttpMethod.Post, "api/ArticleTags", new ArticleTag { Name = "Billing" });
        Assert.Equal(HttpStatusCode.BadRequest, (await host.SendJsonAsync(HttpMethod.Post, "api/ArticleTags", new ArticleTag { Name = "urgent" })).StatusCode);
        // No route creates articles here, so the article and its link to Urgent are written in
        // SQL; the link row gives article 1 first and the tag id second.
        host.Sql("INSERT INTO Article (ArticleId, Title) VALUES (1, 'Restart the queue'); INSERT INTO ArticleTagInArticle VALUES (1, @id);", new { id = urgent.ArticleTagId });

        var found = (await Read(host.GetAsync("api/ArticleTags/Search?includeUses=true"))).Reply.ToObject<List<JObject>>();
        // With includeUses each tag carries a Usage array of the articles it is linked to; Single
        // also fails if Urgent were listed twice.
        Assert.Equal("Restart the queue", (string)found.Single(t => (string)t["Name"] == "Urgent")["Usage"][0]["Title"]);

        await host.SendAsync(HttpMethod.Delete, $"api/ArticleTags/{urgent.ArticleTagId}/Clear");
        found = (await Read(host.GetAsync("api/ArticleTags/Search?includeUses=true"))).Reply.ToObject<List<JObject>>();
        Assert.Equal(2, found.Count);
        // After Clear both tags are still listed, and their Usage is expected as an explicit JSON
        // null rather than an empty array.
        Assert.All(found, t => Assert.Equal(JTokenType.Null, t["Usage"].Type));

        await host.SendAsync(HttpMethod.Delete, $"api/ArticleTags/{urgent.ArticleTagId}/HardDelete");
        // Even with includeDeleted only Billing comes back, which tells a hard delete apart from a
        // soft one.
        Assert.Equal(new[] { "Billing" }, (await Read(host.GetAsync("api/ArticleTags/Search?includeDeleted=true"))).Reply.ToObject<List<ArticleTag>>().Select(t => t.Name));
    }

    /// <summary>
    /// The same flow runs against both routes, because both take a Name and a Description;
    /// anonymous bodies avoid needing a model type per route.
    /// </summary>
    [Theory]
    [InlineData("BPMs")]
    [InlineData("Domains")]
    public async Task Manage_BPMs_and_domains(string route)
    {
        using var host = new WebApiHost(behindLicence: true);
        var first = (await Read(host.SendJsonAsync(HttpMethod.Post, $"api/{route}", new { Name = "Order to cash", Description = "O2C" }))).Reply.ToObject<JObject>();
        // The id property is named differently per route, so the first reply property whose name
        // ends in Id is taken as the key.
        int id = (int)first.Properties().First(p => p.Name.EndsWith("Id")).Value;

        // The name differs only in case from the existing one, so the post is expected to be
        // refused.
        Assert.Equal(HttpStatusCode.BadRequest, (await host.SendJsonAsync(HttpMethod.Post, $"api/{route}", new { Name = "ORDER TO CASH" })).StatusCode);
        // Duplicate takes the new name from the body and is expected to copy Description ("O2C")
        // from the source.
        var copy = (await Read(host.SendJsonAsync(HttpMethod.Post, $"api/{route}/{id}/Duplicate", new { Name = "Order to cash (copy)" }))).Reply.ToObject<JObject>();
        Assert.Equal("O2C", (string)copy["Description"]);

        await host.SendAsync(HttpMethod.Delete, $"api/{route}/{id}");
        // Once the original is deleted, the list holds only the copy, so deleting the source does
        // not take its duplicate with it.
        Assert.Equal(new[] { "Order to cash (copy)" }, (await Read(host.GetAsync($"api/{route}"))).Reply.ToObject<List<JObject>>().Select(b => (string)b["Name"]));
        Assert.Equal(HttpStatusCode.NotFound, (await host.GetAsync($"api/{route}/999")).StatusCode);
    }

    [Fact]
    public async Task List_display_fields_by_view_type_and_their_defaults_and_configure_them()
    {
        using var host = new WebApiHost(behindLicence: true);
        // The host is woken before any rows are seeded with SQL.
        await host.GetAsync("api/IsAlive");
        // One event detail and one resource detail are seeded, each with one display field linked
        // through EventDetailId or ResourceDetailId respectively.
        host.Sql(@"INSERT INTO EventDetail (EventDetailId, Name, DisplayName) VALUES (1, 'LogDateTime', 'Log Date Time');
                   INSERT INTO ResourceDetail (ResourceDetailId, Name, DisplayName) VALUES (1, 'StatusCode', 'Status');
                   INSERT INTO DisplayField (DisplayFieldId, Name, DisplayFieldType, EventDetailId) VALUES (1, 'Logged', 1, 1);
                   INSERT INTO DisplayField (DisplayFieldId, Name, DisplayFieldType, ResourceDetailId) VALUES (2, 'Status', 10, 1);");

        var logFields = (await Read(host.GetAsync("api/DisplayFields?viewType=LogView"))).Reply.ToObject<List<DisplayField>>();
        // The LogView list is expected to hold only the event-detail field, with its EventDetail
        // filled in.
        Assert.Equal("Log Date Time", Assert.Single(logFields).EventDetail.DisplayName);
        Assert.Equal("Status", Assert.Single((await Read(host.GetAsync("api/DisplayFields?viewType=MonitorView"))).Reply.ToObject<List<DisplayField>>()).Name);
        // All returns both seeded fields, counted through the raw Collection.Items.
        Assert.Equal(2, (await Read(host.GetAsync("api/DisplayFields?viewType=All"))).Reply.Collection.Items.Count);
        // Default for MonitorView is expected to hold six entries; among them, the entry for the
        // StatusCode detail carries the seeded name Status.
        var defaults = (await Read(host.GetAsync("api/DisplayFields/Default?viewType=MonitorView"))).Reply.ToObject<List<DisplayField>>();
        Assert.Equal(6, defaults.Count);
        Assert.Equal("Status", defaults.Single(d => d.ResourceDetail.Name == "StatusCode").Name);

        // The configuration reuses the field list just read from the server, so its fields carry
        // server ids.
        var configuration = new DisplayFieldConfiguration { Name = "Operators", ViewType = DisplayFieldViewType.LogView, DisplayFields = logFields };
        var (created, reply) = await Read(host.SendJsonAsync(HttpMethod.Post, "api/DisplayFieldConfigurations", configuration));
        Assert.Equal(HttpStatusCode.Created, created);
        Assert.Equal("Logged", Assert.Single(reply.ToObject<DisplayFieldConfiguration>().DisplayFields).Name);
        // Posting the same configuration a second time, under the same name, is expected to be
        // refused.
        Assert.Equal(HttpStatusCode.BadRequest, (await host.SendJsonAsync(HttpMethod.Post, "api/DisplayFieldConfigurations", configuration)).StatusCode);
        // A configuration saved for LogView is not listed when MonitorView is asked for.
        Assert.Empty((await Read(host.GetAsync("api/DisplayFieldConfigurations?viewType=MonitorView"))).Reply.Collection.Items);
    }

    [Fact]
    public async Task Manage_stylesheets_and_get_one_ready_to_transform()
    {
        using var host = new WebApiHost(behindLicence: true);
        await host.GetAsync("api/IsAlive");
        // Two message types are seeded; the stylesheet below links only to id 5, by id alone.
        host.Sql("INSERT INTO MessageType (MessageTypeId, Name) VALUES (5, 'Order'), (6, 'Invoice')");
        var order = new Stylesheet { Name = "Order as HTML", Template = "<xsl:stylesheet/>", MessageTypes = new List<MessageType> { new() { MessageTypeId = 5 } } };

        var saved = (await Read(host.SendJsonAsync(HttpMethod.Post, "api/Stylesheets", order))).Reply.ToObject<Stylesheet>();
        // Posting the identical stylesheet again is refused, which leaves only one stylesheet
        // saved.
        Assert.Equal(HttpStatusCode.BadRequest, (await host.SendJsonAsync(HttpMethod.Post, "api/Stylesheets", order)).StatusCode);

        // The template route returns the Template text as a JSON string.
        Assert.Equal("<xsl:stylesheet/>", (await Read(host.GetAsync($"api/Stylesheets/{saved.StylesheetId}/template"))).Reply.ToObject<string>());
        // ToTransform is expected to fill in the linked message type's Name, even though only its
        // id was posted.
        Assert.Equal("Order", Assert.Single((await Read(host.GetAsync($"api/Stylesheets/{saved.StylesheetId}/ToTransform"))).Reply.ToObject<Stylesheet>().MessageTypes).Name);
        Assert.Single((await Read(host.GetAsync("api/Stylesheets/ByMessageType?messageTypeId=5"))).Reply.Collection.Items);
        // Type 6 has no stylesheet, so the filter by message type gives an empty list rather than
        // every stylesheet.
        Assert.Empty((await Read(host.GetAsync("api/Stylesheets/ByMessageType?messageTypeId=6"))).Reply.Collection.Items);
    }

    [Fact]
    public async Task List_end_point_types()
    {
        // Nothing is seeded here: the end point types come from the host's own data.
        using var host = new WebApiHost(behindLicence: true);

        // A page of 100 items is asked for so that FILE is within the returned page.
        var types = (await Read(host.GetAsync("api/EndPointTypes?numberOfItems=100"))).Reply.ToObject<List<EndPointType>>();

        Assert.Contains(types, t => t.Name == "FILE");
        // The test expects the type with id 3 to be named HTTP.
        Assert.Equal("HTTP", (await Read(host.GetAsync("api/EndPointTypes/3"))).Reply.ToObject<EndPointType>().Name);
    }

    [Fact]
    public async Task Manage_log_agents_and_their_status_codes()
    {
        using var host = new WebApiHost(behindLicence: true);
        var agent = (await Read(host.SendJsonAsync(HttpMethod.Post, "api/LogAgents", new LogAgent { Name = "BizTalk", LogAgentValueId = 42 }))).Reply.ToObject<LogAgent>();
        // LogAgentValueId must be unique across agents, so a second agent with value 42 is refused
        // even under another name.
        Assert.Equal(HttpStatusCode.BadRequest, (await host.SendJsonAsync(HttpMethod.Post, "api/LogAgents", new LogAgent { Name = "Other", LogAgentValueId = 42 })).StatusCode);

        Assert.Equal(agent.LogAgentId, (await Read(host.GetAsync("api/LogAgents/GetByValueId?logAgentValueId=42"))).Reply.ToObject<LogAgent>().LogAgentId);
        // Without an agent id, value 42 counts as taken.
        Assert.False((await Read(host.GetAsync("api/LogAgents/IsValueIdAvailable?valueId=42"))).Reply.ToBolean());
        // Asked for on behalf of the agent that already holds 42, the same value counts as
        // available, so an agent may keep its own value id.
        Assert.True((await Read(host.GetAsync($"api/LogAgents/{agent.LogAgentId}/IsValueIdAvailable?valueId=42"))).Reply.ToBolean());
        // An empty valueId is expected to be rejected with BadRequest rather than answered.
        Assert.Equal(HttpStatusCode.BadRequest, (await host.GetAsync("api/LogAgents/IsValueIdAvailable?valueId=")).StatusCode);

        // Two status codes are seeded for the agent, one per LogStatus value.
        host.Sql("INSERT INTO LogStatusCode (LogAgentId, LogStatus, Description) VALUES (@id, 0, 'OK'), (@id, 1, 'Failed')", new { id = agent.LogAgentId });
        // The logStatus filter keeps only the code with LogStatus 1, "Failed".
        Assert.Equal("Failed", Assert.Single((await Read(host.GetAsync($"api/LogAgents/{agent.LogAgentId}/LogStatusCodes?logStatus=1"))).Reply.ToObject<List<LogStatusCode>>()).Description);

        // an agent chosen without its status codes is exported once
        var exported = (await Read(host.SendJsonAsync(HttpMethod.Post, "api/Export/LOGAGENT", new[] { new LogAgent { LogAgentId = agent.LogAgentId, Name = "BizTalk", LogAgentValueId = 42 } }))).Reply.ToObject<List<LogAgent>>();
        Assert.Equal(agent.LogAgentId, Assert.Single(exported).LogAgentId);
    }
}
