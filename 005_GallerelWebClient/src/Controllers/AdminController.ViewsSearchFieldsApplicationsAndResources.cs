/*
 * These controller actions serve the admin pages for monitor views, log views, search fields,
 * applications and resources. The list pages set a breadcrumb and return their view, and most
 * partial actions only put the id in ViewBag and render a partial under Admin/. The log view and
 * search field editors fill ViewBag with a blank model as JSON for the page to work with. The
 * application and resource pages fetch their record through the API so the breadcrumb can show its
 * name. The resource page also loads custom metadata for administrators and picks the active tab.
 */
using Gallerel.Model.Config;
using Gallerel.Model.Config.Interfaces;
using IBSS.Libraries.Models.Generic.Api.Collection_Json;
using Markdig;
using Microsoft.CSharp.RuntimeBinder;
using Newtonsoft.Json;
using Gallerel.WebClient.Attributes;
using Gallerel.WebClient.Models;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Web.Http;
using System.Web.Mvc;

namespace Gallerel.WebClient.Controllers
{
    public partial class AdminController : BaseController
    {
        /// <summary>
        /// Each individual view in details
        /// </summary>
        public new PartialViewResult MonitorViewPartial(int? id)
        {
            // The id may be null and is passed to the partial unchanged, so the partial has to
            // handle the add case itself.
            ViewBag.Id = id;
            return PartialView("Admin/MonitorViews/MonitorViewPartial");
        }

        public ActionResult MonitorViews()
        {
            SetViewBagWithBreadcrumb("Monitor Views");
            return View();
        }

        public PartialViewResult MonitorViewsPartial()
        {
            return PartialView("Admin/MonitorViews/MonitorViewsPartial");
        }

        public ActionResult LogView(int? id)
        {
            List<Role> roles = new List<Role>();
            // Default roles are fetched only when no id is given, which is the add case; when
            // editing, roles stays an empty list.
            if (!(id.HasValue))
            {
                roles = this.GetData("api/roles/DefaultRolesInViews").ToObject<List<Role>>();
                foreach (var roleItem in roles)
                {
                    var RoleId = (int)roleItem.RoleId;

                    // Any permissions the API returned for the role are replaced by one LogView
                    // permission that holds a nested ShowLogViewLinks permission, both permitted
                    // for that role.
                    roleItem.Permissions = new List<Permission>() {
                new Permission()
                    {
                        ObjectType = Gallerel.Model.Config.Permissions.PermissionObjectTypes.LogView,
                        Permitted = true,
                        RoleId = RoleId,
                        Permissions = new List<Permission>()
                        {
                            new Permission(){ ObjectType = Gallerel.Model.Config.Permissions.PermissionObjectTypes.ShowLogViewLinks, Permitted = true, RoleId = RoleId}
                        }
                    }
                };
                }
            }

            // Empty strings and empty lists are set so the JSON has "" and [] for these members
            // rather than null.
            var logViewModel = new LogView()
            {
                Name = "",
                Description = ""
            };
            logViewModel.Roles = roles;
            logViewModel.MessageTypes = new List<MessageType>();
            logViewModel.EndPoints = new List<EndPoint>();
            logViewModel.GroupByLazyLoading = true;
            ViewBag.LogViewModel = JsonConvert.SerializeObject(logViewModel);

            #region Add more complex stuff

            ViewBag.Id = id;

            // The cache key is the same API path that the lambda calls, and a 15-minute TimeSpan
            // is passed in; the result becomes the bool shown by the view.
            bool AllowResubmit = _cache.GetOrAdd("api/systemParameters/AllowResubmit", () => this.GetData("api/systemParameters/AllowResubmit").ToBolean(), new TimeSpan(0, 15, 0));
            ViewBag.AllowResubmit = AllowResubmit;

            bool AllowRepair = _cache.GetOrAdd("api/systemParameters/AllowRepair", () => this.GetData("api/systemParameters/AllowRepair").ToBolean(), new TimeSpan(0, 15, 0));
            ViewBag.AllowRepair = AllowRepair;

            // The last breadcrumb segment depends only on whether an id is present: LogView(5)
            // gives "Edit Log View" and LogView(null) gives "Add Log View".
            ViewBag.Breadcrumb = BreadcrumbAttribute.ConvertBreadcrumb(GetBreadCrumb("Log Views", "/Admin/LogViews", id.HasValue ? "Edit Log View" : "Add Log View"), WebClientUrl);

            #endregion

            return View();
        }

        public PartialViewResult LogViewPartial(int? id)
        {
            ViewBag.Id = id;
            return PartialView("Admin/LogViews/LogViewPartial");
        }

        public ActionResult LogViews()
        {
            SetViewBagWithBreadcrumb("Log Views");
            return View();
        }

        public PartialViewResult LogViewsPartial()
        {
            return PartialView("Admin/LogViews/LogViewsPartial");
        }

