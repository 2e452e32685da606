/*
 * Checks, after an action runs, whether the product part given to the attribute is present in the
 * controller's ActiveParts flags. If it is not, the action's result is replaced by a redirect to
 * the Error controller's Index page, carrying code 426 and an upgrade message.
 */
using System;
using System.Web.Mvc;
using IBSS.Libraries.Models.Generic.ProductSecurity.IntegrationManager;
using Gallerel.WebClient.Controllers;

namespace Gallerel.WebClient.Attributes
{
	/// <summary>
	///     Attribute to secure page part of product.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, Inherited = true, AllowMultiple = false)]
	public class GallerelActivePartAttribute : ActionFilterAttribute
	{
		private IntegrationManagerLight _productPart;

		/// <summary>
		///     Construtor
		/// </summary>
		public GallerelActivePartAttribute()
		{
		}

		/// <summary>
		///     Construtor 2
		/// </summary>
		public GallerelActivePartAttribute(IntegrationManagerLight productPart)
		{
			_productPart = productPart;
		}

		/// <summary>
		///     OnActionExecuted
		/// </summary>
		/// <param name="filterContext"></param>
		public override void OnActionExecuted(ActionExecutedContext filterContext)
		{
			// Only controllers that derive directly from BaseController are checked, as with the
			// breadcrumb filter.
			if (filterContext.Controller.GetType().BaseType == typeof(BaseController))
			{
				var controller = (BaseController) filterContext.Controller;

				// When ActiveParts is zero the check is skipped and the page is shown.
				if (controller.ActiveParts != 0)
				{
					var flags = controller.ActiveParts;

					// Because this runs in OnActionExecuted, the action has already executed; only
					// its result is swapped for the redirect.
					if (!flags.HasFlag(_productPart))
						filterContext.Result = new RedirectResult(controller.Url.Action("Index", "Error",
							new
							{
								errorCode = 426,
								title = "Upgrade Required",
								messageToUser =
									"You have no access to this page, extend your product license to use this part of Integration Manager"
							}));
				}
			}
		}
	}
}
