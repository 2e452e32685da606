/*
 * Serves the administration area's pages. Class-level administrator authorization applies to every
 * public action here, and most list and edit actions add a narrower repository check plus an
 * active-part attribute. List actions set a breadcrumb and return their view, and edit actions for
 * repository objects delegate to base-class Edit* helpers. Alarm plugin, external instance, role
 * and user pages instead put a JSON-serialized blank template model and the requested id into
 * ViewBag. Alarm plugin, role and user pages also load the stored record through the API, but only
 * to label the breadcrumb; the Partial actions return fixed partial view paths.
 */
using Gallerel.WebClient.Extensions;
using Gallerel.Model.Config;
using Gallerel.Model.Config.Permissions;
using IBSS.Libraries.Models.Generic.Api.Collection_Json;
using IBSS.Libraries.Models.Generic.ProductSecurity.IntegrationManager;
using Gallerel.WebClient.Attributes;
using Gallerel.WebClient.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Web.Mvc;

namespace Gallerel.WebClient.Controllers
{
    /// <summary>
    /// Controller-wide administrator check; actions that add their own GallerelAuthorization
    /// (repository level plus permission object type) also have to pass that narrower check, while
    /// actions without one rely only on this.
    /// </summary>
    [GallerelAuthorization(ProtectionLevels.Administrator)]
    public partial class AdminController : BaseController
    {

        /// <summary>
        /// Checks the caller's permission for the given object type before calling the API. When it
        /// is permitted, the response at requestUri is converted to a list; otherwise an empty list
        /// comes back without any request, so callers cannot tell "not permitted" apart from "no
        /// entries".
        /// </summary>
        public List<CustomMetaData> IsPermittedGetCustomMetaDatas(string requestUri, PermissionObjectTypes objecType)
        {
            if (base.UserPermissions.IsPermitted(objecType))
            {
                return GetData(requestUri).ToObject<List<CustomMetaData>>();
            }
            else
            {
                return new List<CustomMetaData>();
            }

        }


        // GET: Admin
        public ActionResult Index()
        {
            // Index uses the breadcrumb title "Overview", while the Overview action below uses
            // "Gallerel Overview", so the two pages show different trails.
            SetViewBagWithBreadcrumb("Overview");
            return View();
        }

        public ActionResult Overview()
        {
            SetViewBagWithBreadcrumb("Gallerel Overview");
            return View();
        }

        public ActionResult Port()
        {

            SetViewBagWithBreadcrumb("Import / Export");
            return View();
        }



        #region Articles

        /// <summary>
        /// Each region repeats one pattern: the list action requires Repository_A and the
        /// single-item action requires Repository_AC on the same permission object type, and both
        /// carry the same active-part attribute.
        /// </summary>
        [GallerelActivePart(IntegrationManagerLight.ArticleManager)]
        [GallerelAuthorization(ProtectionLevels.Repository_A, PermissionObjectTypes.Repository_Articles)]
        public ActionResult Articles()
        {
            SetViewBagWithBreadcrumb("Articles");
            return View();
        }


        [GallerelActivePart(IntegrationManagerLight.ArticleManager)]
        [GallerelAuthorization(ProtectionLevels.Repository_AC, PermissionObjectTypes.Repository_Articles)]
        public async Task<ActionResult> Article(int? id, int? resourceId = null, int? categoryId = null, int? applicationId = null)
        {
            // All four optional ids are passed through unchanged, including nulls, so the base
            // helper decides what a missing id means.
            return await base.EditArticle(id, resourceId, categoryId, applicationId);
        }

        #endregion



        #region Contract

        [GallerelActivePart(IntegrationManagerLight.ServiceManager)]
        [GallerelAuthorization(ProtectionLevels.Repository_AC, PermissionObjectTypes.Repository_Contracts)]
        public ActionResult Contract(int? id)
        {
            // The id reaches EditContract as received, null included; this action adds no checks
            // of its own.
            return EditContract(id);
        }

        [GallerelActivePart(IntegrationManagerLight.ServiceManager)]
        [GallerelAuthorization(ProtectionLevels.Repository_A, PermissionObjectTypes.Repository_Contracts)]
        public ActionResult Contracts()
        {
            SetViewBagWithBreadcrumb("Contracts");

            return View();
        }

