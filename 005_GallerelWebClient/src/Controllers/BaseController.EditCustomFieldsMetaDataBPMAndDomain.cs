/*
 * Builds the admin add/edit pages for custom fields, custom metadata, BPM and domain records. Each
 * page method takes an optional id, puts it and a breadcrumb in ViewBag, and returns a fixed admin
 * view with an empty RepositoryItemViewModel. The breadcrumb's last label depends only on whether
 * an id was given. The file also fetches custom metadata lists only when the user is permitted,
 * and reads one system parameter through a 15-minute cache.
 */
namespace Gallerel.WebClient.Controllers
{
    using System;
    using System.Collections.Generic;
    using System.Net.Http;
    using System.Net.Http.Headers;
    using System.Net.Http.Formatting;
    using System.Web;
    using System.Web.Mvc;

    using IBSS.Libraries.Common;
    using Gallerel.Model;
    using Gallerel.Model.Config;
    using Gallerel.Model.Config.Permissions;
    using Gallerel.Model.Config.RepositoryParameters;
    using IBSS.Libraries.Models.Generic.ProductSecurity.IntegrationManager;

    using Gallerel.WebClient.Common;
    using Gallerel.WebClient.Models;

    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using LazyCache;

    using ICSharpCode.SharpZipLib.Zip;
    using Gallerel.WebClient.Attributes;
    using Gallerel.WebClient.Models.Search;

    /// <summary>
    /// Base class for all MVC controllers
    /// </summary>
    public partial class BaseController : Controller, IApiCallController
    {
        private static readonly log4net.ILog _log = log4net.LogManager.GetLogger("Gallerel Web Client - Base");
        private static object locker = new object();


        #region BaseController Methods

        #region Common edit methods

        /// <summary>
        /// The id is only passed on through ViewBag and is not looked up here, so an id with no
        /// matching record still renders the page with an "Edit" breadcrumb.
        /// </summary>
        internal ViewResult EditCustomField(int? id)
        {
            // A blank template for a new field: type id 1 ("Text"), multi-valued, no custom
            // values. It is serialized with default settings.
            ViewBag.CustomFieldModel = JsonConvert.SerializeObject(new CustomField()
            {
                Name = "",
                ValueType = new CustomFieldType() { CustomFieldTypeId = 1, Name = "Text" },
                Description = "",
                SingleValue = false,
                CustomValues = new List<CustomValue>()
            });
            ViewBag.CustomField = JsonConvert.SerializeObject(new CustomField()
            {
                Name = "",
                ValueType = new CustomFieldType() { CustomFieldTypeId = 1, Name = "Text" },
                Description = "",
                SingleValue = false,
                CustomValues = new List<CustomValue>()
            });

            ViewBag.Id = id;
            // For example, id 5 gives "Custom Fields › Edit Custom Field" and a null id gives "Add
            // Custom Field"; the root crumb links to /Admin/CustomFields.
            ViewBag.Breadcrumb = BreadcrumbAttribute.ConvertBreadcrumb(GetBreadCrumb("Custom Fields", "/Admin/CustomFields", id.HasValue ? "Edit Custom Field" : "Add Custom Field"), this.WebClientUrl);
            return View("~/Views/Admin/CustomField.cshtml", new RepositoryItemViewModel(null));
        }

        internal ViewResult EditCustomMetaData(int? id)
        {
            // This copy is serialized with this._jSettings while the CustomMetaData copy below
            // uses default settings, so the two JSON strings can differ in format.
            ViewBag.CustomMetaDataModel = JsonConvert.SerializeObject(new CustomMetaData()
            {
                Name = "",
                DataType = CustomMetaDataType.TextField,
                Description = "",
                CustomValues = new List<CustomValue>()
            }, this._jSettings);
            ViewBag.CustomMetaData = JsonConvert.SerializeObject(new CustomMetaData()
            {
                Name = "",
                DataType = CustomMetaDataType.TextField,
                Description = "",
                CustomValues = new List<CustomValue>()
            });

            ViewBag.Id = id;
            ViewBag.Breadcrumb = BreadcrumbAttribute.ConvertBreadcrumb(GetBreadCrumb("Custom Metadata", "/Admin/CustomMetaDatas", id.HasValue ? "Edit Custom Metadata" : "Add Custom Metadata"), this.WebClientUrl);
            return View("~/Views/Admin/CustomMetaData.cshtml", new RepositoryItemViewModel(null));
        }

        /// <summary>
        /// BPM and Domain pages get no JSON templates, only the id and breadcrumb.
        /// </summary>
        internal ViewResult EditBPM(int? id)
        {
            ViewBag.Id = id;
            ViewBag.Breadcrumb = BreadcrumbAttribute.ConvertBreadcrumb(GetBreadCrumb("BPM", "/Admin/BPMs", id.HasValue ? "Edit BPM" : "Add BPM"), this.WebClientUrl);
            return View("~/Views/Admin/BPM.cshtml", new RepositoryItemViewModel(null));
        }

        internal ViewResult EditDomain(int? id)
        {
            ViewBag.Id = id;
            ViewBag.Breadcrumb = BreadcrumbAttribute.ConvertBreadcrumb(GetBreadCrumb("Domain", "/Admin/Domains", id.HasValue ? "Edit Domain" : "Add Domain"), this.WebClientUrl);
            return View("~/Views/Admin/Domain.cshtml", new RepositoryItemViewModel(null));
        }
        #endregion

        /// <summary>
        /// Without permission for objecType this returns an empty list and makes no request.
        /// Callers therefore cannot tell "not permitted" from "no records".
        /// </summary>
        private List<CustomMetaData> IsPermittedGetCustomMetaDatas(string requestUri, PermissionObjectTypes objecType)
        {
            List<CustomMetaData> result = Permission.IsPermitted(UserPermissions, objecType) ?
                    GetData(requestUri).ToObject<List<CustomMetaData>>() :
                    new List<CustomMetaData>();

            return result;
        }

        #region WebConfigSettings

        internal bool GetStylesheetScriptsEnabled()
        {
            // The key is also the API path passed to GetData, so the cache entry and the request
            // stay tied to one string.
            string cacheKey = "api/systemParameters/StylesheetScriptsEnabled";

            // On a miss the API is called and the result is kept for 15 minutes. A change to the
            // parameter shows up only after the entry expires.
            return _cache.GetOrAdd(cacheKey,
                () => GetData(cacheKey).ToBolean(),
                TimeSpan.FromMinutes(15));
        }
        #endregion
        #endregion
    }
}
