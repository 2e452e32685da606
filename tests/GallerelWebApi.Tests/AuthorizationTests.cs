/*
 * Checks GallerelAuthorization on a probe controller's two routes. Unknown users get 401 on an
 * authenticated route, and users without the administrator role get 403 on an administrator route.
 * Deleting the user's role, or the user, takes access away.
 */
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;
using Gallerel.WebApi.ApiControllers;
using Gallerel.WebApi.Attributes;
using Xunit;

namespace GallerelWebApi.Tests;

/// <summary>
/// Routes guarded as the program's controllers guard theirs (test code only).
/// </summary>
[RoutePrefix("api/AuthorizationProbe")]
public class AuthorizationProbeController : BaseApiController
{
    /// <summary>
    /// Guarded at the Authenticated level; the route replies with the current user's
    /// DomainUserName.
    /// </summary>
    [Route("Authenticated"), HttpGet, GallerelAuthorization(ProtectionLevels.Authenticated)]
    public HttpResponseMessage Authenticated() => Request.CreateResponse(HttpStatusCode.OK, currentUser.DomainUserName);

    [Route("Administrator"), HttpGet, GallerelAuthorization(ProtectionLevels.Administrator)]
    public HttpResponseMessage Administrator() => Request.CreateResponse(HttpStatusCode.OK, CurrentUserIsAdministrator);
}

public class AuthorizationTests
{
    [Fact]
    public async Task A_request_without_a_known_user_is_401_on_an_authenticated_route()
    {
        using var host = new WebApiHost(behindLicence: true);

        // Both no user at all and a user missing from the User table get 401.
        Assert.Equal(HttpStatusCode.Unauthorized, (await host.GetAsync("api/AuthorizationProbe/Authenticated", userName: null)).StatusCode);
        Assert.Equal(HttpStatusCode.Unauthorized, (await host.GetAsync("api/AuthorizationProbe/Authenticated", userName: @"GALLEREL\Stranger")).StatusCode);
    }

    [Fact]
    public async Task An_administrator_route_lets_administrators_through_and_forbids_other_users()
    {
        using var host = new WebApiHost(behindLicence: true);
        await host.GetAsync("api/IsAlive");
        host.Sql(@"INSERT INTO User (Domain, Name, DomainUserName) VALUES ('GALLEREL', 'Operator', 'GALLEREL\Operator')");

        // The host's default user passes the administrator route.
        Assert.Equal(HttpStatusCode.OK, (await host.GetAsync("api/AuthorizationProbe/Administrator")).StatusCode);
        // User names match whatever the case.
        Assert.Equal(HttpStatusCode.OK, (await host.GetAsync("api/AuthorizationProbe/Authenticated", @"gallerel\operator")).StatusCode);
        // Operator is known but has no role, so the request is forbidden rather than unauthorized.
        Assert.Equal(HttpStatusCode.Forbidden, (await host.GetAsync("api/AuthorizationProbe/Administrator", @"GALLEREL\Operator")).StatusCode);
    }

    [Fact]
    public async Task A_deleted_user_or_role_gives_no_access()
    {
        using var host = new WebApiHost(behindLicence: true);
        await host.GetAsync("api/IsAlive");

        // Deleting role 0 takes administrator rights from the default user, giving 403.
        host.Sql("UPDATE Role SET IsDeleted = 1 WHERE RoleId = 0");
        Assert.Equal(HttpStatusCode.Forbidden, (await host.GetAsync("api/AuthorizationProbe/Administrator")).StatusCode);

        // A deleted user counts as unknown: 401, even on the authenticated route.
        host.Sql("UPDATE User SET IsDeleted = 1 WHERE UserId = 1");
        Assert.Equal(HttpStatusCode.Unauthorized, (await host.GetAsync("api/AuthorizationProbe/Authenticated")).StatusCode);
    }
}