        #endregion

        #region Custom Field

        [GallerelActivePart(IntegrationManagerLight.ArticleManager)]
        [GallerelAuthorization(ProtectionLevels.Repository_AC, PermissionObjectTypes.Repository_CustomFields)]
        public ActionResult CustomField(int? id)
        {
            return EditCustomField(id);
        }

        [GallerelActivePart(IntegrationManagerLight.ArticleManager)]
        [GallerelAuthorization(ProtectionLevels.Repository_A, PermissionObjectTypes.Repository_CustomFields)]
        public ActionResult CustomFields()
        {
            SetViewBagWithBreadcrumb("Custom Fields");
            return View();
        }

        #endregion

        #region Custom MetaData

        [GallerelActivePart(IntegrationManagerLight.ArticleManager)]
        [GallerelAuthorization(ProtectionLevels.Repository_AC, PermissionObjectTypes.Repository_CustomMetaDatas)]
        public ActionResult CustomMetaData(int? id)
        {
            return EditCustomMetaData(id);
        }

        [GallerelActivePart(IntegrationManagerLight.ArticleManager)]
        [GallerelAuthorization(ProtectionLevels.Repository_A, PermissionObjectTypes.Repository_CustomMetaDatas)]
        public ActionResult CustomMetaDatas()
        {
            SetViewBagWithBreadcrumb("Custom Metadata");
            return View();
        }

        #endregion

        #region EndPoint


        [GallerelActivePart(IntegrationManagerLight.BizTalkAdapterConfiguration)]
        [GallerelAuthorization(ProtectionLevels.Repository_AC, PermissionObjectTypes.Repository_EndPoints)]
        public ActionResult EndPoint(int? id)
        {
            return EditEndPoint(id);
        }

        [GallerelActivePart(IntegrationManagerLight.BizTalkAdapterConfiguration)]
        [GallerelAuthorization(ProtectionLevels.Repository_A, PermissionObjectTypes.Repository_EndPoints)]
        public ActionResult EndPoints(string filter = null)
        {
            SetViewBagWithBreadcrumb("End Points");

            // Without a filter query value, the view model gets null here, whereas MessageTypes
            // defaults to an empty string, so views sharing FilterViewModel must handle both.
            return View(new FilterViewModel { Filter = filter });
        }


        #endregion

        #region Integration


        [GallerelActivePart(IntegrationManagerLight.IntegrationManager)]
        [GallerelAuthorization(ProtectionLevels.Repository_AC, PermissionObjectTypes.Repository_Integrations)]
        public ActionResult Integration(int? id)
        {

            return EditIntegration(id);
        }

        [GallerelActivePart(IntegrationManagerLight.IntegrationManager)]
        [GallerelAuthorization(ProtectionLevels.Repository_A, PermissionObjectTypes.Repository_Integrations)]
        public ActionResult Integrations()
        {
            SetViewBagWithBreadcrumb("Integrations");
            return View();
        }


        #endregion

        #region Message Type

        [GallerelActivePart(IntegrationManagerLight.BizTalkAdapterConfiguration)]
        [GallerelAuthorization(ProtectionLevels.Repository_AC, PermissionObjectTypes.Repository_MessageTypes)]
        public ActionResult MessageType(int? id)
        {

            return EditMessageType(id);

        }

        [GallerelActivePart(IntegrationManagerLight.BizTalkAdapterConfiguration)]
        [GallerelAuthorization(ProtectionLevels.Repository_A, PermissionObjectTypes.Repository_MessageTypes)]
        public ActionResult MessageTypes(string filter = "")
        {
            SetViewBagWithBreadcrumb("Message Types");
            // The default is "" rather than null, unlike EndPoints.
            return View(new FilterViewModel { Filter = filter });
        }

        #endregion


        #region Service


        [GallerelActivePart(IntegrationManagerLight.ServiceManager)]
        [GallerelAuthorization(ProtectionLevels.Repository_AC, PermissionObjectTypes.Repository_Services)]
        public ActionResult Service(int? id, bool showRelations = false)
        {
            // showRelations is false unless the query supplies it, and it is forwarded as is to
            // EditService.
            return EditService(id, showRelations);
        }

