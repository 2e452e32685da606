/*
 * Builds an HTML breadcrumb trail after a controller action runs and stores it in
 * ViewBag.Breadcrumb. BreadcrumbAttribute keeps the crumb labels given to its constructor.
 * OnActionExecuted derives up to two links from the route's controller and id, and pairs them with
 * the labels by position into BreadcrumbNode objects. ConvertBreadcrumb then renders those nodes
 * as an ordered list. Labels come only from the attribute; links come only from the current route.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Mvc;
using IBSS.Libraries.Common.Generic;
using Gallerel.WebClient.Controllers;

namespace Gallerel.WebClient.Attributes
{
	/// <summary>
	///     Breadcrumb Node
	/// </summary>
	internal class BreadcrumbNode
	{
		/// <summary>
		///     Constructor
		/// </summary>
		public BreadcrumbNode()
		{
		}

		/// <summary>
		///     Constructor 2
		/// </summary>
		public BreadcrumbNode(string name)
		{
			Name = name;
		}

		/// <summary>
		///     Constructor 3
		/// </summary>
		/// <param name="name"></param>
		/// <param name="link"></param>
		public BreadcrumbNode(string name, string link)
		{
			Name = name;
			Link = link;
		}

		/// <summary>
		///     Name of Node
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		///     Url for Node
		/// </summary>
		public string Link { get; set; }
	}


	/// <summary>
	///     Breadcrumb Attribute
	/// </summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, Inherited = true, AllowMultiple = false)]
	public class BreadcrumbAttribute : ActionFilterAttribute
	{
		/// <summary>
		/// Crumb labels in display order; with the parameterless constructor this stays empty, so
		/// the filter stores an empty breadcrumb.
		/// </summary>
		private readonly List<string> _breadcrumbs = new List<string>();

		/// <summary>
		///     Constructor
		/// </summary>
		public BreadcrumbAttribute()
		{
		}

		/// <summary>
		///     Constructor 2
		/// </summary>
		/// <param name="breadcrumbs"></param>
		public BreadcrumbAttribute(params string[] breadcrumbs)
		{
			_breadcrumbs = breadcrumbs.ToList();
		}

		/// <summary>
		///     Build and add breadcrumb HTML
		/// </summary>
		/// <param name="filterContext"></param>
		public override void OnActionExecuted(ActionExecutedContext filterContext)
		{
			// Exact base-type comparison: only controllers that derive directly from
			// BaseController get a breadcrumb, and a subclass of such a controller is skipped.
			if (filterContext.Controller.GetType().BaseType == typeof(BaseController))
			{
				var controller = (BaseController) filterContext.Controller;
				var links = new List<string>();
				var oControllerName = filterContext.RouteData.Values["controller"].ToString();

				// Home maps to the site root; any other controller gets "/Name" and, when the
				// route has an id, "/Name/id". Example: controller Orders with id 5 gives
				// "/Orders" then "/Orders/5".
				if (Strings.Compare(oControllerName, "Home"))
					links.Add("/");
				else
				{
					links.Add("/" + oControllerName);

					var oId = filterContext.RouteData.Values["id"];
					if (oId != null)
						links.Add($"/{oControllerName}/{oId}");
				}


				var breadcrumbNodes = new List<BreadcrumbNode>();
				var counter = 0;
				foreach (var breadcrumb in _breadcrumbs)
				{
					var node = new BreadcrumbNode {Name = breadcrumb};
					breadcrumbNodes.Add(node);

					// Labels beyond the available links get no Link: with labels ("Orders",
					// "Detail", "Edit") and the two links above, "Edit" stays unlinked.
					if (links.Count > counter)
						node.Link = links[counter];

					counter++;
				}

				// Save for real BreadCrumb.
				controller.ViewBag.Breadcrumb = ConvertBreadcrumb(breadcrumbNodes, controller.WebClientUrl);
			}
		}

		/// <summary>
		///     Create HTML Breadcrumb from BreadcrumbNode list
		/// </summary>
		/// <param name="breadcrumbNodes"></param>
		/// <param name="webClientUrl"></param>
		/// <returns></returns>
		internal static MvcHtmlString ConvertBreadcrumb(List<BreadcrumbNode> breadcrumbNodes, Uri webClientUrl)
		{
			var breadcrumbBuilder = new StringBuilder();

			// Null or empty input yields an empty string rather than an empty list element.
			if ((breadcrumbNodes != null) && (breadcrumbNodes.Count > 0))
			{
				breadcrumbBuilder.Append("<ol class=\"breadcrumb\">");

				// Every node but the last is rendered here; the last is always rendered below as
				// the active item without a link, whatever its Link holds.
				foreach (var breadcrumbNode in breadcrumbNodes.Take(breadcrumbNodes.Count - 1))
				{
					if (string.IsNullOrWhiteSpace(breadcrumbNode.Link))
						breadcrumbBuilder.AppendFormat("<li class=\"breadcrumb-item\">{0}</li>",
							HttpUtility.HtmlEncode(breadcrumbNode.Name));
					else
					{
						var oWebClientUrl = webClientUrl.ToString();

						// Drops one trailing slash from the base so that joining it to a rooted
						// link does not double the slash: a base ending in "/app/" plus "/Orders"
						// gives ".../app/Orders".
						if (oWebClientUrl.EndsWith("/") && breadcrumbNode.Link.StartsWith("/"))
							oWebClientUrl = oWebClientUrl.Substring(0, oWebClientUrl.Length - 1);

						var link = oWebClientUrl + breadcrumbNode.Link;
						// The URL and the name are encoded differently because one sits in an
						// attribute value and the other in element text.
						breadcrumbBuilder.AppendFormat("<li class=\"breadcrumb-item\"><a href=\"{0}\">{1}</a></li>", HttpUtility.HtmlAttributeEncode(link),
							HttpUtility.HtmlEncode(breadcrumbNode.Name));
					}
				}

				breadcrumbBuilder.AppendFormat("<li class=\"breadcrumb-item active\">{0}</li>",
					HttpUtility.HtmlEncode(breadcrumbNodes.Last().Name));
				breadcrumbBuilder.Append("</ol>");
			}


			return new MvcHtmlString(breadcrumbBuilder.ToString());
		}
	}
}
