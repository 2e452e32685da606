/*
 * Runs before each request of every controller derived from this base class and fills ViewBag from
 * Web API data that is cached with LazyCache. It reads the sidebar cookie, loads the user's
 * settings, merges in repository permissions for some controllers, and loads system flags, active
 * parts, repository order, branding and product status. Only after that does it hand over to the
 * normal MVC pipeline. Any WebException while loading this data, or any exception thrown when the
 * base pipeline starts, sends the browser to the Error controller's Index page, and base execution
 * is skipped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Web;
using System.Web.Http;
using System.Web.Mvc;
using System.Web.Routing;

using Flurl;

using IBSS.Libraries.Api;
using IBSS.Libraries.Common.Generic;
using Gallerel.Model;
using Gallerel.Model.Api.v5;
using Gallerel.Model.Config;
using Gallerel.Model.Config.RepositoryParameters;
using IBSS.Libraries.Models.Generic.Api.Collection_Json;
using IBSS.Libraries.Models.Generic.ProductSecurity.IntegrationManager;

using LazyCache;

using Gallerel.Model;
using Gallerel.WebClient.Common;
using Gallerel.WebClient.Extensions;

using Error = IBSS.Libraries.Models.Generic.Api.Collection_Json.Error;

namespace Gallerel.WebClient.Controllers
{
    public partial class BaseController : Controller, IApiCallController
    {
        protected override IAsyncResult BeginExecute(RequestContext requestContext, AsyncCallback callback, object state)
        {
            // Initialize sets up the controller context, so Request, User and Url can be used
            // below.
            Initialize(requestContext);

            // Gives views a non-null, empty ActiveParts even if a later API call throws before the
            // cached value is assigned.
            ViewBag.ActiveParts = new IntegrationManagerLight();

            try
            {
                ViewBag.SidebarHidden = false;
                ViewBag.SidebarToggled = false;

                // Both flags stay false when the cookie is missing or holds any other value.
                // "hidden" hides the sidebar, while "true" and "small" only toggle it.
                if (Request.Cookies["sidebar-toggled"] != null)
                {
                    if (Request.Cookies["sidebar-toggled"].Value == "hidden")
                    {
                        ViewBag.SidebarHidden = true;
                    }
                    else if (Request.Cookies["sidebar-toggled"].Value == "true" ||
                        Request.Cookies["sidebar-toggled"].Value == "small")
                    {
                        ViewBag.SidebarToggled = true;
                    }
                }

                var apiSettingsUrl = "api/settings";

                // The cache key includes the user name, so each user gets their own settings. They
                // are refetched at most every 30 seconds.
                Settings settings = _cache.GetOrAdd(apiSettingsUrl + " - " + User.Identity.Name,
                    () => { return GetData(apiSettingsUrl).ToObject<Settings>(); },
                    DateTimeOffset.Now.AddSeconds(30));

                // This branch covers the repository, log, monitor and admin controllers, which
                // also need the permissions from the repository permissions endpoint.
                if (requestContext.RouteData.Values.TryGetValue("controller", out var controllerName) == true &&
                       Strings.Compare("repository", (string)controllerName) ||
                       Strings.Compare("log", (string)controllerName) ||
                       Strings.Compare("monitor", (string)controllerName) ||
                       Strings.Compare("admin", (string)controllerName))
                {
                    apiSettingsUrl = "api/settings/repository/permissions";

                    Settings settingsAdmin = _cache.GetOrAdd(apiSettingsUrl + " - " + User.Identity.Name,
                        () => { return GetData(apiSettingsUrl).ToObject<Settings>(); },
                        DateTimeOffset.Now.AddSeconds(30));

                    // user permissions Union
                    List<Permission> finalListOfUserPermissions = new List<Permission>();

                    // Keeps one permission per ObjectType, and any denial wins. For example, if
                    // settings allow ObjectType X and the admin list denies it, the first X entry
                    // kept is set to Permitted = false.
                    foreach (Permission permission in settings.UserPermissions.Union(settingsAdmin.UserPermissions))
                    {
                        Permission currentPermission = finalListOfUserPermissions.FirstOrDefault(p => p.ObjectType == permission.ObjectType);

                        if (currentPermission == null)
                        {
                            finalListOfUserPermissions.Add(permission);
                        }
                        else if (currentPermission.Permitted == false || permission.Permitted == false)
                        {
                            currentPermission.Permitted = false;
                        }
                    }

                    settings.UserPermissions = finalListOfUserPermissions;
                }

                var url = "api/systemParameters/UseActiveDirectoryGroups";

                // These keys are the bare URL, so the value is shared by all users. LazyCache
                // treats a TimeSpan here as a 15-minute sliding expiration.
                this.UseActiveDirectoryGroups = _cache.GetOrAdd(url, () => { return GetData(url).ToBolean(); }, new TimeSpan(0, 15, 0));

                url = "api/systemParameters/UseContracts";

                this.UseContracts = _cache.GetOrAdd(url, () => { return GetData(url).ToBolean(); }, new TimeSpan(0, 15, 0));

                url = "api/settings/ActiveParts";

                ActiveParts = _cache.GetOrAdd(url, () => { return GetData(url).ToObject<IntegrationManagerLight>(); }, new TimeSpan(0, 15, 0));

                ViewBag.ActiveParts = ActiveParts;

                url = "api/settings/RepositoryOrder";

                this.RepositoryOrder = _cache.GetOrAdd(url, () => { return GetData(url).ToObject<RepositoryTypesOrder>(); }, DateTimeOffset.Now.AddHours(1));

                // Branding
                url = "api/settings/Branding";
                // Stored as object, so the value is read back with as. A null result or a value of
                // another type ends up in the ShowBranding = false branch.
                var branding = _cache.GetOrAdd<object>(url, () => { return GetBrandigStyle(); }, new TimeSpan(24, 0, 0)) as Gallerel.Model.Api.v4.Branding.BrandingDetails;

                // Branding is shown only when a non-blank DisplayName is set.
                if (branding != null && string.IsNullOrWhiteSpace(branding.DisplayName) == false)
                {
                    ViewBag.ShowBranding = true;
                    ViewBag.BrandingName = branding.Name;

                    ViewBag.BrandingDisplayName = branding.DisplayName;

                    ViewBag.BrandingWebSite = branding.WebSite;
                    ViewBag.BrandigCompanyName = branding.CompanyName;

                    ViewBag.BrandingSupportSendFeatureRequest = branding.SupportSendBugReport;
                    ViewBag.BrandingSupportSendFeatureRequest = branding.SupportSendFeatureRequest;

                    if (branding.Logo != null)
                    {
                        // The logo URL is built from the application root, so it works when the
                        // site runs in a virtual directory.
                        ViewBag.BrandingLogo = $"{Url.Content("~/")}Plugins/logo.png";
                    }

                    if (branding.Icon != null)
                    {
                        ViewBag.BrandingIcon = "Plugins/";
                    }
                }
                else
                {
                    ViewBag.ShowBranding = false;
                }

                url = "api/status/product";

                // The result is not used. On a cache miss this makes a status request, and if that
                // request fails with a WebException, the catch below handles it.
                _cache.GetOrAdd(url, () => { return bool.Parse(GetDataRaw(url)); }, DateTimeOffset.Now.AddMinutes(15));

                // These fields come from settings after the permission merge, so controllers and
                // views see the merged list.
                currentUser = settings.CurrentUser;
                UserPermissions = settings.UserPermissions;

                ViewBag.UserPermissions = settings.UserPermissions;
                ViewBag.currentUser = currentUser;

                ViewBag.currentUserIsAdministrator = CurrentUserIsAdministrator;

                ViewBag.customerName = settings.CustomerName;

                ViewBag.environmentName = settings.Environment;
                ViewBag.environmentColor = settings.EnvironmentColor;

                ViewBag.WebApiUrl = webApiBaseAddress;

                ViewBag.UseActiveDirectoryGroups = UseActiveDirectoryGroups;
                ViewBag.UseContracts = UseContracts;

                ViewBag.RepositoryOrder = this.RepositoryOrder;

                // Every route has a controller value, so it is read directly.
                ViewBag.Controller = requestContext.RouteData.Values["controller"].ToString();
                // an attribute route (MVC 5.2) leaves the action to the action selector: no action value
                ViewBag.Action = requestContext.RouteData.Values["action"]?.ToString();

                // This runs on the success path and again in the catch, so it is reached whether
                // or not the API calls fail.
                IsSupportingMermaid(requestContext);
            }
            catch (WebException exception)
            {
                // Runs first so it still happens even though every branch below returns early.
                IsSupportingMermaid(requestContext);

                Error WebAPIError = GetErrorFromResponse(exception);

                // A WebException carries an HttpWebResponse only when the API answered. Its status
                // code picks the error title.
                if (exception.Response is HttpWebResponse)
                {
                    HttpStatusCode httpStatusCode = (exception.Response as System.Net.HttpWebResponse).StatusCode;
                    ViewBag.StatusCode = (int)httpStatusCode;

                    // The message for 401 adds the web client user so the error page shows who was
                    // refused.
                    if (httpStatusCode == HttpStatusCode.Unauthorized)
                    {
                        ViewBag.Title = "Unauthorized";
                        ViewBag.Message = WebAPIError.Message;
                        ViewBag.UseLayout = true;

                        // Exception and message are URL-encoded, with spaces not written as plus
                        // signs, so they fit in the query string of the Error action.
                        requestContext.HttpContext.Response.Redirect(Url.Action("Index", "Error", new { UseLayout = true, StatusCode = (int)httpStatusCode, ExceptionEncoded = Flurl.Url.Encode(exception.ToString(), false), Title = "Unauthorized", MessageEncoded = Flurl.Url.Encode(string.Format("{0}, web client user: {1}", WebAPIError.Message, currentUser), false) }));

                        return null;
                    }
                    else if (httpStatusCode == HttpStatusCode.UpgradeRequired)
                    {
                        requestContext.HttpContext.Response.Redirect(Url.Action("Index", "Error", new { UseLayout = true, StatusCode = (int)httpStatusCode, ExceptionEncoded = Flurl.Url.Encode(exception.ToString(), false), Title = "Product Key Invalid", MessageEncoded = Flurl.Url.Encode(WebAPIError.Message, false) }));

                        return null;
                    }
                    else
                    {
                        requestContext.HttpContext.Response.Redirect(Url.Action("Index", "Error", new { UseLayout = true, StatusCode = (int)httpStatusCode, ExceptionEncoded = Flurl.Url.Encode(exception.ToString(), false), Title = "An error occurred while communicating with the Web API", MessageEncoded = Flurl.Url.Encode(WebAPIError.Message, false) }));

                        return null;
                    }
                }

                // No response (the Web API is unreachable or timed out): the same error page, as 503.
                requestContext.HttpContext.Response.Redirect(Url.Action("Index", "Error", new { UseLayout = true, StatusCode = (int)HttpStatusCode.ServiceUnavailable, ExceptionEncoded = Flurl.Url.Encode(exception.ToString(), false), Title = "An error occurred while communicating with the Web API", MessageEncoded = Flurl.Url.Encode(WebAPIError.Message, false) }));

                // Returning null here means base.BeginExecute is never called for this request.
                return null;
            }

            try
            {
                // Any exception thrown while starting the base execution is shown as a 404.
                return base.BeginExecute(requestContext, callback, state);
            }
            catch (Exception exception)
            {
                // The message contains a link back to the requested URL so the user can correct
                // it.
                requestContext.HttpContext.Response.Redirect(Url.Action("Index", "Error", new { UseLayout = true, StatusCode = 404, ExceptionEncoded = Flurl.Url.Encode(exception.ToString(), false), Title = "An error occurred executing the request please check the URL", MessageEncoded = Flurl.Url.Encode(string.Format("<div>An error occurred executing the request please update the entered URL</div> <a href=\"{0}\">{1}</a>", Request.Url, Request.Url), false) }));

                return null;
            }
        }
    }
}
