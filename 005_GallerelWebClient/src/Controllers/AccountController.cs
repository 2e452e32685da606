/*
 * Serves the account pages; Login answers with status 401 and redirects to Home when the requested
 * username differs from the signed-in one.
 */
using System.Web.Mvc;
using IBSS.Libraries.Common.Generic;

namespace Gallerel.WebClient.Controllers
{
	public class AccountController : Controller
	{
		// GET: Account
		public ActionResult Index()
		{
			return View();
		}

		[AllowAnonymous]
		public ActionResult Login(string username)
		{
			Response.StatusCode = 401;

			if (!string.IsNullOrWhiteSpace(username))
				if (!Strings.Compare(username, User.Identity.Name))
					return RedirectToAction("Index", "Home");

			return View();
		}
	}
}
