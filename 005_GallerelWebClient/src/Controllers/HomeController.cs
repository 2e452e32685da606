/*
 * Builds the two dashboard pages of the web client. Index looks for a Plugins folder under the
 * application root and joins the text of every .html file in it into one ViewBag value for the
 * view. About asks the Web API for the license text and turns the active product parts held by the
 * base controller into a single pipe-separated line. AddLightText is the helper that joins those
 * part names together.
 */
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.Http;
using System.Net;
using System.Net.Http;
using System.IO;
using IBSS.Libraries.Api.Extensions;
using IBSS.Libraries.Models.Generic.Artifacts;
using IBSS.Libraries.Models.Generic.Api.Collection_Json;
using IBSS.Libraries.Models.Generic.ProductSecurity.IntegrationManager;
using Gallerel.WebClient.Attributes;
using System.Diagnostics;

namespace Gallerel.WebClient.Controllers
{
    [Breadcrumb("Dashboard")]
    public class HomeController : BaseController
    {
        /// <summary>
        /// The log component.
        /// </summary>
        private static readonly log4net.ILog _log = log4net.LogManager.GetLogger("Gallerel Web Client - Home");

        /// <summary>
        /// Manages GET request to root of MVC site - shows home site
        /// </summary>
        /// <returns>Home site page.</returns>
        public ActionResult Index()
        {
            //Initialize
            ViewBag.DashboardIFrame = null;

            //Locate Plugins
            string path = System.Web.HttpContext.Current.ApplicationInstance.Server.MapPath("~/Plugins");
          
            string debugInformation = "Checking Dashboard Plugins folder (Home): '" + path+"'";
            _log.Debug(debugInformation);
            
            // If there is no Plugins folder, DashboardIFrame stays null and the view gets no
            // plugin markup.
            bool result = Directory.Exists(path);
            if (result)
            {
                string filename = string.Empty;
                try
                {
                    string[] files = Directory.GetFiles(path, "*.html");
                    foreach (string file in files)
                    {
                        // The file name is kept in filename before it is opened, so the error log
                        // can say which file failed.
                        using (StreamReader sr = new StreamReader(filename = file))
                        {
                            var data = sr.ReadToEnd();

                            debugInformation = "Data '" + data + "'";
                            // Adding a string to the null value from the start gives just that
                            // string, so the contents of the files are joined one after another,
                            // in the order GetFiles returns them.
                            ViewBag.DashboardIFrame += data;
                        }
                    }
                }
                catch (Exception ex)
                {
                    debugInformation = "Could not read data from file '" + filename + "'";
                    _log.Error(debugInformation, ex);
                }
            }

            return View();
        }

        /// <summary>
        /// Information about the software.
        /// </summary>
        /// <returns>A page.</returns>
        [Breadcrumb("Dashboard", "About")]
        public ActionResult About()
        {
            string license = this.GetData("api/status/license").ToObject<string>();

            ViewBag.ProductLicense = license;

            //Add license data to client.
            string activePartsText = "";

            // Nothing means no parts are active, so ActivePartsText stays empty.
            if (this.ActiveParts != IntegrationManagerLight.Nothing)
            {
                // Each flag is checked on its own, so any mix of the three parts can be shown.
                if (this.ActiveParts.HasFlag(IntegrationManagerLight.Monitor))
                {
                    activePartsText = HomeController.AddLightText(activePartsText, "Monitor");
                }

                if (this.ActiveParts.HasFlag(IntegrationManagerLight.RepositoryIntegration))
                {
                    activePartsText = HomeController.AddLightText(activePartsText, "Repository Integrations");
                }

                if (this.ActiveParts.HasFlag(IntegrationManagerLight.RepositoryItem))
                {
                    activePartsText = HomeController.AddLightText(activePartsText, "Repository Articles + Custom Metadata + Custom Fields");
                }
            }

            ViewBag.ActivePartsText = activePartsText;
            
            return View();
        }

        #region Helpers

        /// <summary>
        /// Puts " | " between names but not before the first one: "" plus "Monitor" gives
        /// "Monitor", then adding "Repository Integrations" gives "Monitor | Repository
        /// Integrations".
        /// </summary>
        private static string AddLightText(string lightText, string myText)
        {
            if (lightText.Length > 0)
            {
                return lightText + " | " + myText;
            }

            return myText;
        }

        #endregion

        public ActionResult Test()
        {
            return View();
        }
    }
}
