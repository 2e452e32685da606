/*
 * Serves the admin pages for monitoring agents, display field configurations and stylesheets, each
 * as a full page action plus partial view actions. The edit actions put a JSON-serialized blank
 * model and the optional id into the ViewBag. They also build a breadcrumb whose last entry reads
 * Add when id is null and Edit otherwise. Two download actions fetch a file from the backend API
 * by id and return it as a file result, turning any exception into an error partial view. No
 * action keeps state beyond the ViewBag of its own request.
 */
using Gallerel.Model.Config;
using Newtonsoft.Json;
using Gallerel.WebClient.Attributes;
using Gallerel.WebClient.Models;
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;

namespace Gallerel.WebClient.Controllers
{
    public partial class AdminController : BaseController
    {
        #region Monitor Agent

        public ActionResult MonitorAgent(int? id)
        {
            // The blank agent gives the view a template with default values: PollingInterval
            // starts at 60, and the strings are empty rather than null, so the JSON carries empty
            // strings.
            ViewBag.MonitorAgentModel = JsonConvert.SerializeObject(new MonitorAgent() { Name = "", WebSite = "", PollingInterval = 60, Description = "" });

            // Id stays null for a new agent; the same null check picks the breadcrumb label below.
            ViewBag.Id = id;

            // For example, id 5 yields the trail Monitoring Agents then Edit Monitoring Agent,
            // while a missing id yields Add Monitoring Agent; the parent entry links to
            // /Admin/MonitorAgents.
            ViewBag.Breadcrumb =
                BreadcrumbAttribute.ConvertBreadcrumb(GetBreadCrumb("Monitoring Agents", "/Admin/MonitorAgents", id.HasValue ? "Edit Monitoring Agent" : "Add Monitoring Agent"), WebClientUrl);

            return View();
        }

        public PartialViewResult MonitorAgentPartial(int? id)
        {
            ViewBag.Id = id;

            return PartialView("Admin/MonitorAgents/MonitorAgentPartial");
        }

        public ActionResult MonitorAgents()
        {
            this.SetViewBagWithBreadcrumb("Monitoring Agents");

            return View();
        }

        public PartialViewResult MonitorAgentsPartial()
        {
            return PartialView("Admin/MonitorAgents/MonitorAgentsPartial");
        }

        public ActionResult MonitorAgentDiagnosticsDownload(int id)
        {
            try
            {
                // The id is formatted straight into the API path, so id 7 gives
                // api/MonitorAgents/7/DiagnosticsDownload.
                var userAPIResource = string.Format("api/MonitorAgents/{0}/DiagnosticsDownload", id);

                ActionDownloadResult result = GetActionDownloadDataAsString(userAPIResource);

                // Content type and filename come from the API result, so the browser saves the
                // file under the name the backend chose.
                return File(result.Content, result.ContentType, result.Filename);
            }
            catch (Exception ex)
            {
                // Any failure, including a failed API call, ends here, so the caller gets an error
                // partial view with an HTML message instead of a file.
                return CreatePartialViewError500FromException(
                    ex, 
                    true, 
                    "The diagnostics could not be downloaded. There are multiple reasons why not the diagnostics could be loaded. - Old agent version<br><ul><li>Timeout after 120 seconds</li><li>Monitoring Agent is down :(</li></ul>", null);
            }
        }
        public ActionResult MonitorAgentBackupConfigurationDownload(int id)
        {
            try
            {
                // The id here names a configuration backup rather than an agent, so id 3 gives
                // api/monitoragentconfigurationbackups/3/File.
                var userAPIResource = string.Format("api/monitoragentconfigurationbackups/{0}/File", id);

                ActionDownloadResult result = GetActionDownloadDataAsString(userAPIResource);

                return File(result.Content, result.ContentType, result.Filename);
            }
            catch (Exception ex)
            {
                return CreatePartialViewError500FromException(ex, true, "Can not download the backup configuration. - Old agent version<br><ul><li>Timeout after 120 seconds</li><li>Monitoring Agent is down :(</li></ul>", null);
            }
        }
        #endregion

        #region Display Field Configuration

        public ActionResult DisplayFieldConfiguration(int? id)
        {
            ViewBag.DisplayFieldConfigurationModel = JsonConvert.SerializeObject(new DisplayFieldConfiguration() { Name = "", Description = "", DisplayFields = new List<DisplayField>() });

            ViewBag.Id = id;

            ViewBag.Breadcrumb =
                BreadcrumbAttribute.ConvertBreadcrumb(GetBreadCrumb("Display Field Configurations", "/Admin/DisplayFieldConfigurations", id.HasValue ? "Edit Display Field Configuration" : "Add Display Field Configuration"), WebClientUrl);

            return View();
        }

        public PartialViewResult DisplayFieldConfigurationPartial(int? id)
        {
            ViewBag.Id = id;
            // Unlike the other partial actions, this one also supplies the blank model JSON, so
            // the partial view gets its template without going through the full page action.
            ViewBag.DisplayFieldConfigurationModel = JsonConvert.SerializeObject(new DisplayFieldConfiguration() { Name = "", Description = "", DisplayFields = new List<DisplayField>() });

            return PartialView("Admin/DisplayFieldConfigurations/DisplayFieldConfigurationPartial");
        }

        public ActionResult DisplayFieldConfigurations()
        {
            this.SetViewBagWithBreadcrumb("Display Field Configurations");

            return View();
        }

        public PartialViewResult DisplayFieldConfigurationsPartial()
        {
            return PartialView("Admin/DisplayFieldConfigurations/DisplayFieldConfigurationsPartial");
        }

        #endregion

        #region Stylesheet

        public ActionResult Stylesheet(int? id)
        {
            // New stylesheets default to the Liquid template type with an empty template and no
            // message types.
            ViewBag.StylesheetModel = JsonConvert.SerializeObject(new Stylesheet() { Name = "", Description = "", Template = "", TemplateType = StylesheetTemplateType.Liquid, MessageTypes = new List<MessageType>() });

            ViewBag.Id = id;

            ViewBag.Breadcrumb =
                BreadcrumbAttribute.ConvertBreadcrumb(GetBreadCrumb("Stylesheets", "/Admin/Stylesheets", id.HasValue ? "Edit Stylesheet" : "Add Stylesheet"), WebClientUrl);

            return View();
        }

        public PartialViewResult StylesheetPartial(int? id)
        {
            ViewBag.Id = id;

            return PartialView("Admin/Stylesheets/StylesheetPartial");
        }

        #endregion
    }
}
