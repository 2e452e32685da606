/*
 * Enforces access rules on MVC controllers and actions before each action runs. The filter picks a
 * check from the protection level it was built with and tests the current user's permissions,
 * which are held by the base controller. On failure it assigns a 403 result, and that result stops
 * the action from running. The constructors fill the permission lists once, and the lists are only
 * read afterwards. A failed check names every missing permission type, and the nested result
 * renders a shared error view with the controller's layout data copied over.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web.Mvc;
using Humanizer;
using Gallerel.Model.Config;
using Gallerel.Model.Config.Permissions;

namespace Gallerel.WebClient.Attributes
{
    // Several may apply (a controller's and an action's): each must pass.
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, Inherited = true, AllowMultiple = true)]
    public class GallerelAuthorizationAttribute : ActionFilterAttribute
    {
        /// <summary>
        /// The parameterless constructor leaves this at the enum's default value.
        /// </summary>
        private readonly ProtectionLevels _protectionLevel;

        /// <summary>
        /// The two lists run in parallel: each create entry is derived from the access entry at the
        /// same position.
        /// </summary>
        private readonly List<PermissionObjectTypes> _permissionObjectType_Access = new List<PermissionObjectTypes>();
        private readonly List<PermissionObjectTypes> _permissionObjectType_Create = new List<PermissionObjectTypes>();

        public GallerelAuthorizationAttribute()
            : base()
        {
        }

        /// <summary>
        /// This constructor rejects the repository levels because their checks read the type lists,
        /// which it leaves empty. An empty list would make every such check pass.
        /// </summary>
        public GallerelAuthorizationAttribute(ProtectionLevels protectionLevel)
          : base()
        {
            _protectionLevel = protectionLevel;

            if (protectionLevel == ProtectionLevels.Repository_A ||
                protectionLevel == ProtectionLevels.Repository_AC)
            {
                throw new ArgumentException("PermissionObjectType must be set in combination with Repository Access and/or Create");
            }
        }

        public GallerelAuthorizationAttribute(ProtectionLevels protectionLevel, PermissionObjectTypes permissionObjectType)
        {
            _protectionLevel = protectionLevel;

            _permissionObjectType_Access.Add(permissionObjectType);
            // The create type is derived by arithmetic: an access value of 3 gives (3 + 10) * 10 =
            // 130. The enum cast does not require the result to be a defined member.
            _permissionObjectType_Create.Add((PermissionObjectTypes)(((int)permissionObjectType + 10) * 10));

        }

        /// <summary>
        /// With several types, the user must hold all of them. An empty params array leaves both
        /// lists empty, so the repository checks pass.
        /// </summary>
        public GallerelAuthorizationAttribute(ProtectionLevels protectionLevel, params PermissionObjectTypes[] permissionObjectTypes)
        {
            _protectionLevel = protectionLevel;

            foreach (var itemType in permissionObjectTypes)
            {
                _permissionObjectType_Access.Add(itemType);
                _permissionObjectType_Create.Add((PermissionObjectTypes)(((int)itemType + 10) * 10));
            }
        }

        public override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            // This is a direct cast, so a controller that is not a BaseController throws here
            // before any check runs.
            var controller = (Controllers.BaseController)filterContext.Controller;

            // This stays null only when no branch reaches a decision, which the block at the end
            // handles.
            bool? isPermitted = null;

            if (_protectionLevel == ProtectionLevels.Administrator)
            {
                // The check applies only when the controller's immediate base type is
                // BaseController. For deeper subclasses, isPermitted stays null here.
                if (filterContext.Controller.GetType().BaseType == typeof(Controllers.BaseController))
                {
                    if (!controller.CurrentUserIsAdministrator)
                    {
                        RedirectUnauthorizedAdministrator(filterContext, controller);
                        isPermitted = false;
                    }
                    else
                    {
                        isPermitted = true;
                    }
                }
            }
            else if (_protectionLevel == ProtectionLevels.LogViews)
            {
                isPermitted = IsPermittedIfNotRedirect(filterContext, PermissionObjectTypes.LogViews);
            }
            else if (_protectionLevel == ProtectionLevels.MonitorViews)
            {
                isPermitted = IsPermittedIfNotRedirect(filterContext, PermissionObjectTypes.MonitorViews);
            }
            else if (_protectionLevel == ProtectionLevels.Repository)
            {
                isPermitted = IsPermittedIfNotRedirect(filterContext, PermissionObjectTypes.Repository);
            }
            else if (_protectionLevel == ProtectionLevels.Repository_AC)
            {
                // An id in the route leads to a check of the access types. Without an id, the
                // derived create types are checked instead.
                if (filterContext.RouteData.Values.TryGetValue("id", out var id))
                {
                    isPermitted = IsPermittedAccessIfNotRedirect(filterContext);
                }
                else
                {
                    isPermitted = IsPermittedCreateIfNotRedirect(filterContext);
                }
            }
            else if (_protectionLevel == ProtectionLevels.Repository_A)
            {
                // Both branches check the access types, so this level never consults the create
                // types.
                if (filterContext.RouteData.Values.TryGetValue("id", out var anyObject))
                {
                    isPermitted = IsPermittedAccessIfNotRedirect(filterContext);
                }
                else
                {
                    isPermitted = IsPermittedAccessIfNotRedirect(filterContext);
                }
            }
            else
            {
                // Any level not matched above needs no permission.
                isPermitted = true;
            }

            if (!isPermitted.HasValue)
            {
                // This is the fallback denial. It uses the same immediate-base-type test, so it
                // sets a result only for controllers that pass that test.
                if (filterContext.Controller.GetType().BaseType == typeof(Controllers.BaseController))
                {
                    RedirectUnauthorized(filterContext, controller, "Could not verify your access level");
                }
            }
        }

        private bool IsPermittedCreateIfNotRedirect(ActionExecutingContext filterContext)
        {
            return IsPermittedIfNotRedirect(filterContext, _permissionObjectType_Create);
        }

        private bool IsPermittedAccessIfNotRedirect(ActionExecutingContext filterContext)
        {
            return IsPermittedIfNotRedirect(filterContext, _permissionObjectType_Access);
        }

        /// <summary>
        /// Humanizer joins the types into an English list. For example, types A and B give "Access
        /// level &lt;strong&gt;A&lt;/strong&gt; and &lt;strong&gt;B&lt;/strong&gt; is required".
        /// The HTML form is later inserted unencoded into the 403 page message.
        /// </summary>
        internal static string ErrorAccessLevel(List<PermissionObjectTypes> permissionObjectType, bool asHtml = true)
        {
            var errorBuilder = new StringBuilder();

            errorBuilder.Append("Access level ");
            if (asHtml)
            {
                errorBuilder.Append(permissionObjectType.Humanize(a => string.Format("<strong>{0}</strong>", a)));
            }
            else
            {
                errorBuilder.Append(permissionObjectType.Humanize());
            }
            errorBuilder.Append(" is required");

            return errorBuilder.ToString();

        }

        private static void RedirectUnauthorizedAdministrator(ActionExecutingContext filterContext, Controllers.BaseController controller)
        {
            // Setting Result in OnActionExecuting short-circuits the action, and the 403 page is
            // rendered in its place.
            filterContext.Result = new Http403Result("You must have Administrator privileges to access this page");
        }

        private static void RedirectUnauthorized(ActionExecutingContext filterContext, Controllers.BaseController controller, string errorMessage)
        {
            filterContext.Result = new Http403Result($"You have no access to this page. Permit error: {errorMessage}");
        }

        private bool IsPermittedIfNotRedirect(ActionExecutingContext filterContext, List<PermissionObjectTypes> objectTypes)
        {
            // When the controller's immediate base type is not BaseController, the check is
            // skipped and the method returns true.
            if (filterContext.Controller.GetType().BaseType == typeof(Controllers.BaseController))
            {
                var controller = (Controllers.BaseController)filterContext.Controller;

                var isNotPermitted = new List<PermissionObjectTypes>();
                // Every type is tested rather than stopping at the first failure, so the message
                // lists all the missing types.
                foreach (var objectType in objectTypes)
                {
                    if (!Permission.IsPermitted(controller.UserPermissions, objectType))
                    {
                        isNotPermitted.Add(objectType);
                    }
                }

                if (isNotPermitted.Count > 0)
                {
                    var typeString = ErrorAccessLevel(isNotPermitted);

                    RedirectUnauthorized(filterContext, controller, typeString);

                    return false;
                }
            }

            return true;
        }

        private bool IsPermittedIfNotRedirect(ActionExecutingContext filterContext, PermissionObjectTypes objectType)
        {
            // This wraps a single fixed type in a list, so the fixed-level branches share the list
            // logic.
            return IsPermittedIfNotRedirect(filterContext, new List<PermissionObjectTypes> { objectType });
        }

        /// <summary>
        /// Renders the shared Error/403 view in place, with status 403, instead of issuing an HTTP
        /// redirect.
        /// </summary>
        internal class Http403Result : ViewResult
        {

            private string _message { get; set; }

            public Http403Result(string message)
            {
                _message = message;
            }

            public override void ExecuteResult(ControllerContext context)
            {
                // The status is set on the response before the view renders, so the client
                // receives 403 instead of the default 200.
                context.HttpContext.Response.StatusCode = 403;

                ViewName = "Error/403";

                // ViewData must be replaced before the ViewBag copies below, because ViewBag reads
                // and writes this dictionary. Assigning it afterwards would discard them. The
                // request method and URL are HTML-encoded, while _message is inserted as markup.
                ViewData = new ViewDataDictionary(new Models.Error.ErrorViewModel()
                {
                    ErrorFromWebApi = false,
                    ErrorFromUser = true,
                    ErrorFromWebClient = false,

                    Message = $"<i class=\"fas fa-fw fa-do-not-enter text-danger\"></i> {_message}; please get in touch with an Administrator for further assistance. <div class=\"mt-4 alert alert-secondary\"><samp>{System.Web.HttpUtility.HtmlEncode(context.HttpContext.Request.HttpMethod)} {System.Web.HttpUtility.HtmlEncode(context.HttpContext.Request.Url?.ToString())}</samp><div class=\"text-alert-version\">{Extensions.HtmlExtensions.AssemblyVersion()}</div></div>",
                    Title = "Forbidden",
                    StatusCode = 403,
                    ApiUrls = new List<string>() { "abc" }
                });

                // This result has its own view data, so the layout values the error view relies on
                // are copied from the controller's ViewBag. The cast throws if the controller is
                // not a BaseController.
                var controller = (Controllers.BaseController)context.Controller;

                ViewBag.Action = controller.ViewBag.Action;
                ViewBag.ActiveParts = controller.ViewBag.ActiveParts;
                ViewBag.Controller = controller.ViewBag.Controller;
                ViewBag.currentUser = controller.ViewBag.currentUser;
                ViewBag.currentUserIsAdministrator = controller.ViewBag.currentUserIsAdministrator;
                ViewBag.customerName = controller.ViewBag.customerName;
                ViewBag.environmentName = controller.ViewBag.environmentName;
                ViewBag.environmentColor = controller.ViewBag.environmentColor;
                ViewBag.RepositoryOrder = controller.ViewBag.RepositoryOrder;
                ViewBag.ShowBranding = controller.ViewBag.ShowBranding;
                ViewBag.SidebarToggled = controller.ViewBag.SidebarToggled;
                ViewBag.UseActiveDirectoryGroups = controller.ViewBag.UseActiveDirectoryGroups;
                ViewBag.UseContracts = controller.ViewBag.UseContracts;
                ViewBag.UserPermissions = controller.ViewBag.UserPermissions;
                ViewBag.WebApiUrl = controller.ViewBag.WebApiUrl;
                ViewBag.WebClientApiUrl = controller.ViewBag.WebClientApiUrl;
                ViewBag.BrandingIcon = controller.ViewBag.BrandingIcon;
                ViewBag.BreadcrumbInternal = controller.ViewBag.BreadcrumbInternal;
                ViewBag.Breadcrumb = controller.ViewBag.Breadcrumb;

                // Rendering happens only after the status, view name, model and ViewBag values are
                // all in place.
                base.ExecuteResult(context);
            }
        }
    }
}
