/*
 * Each test starts a Web API listener behind the licence and a Web Client site on its address,
 * then seeds data through the API, through SQL or through a browser form. The tests check
 * repository list, edit and add pages, permission-based refusals, export and import pages, the
 * export download's lifetime, and attachment responses, by status code, headers and substrings.
 * IDs are taken for granted from the insertion order into a fresh database.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;
using static GallerelWebApi.Tests.WebApiHost;

namespace GallerelWebClient.Tests;

/// <summary>
/// The repository administration pages, the repository edit pages, import and export, and
/// attachments, through a started Web Client and the Web API of the test.
/// </summary>
public class AdminRepositoryTests
{
    /// <summary>
    /// Wraps already-written JSON text as UTF-8 application/json content.
    /// </summary>
    private static StringContent Json(string json) => new(json, Encoding.UTF8, "application/json");

    [Fact]
    public async Task An_end_point_added_with_the_fields_of_its_page_is_stored_with_the_type_chosen()
    {
        using var api = new WebApiListener(behindLicence: true);
        using var site = new WebClientSite(api.Address);
        using var browser = new Browser();

        // The field names follow the page's model paths, so the nested EndPointType.EndPointTypeId
        // sets the type.
        Assert.Equal("Saved", await browser.Save(site.Client.BaseAddress + "Admin/EndPoint", ("Name", "Berth 4 gate"), ("EndPointType.EndPointTypeId", "2")));
        // The first end point in a fresh database has id 1.
        var endPoint = (await Read(api.Host.GetAsync("api/EndPoints/1"))).Reply.ToObject<JObject>();
        Assert.Equal(("Berth 4 gate", 2), ((string)endPoint["Name"], (int)endPoint["EndPointType"]["EndPointTypeId"]));
    }

    [Fact]
    public async Task Repository_pages_list_and_edit_their_items_and_add_one_without_an_id()
    {
        using var api = new WebApiListener(behindLicence: true);
        using var site = new WebClientSite(api.Address);
        // This POST also makes the first request, so the schema exists before the SQL below.
        Assert.Equal(HttpStatusCode.Created, (await site.Client.PostAsync("api/Systems", Json("{\"Name\":\"ERP\"}"))).StatusCode);
        // Category 1 and resource 1 back the Article and Resource pages. The parameter changed
        // here is what a new message type's DaysToKeepEvents starts from, as checked below.
        api.Host.Sql("INSERT INTO Category (Name) VALUES ('Queues'); INSERT INTO Resource (Name, CategoryId) VALUES ('Queue orders', 1); UPDATE SystemParameter SET Value = '45' WHERE [Key] = 'DaysToKeepMessageEventsDefault'");

        var (listStatus, list) = await site.Open("Admin/Systems");
        Assert.Equal((HttpStatusCode.OK, true), (listStatus, list.Contains("gallerel.list(document.getElementById('systems'), 'Systems'")));
        var (editStatus, edit) = await site.Open("Admin/System/1");
        Assert.Equal((HttpStatusCode.OK, true, true), (editStatus, edit.Contains("<h1>Edit System</h1>"), edit.Contains("'Systems', '1'")));
        Assert.Contains("<h1>Add System</h1>", (await site.Open("Admin/System")).Page);
        Assert.Contains("\"DaysToKeepEvents\":45", (await site.Open("Admin/MessageType")).Page);
        Assert.Contains("filter: 'In'", (await site.Open("Admin/EndPoints?filter=In")).Page);
        Assert.Contains("\"Name\":\"Queue orders\"", (await site.Open("Admin/Article?resourceId=1")).Page);

        var resource = (await site.Open("Admin/Resource/1")).Page;
        Assert.Equal((true, true), (resource.Contains("Resource Queue orders"), resource.Contains("<h2>Custom metadata</h2>")));
        Assert.Contains("'Resources/1/MonitorEvents'", (await site.Open("Admin/Resource/1?tab=history")).Page);
        // A resource id that was never added still gives a page with status OK.
        Assert.Equal(HttpStatusCode.OK, (await site.Open("Admin/Resource/9")).Status);
        foreach (var page in new[] { "Admin/Category/1", "Admin/Tags", "Admin/CustomMetaDatas", "Admin/Integration", "Admin/Service/1?showRelations=true" })
            Assert.Equal((page, HttpStatusCode.OK), (page, (await site.Open(page)).Status));

        // the repository's own edit pages are the administration's
        Assert.Contains("<h1>Edit System</h1>", (await site.Open("Repository/System/1/edit")).Page);
        Assert.Contains("<h1>Add Service</h1>", (await site.Open("Repository/Service/add")).Page);
        // An unknown repository type has no edit page and gives 404.
        Assert.Equal(HttpStatusCode.NotFound, (await site.Open("Repository/Nothing/add")).Status);
    }

    [Fact]
    public async Task Admin_pages_are_for_administrators_and_an_item_gets_the_custom_metadata_the_user_is_permitted()
    {
        const string Operator = @"GALLEREL\Operator";
        // The listener's User is the operator, while the Host calls below use their default user,
        // the administrator, to create the items.
        using var api = new WebApiListener(behindLicence: true) { User = Operator };
        await api.Host.SendJsonAsync(HttpMethod.Post, "api/Systems", new { Name = "ERP" });
        await api.Host.SendJsonAsync(HttpMethod.Post, "api/Services", new { Name = "Orders" });
        await api.Host.SendJsonAsync(HttpMethod.Post, "api/CustomMetaDatas", new { Name = "Owner", RepositoryTypes = 2 | 16, CustomValues = new object[0] });
        // Role 1 gets permission 100 on object type 300, with child permissions on 330 granted and
        // on 350 denied.
        api.Host.Sql(@"INSERT INTO Role (RoleId, Name) VALUES (1, 'Operators'); INSERT INTO User (UserId, Domain, Name, DomainUserName) VALUES (2, 'GALLEREL', 'Operator', 'GALLEREL\Operator');
            INSERT INTO UserInRole VALUES (2, 1); INSERT INTO Permission (PermissionId, RoleId, ObjectType, Permitted) VALUES (100, 1, 300, 1);
            INSERT INTO Permission (RoleId, ObjectType, Permitted, ParentPermissionId) VALUES (1, 330, 1, 100), (1, 350, 0, 100);");
        using var site = new WebClientSite(api.Address);

        // the operator may see systems, yet the administration of them is the administrators'
        foreach (var page in new[] { "Admin/Systems", "Admin/System/1", "Admin/Port" })
            Assert.Equal((page, HttpStatusCode.Forbidden), (page, (await site.Open(page)).Status));

        // the services' custom metadata is not asked for (the Web API would refuse it)
        var (systemStatus, system) = await site.Open("Repository/System/1/edit");
        var (serviceStatus, service) = await site.Open("Repository/Service/1/edit");
        // The system's edit page lists the Owner metadata, while the service's lists none.
        Assert.Equal((HttpStatusCode.OK, true), (systemStatus, system.Contains("Custom metadata: Owner")));
        Assert.Equal((HttpStatusCode.OK, true), (serviceStatus, service.Contains("Custom metadata: none")));
    }

    [Fact]
    public async Task The_export_file_of_chosen_items_downloads_within_60_seconds_and_an_import_page_shows_its_template()
    {
        using var api = new WebApiListener(behindLicence: true);
        using var site = new WebClientSite(api.Address);
        // The embedded file's content travels as base64 in the field's custom value.
        string file = Convert.ToBase64String(Encoding.UTF8.GetBytes("the flow"));
        await site.Client.PostAsync("api/CustomFields", Json("{\"Name\":\"Diagram\",\"ValueType\":{\"CustomFieldTypeId\":1,\"Name\":\"Embedded file\"},\"CustomValues\":[{\"Value\":\"flow.txt\",\"ContentType\":\"text/plain\",\"FileBase64\":\"" + file + "\",\"FileChanged\":true}]}"));
        await site.Client.PostAsync("api/CustomFields", Json("{\"Name\":\"Team\",\"ValueType\":{\"CustomFieldTypeId\":1,\"Name\":\"Embedded file\"},\"CustomValues\":[]}"));
        // Reads the Data of each field and joins them into a JSON array. Task.WhenAll keeps the
        // input order, so field 1 comes before field 2.
        string items = "[" + string.Join(",", await Task.WhenAll(new[] { 1, 2 }.Select(async id =>
            JObject.Parse(await site.Client.GetStringAsync($"api/CustomFields/{id}"))["Collection"]["Items"][0]["Data"].ToString()))) + "]";

        // Started before the export, so the wait at the end counts from when the file was made.
        var made = Stopwatch.StartNew();
        var export = await site.Client.PostAsync("Export/Items?type=COUSTOMFIELD", Json(items));
        // The export reply gives the download address in its first item's Href.
        string href = (string)JObject.Parse(await export.Content.ReadAsStringAsync())["Collection"]["Items"][0]["Href"];
        var download = await site.Client.GetAsync(href);
        var exported = JArray.Parse(await download.Content.ReadAsStringAsync());

        // The file name may be quoted in the header, hence the Trim before the prefix check.
        Assert.Equal(("application/json", "attachment", true), (download.Content.Headers.ContentType.MediaType, download.Content.Headers.ContentDisposition.DispositionType,
            download.Content.Headers.ContentDisposition.FileName.Trim('"').StartsWith("Export-COUSTOMFIELD-")));
        // the Web API complements the items: an embedded file travels as base64
        Assert.Equal(("Diagram", file, null, "Team"), ((string)exported[0]["Name"], (string)exported[0]["CustomValues"][0]["FileBase64"], (string)exported[0]["CustomValues"][0]["File"], (string)exported[1]["Name"]));
        var (unknown, unknownPage) = await site.Open("Export/Download?file=nothing");
        // An unknown file name gives 404 with the 60-second rule in its text.
        Assert.Equal((HttpStatusCode.NotFound, true), (unknown, unknownPage.Contains("download must begin within 60 seconds")));

        // Import portId 6 targets Systems, and the export page passes the type and the list's
        // resource name.
        Assert.Contains("gallerel.importItems(document.getElementById('import'), 'Systems'", (await site.Open("Import?portId=6")).Page);
        Assert.Contains("gallerel.exportItems(document.getElementById('export'), 'Systems', 'CONDITION'", (await site.Open("Export?type=CONDITION&id=1")).Page);

        // Waits until at least 61 seconds after the export began, after which the same href gives
        // 404.
        await Task.Delay(TimeSpan.FromSeconds(61) - made.Elapsed);
        Assert.Equal(HttpStatusCode.NotFound, (await site.Client.GetAsync(href)).StatusCode);
    }

    [Fact]
    public async Task An_attachment_is_shown_inline_when_it_is_a_web_safe_image_else_downloaded_under_its_name()
    {
        using var api = new WebApiListener(behindLicence: true);
        // There has been no request yet, so this one creates the schema before the SQL.
        await api.Host.GetAsync("api/IsAlive");
        api.Host.Sql("INSERT INTO CustomValue (Value, File, ContentType) VALUES ('dot.png', @png, 'image/png'), ('runbook.txt', @text, 'text/plain')",
            new { png = new byte[] { 0x89, 0x50, 0x4E, 0x47 }, text = Encoding.UTF8.GetBytes("restart") });
        using var site = new WebClientSite(api.Address);

        // The values get ids 1 and 2 in insertion order.
        var image = await site.Client.GetAsync("CustomValues/File/1");
        var text = await site.Client.GetAsync("CustomValues/File/2");

        // The image has no Content-Disposition, so it is shown inline, with the 4 stored bytes.
        Assert.Equal(("image/png", null, 4), (image.Content.Headers.ContentType.MediaType, image.Content.Headers.ContentDisposition, (await image.Content.ReadAsByteArrayAsync()).Length));
        // The text file is sent as an attachment named after the stored Value.
        Assert.Equal(("text/plain", "attachment", "runbook.txt", "restart"), (text.Content.Headers.ContentType.MediaType, text.Content.Headers.ContentDisposition.DispositionType,
            text.Content.Headers.ContentDisposition.FileName, await text.Content.ReadAsStringAsync()));
    }
}
