/*
 * Sets up URL routing: skips .axd handler requests, maps attribute routes, adds two Repository
 * shortcuts for add and edit, and ends with the conventional controller/action/id route limited to
 * the Controllers namespace.
 */
using System.Web.Mvc;
using System.Web.Routing;

namespace Gallerel.WebClient
{
    public class RouteConfig
    {
        public static void RegisterRoutes(RouteCollection routes)
        {
            routes.IgnoreRoute("{resource}.axd/{*pathInfo}");

            routes.MapMvcAttributeRoutes();

			// For example, /Repository/Service/add reaches Repository.Edit with item "Service" and
			// no id.
			routes.MapRoute(
				name: "AddService",
				url: "Repository/{item}/add",
				defaults: new { controller = "Repository", action = "Edit", item = UrlParameter.Optional, id = UrlParameter.Optional, name = UrlParameter.Optional, type = UrlParameter.Optional }
			);

			// For example, /Repository/Service/5/edit reaches Repository.Edit with item "Service"
			// and id "5". Both shortcuts must come before Default, because routes match in order
			// and Default would otherwise read "Service" as the action.
			routes.MapRoute(
				name: "EditService",
				url: "Repository/{item}/{id}/edit",
				defaults: new { controller = "Repository", action = "Edit", item = UrlParameter.Optional, id = UrlParameter.Optional, name = UrlParameter.Optional, type = UrlParameter.Optional }
			);

			routes.MapMvcAttributeRoutes();

			// The namespaces list limits controller lookup for this route to
			// Gallerel.WebClient.Controllers.
			routes.MapRoute(
                name: "Default",
                url: "{controller}/{action}/{id}",
                defaults: new { controller = "Home", action = "Index", id = UrlParameter.Optional }, 
				namespaces: new[] { "Gallerel.WebClient.Controllers"}
            );
        }
    }
}
