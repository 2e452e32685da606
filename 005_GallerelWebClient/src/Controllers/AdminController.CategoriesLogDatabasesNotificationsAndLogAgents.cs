/*
 * Serves the admin pages for categories, log databases, user notifications and log agents. Each
 * area has a full-page action that builds a breadcrumb into ViewBag and a partial action that
 * returns a view by its folder path. Detail actions take an id, nullable for areas that support
 * adding, and pass it through ViewBag.Id. Several actions also place a blank default model in
 * ViewBag as a JSON string. Category is the only action that fetches data, to name its breadcrumb.
 */
using Gallerel.Model.Config.Interfaces;

using Newtonsoft.Json;

using System;
using System.Web.Mvc;

using IBSS.Libraries.Common.Generic;
using Gallerel.Model.Config;

using log4net;

using Gallerel.WebClient.Attributes;

namespace Gallerel.WebClient.Controllers
{
    public partial class AdminController : BaseController
    {
        /// <summary>
        /// Static and readonly, so a single log4net logger with this name is shared by every
        /// instance of the controller.
        /// </summary>
        private readonly static ILog _log = LogManager.GetLogger("Gallerel Web Client - Admin");

        #region Categories
        public ActionResult Category(int id)
        {
            ViewBag.Id = id;

            // The category is loaded only to name the last breadcrumb segment. If the result is
            // null, the null-conditional passes a null name instead of throwing.
            Category category = GetData($"api/Categories/{id}").ToObject<Category>();

            ViewBag.Breadcrumb = BreadcrumbAttribute.ConvertBreadcrumb(GetBreadCrumb("Categories", "/Admin/Categories", category?.Name), WebClientUrl);

            return View();
        }

        public PartialViewResult CategoryPartial(int id)
        {
            // The partial receives only the id, not the category loaded by Category.
            ViewBag.Id = id;

            return PartialView("Admin/Categories/CategoryPartial");
        }

        public ActionResult Categories()
        {
            SetViewBagWithBreadcrumb("Categories");

            return View();
        }
        public PartialViewResult CategoriesPartial()
        {
            return PartialView("Admin/Categories/CategoriesPartial");
        }


        #endregion Categories

        #region Log Databases
        public ActionResult LogDatabase(int? id)
        {
            ViewBag.Id = id;

            // A null id means the page adds a new log database, so the last segment reads Add
            // rather than Edit. For example, id 7 gives Edit Log Database and no id gives Add Log
            // Database.
            ViewBag.Breadcrumb = BreadcrumbAttribute.ConvertBreadcrumb(GetBreadCrumb("Log Databases", "/Admin/LogDatabases", id.HasValue ? "Edit Log Database" : "Add Log Database"), WebClientUrl);

            return View();
        }

        public PartialViewResult LogDatabasePartial(int? id)
        {
            // Empty strings and false flags give the view a fully populated model shape. The same
            // blank model is sent whether the id is present or not.
            var logDatabase = new LogDatabase
            {
                Database = "",
                Server = "",
                Description = "",
                IsReadOnly = false,
                IsRemoteServer = false
            };

            ViewBag.LogDatabaseModel = JsonConvert.SerializeObject(logDatabase);

            ViewBag.Id = id;

            return PartialView("Admin/LogDatabases/LogDatabasePartial");
        }

        public ActionResult LogDatabases()
        {
            SetViewBagWithBreadcrumb("Log Databases");

            return View();
        }
        public PartialViewResult LogDatabasesPartial()
        {
            return PartialView("Admin/LogDatabases/LogDatabasesPartial");
        }
        #endregion LogDatabases

        #region User Notifications
        public ActionResult UserNotification(int? id)
        {
            ViewBag.Id = id;

            ViewBag.Breadcrumb = BreadcrumbAttribute.ConvertBreadcrumb(GetBreadCrumb("User Notifications", "/Admin/UserNotifications", id.HasValue ? "Edit User Notification" : "Add User Notification"), WebClientUrl);

            return View();
        }

        public PartialViewResult UserNotificationPartial(int? id)
        {
            // The default notification is informational, not promoted and not global. Its
            // StartDate is today, and its EndDate is derived from today through the library's
            // EndOf and StartOf date helpers.
            var userNotification = new UserNotification
            {
                Title = "",
                Content = "",
                StartDate = DateTime.Today,
                EndDate = DateTime.Today.EndOf(DateTimes.Unit.Day).StartOf(DateTimes.Unit.Second),
                Status = UserNotificationStatus.Information,
                IsPromoted = false,
                IsGlobal = false
            };

            ViewBag.UserNotificationModel = JsonConvert.SerializeObject(userNotification);

            ViewBag.Id = id;

            return PartialView("Admin/UserNotifications/UserNotificationPartial");
        }

        public ActionResult UserNotifications()
        {
            SetViewBagWithBreadcrumb("User Notifications");

            return View();
        }

        public PartialViewResult UserNotificationsPartial()
        {
            return PartialView("Admin/UserNotifications/UserNotificationsPartial");
        }

        #endregion User Notifications

        #region Agents

        #region Agents

        public ActionResult LogAgents()
        {
            SetViewBagWithBreadcrumb("Log Agents");

            return View();
        }

        public PartialViewResult LogAgentsPartial()
        {
            return PartialView("Admin/LogAgents/LogAgentsPartial");
        }

        #endregion Agents

        #region Agent

        public ActionResult LogAgent(int? id)
        {
            // Unlike the other areas, the log agent's blank model goes on the full page's ViewBag.
            // LogAgentPartial receives neither a model nor an id.
            var agentModel = new LogAgent
            {
                Name = "",
                LogAgentValueId = 0,
                Description = "",
                WebSite = ""
            };

            ViewBag.LogAgentModel = JsonConvert.SerializeObject(agentModel);

            // ViewBag.Id is set only for an existing agent. With no id it stays unset, and the
            // dynamic ViewBag reads it as null.
            if (id.HasValue)
            {
                ViewBag.Id = id.Value;
            }

            ViewBag.Breadcrumb = BreadcrumbAttribute.ConvertBreadcrumb(GetBreadCrumb("Log Agents", "/Admin/LogAgents", id.HasValue ? "Edit Log Agent" : "Add Log Agent"), WebClientUrl);

            return View();
        }

        public PartialViewResult LogAgentPartial()
        {
            return PartialView("Admin/LogAgents/LogAgentPartial");
        }

        #endregion Agent

        #endregion Agents

        #region Helpers

        /// <summary>
        /// Shared by the four list pages, which pass only a title. The detail pages instead also
        /// give a parent path and a final segment.
        /// </summary>
        private void SetViewBagWithBreadcrumb(string breadcrumbTitle)
        {
            ViewBag.Breadcrumb = BreadcrumbAttribute.ConvertBreadcrumb(GetBreadCrumb(breadcrumbTitle), WebClientUrl);
        }

        #endregion
    }
}
