using System;
using System.Collections.Generic;
using System.Web.Mvc;

namespace Gallerel.WebClient.Attributes
{
    /// <summary>
    /// The breadcrumb of a page as the layout shows it.
    /// </summary>
    internal static class BreadcrumbExtensions
    {
        internal static MvcHtmlString ConvertBreadcrumb(this List<BreadcrumbNode> breadcrumbNodes, Uri webClientUrl) =>
            BreadcrumbAttribute.ConvertBreadcrumb(breadcrumbNodes, webClientUrl);
    }
}
