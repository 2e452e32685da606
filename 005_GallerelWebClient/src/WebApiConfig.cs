using System.Web.Http;

namespace Gallerel.WebClient
{
    /// <summary>
    /// The client's own API: attribute routes, text bodies as strings, and api/{apiController}/...
    /// for RouteController, which passes the call on to the Web API.
    /// </summary>
    internal static class WebApiConfig
    {
        internal static void Register(HttpConfiguration config)
        {
            config.Formatters.Add(new StringInputFormatter());

            config.MapHttpAttributeRoutes();

            config.Routes.MapHttpRoute(
                name: "WebApiProxy",
                routeTemplate: "api/{apiController}/{*path}",
                defaults: new { controller = "Route", path = RouteParameter.Optional }
            );
        }
    }
}