        public ActionResult SearchField(int? id)
        {
            // The blank model is built whether or not an id is given, so the edit case also starts
            // from this empty model.
            ViewBag.SearchFieldModel = JsonConvert.SerializeObject(new SearchField()
            {
                Name = "",
                Description = "",
                SearchFieldDataType = new SearchFieldDataType() { SearchFieldDataTypeId = 1, Name = "Text" }, // Default is (1, Text)
                SearchFieldExpressions = new List<SearchFieldExpression>(),
                SearchFieldLinks = new List<SearchFieldLink>()
            });

            #region Add more complex stuff

            ViewBag.Id = id;
            // This follows the same rule as the log view: with an id the breadcrumb ends in "Edit
            // Search Field", and without one it ends in "Add Search Field".
            ViewBag.Breadcrumb = BreadcrumbAttribute.ConvertBreadcrumb(GetBreadCrumb("Search Fields", "/Admin/SearchFields", id.HasValue ? "Edit Search Field" : "Add Search Field"), WebClientUrl);

            #endregion

            return View();
        }

        public PartialViewResult SearchFieldPartial(int? id)
        {
            ViewBag.Id = id;
            return PartialView("Admin/SearchFields/SearchFieldPartial");
        }

        public ActionResult SearchFields()
        {
            SetViewBagWithBreadcrumb("Search Fields");
            return View();
        }

        public PartialViewResult SearchFieldsPartial()
        {
            return PartialView("Admin/SearchFields/SearchFieldsPartial");
        }

        public ActionResult Application(int id)
        {
            ViewBag.Id = id;
            // Here id is required, unlike the log view and search field editors, and the record is
            // fetched only to name the breadcrumb.
            var app = GetData($"api/Applications/{id}").ToObject<Application>();

            // If ToObject yields null, the breadcrumb's last segment is null instead of the
            // application name.
            ViewBag.Breadcrumb = BreadcrumbAttribute.ConvertBreadcrumb(GetBreadCrumb("Applications", "/Admin/Applications", app != null ? app.Name : null), WebClientUrl);

            return View();
        }

        public PartialViewResult ApplicationPartial(int id)
        {
            ViewBag.Id = id;
            return PartialView("Admin/Applications/ApplicationPartial");
        }

        public ActionResult Applications()
        {
            SetViewBagWithBreadcrumb("Applications");
            return View();
        }

        public PartialViewResult ApplicationsPartial()
        {
            return PartialView("Admin/Applications/ApplicationsPartial");
        }

        public ActionResult Resource(int id, string tab = null)
        {
            ViewBag.Id = id;

            // The resource is fetched through NAgent rather than GetData, and the same object is
            // later passed to the view as its model.
            var resource = this.NAgent.Api.Resources(id).Get<Resource>();

            #region Metadatas for resource
            if (this.CurrentUserIsAdministrator == true && resource != null)
            {
                // The endpoint path contains no resource id, so the same metadata list is
                // requested for every resource.
                ApiCollection resourceCustomMetaDatasItems = this.GetData($"api/Resources/CustomMetaDatas");
                // resource is known to be non-null here; the breadcrumb below also allows for
                // null. A missing resource skips this metadata block.
                resource.CustomMetaDatas = resourceCustomMetaDatasItems.ToObject<List<CustomMetaData>>();

                // Dates are written in ISO format in UTC, and reference loops are skipped rather
                // than raising a serialization error.
                ViewBag.ResourceCustomMetaDataModel = JsonConvert.SerializeObject(resource.CustomMetaDatas, new JsonSerializerSettings
                {
                    DateParseHandling = DateParseHandling.DateTimeOffset,
                    DateFormatHandling = DateFormatHandling.IsoDateFormat,
                    DateTimeZoneHandling = DateTimeZoneHandling.Utc,
                    ReferenceLoopHandling = ReferenceLoopHandling.Ignore
                });
            }
            #endregion

            // A missing resource does not stop the page: the view is still returned with a null
            // model and a breadcrumb without a name.
            ViewBag.Breadcrumb = BreadcrumbAttribute.ConvertBreadcrumb(GetBreadCrumb("Resources", "/Admin/Resources", resource != null ? resource.Name : null), WebClientUrl);

            #region Activate tabs, if any
            // Only "history" is listed; the requested tab is passed to SetActiveTab together with
            // this list.
            string[] allowedTabs = new[] { "history" };
            SetActiveTab(tab, allowedTabs);
            #endregion

            return View(resource);
        }

        public PartialViewResult ResourcePartial(int id)
        {
            ViewBag.Id = id;
            return PartialView("Admin/Resources/ResourcePartial");
        }

        [GallerelActivePart(IBSS.Libraries.Models.Generic.ProductSecurity.IntegrationManager.IntegrationManagerLight.CommunicationPath)]
        [GallerelAuthorization(ProtectionLevels.Repository_A, Gallerel.Model.Config.Permissions.PermissionObjectTypes.Repository_CustomMetaDatas)]
        public PartialViewResult ResourceCustomMetaDataView(int id)
        {
            // This action uses the shared view in the Log folder instead of an Admin partial, and
            // the attributes above the method control access to it.
            return PartialView("Log/CustomMetaDatas", new CustomMetaDataViewItemModel(id, CustomMetaDataRepositoryTypes.Resource, "resource", false));
        }

        public ActionResult Resources()
        {
            SetViewBagWithBreadcrumb("Resources");
            return View();
        }

        public PartialViewResult ResourcesPartial()
        {
            return PartialView("Admin/Resources/ResourcesPartial");
        }
    }
}
