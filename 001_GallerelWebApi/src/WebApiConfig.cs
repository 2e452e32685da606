using System.Net.Http.Formatting;
using System.Web.Http;
using Gallerel.WebApi.Attributes;
using Gallerel.WebApi.Controllers;
using Gallerel.WebApi.Extensions;
using Gallerel.WebApi.Filters;

namespace Gallerel.WebApi
{
    internal static class WebApiConfig
    {
        internal static void Register(HttpConfiguration config) //Called from WebApiApplication on application start.
        {
            //Support for Content-type --> text/plain
            config.Formatters.Add(new StringInputFormatter());

            //Security settings and API Key handling.
            config.Filters.Add(new GallerelAuthorizationAttribute());
            config.Filters.Add(new ProductKeyFilter());

            //Enable CORS, needed for the environments that doesn't have an origin.
            config.SetCorsPolicyProviderFactory(new ImCorsPolicyFactory());
            config.EnableCors();

            //Enable AttributeRouting
            config.MapHttpAttributeRoutes(new CustomDirectRouteProvider());

            //Route to our Api controller with GET/POST Type.
            config.Routes.MapHttpRoute(
                name: "DefaultApiController",
                routeTemplate: "api/{controller}",
                defaults: new { id = string.Empty }
            );
        }
    }
}
