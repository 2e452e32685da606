/*
 * Sets MVC routing: .axd handler requests are left alone, and other paths map as
 * controller/action, defaulting to Home/Index, with controllers looked up only in
 * Gallerel.WebApi.Controllers.
 */
using System.Web.Mvc;
using System.Web.Routing;

namespace Gallerel.WebApi
{
    public class RouteConfig
    {
        public static void RegisterRoutes(RouteCollection routes)
        {
            routes.IgnoreRoute("{resource}.axd/{*pathInfo}");

            routes.MapRoute(
                name: "Default",
                url: "{controller}/{action}",
                defaults: new { controller = "Home", action = "Index" },
                namespaces: new[] { "Gallerel.WebApi.Controllers" }
            );
        }
    }
}
