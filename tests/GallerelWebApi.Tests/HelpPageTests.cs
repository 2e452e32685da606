/*
 * Requests pages from the site that the HostedSite fixture starts once for the whole class,
 * through an HttpClient on its port. Page demands status 200 and returns the HTML, so the "Not
 * found" pages checked here also come back with 200.
 */
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Xunit;

namespace GallerelWebApi.Tests;

/// <summary>
/// The help pages as the started program serves them: MVC pages outside the product key check, so
/// they answer with the licence in force (every api/ route answers 426 there).
/// </summary>
public sealed class HelpPageTests : IClassFixture<HostedSite>
{
    private readonly HttpClient _client;

    public HelpPageTests(HostedSite site) => _client = new HttpClient { BaseAddress = new System.Uri($"http://127.0.0.1:{site.Port}/") };

    private async Task<string> Page(string path)
    {
        var response = await _client.GetAsync(path);
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        return await response.Content.ReadAsStringAsync();
    }

    [Fact]
    public async Task The_root_leads_to_the_help_index_and_its_list_of_routes()
    {
        // The index at the site root links to the route list.
        Assert.Contains("<a href=\"/Help/List\">Routes</a>", await Page(""));

        var list = await Page("Help/List");
        Assert.Contains("<h2 id=\"Users\">Users</h2>", list);
        // A route's help id joins the method and the path with dashes and adds its query parameter
        // after an underscore.
        Assert.Contains("<a href=\"/Help/Api/POST-api-Users_correlationId\">POST api/Users?correlationId={correlationId}</a>", list);
        // The help pages answer 200, while api/Users is refused with 426 on the same site.
        Assert.Equal((HttpStatusCode)426, (await _client.GetAsync("api/Users")).StatusCode);
    }

    [Fact]
    public async Task A_route_shows_its_parameters_body_model_and_samples_and_an_unknown_one_is_not_found()
    {
        var help = await Page("Help/Api/POST-api-Users_correlationId");
        Assert.Contains("<td class=\"parameter-name\">correlationId</td>", help);
        Assert.Contains("<a href=\"/Help/ResourceModel?modelName=User\">User</a>", help);
        // The body sample fills string properties with numbered sample strings, HTML-encoded in
        // the page.
        Assert.Contains("&quot;Domain&quot;: &quot;sample string 1&quot;", help);

        Assert.Contains("<h1>Not found</h1>", await Page("Help/Api/GET-api-Nothing"));
    }

    [Fact]
    public async Task A_model_shows_its_properties_and_an_unknown_one_is_not_found()
    {
        var model = await Page("Help/ResourceModel?modelName=Role");
        Assert.Contains("<td class=\"parameter-name\">Permissions</td>", model);
        // A collection property links to the help page of its item model.
        Assert.Contains("Collection of <a href=\"/Help/ResourceModel?modelName=User\">User</a>", model);

        Assert.Contains("<h1>Not found</h1>", await Page("Help/ResourceModel?modelName=Nothing"));
    }
}
