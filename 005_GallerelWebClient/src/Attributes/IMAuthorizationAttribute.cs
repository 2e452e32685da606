using IBSS.Libraries.Common;
using IBSS.Libraries.Models.Generic.ProductSecurity.IntegrationManager;
using System;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using System.Web.Security;
using Gallerel.WebClient.Controllers;

namespace Gallerel.WebClient.Attributes {
    /// <summary>
    /// Redirects to the error page when the current user is not an administrator.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, Inherited = true, AllowMultiple = false)]
    public class IMAuthorizationAttribute : ActionFilterAttribute {
        private ProtectionLevels _protectionLevel;

        public IMAuthorizationAttribute() { }

        /// <summary>
        /// Redirects to the error page when the current user is not an administrator.
        /// </summary>
        /// <param name="protectionLevel">The protection level needed to access the resource.</param>
        public IMAuthorizationAttribute(ProtectionLevels protectionLevel) {
            this._protectionLevel = protectionLevel;
        }

        public override void OnActionExecuting(ActionExecutingContext filterContext) {
            var controller = filterContext.Controller as BaseController;

            if (this._protectionLevel == ProtectionLevels.Administrator &&
                controller != null) {

                if (controller.currentUserIsAdministrator == false) {
                    filterContext.Result = new RedirectResult(controller.Url.Action("Index", "Error", new { statuscode=401, title = "Unauthorized", message = "You have no access to this page" }));
                }
            }
        }
    }
}