        [GallerelActivePart(IntegrationManagerLight.ServiceManager)]
        [GallerelAuthorization(ProtectionLevels.Repository_A, PermissionObjectTypes.Repository_Services)]
        public ActionResult Services()
        {
            SetViewBagWithBreadcrumb("Services");
            return View();
        }


        #endregion

        #region System

        [GallerelActivePart(IntegrationManagerLight.ServiceManager)]
        [GallerelAuthorization(ProtectionLevels.Repository_AC, PermissionObjectTypes.Repository_Systems)]
        public ActionResult System(int? id)
        {
            // Because a method named System exists in this class, a qualified reference such as
            // System.String inside AdminController would resolve to this method by simple-name
            // lookup, so such references need global:: or the using directives above.
            return EditSystem(id);
        }

        [GallerelActivePart(IntegrationManagerLight.ServiceManager)]
        [GallerelAuthorization(ProtectionLevels.Repository_A, PermissionObjectTypes.Repository_Systems)]
        public ActionResult Systems()
        {
            SetViewBagWithBreadcrumb("Systems");

            return View();
        }


        #endregion


        #region Alarm Plugins

        public ActionResult AlarmPlugins()
        {
            SetViewBagWithBreadcrumb("Alarm Plugins");

            return View();
        }

        public PartialViewResult AlarmPluginsPartial()
        {
            return PartialView("Admin/AlarmPlugins/AlarmPluginPartial");
        }

        /// <summary>
        /// Unlike the other single-item actions, id is a non-nullable int, so a request without an
        /// id fails MVC parameter binding before this body runs.
        /// </summary>
        public ActionResult AlarmPlugin(int id)
        {
            // The template is a blank Alarm with empty Name and Description, set regardless of
            // whether the stored record loads.
            ViewBag.AlarmPluginModel = JsonConvert.SerializeObject(new Alarm { Name = "", Description = "" });

            ViewBag.Id = id;

            Alarm mdl = null;

            ApiCollection apiData;

            var requestUri = $"api/Alarms/{id}";
            // mdl stays null when the call reports failure, so the breadcrumb below gets a null
            // last segment through mdl?.Name.
            if (GetDataWithRedirectOnError(requestUri, out apiData))
            {
                mdl = apiData.ToObject<Alarm>();
            }

            ViewBag.Breadcrumb = GetBreadCrumb("Alarm Plugins", "/Admin/AlarmPlugins", mdl?.Name).ConvertBreadcrumb(WebClientUrl);

            return View();


        }

        public PartialViewResult AlarmPluginPartial()
        {
            return PartialView("Admin/AlarmPlugins/AlarmPluginPartial");
        }


        #endregion


        #region External Instances



        public ActionResult ExternalInstances()
        {
            SetViewBagWithBreadcrumb("External Instances");

            return View();
        }

        public PartialViewResult ExternalInstancesPartial()
        {
            return PartialView("Admin/ExternalInstances/ExternalInstancePartial");
        }

        public ActionResult ExternalInstance(int? id)
        {
            // No API call is made here. The page gets only the blank template and, when present,
            // the id, and the breadcrumb label depends on the id alone.
            ViewBag.ExternalInstanceModel = JsonConvert.SerializeObject(new ExternalInstance { Name = "", Description = "" }, Formatting.None);

            if (id != null)
            {
                // ViewBag.Id is left unset for a null id, so the view reads null from the dynamic
                // ViewBag in the add case.
                ViewBag.Id = id.Value;
            }

            ViewBag.Breadcrumb = GetBreadCrumb("External Instances", "/Admin/ExternalInstances", (id == null) ? "Add External Instance" : "Edit External Instance").ConvertBreadcrumb(WebClientUrl);

            return View();


        }

        public PartialViewResult ExternalInstancePartial()
        {
            return PartialView("Admin/ExternalInstances/ExternalInstancePartial");
        }

        #endregion

        #region Role


        public ActionResult Roles()
        {
            SetViewBagWithBreadcrumb("Roles");

            return View();
        }

        public PartialViewResult RolesPartial()
        {
            // Role and user partials are under the AdminModel folder, while alarm plugin and
            // external instance partials are under Admin.
            return PartialView("AdminModel/Roles/RolesPartial");
        }

