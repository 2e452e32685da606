/*
 * Checks that a route declared on a virtual action of an abstract base controller is served under
 * the derived controller's RoutePrefix. The probe controller gets the action only by inheritance.
 * The test expects api/InheritedRouteProbe/Inherited to answer OK.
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
/// A route declared on a virtual action of a base controller, as BaseRepositoryApiController does (test code only).
/// </summary>
public abstract class InheritedRouteProbeBase : BaseApiController
{
    /// <summary>
    /// Open to any caller through ProtectionLevels.None; the action replies with the runtime type
    /// name, so a call through the derived controller reports that controller's name.
    /// </summary>
    [Route("Inherited"), HttpGet, GallerelAuthorization(ProtectionLevels.None)]
    public virtual HttpResponseMessage Inherited() => Request.CreateResponse(HttpStatusCode.OK, GetType().Name);
}

/// <summary>
/// The class body is empty, so its only route is the one inherited from the base.
/// </summary>
[RoutePrefix("api/InheritedRouteProbe")]
public class InheritedRouteProbeController : InheritedRouteProbeBase
{
}

public class RoutingTests
{
    [Fact]
    public async Task A_route_inherited_from_a_base_controller_is_served_once_under_the_derived_prefix()
    {
        using var host = new WebApiHost(behindLicence: true);

        var response = await host.GetAsync("api/InheritedRouteProbe/Inherited");

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
    }
}
