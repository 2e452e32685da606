/*
 * Redirects the root Index action to Help's Index with an HtmlHelpPage value.
 */
using System.Web.Mvc;

namespace Gallerel.WebApi.Controllers
{
    public class HomeController : Controller
    {
        public ActionResult Index()
        {
            return RedirectToAction("Index", "Help", new { HtmlHelpPage = "HelpPage" });
        }
    }
}
