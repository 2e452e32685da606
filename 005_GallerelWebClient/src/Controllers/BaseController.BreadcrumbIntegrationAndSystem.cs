/*
 * Builds the admin edit pages for integrations and systems, with GetBreadCrumb supplying the
 * navigation trail for both. Each page method fetches custom metadata lists for the related
 * repository types through permission-checked API calls. It puts them in ViewBag as JSON, together
 * with a blank entity template, the id and a converted breadcrumb. It also passes the same lists
 * to a typed view model.
 */
using IBSS.Libraries.Common;
using Gallerel.Model.Config;
using Gallerel.Model.Config.Permissions;
using IBSS.Libraries.Models.Generic;
using LazyCache;
using Newtonsoft.Json;
using Gallerel.WebClient.Attributes;
using Gallerel.WebClient.Common;
using Gallerel.WebClient.Models;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Web;
using System.Web.Mvc;
using System.Web.UI;

namespace Gallerel.WebClient.Controllers
{
  /// <summary>
  /// Base Controller.
  /// </summary>
  /// <seealso cref="System.Web.Mvc.Controller" />
  /// <seealso cref="Gallerel.WebClient.Common.IApiCallController" />
  public partial class BaseController : Controller, IApiCallController
  {
    #region Internals
    /// <summary>
    /// Gets the bread crumb.
    /// </summary>
    /// <param name="addNode">The add node.</param>
    /// <param name="addNodeLink">The add node link.</param>
    /// <returns>BreadcrumbNode.</returns>
    internal static List<BreadcrumbNode> GetBreadCrumb(string addNode = null, string addNodeLink = null, string addNode2 = null)
    {
      // The Administration root is always first, so the trail is never empty even when no optional
      // node is given.
      var breadcrumb = new List<BreadcrumbNode>() { new BreadcrumbNode("Administration", "/Admin") };


      // Null or whitespace-only names are skipped, but the link is used as given and may be null.
      // If addNode is skipped and addNode2 is present, the second node follows the root directly.
      if (!string.IsNullOrWhiteSpace(addNode))
      {
        breadcrumb.Add(new BreadcrumbNode(addNode, addNodeLink));
      }

      if (!string.IsNullOrWhiteSpace(addNode2))
      {
        // The final node is built with no link argument, unlike the middle one.
        breadcrumb.Add(new BreadcrumbNode(addNode2));
      }

      return breadcrumb;
    }

    /// <summary>
    /// Edits the integration.
    /// </summary>
    /// <param name="id">The identifier.</param>
    /// <returns>ViewResult.</returns>
    internal ViewResult EditIntegration(int? id)
    {
      // Each repository type has its own endpoint and permission object, so the four lists are
      // fetched separately, each gated by its own permission.
      var customMetaDatas = this.IsPermittedGetCustomMetaDatas("api/Integrations/CustomMetaDatas", PermissionObjectTypes.Repository_Integrations);
      var serviceCustomMetaDatas = this.IsPermittedGetCustomMetaDatas("api/Services/CustomMetaDatas", PermissionObjectTypes.Repository_Services);
      var systemCustomMetaDatas = this.IsPermittedGetCustomMetaDatas("api/Systems/CustomMetaDatas", PermissionObjectTypes.Repository_Systems);
      var contractCustomMetaDatas = this.IsPermittedGetCustomMetaDatas("api/Contracts/CustomMetaDatas", PermissionObjectTypes.Repository_Contracts);

      // Each list is serialized here and also passed to the view model below, so the view receives
      // it both as JSON and as a typed property.
      ViewBag.CustomMetaDataModel = JsonConvert.SerializeObject(customMetaDatas, _jSettings);
      ViewBag.ServiceCustomMetaDataModel = JsonConvert.SerializeObject(serviceCustomMetaDatas, _jSettings);
      ViewBag.SystemCustomMetaDataModel = JsonConvert.SerializeObject(systemCustomMetaDatas, _jSettings);
      ViewBag.ContractCustomMetaDataModel = JsonConvert.SerializeObject(contractCustomMetaDatas, _jSettings);

      // The blank Integration uses empty strings and empty lists rather than nulls, so its JSON
      // carries every field. This call does not pass _jSettings.
      ViewBag.IntegrationModel = JsonConvert.SerializeObject(new Integration() { Name = string.Empty, Description = string.Empty, WebSite = string.Empty, CustomFields = new List<CustomField>(), CustomMetaDatas = new List<CustomMetaData>() });
      ViewBag.Id = id;
      // A null id means a new record: EditIntegration(null) gives Administration > Integrations >
      // Add Integration, while EditIntegration(5) ends in Edit Integration.
      ViewBag.Breadcrumb = BreadcrumbAttribute.ConvertBreadcrumb(GetBreadCrumb("Integrations", "/Admin/Integrations", id.HasValue ? "Edit Integration" : "Add Integration"), WebClientUrl);

      var model = new RepositoryIntegrationViewModel(customMetaDatas);
      model.ServiceCustomMetaDatas = serviceCustomMetaDatas;
      model.SystemCustomMetaDatas = systemCustomMetaDatas;
      model.ContractCustomMetaDatas = contractCustomMetaDatas;

      return View("~/Views/Admin/Integration.cshtml", model);
    }

    /// <summary>
    /// Edit System method
    /// </summary>
    /// <param name="id">The id.</param>
    /// <returns>ViewResult.</returns>
    internal ViewResult EditSystem(int? id)
    {
      // Only three lists are fetched here, and the Systems list itself serves as the primary
      // customMetaDatas.
      var customMetaDatas = this.IsPermittedGetCustomMetaDatas("api/Systems/CustomMetaDatas", PermissionObjectTypes.Repository_Systems);
      var serviceCustomMetaDatas = this.IsPermittedGetCustomMetaDatas("api/Services/CustomMetaDatas", PermissionObjectTypes.Repository_Services);
      var contractCustomMetaDatas = this.IsPermittedGetCustomMetaDatas("api/Contracts/CustomMetaDatas", PermissionObjectTypes.Repository_Contracts);

      ViewBag.CustomMetaDataModel = JsonConvert.SerializeObject(customMetaDatas, _jSettings);
      ViewBag.ServiceCustomMetaDataModel = JsonConvert.SerializeObject(serviceCustomMetaDatas, _jSettings);
      ViewBag.ContractCustomMetaDataModel = JsonConvert.SerializeObject(contractCustomMetaDatas, _jSettings);

      // The type is written in full because a bare System would resolve to the root System
      // namespace.
      ViewBag.SystemModel = JsonConvert.SerializeObject(new Gallerel.Model.Config.System() { Name = string.Empty, Description = string.Empty, WebSite = string.Empty, CustomFields = new List<CustomField>(), CustomMetaDatas = new List<CustomMetaData>() });
      ViewBag.Id = id;
      ViewBag.Breadcrumb = BreadcrumbAttribute.ConvertBreadcrumb(GetBreadCrumb("Systems", "/Admin/Systems", id.HasValue ? "Edit System" : "Add System"), WebClientUrl);

      // The id is set on the view model as well as in ViewBag.
      var model = new RepositorySystemViewModel(customMetaDatas) { Id = id, ServiceCustomMetaDatas = serviceCustomMetaDatas, ContractCustomMetaDatas = contractCustomMetaDatas };

      return View("~/Views/Admin/System.cshtml", model);
    }
    #endregion

  }
}