        public ActionResult Role(int? id)
        {
            // The blank role template starts with two permissions already granted,
            // Repository_Integrations and Repository_EndPoints; any other object type is absent
            // from the template.
            ViewBag.RoleModel = JsonConvert.SerializeObject(new Role
            {
                Name = "",
                Description = "",
                Permissions = new List<Permission>()
                {
                    new Permission()
                    {
                        ObjectType = PermissionObjectTypes.Repository_Integrations,
                        Permitted = true
                    },
                    new Permission()
                    {
                        ObjectType = PermissionObjectTypes.Repository_EndPoints,
                        Permitted = true
                    }
                }
            });

            Role mdl = null;

            ApiCollection apiData;

            // The record is fetched only for a non-null id. For a new role, mdl stays null and the
            // breadcrumb reads "Add Role".
            if (id != null)
            {
                var requestUri = $"api/Roles/{id}";
                if (GetDataWithRedirectOnError(requestUri, out apiData))
                {
                    // A conversion failure is logged with the raw collection and swallowed,
                    // leaving mdl null.
                    try
                    {
                        mdl = apiData.ToObject<Role>();
                    }
                    catch (Exception e)
                    {
                        _log.Warn(string.Format("Failed to get data from api/Roles/{0}, data: {1}", id, apiData.Collection), e);
                    }
                }

            }

            // The label follows mdl, not id. For example, id 5 whose data fails to convert still
            // shows "Add Role", unlike ExternalInstance, which decides from the id.
            ViewBag.Breadcrumb = GetBreadCrumb("Roles", "/Admin/Roles", ((mdl == null) ? "Add Role" : "Edit Role")).ConvertBreadcrumb(WebClientUrl);

            // The id is stored even when null, so the view receives the requested id independent
            // of whether loading succeeded.
            ViewBag.Id = id;



            return View();


        }

        public PartialViewResult RolePartial()
        {
            return PartialView("AdminModel/Roles/RolePartial");
        }



        #endregion

        #region User


        public ActionResult Users()
        {
            SetViewBagWithBreadcrumb("Users");


            return View();
        }

        public PartialViewResult UsersPartial()
        {
            return PartialView("AdminModel/Users/UsersPartial");
        }

        /// <summary>
        /// The route name stays "User" while the method is GetUser, because a method named User
        /// would hide the User property inherited from Controller.
        /// </summary>
        [ActionName("User")]
        public ActionResult GetUser(int? id)
        {
            User mdl = null;
            ApiCollection apiData;

            if (id != null)
            {
                var requestUri = $"api/Users/{id}";
                if (GetDataWithRedirectOnError(requestUri, out apiData))
                {
                    // Unlike Role, there is no try/catch here, so a conversion exception
                    // propagates out of the action.
                    mdl = apiData.ToObject<User>();
                }
            }

            // As with roles, the label depends on whether a record loaded, not on whether an id
            // was given.
            ViewBag.Breadcrumb = GetBreadCrumb("Users", "/Admin/Users", ((mdl == null) ? "Add User" : "Edit User")).ConvertBreadcrumb(WebClientUrl);

            // The blank user template sets every string field shown to an empty string rather than
            // null.
            ViewBag.UserModel = JsonConvert.SerializeObject(new User()
            {
                Name = "",
                Description = "",
                Domain = "",
                DomainUserName = "",
                MailAddress = ""
            });

            ViewBag.Id = id;

            return View();


        }

        public PartialViewResult UserPartial()
        {
            return PartialView("AdminModel/Users/UserPartial");
        }

        #endregion

        #region Windows AD Groups

        public ActionResult ActiveDirectoryGroups()
        {
            // When the setting is off, the page redirects to Home/Index before any breadcrumb is
            // set.
            if (!UseActiveDirectoryGroups)
            {
                return RedirectToAction("Index", "Home");
            }

            SetViewBagWithBreadcrumb("Windows AD Groups");

            return View();
        }

        public PartialViewResult ActiveDirectoryGroupsPartial()
        {
            // This partial does not check UseActiveDirectoryGroups, so it is returned even when
            // the page action above redirects.
            return PartialView("AdminModel/ActiveDirectoryGroups/ActiveDirectoryGroupsPartial");
        }

        #endregion  
    }
}
