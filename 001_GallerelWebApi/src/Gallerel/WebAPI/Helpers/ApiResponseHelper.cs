/*
 * Builds links to single configuration items for API responses. GetHrefForItem maps an item's type
 * to a controller route prefix, takes the API base from the X-Gallerel-WebClient-API request
 * header or else from the application's "~/api/" path, and joins them as base, prefix and id. It
 * returns null for anything that is not an IConfigItem, has no id, has an unmapped type, or yields
 * a string that Uri cannot parse.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Routing;
using Microsoft.VisualBasic;
using Gallerel.Model.Config;
using Gallerel.Model.Config.Interfaces;
using Gallerel.Model.Config.Types;
using Gallerel.WebAPI.Controllers;
using System;
using System.Linq;

namespace Gallerel.WebAPI.Helpers
{
    /// <summary>
    /// Used with HateOS
    /// </summary>
    public class ApiResponseHelper
    {
        private readonly IHttpContextAccessor _httpContextAccessor;
        private readonly IUrlHelperFactory _urlHelperFactory;

        public ApiResponseHelper(IHttpContextAccessor httpContextAccessor, IUrlHelperFactory urlHelperFactory)
        {
            _httpContextAccessor = httpContextAccessor;
            _urlHelperFactory = urlHelperFactory;
        }

        public Uri GetHrefForItem(object item, ActionContext actionContext)
        {
            var baseItem = item as IConfigItem;

            // Only config items
            if (baseItem != null)
            {
                var id = baseItem.GetItemId();

                if (id.HasValue)
                {
                    string? route = null;
                    ConfigItemTypes configItemType = baseItem.GetConfigItemType();
                    // Only MonitorView is mapped; every other item type leaves route null and gets
                    // no link.
                    switch (configItemType)
                    {
                        case ConfigItemTypes.MonitorView:
                            route = MonitorViewsController.RoutePrefix;
                            break;
                    }

                    if (route != null)
                    {
                        var xGallerelClientWebApiHeader = "X-Gallerel-WebClient-API";

                        string apiRoute;

                        // X-Gallerel-WebClient-API header is used to set the API url from the client, used for links to the webclient
                        if (actionContext.HttpContext.Request.Headers.TryGetValue(xGallerelClientWebApiHeader, out var gallerelClientWebApiHeaders))
                        {
                            // X-Gallerel-WebClient-API header is used to set the API url from the client, used for links to the webclient
                            // we only chake the value from first header value, as there can only be one
                            apiRoute = gallerelClientWebApiHeaders.First();
                        }
                        else
                        {
                            // https://stackoverflow.com/questions/49878675/asp-net-core-web-api-get-routing-template-from-url
                            IUrlHelper urlHelper = _urlHelperFactory.GetUrlHelper(actionContext);
                            // Content resolves "~/api/" against the request's path base, so an app
                            // hosted under a sub-path gets that prefix in the link.
                            apiRoute = urlHelper.Content("~/api/");
                        }

                        apiRoute = AddEndingSlashIfNotExists(apiRoute);

                        var hRef = $"{route}/{id}";
                        string result = apiRoute + hRef;

                        // RelativeOrAbsolute accepts both the relative path built without the
                        // header and an absolute URL taken from the header.
                        if (Uri.TryCreate(result, UriKind.RelativeOrAbsolute, out var uriResult))
                        {
                            return uriResult;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// "api/" is returned unchanged and "api" becomes "api/"; a null argument throws.
        /// </summary>
        public static string AddEndingSlashIfNotExists(string uri)
        {
            if (uri.EndsWith("/"))
            {
                return uri;
            }
            return uri + "/";
        }
    }
}
