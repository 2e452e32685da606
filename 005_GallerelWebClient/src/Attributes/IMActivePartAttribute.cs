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
    /// Redirects to the error page when the licensed product parts do not include the required part.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, Inherited = true, AllowMultiple = false)]
    public class IMActivePartAttribute : ActionFilterAttribute
    {
        private IntegrationManagerLight _productPart;

        public IMActivePartAttribute() { }

        /// <summary>
        /// Redirects to the error page when the licensed product parts do not include the required part.
        /// </summary>
        /// <param name="productPart">The product part needed to access the resource.</param>
        public IMActivePartAttribute(IntegrationManagerLight productPart) {
            this._productPart = productPart;
        }

        public override void OnActionExecuting(ActionExecutingContext filterContext) {
            BaseController controller = filterContext.Controller as BaseController;
            if (controller != null)
            {
                if (controller.ActiveParts != IntegrationManagerLight.None)
                {
                    if (controller.ActiveParts.HasFlag(_productPart) == false)
                    {
                        filterContext.Result = new RedirectResult(controller.Url.Action("Index", "Error", new { statuscode = 426, title = "Upgrade Required", message = "You have no access to this page, extend your product license to use this part of Integration Manager" }));
                    }
                }
            }
        }
    }
}
