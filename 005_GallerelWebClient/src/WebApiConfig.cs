using System.Web.Http;
using Newtonsoft.Json;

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

            // as the Web API's start sets them: the model's [Serializable] types are written by their properties
            config.Formatters.JsonFormatter.SerializerSettings = new JsonSerializerSettings
            {
                DateTimeZoneHandling = DateTimeZoneHandling.Utc,
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore
            };

            config.MapHttpAttributeRoutes();

            config.Routes.MapHttpRoute(
                name: "WebApiProxy",
                routeTemplate: "api/{apiController}/{*path}",
                defaults: new { controller = "Route", path = RouteParameter.Optional }
            );
        }
    }
}
