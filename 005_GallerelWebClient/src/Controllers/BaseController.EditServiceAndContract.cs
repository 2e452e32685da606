/*
 * Both methods build an admin page for adding or editing a repository item. Each one fetches
 * custom metadata for services, systems, integrations and contracts through
 * IsPermittedGetCustomMetaDatas, pairing an API path with a permission object type. It writes that
 * metadata to ViewBag as JSON using the shared _jSettings, and adds blank model templates
 * serialized the same way. It then renders a fixed view whose view model is built from the same
 * metadata objects. A nullable id decides whether the breadcrumb reads Edit or Add.
 */
namespace Gallerel.WebClient.Controllers
{
    using System.Collections.Generic;
    using System.Web.Mvc;

    using Gallerel.Model.Config;
    using Gallerel.Model.Config.Permissions;

    using Gallerel.WebClient.Attributes;
    using Gallerel.WebClient.Common;
    using Gallerel.WebClient.Models;

    using Newtonsoft.Json;

    /// <summary>
    /// A base class for MVC controllers that calls the Web Api methods<see cref="System.Web.Mvc.Controller" />.
    /// </summary>
    /// <seealso cref="System.Web.Mvc.Controller" />
    public partial class BaseController : Controller, IApiCallController
    {
        #region Edit

        /// <summary>
        /// Edits the service.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <param name="showRelations">Whether the relations tab is shown.</param>
        /// <returns>System.Web.Mvc.ViewResult.</returns>
        internal ViewResult EditService(int? id, bool showRelations)
        {
            // Metadata.
            var serviceCustomMetaDatas = this.IsPermittedGetCustomMetaDatas("api/Services/CustomMetaDatas", PermissionObjectTypes.Repository_Services);
            // Each call pairs an endpoint with the permission type of the same object kind, so the
            // check and the fetched data concern one kind; mixing them would check one permission
            // while loading another kind's metadata.
            var systemCustomMetaDatas = this.IsPermittedGetCustomMetaDatas("api/Systems/CustomMetaDatas", PermissionObjectTypes.Repository_Systems);
            var integrationCustomMetaDatas = this.IsPermittedGetCustomMetaDatas("api/Integrations/CustomMetaDatas", PermissionObjectTypes.Repository_Integrations);
            var contractCustomMetaDatas = this.IsPermittedGetCustomMetaDatas("api/Contracts/CustomMetaDatas", PermissionObjectTypes.Repository_Contracts);

            // CustomMetaDataModel carries the metadata of the item being edited, here services.
            // The same collections go into the view model at the end, so the JSON and the typed
            // model come from one fetch.
            ViewBag.CustomMetaDataModel = JsonConvert.SerializeObject(serviceCustomMetaDatas, _jSettings);
            // The metadata of related kinds is exposed under their own keys so the page has each
            // kind's definitions next to the edited item's.
            ViewBag.SystemCustomMetaDataModel = JsonConvert.SerializeObject(systemCustomMetaDatas, _jSettings);
            ViewBag.IntegrationCustomMetaDataModel = JsonConvert.SerializeObject(integrationCustomMetaDatas, _jSettings);
            ViewBag.ContractCustomMetaDataModel = JsonConvert.SerializeObject(contractCustomMetaDatas, _jSettings);

            // Data
            ViewBag.ServiceModel = JsonConvert.SerializeObject(new Service() { Name = "", Description = "", WebSite = "", CustomFields = new List<CustomField>(), CustomMetaDatas = new List<CustomMetaData>(), Integrations = new List<Integration>(), TransportContracts = new List<TransportContract>(), ServiceRelationsInbound = new List<Service>(), ServiceRelationsOutbound = new List<Service>() });
            // The blank System is serialized with empty strings and empty lists instead of nulls,
            // so the template JSON holds every listed field with an empty value.
            ViewBag.SystemModel = JsonConvert.SerializeObject(new Gallerel.Model.Config.System() { Name = "", Description = "", WebSite = "", CustomFields = new List<CustomField>(), CustomMetaDatas = new List<CustomMetaData>() });
            // Id is passed through as given and may be null.
            ViewBag.Id = id;
            // The relations tab flag goes to the view unchanged; EditContract sets no such flag.
            ViewBag.ShowTabRelations = showRelations;
            // The label follows id.HasValue: id 5 gives "Edit Service", a null id gives "Add
            // Service"; the section title and list URL stay fixed.
            ViewBag.Breadcrumb = BreadcrumbAttribute.ConvertBreadcrumb(GetBreadCrumb("Services", "/Admin/Services", id.HasValue ? "Edit Service" : "Add Service"), WebClientUrl);

            // Display Edit Service form.
            return View("~/Views/Admin/Service.cshtml", new RepositoryServiceViewModel(serviceCustomMetaDatas) { SystemCustomMetaDatas = systemCustomMetaDatas, IntegrationCustomMetaDatas = integrationCustomMetaDatas, ContractCustomMetaDatas = contractCustomMetaDatas });
        }

