/*
 * xUnit tests that drive the Web Client through its own HTTP port. Each test builds a
 * WebApiListener, either licensed or unlicensed and sometimes with another User. It then starts a
 * WebClientSite against the listener's address and checks pages, error pages and the api proxy by
 * status and content. The using declarations dispose the site before the listener. The last test
 * builds no listener, so the site's Web API address is a free port with nothing listening on it.
 */
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;
using static GallerelWebApi.Tests.WebApiHost;

namespace GallerelWebClient.Tests;

/// <summary>
/// The Web Client's first pages and its API proxy, started as scripts/site starts it, against a Web
/// API that the test starts (behind the licence unless a test says otherwise); each test has a
/// Web Client of its own, so its pre-flight answers are not cached from another test.
/// </summary>
public class WebClientTests
{
    [Fact]
    public async Task Pages_behind_the_licence_show_the_user_and_the_error_pages_their_status()
    {
        using var api = new WebApiListener(behindLicence: true);
        using var site = new WebClientSite(api.Address);

        // Open follows redirects, so status is that of the final page.
        var (status, home) = await site.Open("Home");
        Assert.Equal(HttpStatusCode.OK, status);
        Assert.Contains(Administrator, home);
        Assert.Contains(">Administration</a>", home);
        Assert.Equal(HttpStatusCode.OK, (await site.Open("Dashboard")).Status);
        Assert.Contains(Administrator, (await site.Open("Account")).Page);
        // The login page is fetched without following redirects, because it answers 401 directly.
        Assert.Equal(HttpStatusCode.Unauthorized, (await site.Client.GetAsync("Account/Login")).StatusCode);
        // The answer is a JSON string, so trimming its quotes leaves the bare true.
        Assert.Equal("true", (await site.Open("IsAlive")).Page.Trim('"'));
        // The version is read from the JSON collection at Collection.Items[0].Data.Version.
        Assert.Equal("1.0.0.0", (string)JObject.Parse((await site.Open("Information")).Page)["Collection"]["Items"][0]["Data"]["Version"]);

        // the licence text is the licence server's: it refuses every key, and About shows that
        var about = await site.Open("Home/About");
        // Status and content are compared as one tuple, so a failure shows both values.
        Assert.Equal((HttpStatusCode.InternalServerError, true), (about.Status, about.Page.Contains("(426)")));

        // the error pages: their status and message; a 401 goes home when the settings answer again
        var (notFound, notFoundPage) = await site.Open("Error?statusCode=404&messageEncoded=No%2520such%2520view");
        Assert.Equal((HttpStatusCode.NotFound, true, true), (notFound, notFoundPage.Contains("404 Not Found"), notFoundPage.Contains("No such view")));
        // A negative status code still produces a 403, shown together with the message for the
        // current user.
        var (forbidden, forbiddenPage) = await site.Open("Error?statusCode=-403&you=true");
        Assert.Equal((HttpStatusCode.Forbidden, true), (forbidden, forbiddenPage.Contains("denied to you")));
        // GetAsync is used here instead of Open so the 302 and its Location can be read before any
        // redirect is followed.
        Assert.Equal("/", (await site.Client.GetAsync("Error?statusCode=401")).Headers.Location.OriginalString);
        Assert.Equal(HttpStatusCode.NotFound, (await site.Open("Nothing/Here")).Status);
    }

    [Fact]
    public async Task The_api_proxy_passes_calls_on_to_the_web_api_with_their_status_and_etag()
    {
        using var api = new WebApiListener(behindLicence: true);
        using var site = new WebClientSite(api.Address);
        StringContent Json(string json) => new(json, Encoding.UTF8, "application/json");

        // "erp" differs from "ERP" only in letter case, and the second POST is expected to be
        // refused with 400.
        Assert.Equal(HttpStatusCode.Created, (await site.Client.PostAsync("api/Systems", Json("{\"Name\":\"ERP\"}"))).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await site.Client.PostAsync("api/Systems", Json("{\"Name\":\"erp\"}"))).StatusCode);
        // Each listener starts its own host, so the first system created is expected at id 1.
        Assert.Equal(HttpStatusCode.OK, (await site.Client.PutAsync("api/Systems/1", Json("{\"Name\":\"ERP 2\"}"))).StatusCode);

        var read = await site.Client.GetAsync("api/Systems/1");
        Assert.Contains("ERP 2", await read.Content.ReadAsStringAsync());
        var again = new HttpRequestMessage(HttpMethod.Get, "api/Systems/1");
        // The ETag from the proxied response is sent back; the listener forwards If-None-Match, so
        // the host answers 304.
        again.Headers.IfNoneMatch.Add(read.Headers.ETag);
        Assert.Equal(HttpStatusCode.NotModified, (await site.Client.SendAsync(again)).StatusCode);

        Assert.Equal(HttpStatusCode.OK, (await site.Client.DeleteAsync("api/Systems/1")).StatusCode);
        var list = await site.Client.GetAsync("api/Systems");
        // The header's values are joined in case there are several; after the delete the count is
        // 0.
        Assert.Equal("0", string.Join("", list.Headers.GetValues("X-Unfiltered-Number-Of-Items")));
        // Id 9 was never created.
        Assert.Equal(HttpStatusCode.NotFound, (await site.Client.GetAsync("api/Systems/9")).StatusCode);
    }

    [Fact]
    public async Task A_refused_product_key_shows_the_product_key_invalid_page()
    {
        using var api = new WebApiListener(behindLicence: false);
        using var site = new WebClientSite(api.Address);

        var (status, page) = await site.Open("Dashboard");

        // HttpStatusCode has no member named for 426, so the number is cast.
        Assert.Equal((HttpStatusCode)426, status);
        Assert.Contains("Product Key Invalid", page);
    }

    [Fact]
    public async Task A_user_the_web_api_does_not_know_gets_the_unauthorized_page()
    {
        // Every request reaches the host signed in as a user it holds no record of.
        using var api = new WebApiListener(behindLicence: true) { User = @"GALLEREL\Stranger" };
        using var site = new WebClientSite(api.Address);

        var (status, page) = await site.Open("Home");

        Assert.Equal((HttpStatusCode.Unauthorized, true), (status, page.Contains("Unauthorized")));
    }

    [Fact]
    public async Task Only_a_member_of_role_0_is_an_administrator()
    {
        using var api = new WebApiListener(behindLicence: true) { User = @"GALLEREL\Operator" };
        // One call goes through the host before the rows are inserted, and the site starts only
        // after they exist, so its first page already sees Operator.
        await api.Host.GetAsync("api/IsAlive");
        // Operator belongs only to role 1, never to role 0.
        api.Host.Sql(@"INSERT INTO Role (RoleId, Name) VALUES (1, 'Operators'); INSERT INTO User (UserId, Domain, Name, DomainUserName) VALUES (2, 'GALLEREL', 'Operator', 'GALLEREL\Operator'); INSERT INTO UserInRole VALUES (2, 1);");
        using var site = new WebClientSite(api.Address);

        var (status, page) = await site.Open("Home");

        Assert.Equal((HttpStatusCode.OK, false), (status, page.Contains(">Administration</a>")));
    }

    [Fact]
    public async Task Without_an_answering_web_api_a_page_shows_the_web_api_error_page()
    {
        // No listener is started on this port, so every call the site makes to the Web API fails
        // to connect.
        using var site = new WebClientSite($"http://127.0.0.1:{FreePort()}/");

        var (status, page) = await site.Open("Home");

        Assert.Equal((HttpStatusCode.ServiceUnavailable, true), (status, page.Contains("An error occurred while communicating with the Web API")));
    }
}
