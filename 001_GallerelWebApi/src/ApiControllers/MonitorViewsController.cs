using System.Web.Http;
using Gallerel.WebApi.Attributes;

namespace Gallerel.WebApi.ApiControllers
{
    /// <summary>
    /// The monitor views; the status board links to them by RoutePrefix.
    /// </summary>
    [RoutePrefix("api/MonitorViews")]
    [GallerelAuthorization(ProtectionLevels.Authenticated)]
    public class MonitorViewsController : BaseApiController
    {
        /// <summary>
        /// The resource segment without the "api/" part that the route attribute adds.
        /// </summary>
        internal static string RoutePrefix = "MonitorViews";
    }
}
