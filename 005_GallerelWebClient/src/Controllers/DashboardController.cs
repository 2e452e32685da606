/*
 * Builds the dashboard page from plugin HTML. The text of every .html file found in the
 * application's Plugins folder is joined into ViewBag.DashboardIFrame for the view to render. A
 * missing folder or a failed read still returns the view, with whatever text was collected.
 */
using log4net;

using Gallerel.WebClient.Attributes;

using System;
using System.IO;
using System.Web;
using System.Web.Mvc;

namespace Gallerel.WebClient.Controllers
{
    [Breadcrumb("Dashboard")]
    public class DashboardController : BaseController
    {
        private static readonly ILog _log = LogManager.GetLogger("Gallerel Web Client - Home");
    
		// GET
        public ActionResult Index()
        {
            // Cleared first, so the view sees null when the folder is missing or holds no .html
            // files.
            base.ViewBag.DashboardIFrame = null;

			var pathToDashboardPlugins = System.Web.HttpContext.Current.ApplicationInstance.Server.MapPath("~/Plugins");
            
            var debugMessage = $"Checking Dashboard Plugins folder: '{pathToDashboardPlugins}'";
            _log.Debug(debugMessage);

            if (Directory.Exists(pathToDashboardPlugins) == true)
            {
                // Declared outside the try so the catch can name the file that failed; it is set
                // as each file is opened.
                var filePath = string.Empty;
                try
                {
                    foreach (var file in Directory.GetFiles(pathToDashboardPlugins, "*.html"))
                    {
                        using (var sr = new StreamReader(filePath = file))
                        {
                            var fileText = sr.ReadToEnd();
                            debugMessage = $"Data '{fileText}'";

                            ViewBag.DashboardIFrame += fileText;
                        }
                    }
                }
                catch (Exception exc)
                {
                    // An exception ends the loop, but text from files read before it stays in
                    // ViewBag.
                    debugMessage = $"Could not read Dashboard data from file: '{filePath}'";
                    _log.Error(debugMessage, exc);
                }
            }
           
            return View();
        }
	}
}
