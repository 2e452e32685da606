/*
 * Web API action filter that decides, before an action on a BaseApiController runs, whether the
 * current user may call it, based on the ProtectionLevels flags and permission type passed to the
 * constructor. OnActionExecuting checks the flags in a fixed order: none, authenticated user,
 * administrator, then one of log views, monitor views or repository. The repository case adds a
 * create, modify or access check. A refusal sets actionContext.Response to a 401 or 403
 * collection-json error, which stops the action; returning without a response lets the action run.
 * The permission helpers both test a list and write the 403 response themselves, so callers only
 * look at the returned bool.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Filters;
using Gallerel.Model.Config;
using Gallerel.Model.Config.Permissions;
using IBSS.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.WebApi.ApiControllers;

namespace Gallerel.WebApi.Attributes
{
    /// <summary>
    ///     You should always use either ProtectionLevel.Repository or ProtectionLevel.MonitorViews, 
    ///     When mixing ProtectionLevel.Administrator with Repociety rights the access will break if access is allowed
    ///     but Repociety rights access is not. Administrator will be allowed anyway for the total controller.
    ///     But will show an Access rights error when using PermissionObjectType.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, Inherited = true, AllowMultiple = false)]
    public class GallerelAuthorizationAttribute : ActionFilterAttribute
    {
        /// <summary>
        /// With the parameterless constructor this stays at its default, None.
        /// </summary>
        private readonly ProtectionLevels _protectionLevel;
        /// <summary>
        /// The access, create and modify types stay None unless the three-argument constructor is
        /// used.
        /// </summary>
        private readonly PermissionObjectTypes _permissionObjectType_Access = PermissionObjectTypes.None;
        private readonly PermissionObjectTypes _permissionObjectType_Create = PermissionObjectTypes.None;
        private readonly PermissionObjectTypes _permissionObjectType_Modify = PermissionObjectTypes.None;
        /// <summary>
        /// Route value key that must be present for a modify check; the three-argument constructor
        /// defaults it to "id".
        /// </summary>
        private readonly string _idParameter;

        public GallerelAuthorizationAttribute()
        {
        }

        /// <summary>
        /// Only Repository_A is rejected here, because that check needs an access type this
        /// overload cannot supply. The ArgumentException surfaces when the attribute is
        /// instantiated through reflection.
        /// </summary>
        public GallerelAuthorizationAttribute(
            ProtectionLevels protectionLevel)
        {
            _protectionLevel = protectionLevel;

            //Check attributes
            if (protectionLevel.HasFlag(ProtectionLevels.Repository_A))
            {
                throw new ArgumentException("PermissionObjectType must be set in combination with Repository Access and/or Create, Modify");
            }
        }

        /// <summary>
        /// Use together with ProtectionLevels.Repository
        /// </summary>
        /// <param name="protectionLevel"></param>
        /// <param name="permissionObjectType"></param>
        /// <param name="idParameter"></param>
        public GallerelAuthorizationAttribute(
            ProtectionLevels protectionLevel, 
            PermissionObjectTypes permissionObjectType,
            string idParameter = "id")
        {
            // Create and modify types are computed from the access type as (value + 10) * 10 and
            // that plus one. For example, an access type with value 3 gives create 130 and modify
            // 131. The results are cast straight back to PermissionObjectTypes.
            _protectionLevel = protectionLevel;

            // Optional with flag ProtectionLevels.Repository in constructor
            _permissionObjectType_Access = permissionObjectType;

            // Optional with flag ProtectionLevels.Repository_C in constructor
            _permissionObjectType_Create = (PermissionObjectTypes)((((int)permissionObjectType + 10)*10));

            // Optional with flag ProtectionLevels.Repository_M in constructor
            _permissionObjectType_Modify = (PermissionObjectTypes)((((int)permissionObjectType + 10)*10) + 1);

            _idParameter = idParameter;
        }

        /// <summary>
        /// Called before the action method is invoked.
        /// </summary>
        /// <param name="actionContext">The action context.</param>
        public override void OnActionExecuting(HttpActionContext actionContext)
        {
            // Controllers not derived from BaseApiController skip every check, since currentUser
            // and the permission lists come from that base class.
            var baseController = actionContext.ControllerContext.Controller as BaseApiController;
            if (baseController != null)
            {
                // None is zero, so it is compared, not tested with HasFlag (true for every value).
                if (this._protectionLevel == ProtectionLevels.None)
                {
                    // No need to verify current user!
                    return;
                }

                // Authenticated users!
                if (this._protectionLevel.HasFlag(ProtectionLevels.Authenticated))
                {
                    // Front end, single page application
                    if (baseController.currentUser == null)
                    {
                        // This is the only refusal answered with 401 Unauthorized; every later
                        // refusal is 403 Forbidden.
                        var authError = new Error
                        {
                            Code = "401",
                            Title = "Unauthorized",
                            Message = "No access! User must be authenticated!"
                        };

                        // The response is set here and no further checks run.
                        RedirectUnauthorized(actionContext, baseController, authError);
                        return;
                    }

                    // Uses exact equality, so when other flags are set alongside Authenticated,
                    // execution continues to the administrator and view checks.
                    if (this._protectionLevel == ProtectionLevels.Authenticated)
                    {
                        // Done, pass through
                        return;
                    }
                }

                // Null means no view or repository flag applied. False means a helper has already
                // written a 403 response. True means the user is permitted.
                bool? isPermitted = default(bool?);

                // Administrator acts as a bypass: an administrator returns at once and skips every
                // view and repository check, even when other flags are set. A non-administrator is
                // blocked here only when Administrator is the sole flag; otherwise the checks
                // below decide.
                if (this._protectionLevel.HasFlag(ProtectionLevels.Administrator))
                {
                    // Must contain Administrator
                    if (!baseController.CurrentUserIsAdministrator)
                    {
                        if (this._protectionLevel == ProtectionLevels.Administrator)
                        {
                            // No Administrator, Api blocked!
                            RedirectForbiddenAdministrator(actionContext, baseController);
                            return;
                        }
                    }
                    else
                    {
                        // Done, Administrator can pass!
                        return;
                    }
                }

                // Only the first matching flag among LogViews, MonitorViews and Repository is
                // tested, so LogViews | MonitorViews checks LogViews alone. The two view checks
                // read CurrentUserPermissions.
                if (this._protectionLevel.HasFlag(ProtectionLevels.LogViews))
                {
                    isPermitted = this.IsPermittedIfNotRedirect(actionContext, baseController, PermissionObjectTypes.LogViews);
                }
                else if (this._protectionLevel.HasFlag(ProtectionLevels.MonitorViews))
                {
                    isPermitted = this.IsPermittedIfNotRedirect(actionContext, baseController, PermissionObjectTypes.MonitorViews);
                }
                else if (this._protectionLevel.HasFlag(ProtectionLevels.Repository))
                {
                    // Repository checks read CurrentUserRepositoryPermissions. The base Repository
                    // permission must pass before any create, modify or access check runs.
                    isPermitted = this.IsPermittedRepositoryIfNotRedirect(actionContext, baseController, PermissionObjectTypes.Repository);

                    if (isPermitted.HasValue && isPermitted.Value == true)
                    {
                        // Repository_C takes precedence over Repository_M, which takes precedence
                        // over Repository_A; when several are set, only the first is checked. With
                        // none of them set, the base Repository result stands.
                        if (this._protectionLevel.HasFlag(ProtectionLevels.Repository_C))
                        {
                            // Creation use this permission!
                            isPermitted =
                                this.IsPermittedRepositoryIfNotRedirect(actionContext, baseController, this._permissionObjectType_Create);
                        }
                        else if (this._protectionLevel.HasFlag(ProtectionLevels.Repository_M))
                        {
                            object id;
                            // Only the key's presence in route data is tested; its value is never
                            // read. The route must therefore capture a parameter named by
                            // _idParameter.
                            if (actionContext.ControllerContext.RouteData.Values.TryGetValue(this._idParameter, out id))
                            {
                                // Modification when id is set!
                                isPermitted =
                                    this.IsPermittedRepositoryIfNotRedirect(actionContext, baseController, this._permissionObjectType_Modify);
                            }
                            else
                            {
                                // A plain Exception is not in ExceptionHandlerFilter's Mappings,
                                // so if that filter handles it, the caller receives a 500
                                // response.
                                throw new Exception("No ID Given!");
                            }
                        }
                        else if (this._protectionLevel.HasFlag(ProtectionLevels.Repository_A))
                        {
                            isPermitted =
                                   this.IsPermittedRepositoryIfNotRedirect(actionContext, baseController, this._permissionObjectType_Access);
                        }
                    }
                }

                // A null value reaches this point when no view or repository flag is set. Example:
                // Administrator | Authenticated for a signed-in non-administrator passes both
                // earlier checks and lands here with null. False is skipped because its 403
                // response was already written.
                if (!isPermitted.HasValue)
                {
                    RedirectForbiddenPermit(actionContext, baseController, "Could not verify your access level");
                }
            }
        }

        /// <summary>
        /// Builds the fixed administrator-only 403 error and hands it to RedirectForbidden.
        /// </summary>
        private static void RedirectForbiddenAdministrator(HttpActionContext actionContext, BaseApiController controller)
        {
            var error = new Error()
            {
                Code = "403",
                Title = "Forbidden",
                Message = "You must have Administrator privileges to access this API"
            };

            RedirectForbidden(actionContext, controller, error);
        }
        
        /// <summary>
        /// Prefixes the given reason with a fixed permit-error text in the 403 body.
        /// </summary>
        private static void RedirectForbiddenPermit(HttpActionContext actionContext, BaseApiController controller, string errorMessage)
        {
            var error = new Error()
            {
                Code = "403",
                Title = "Forbidden",
                Message = "You have no access to this page. Permit error: "
                          + errorMessage
            };

            RedirectForbidden(actionContext, controller, error);
        }

        /// <summary>
        /// RedirectForbidden and RedirectUnauthorized differ only in status code; in both, Href
        /// echoes the request URI and Version is taken from the controller.
        /// </summary>
        private static void RedirectForbidden(HttpActionContext actionContext, BaseApiController controller, Error error)
        {
            actionContext.Response = actionContext.Request.CreateResponse(
                HttpStatusCode.Forbidden, 
                new ApiCollection()
                {
                    Collection = new Collection()
                    {
                        Href = actionContext.Request.RequestUri,
                        Error = error,
                        Version = controller._version
                    }
                });
        }


        private static void RedirectUnauthorized(HttpActionContext actionContext, BaseApiController controller, Error error)
        {
            actionContext.Response = actionContext.Request.CreateResponse(
                HttpStatusCode.Unauthorized,
                new ApiCollection()
                {
                    Collection = new Collection()
                    {
                        Href = actionContext.Request.RequestUri,
                        Error = error,
                        Version = controller._version
                    }
                });
        }

        /// <summary>
        /// Uses the controller's repository-specific permission list for the list-based check.
        /// </summary>
        private bool IsPermittedRepositoryIfNotRedirect(HttpActionContext actionContext, BaseApiController controller, PermissionObjectTypes objectType)
        {
            return this.IsPermittedIfNotRedirect(controller.CurrentUserRepositoryPermissions, actionContext, controller, objectType);
        }

        /// <summary>
        /// Uses the controller's general permission list; the log view and monitor view checks come
        /// through here.
        /// </summary>
        private bool IsPermittedIfNotRedirect(HttpActionContext actionContext, BaseApiController controller, PermissionObjectTypes objectType)
        {
            return this.IsPermittedIfNotRedirect(controller.CurrentUserPermissions, actionContext, controller, objectType);
        }

        /// <summary>
        /// Returns false only after writing the 403 response, so a caller never has to produce a
        /// second response.
        /// </summary>
        private bool IsPermittedIfNotRedirect(List<Permission> permissions, HttpActionContext actionContext, BaseApiController controller, PermissionObjectTypes objectType)
        {
            if (!Permission.IsPermitted(permissions, objectType))
            {
                var errorMessage = ErrorAccessLevel(objectType);
                RedirectForbiddenPermit(actionContext, controller, errorMessage);
                return false;
            }

            return true;
        }

        /// <summary>
        /// An enum value with a named member prints as its name; a value with no named member
        /// prints as its number, such as a derived create code like 130.
        /// </summary>
        private string ErrorAccessLevel(PermissionObjectTypes permissionObjectType)
        {
            return string.Format("Access level {0} is required", permissionObjectType);
        }
    }
}