        /// <summary>
        /// Edits the contract.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <returns>System.Web.Mvc.ViewResult.</returns>
        internal ViewResult EditContract(int? id)
        {
            // Metadata.
            var contractCustomMetaDatas = this.IsPermittedGetCustomMetaDatas("api/Contracts/CustomMetaDatas", PermissionObjectTypes.Repository_Contracts);
            // These fetches are independent of each other, so their order here differs from
            // EditService without changing the result.
            var integrationCustomMetaDatas = this.IsPermittedGetCustomMetaDatas("api/Integrations/CustomMetaDatas", PermissionObjectTypes.Repository_Integrations);
            var systemCustomMetaDatas = this.IsPermittedGetCustomMetaDatas("api/Systems/CustomMetaDatas", PermissionObjectTypes.Repository_Systems);
            var serviceCustomMetaDatas = this.IsPermittedGetCustomMetaDatas("api/Services/CustomMetaDatas", PermissionObjectTypes.Repository_Services);

            // Here CustomMetaDataModel holds contract metadata, and service metadata moves to
            // ServiceCustomMetaDataModel, a key EditService does not set.
            ViewBag.CustomMetaDataModel = JsonConvert.SerializeObject(contractCustomMetaDatas, _jSettings);
            ViewBag.IntegrationCustomMetaDataModel = JsonConvert.SerializeObject(integrationCustomMetaDatas, _jSettings);
            ViewBag.SystemCustomMetaDataModel = JsonConvert.SerializeObject(systemCustomMetaDatas, _jSettings);
            ViewBag.ServiceCustomMetaDataModel = JsonConvert.SerializeObject(serviceCustomMetaDatas, _jSettings);

            // Data
            ViewBag.ContractModel = JsonConvert.SerializeObject(new Contract() { Name = "", Description = "", WebSite = "", CustomFields = new List<CustomField>(), CustomMetaDatas = new List<CustomMetaData>(), TransportContract = new TransportContract() { Name = "", EndPoints = new List<EndPoint>(), MessageTypes = new List<MessageType>() } });
            // The System template matches the one in EditService.
            ViewBag.SystemModel = JsonConvert.SerializeObject(new Gallerel.Model.Config.System() { Name = "", Description = "", WebSite = "", CustomFields = new List<CustomField>(), CustomMetaDatas = new List<CustomMetaData>() });
            // Only the fields this form uses are seeded here; Direction starts as Direction.Unknown
            // so a new related service carries no direction until one is chosen.
            ViewBag.ServiceModel = JsonConvert.SerializeObject(new Service() { Name = "", Description = "", WebSite = "", Direction = Direction.Unknown, TransportContracts = new List<TransportContract>(), CustomFields = new List<CustomField>(), CustomMetaDatas = new List<CustomMetaData>() });
            // As in EditService, a null id means a new contract.
            ViewBag.Id = id;
            // Same rule as for services: a value in id gives "Edit Contract", null gives "Add
            // Contract".
            ViewBag.Breadcrumb = BreadcrumbAttribute.ConvertBreadcrumb(GetBreadCrumb("Contracts", "/Admin/Contracts", id.HasValue ? "Edit Contract" : "Add Contract"), WebClientUrl);

            // Display Edit Contract form.
            return View("~/Views/Admin/Contract.cshtml", new RepositoryContractViewModel(contractCustomMetaDatas) { IntegrationCustomMetaDatas = integrationCustomMetaDatas, SystemCustomMetaDatas = systemCustomMetaDatas, ServiceCustomMetaDatas = serviceCustomMetaDatas });
        }

        #endregion Edit
    }
}
