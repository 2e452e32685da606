using IBSS.Libraries.Common;
using IBSS.Libraries.Common.Generic;
using Gallerel.Model.Api.v1_0;
using Gallerel.Model.Config;
using Gallerel.Model.Config.Extensions;
using Gallerel.Model.Config.Permissions;
using Gallerel.Model.Config.Types;
using Gallerel.Model.Queries;
using Gallerel.Model.Queries.Interfaces;
using IBSS.Libraries.Models.Generic;
using IBSS.Libraries.Models.Generic.Api;
using IBSS.Libraries.Models.Generic.Api.Collection_Json;
using log4net;
using Gallerel.WebApi.Attributes;
using Collection_Json = IBSS.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.WebApi.Extensions;
using Gallerel.WebApi.Models;
using Newtonsoft.Json;
using Swagger.Net.Annotations;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web.Http;

namespace Gallerel.WebApi.ApiControllers
{
    /// <summary>
    /// Protected API Controller used for Configuration of Contracts.
    /// </summary>
    [GallerelAuthorization(ProtectionLevels.Administrator | ProtectionLevels.Access | ProtectionLevels.Repository, PermissionObjectTypes.Repository_Contracts, "id")]
    [RoutePrefix("api/Contracts")]
    public class ContractsController : BaseRepositoryApiController<Contract>
    {
        /// <summary>
        /// Used by clients to obtain a list of Contracts that are defined in Gallerel
        /// </summary>
        /// <param name="includeDeleted">Boolean to specify GetAll (Active+Deleted) users or GetAllActive (Active only) users</param>
        /// <param name="numberOfItems">The number of items in the list to obtain</param>
        /// <param name="page">The page of items to obtain.</param>
        /// <param name="filter">The filter on the name of items to obtain.</param>
        /// <param name="systemId">(Optional) The id of the System, mutually exclusive parameter with serviceId.</param>
        /// <param name="serviceId">(Optional) The id of the Service, mutually exclusive parameter with systemId.</param>
        /// <param name="includeCustomFields">(Optional) When set to true returns also any configured Custom Fields.</param>
        /// <param name="orderBy">(Optional) Sort lists</param>
        /// <param name="customMetaDataFiltersJson">(Optional) JSON array with filter values, see CustomMetaDataFilter</param>
        /// <returns>
        /// Collection+JSON with list of Contracts based on input parameters
        /// </returns>
        [Swagger.Net.Annotations.SwaggerResponse(HttpStatusCode.OK, Type = typeof(IEnumerable<Contract>))]
        [Swagger.Net.Annotations.SwaggerResponse(HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of a role that permits the use of this function.", Type = typeof(Collection_Json.Error))]
        [Swagger.Net.Annotations.SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Collection_Json.Error))]
        [Route("")]
        [HttpGet]
        public HttpResponseMessage List(bool? includeDeleted = null, int numberOfItems = 25, int page = 1, string filter = "", int? systemId = null, int? serviceId = null, bool includeCustomFields = false, string orderBy = null, string customMetaDataFiltersJson = null)
        {
            try
            {
                List<Contract> contracts = new List<Contract>();
                int numberOfContracts = 0;
                int totalNumberOfItems = 0;

                var customMetaDataFilters = GetCustomMetaDataFiltersFromString(customMetaDataFiltersJson);

                // Null and false both mean active Contracts only; only an explicit true includes
                // deleted ones.
                if (includeDeleted.HasValue && includeDeleted.Value)
                {
                    // GetAll [Active/Inactive]...
                    numberOfContracts = this.ContractManager.CountAll(filter, systemId, serviceId, customMetaDataFilters);

                    // Total for the unfiltered-count header, taken before paging so it does not
                    // depend on the page asked for.
                    totalNumberOfItems = this.UnfilteredCount(true, filter, customMetaDataFilters, numberOfContracts);

                    // Out-of-range paging leaves the list empty, but the counts are still sent
                    // back.
                    if (base.ValidPaginationGetAll(numberOfContracts, numberOfItems, page))
                    {
                        contracts = this.ContractManager.GetAll(numberOfItems, page, filter, orderBy, systemId, serviceId, customMetaDataFilters).ToList();
                    }
                }
                else
                {
                    numberOfContracts = this.ContractManager.CountAllActive(filter, systemId, serviceId, customMetaDataFilters);

                    totalNumberOfItems = this.UnfilteredCount(false, filter, customMetaDataFilters, numberOfContracts);

                    if (base.ValidPaginationGetAll(numberOfContracts, numberOfItems, page))
                    {
                        contracts = this.ContractManager.GetAllActive(numberOfItems, page, filter, orderBy, systemId, serviceId, customMetaDataFilters).ToList();
                    }
                }

                if (includeCustomFields)
                {
                    // Update Custom Fields...
                    foreach (Contract contract in contracts)
                    {
                        // Include CustomMetaDatas if not filtered...
                        this.UpdateItemValues(contract, (customMetaDataFilters == null || customMetaDataFilters.Count == 0));
                    }
                }

                // The header carries the total without the name filter, so clients can show "n of
                // total".
                return base.Response_Ok_WithEtag(
                    this.CreateCollection_MultiOk_WithLinks(contracts, numberOfContracts, page, numberOfItems),
                    BaseApiController.CreateHeaderUnfilteredNumberOfItems(totalNumberOfItems));
            }
            catch (Exception ex)
            {
                return base.Response_Exception(ex, "Failed to get Contracts with query parameters");
            }
        }

        /// <summary>
        /// With no name or metadata filter the filtered count is already the full total, which saves a second
        /// count query. Otherwise the total is counted without the name filter and without the
        /// system, service and metadata filters.
        /// </summary>
        private int UnfilteredCount(bool includeDeleted, string filter, List<CustomMetaDataFilter> customMetaDataFilters, int totalNumberOfContracts)
        {
            int totalNumberOfItems;

            if (String.IsNullOrEmpty(filter) && (customMetaDataFilters == null || customMetaDataFilters.Count == 0))
            {
                totalNumberOfItems = totalNumberOfContracts;
            }
            else
            {
                if (includeDeleted)
                {
                    // GetAll [Active/Inactive]...
                    totalNumberOfItems = this.ContractManager.CountAll();
                }
                else
                {
                    totalNumberOfItems = this.ContractManager.CountAllActive();
                }
            }
            return totalNumberOfItems;
        }

        /// <summary>
        /// Used by clients to obtain information about a specific Contract
        /// </summary>
        /// <param name="id">The id of the Contract to get</param>
        /// <returns>
        /// Collection+JSON information about the Contract
        /// </returns>
        [Swagger.Net.Annotations.SwaggerResponse(HttpStatusCode.OK, Type = typeof(Contract))]
        [Swagger.Net.Annotations.SwaggerResponse(HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of a role that permits the use of this function.", Type = typeof(Collection_Json.Error))]
        [Swagger.Net.Annotations.SwaggerResponse(HttpStatusCode.NotFound, Type = typeof(Collection_Json.Error))]
        [Swagger.Net.Annotations.SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Collection_Json.Error))]
        [Route(ParameterConstraints.id)]
        [HttpGet]
        public HttpResponseMessage Get(int id)
        {
            try
            {
                Contract contract = this.ContractManager.GetById(id);

                if (contract == null)
                    return base.Response_NotFound("404", "Not Found", $"The specified contract with id {id} did not match any of the existing Contracts.");

                this.UpdateItemValues(contract);

                return base.Response_Ok_WithEtag(this.CreateCollection_SingleOk(contract));
            }
            catch (Exception ex)
            {
                return base.Response_Exception(ex, $"Failed to get Contract with Id: {id}");
            }
        }

        /// <summary>
        /// Used by clients to obtain information about a specific Contract
        /// </summary>
        /// <param name="name">The name of the Contract to get</param>
        /// <returns>
        /// Collection+JSON information about the Contract
        /// </returns>
        [Swagger.Net.Annotations.SwaggerResponse(HttpStatusCode.OK, Type = typeof(Contract))]
        [Swagger.Net.Annotations.SwaggerResponse(HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of a role that permits the use of this function.", Type = typeof(Collection_Json.Error))]
        [Swagger.Net.Annotations.SwaggerResponse(HttpStatusCode.NotFound, Type = typeof(Collection_Json.Error))]
        [Swagger.Net.Annotations.SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Collection_Json.Error))]
        [Route("GetByName")]
        [HttpGet]
        public HttpResponseMessage GetByName(string name)
        {
            // Unlike the other lookups there is no try/catch here, so an exception is not turned
            // into the controller's own error response.
            Contract contract = this.ContractManager.GetByName(name);

            if (contract == null)
                return base.Response_NotFound("404", "Not Found", $"The specified contract with name '{name}' did not match any of the existing Contracts.");

            this.UpdateItemValues(contract);

            return base.Response_Ok_WithEtag(this.CreateCollection_SingleOk(contract));
        }


        /// <summary>
        /// Used by clients to obtain a list of Services in all Contracts that are defined in Gallerel
        /// </summary>
        /// <param name="includeDeletedContracts">(Optional) If set to true (default false) items that are deleted will be part of the result.</param>
        /// <param name="numberOfItems">The number of items in the list to obtain</param>
        /// <param name="page">The page of items to obtain.</param>
        /// <param name="filter">The filter on the name of items to obtain.</param>
        /// <returns>Collection+JSON with list of Services</returns>
        [Swagger.Net.Annotations.SwaggerResponse(HttpStatusCode.OK, Type = typeof(IEnumerable<Service>))]
        [Swagger.Net.Annotations.SwaggerResponse(HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of a role that permits the use of this function.", Type = typeof(Collection_Json.Error))]
        [Swagger.Net.Annotations.SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Collection_Json.Error))]
        [Route("Services"), HttpGet, ActionName("Services")]
        public HttpResponseMessage Services(bool includeDeletedContracts = false, int numberOfItems = 25, int page = 1, string filter = "", string orderBy = null)
        {
            try
            {
                List<Service> services = new List<Service>();
                int numberOfServices = 0, totalNumberOfItems = 0;

                // Permission?
                if (Permission.IsPermitted(this.CurrentUserPermissions, PermissionObjectTypes.Repository_Contracts))
                {
                    // Kept as its own object so the unfiltered count reuses the same
                    // deleted-Contract rule without the name filter.
                    var includeDeletedWhere = new IncludeDeletedWhere(ConfigItemTypes.Contract, includeDeletedContracts);
                    var queryWheres = new List<IQueryWhere> { includeDeletedWhere };

                    // A whitespace-only filter is ignored here, but the unfiltered count below
                    // still does a second query for it because that check only treats null or
                    // empty as no filter.
                    if (!string.IsNullOrWhiteSpace(filter))
                        queryWheres.Add(new ItemWhere(ConfigItemTypes.Service, filter));

                    numberOfServices = this.ServiceManager.Count(queryWheres);

                    totalNumberOfItems = this.UnfilteredServiceCount(filter, new List<IQueryWhere> { includeDeletedWhere }, numberOfServices);

                    if (base.ValidPaginationGetAll(numberOfServices, numberOfItems, page))
                    {
                        services = this.ServiceManager.Get(queryWheres, new OrderedPagedResult(numberOfItems, page, orderBy));
                    }
                }

                return base.Response_Ok_WithEtag(
                    this.CreateCollection_MultiOk_WithLinks(services, numberOfServices, page, numberOfItems),
                    BaseApiController.CreateHeaderUnfilteredNumberOfItems(totalNumberOfItems));
            }
            catch (Exception ex)
            {
                return base.Response_Exception(ex, "Could not load Services in Contracts");
            }
        }

        /// <summary>
        /// Returns the filtered count as it stands when there is no filter; otherwise counts again
        /// with only the deleted-Contract rule.
        /// </summary>
        private int UnfilteredServiceCount(string filter, List<IQueryWhere> unfilteredQueryWhere, int totalNumberOfItems)
        {
            int totalNumberOfSystems;

            if (String.IsNullOrEmpty(filter))
            {
                totalNumberOfSystems = totalNumberOfItems;
            }
            else
            {
                totalNumberOfSystems = this.ServiceManager.Count(unfilteredQueryWhere);
            }

            return totalNumberOfSystems;
        }

        /// <summary>
        /// Used by clients to obtain a list of Systems in all Contracts that are defined in Gallerel
        /// </summary>
        /// <param name="includeDeletedContracts">(Optional) If set to true (default false) items that are deleted will be part of the result.</param>
        /// <param name="numberOfItems">The number of items in the list to obtain</param>
        /// <param name="page">The page of items to obtain.</param>
        /// <param name="filter">The filter on the name of items to obtain.</param>
        /// <returns>Collection+JSON with list of Systems</returns>
        [Swagger.Net.Annotations.SwaggerResponse(HttpStatusCode.OK, Type = typeof(IEnumerable<Model.Config.System>))]
        [Swagger.Net.Annotations.SwaggerResponse(HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of a role that permits the use of this function.", Type = typeof(Collection_Json.Error))]
        [Swagger.Net.Annotations.SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Collection_Json.Error))]
        [Route("Systems"), HttpGet, ActionName("Systems")]
        public HttpResponseMessage Systems(bool includeDeletedContracts = false, int numberOfItems = 25, int page = 1, string filter = "", string orderBy = null)
        {
            try
            {
                List<Model.Config.System> systems = new List<Model.Config.System>();
                int numberOfSystem = 0;
                int totalNumberOfItems = 0;

                // Permission?
                if (Permission.IsPermitted(this.CurrentUserPermissions, PermissionObjectTypes.Repository_Contracts))
                {
                    var includeDeletedWhere = new IncludeDeletedWhere(ConfigItemTypes.Contract, includeDeletedContracts);
                    var queryWheres = new List<IQueryWhere> { includeDeletedWhere };

                    if (!string.IsNullOrWhiteSpace(filter))
                        queryWheres.Add(new ItemWhere(ConfigItemTypes.System, filter));

                    numberOfSystem = this.SystemManager.Count(queryWheres);

                    totalNumberOfItems = this.UnfilteredSystemCount(filter, new List<IQueryWhere> { includeDeletedWhere }, numberOfSystem);

                    if (base.ValidPaginationGetAll(numberOfSystem, numberOfItems, page))
                    {
                        systems = this.SystemManager.Get(queryWheres, new OrderedPagedResult(numberOfItems, page, orderBy));
                    }
                }

                return base.Response_Ok_WithEtag(
                    this.CreateCollection_MultiOk_WithLinks(systems, numberOfSystem, page, numberOfItems),
                    BaseApiController.CreateHeaderUnfilteredNumberOfItems(totalNumberOfItems));
            }
            catch (Exception ex)
            {
                return base.Response_Exception(ex, "Could not load Systems in Contracts");
            }
        }

        /// <summary>
        /// Same rule as UnfilteredServiceCount, applied to Systems.
        /// </summary>
        private int UnfilteredSystemCount(string filter, List<IQueryWhere> unfilteredQueryWhere, int totalNumberOfItems)
        {
            int totalNumberOfSystems;

            if (String.IsNullOrEmpty(filter))
            {
                totalNumberOfSystems = totalNumberOfItems;
            }
            else
            {
                totalNumberOfSystems = this.SystemManager.Count(unfilteredQueryWhere);
            }

            return totalNumberOfSystems;
        }

        /// <summary>
        /// Is Contract related in another Integeation definition
        /// </summary>
        /// <param name="integrationId">The Integration number</param>
        /// <param name="contractId">The number of the Contract</param>
        /// <param name="serviceId">The number of the Service</param>
        /// <returns>Collection+JSON with Name set to true if Contract related in another Integeation definition</returns>
        [Swagger.Net.Annotations.SwaggerResponse(HttpStatusCode.OK, Type = typeof(Boolean))]
        [Swagger.Net.Annotations.SwaggerResponse(HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of a role that permits the use of this function.", Type = typeof(Collection_Json.Error))]
        [Swagger.Net.Annotations.SwaggerResponse(HttpStatusCode.NotFound, Type = typeof(Collection_Json.Error))]
        [Swagger.Net.Annotations.SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Collection_Json.Error))]
        [Route("RelatedInOtherIntegrations"), HttpGet, ActionName("RelatedInOtherIntegrations")]
        public HttpResponseMessage RelatedInOtherIntegrations(int integrationId, int contractId, int serviceId)
        {
            try
            {
                var isTranslationBeingUsed = false;
                // Integrations without contracts are dropped here so the later Any() over
                // Contracts cannot meet a null list; Services is not checked the same way.
                var integrations = IntegrationManager.GetAll().Where(c => c.Contracts != null && c.Contracts.Count > 0);

                if (integrations != null && integrations.Count() > 0)
                {
                    // A match needs both the contract and the service in the same integration; an
                    // integration holding only one of them does not count.
                    var relatedIntegrations = integrations.Where(i => i.Contracts.Any(c => c.ContractId == contractId) && i.Services.Any(s => s.ServiceId == serviceId));
                    if (relatedIntegrations != null)
                    {
                        // Where() never returns null, so this branch always runs; with no matching
                        // integration the count is 0 and the result is false, the same as when
                        // only this integration uses the pair.
                        if (relatedIntegrations.Count() == 0 || (relatedIntegrations.Count() == 1 && relatedIntegrations.FirstOrDefault(i => i.IntegrationId == integrationId) != null))
                        {
                            // Edit self
                            isTranslationBeingUsed = false;
                        }
                        else
                        {
                            // Edit another & other uses
                            isTranslationBeingUsed = true;
                        }
                    }
                }
                else
                {
                    isTranslationBeingUsed = false;
                }

                return base.Response_Ok_WithEtag(this.CreateCollection_SingleOk(isTranslationBeingUsed));
            }
            catch (Exception ex)
            {
                return base.Response_Exception(ex, $"Failed to verify the relationship between ContractId {contractId} and ServiceId {serviceId} for integration {integrationId}.");
            }
        }

        /// <summary>
        /// Used by clients to Edit Contract
        /// </summary>
        /// <param name="id">The number of the Contract</param>
        /// <param name="data">The Contract information</param>
        /// <returns>Collection+JSON with edited Contract</returns>
        [Swagger.Net.Annotations.SwaggerResponse(HttpStatusCode.OK, Type = typeof(Contract))]
        [Swagger.Net.Annotations.SwaggerResponse(HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of a role that permits the use of this function.", Type = typeof(Collection_Json.Error))]
        [Swagger.Net.Annotations.SwaggerResponse(HttpStatusCode.BadRequest, Description = "The input data is invalid", Type = typeof(Collection_Json.Error))]
        [Swagger.Net.Annotations.SwaggerResponse(HttpStatusCode.NotFound, Type = typeof(Collection_Json.Error))]
        [Swagger.Net.Annotations.SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Collection_Json.Error))]
        [Route(ParameterConstraints.id)]
        [HttpPut]
        public HttpResponseMessage Edit(int id, Contract data)
        {
            try
            {
                // The route id wins over any ContractId in the body, so validation and Save work
                // on the addressed Contract.
                data.ContractId = id;

                // Check input parameters...
                List<Error> errors = this.ValidateItem(data);

                // Check if Contract with name exist...
                bool nameAvailable;
                // Looked up so a Contract keeping its own name, even with a different letter case,
                // is not rejected as a duplicate of itself.
                var original = this.ContractManager.GetById(id);
                if (original == null)
                    return base.Response_NotFound("404", "Not Found", $"The specified contract with id {id} did not match any of the existing Contracts.");
                // Comparison ignores case under the current culture, e.g. "Orders" and "orders"
                // count as the same name.
                if (String.Compare(original.Name, data.Name, StringComparison.CurrentCultureIgnoreCase) == 0)
                {
                    nameAvailable = true;
                }
                else
                {
                    nameAvailable = this.ContractManager.IsNameAvailable(data.Name);
                }

                if (!nameAvailable)
                {
                    errors.Add(new Error() { Title = "Contract name", Message = "Contract name already in use on another Contract" });
                }

                // Any issues?
                if (errors.Count > 0)
                {
                    return base.Response_BadRequest("400", "Bad Request", "Input error(s)", errors);
                }

                // One sequential activity id groups the work of this save so its log entries can
                // be tied together.
                var activityId = SequentialGuid.NewSequentialGuid();

                // The saved result replaces the looked-up copy, so the response reflects what was
                // stored.
                original = this.ContractManager.Save(data, activityId);

                this.UpdateItemValues(original);

                return base.Response_Ok(this.CreateCollection_SingleOk(original));
            }
            catch (Exception ex)
            {
                return base.Response_Exception(ex, $"Failed to update the Contract with id: {id}");
            }
        }

        /// <summary>
        /// Used by clients to add a new Contract
        /// </summary>
        /// <param name="data">The Contract information</param>
        /// <returns>Collection+JSON with new Contract</returns>
        [Swagger.Net.Annotations.SwaggerResponse(HttpStatusCode.Created, Type = typeof(Contract))]
        [Swagger.Net.Annotations.SwaggerResponse(HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of a role that permits the use of this function.", Type = typeof(Collection_Json.Error))]
        [Swagger.Net.Annotations.SwaggerResponse(HttpStatusCode.BadRequest, Description = "The input data is invalid", Type = typeof(Collection_Json.Error))]
        [Swagger.Net.Annotations.SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Collection_Json.Error))]
        [Route("")]
        [ActionName("Add")]
        [HttpPost]
        public HttpResponseMessage Add(Contract data)
        {
            try
            {
                // Check input parameters...
                List<Error> errors = this.ValidateItem(data);

                // Check if display name contract exist...
                if (!this.ContractManager.IsNameAvailable(data.Name))
                {
                    errors.Add(new Error() { Title = "Contract name", Message = $"The Contract name '{data.Name}' is already in use" });
                }

                // Any issues?
                if (errors.Count > 0)
                {
                    return base.Response_BadRequest("400", "Bad Request", "Input error(s)", errors);
                }

                var activityId = SequentialGuid.NewSequentialGuid();

                Contract newContract = this.ContractManager.Save(data, activityId);

                this.UpdateItemValues(newContract);

                return base.Response_Created(this.CreateCollection_SingleOk(newContract));
            }
            catch (Exception ex)
            {
                return base.Response_Exception(ex, $"Failed to create new Contract with name: '{data?.Name}'");
            }
        }

        /// <summary>
        /// Used by clients to Duplicate a existing Contract
        /// </summary>
        /// <param name="id">The number of the Contract to be duplicated</param>
        /// <param name="data">The new name of the duplicated Contract</param>
        /// <returns>Collection+JSON with new duplicated Contract</returns>
        [Swagger.Net.Annotations.SwaggerResponse(HttpStatusCode.Created, Type = typeof(Contract))]
        [Swagger.Net.Annotations.SwaggerResponse(HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of a role that permits the use of this function.", Type = typeof(Collection_Json.Error))]
        [Swagger.Net.Annotations.SwaggerResponse(HttpStatusCode.BadRequest, Description = "The input data is invalid", Type = typeof(Collection_Json.Error))]
        [Swagger.Net.Annotations.SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Collection_Json.Error))]
        [Route(ParameterConstraints.id + "/Duplicate")]
        [HttpPost]
        public HttpResponseMessage Duplicate(int id, ItemName data)
        {
            try
            {
                // Check input parameters...
                List<Error> errors = this.ValidateItem(data);

                // Check if display name contract exist...
                if (!this.ContractManager.IsNameAvailable(data.Name))
                {
                    errors.Add(new Error() { Title = "Contract name", Message = "The Contract name is already in use" });
                }

                // The serialize/deserialize round trip gives a detached deep copy, so changing
                // Name and ContractId below never touches the object the manager returned. A
                // missing id serializes to "null" and comes back as null.
                var contract = JsonConvert.DeserializeObject<Contract>(
                   JsonConvert.SerializeObject(this.ContractManager.GetById(id)));

                if (contract == null)
                {
                    // Id to be duplicated does not exist...
                    errors.Add(new Error() { Title = "ContractId", Message = $"The Contract '{id}' does not exist, nothing to duplicate" });
                }

                if (errors.Count > 0)
                {
                    return base.Response_BadRequest("400", "Bad Request", "Input error(s)", errors);
                }

                // Duplicate the Contract...
                this.UpdateItemValues(contract);

                contract.Name = data.Name;
                // Clearing the id makes Save treat the copy as a new Contract instead of
                // overwriting the source.
                contract.ContractId = null;

                // Runs after the rename and id reset and before Save, so the custom values are
                // prepared on the copy that is about to be stored.
                contract.UpdateCustomValueBeforeDuplicate();

                var activityId = SequentialGuid.NewSequentialGuid();
                contract = this.ContractManager.Save(contract, activityId);

                // Reloads the related values using the id assigned by Save, since the ones loaded
                // before belong to the source Contract.
                this.UpdateItemValues(contract);

                return base.Response_Created(this.CreateCollection_SingleOk(contract));
            }
            catch (Exception ex)
            {
                return base.Response_Exception(ex, $"Failed to duplicate Contract with id {id} and name '{data?.Name}'");
            }
        }

        /// <summary>
        /// Fills in custom fields, optional custom metadata and resources. Needs a saved Contract,
        /// since ContractId.Value throws when the id is null.
        /// </summary>
        private void UpdateItemValues(Contract contract, bool includeCustomMetaDatas = true)
        {
            contract.CustomFields = this.CustomFieldManager.GetCustomFieldsByContractId(contract.ContractId.Value);

            // Support for retrieving without CustomMetaDatas...
            if (includeCustomMetaDatas)                
                contract.CustomMetaDatas = this.CustomMetaDataManager.GetCustomMetaDatasByContractId(contract.ContractId.Value);

            // Administrators see every resource; other users only those reachable through their
            // roles. The two -1 arguments are passed as they stand.
            contract.Resources = this.ResourceManager.GetAllResourcesByContractId(this.CurrentUserIsAdministrator ? null : this.currentUser.Roles.GetUniqueItemIds(),
                contract.ContractId.Value, -1, -1);

            if (contract.Resources != null && contract.Resources.Count > 0)
            {
                // Counts are zeroed first so MonitorViewsCount fills them from a known start.
                contract.Resources.ForEach(r => r.MonitorViewsCount = 0);
                this.ResourceManager.MonitorViewsCount(contract.Resources);
            }
        }

        /// <summary>
        /// Used by clients to delete a Contract
        /// </summary>
        /// <param name="id">The id of the Contract to be deleted</param>
        /// <returns>Collection+JSON with ActionStatus.Success if delete was successful, otherwise Internal Server Error (see 500)</returns>
        [Swagger.Net.Annotations.SwaggerResponse(HttpStatusCode.OK, Type = typeof(Boolean))]
        [Swagger.Net.Annotations.SwaggerResponse(HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of a role that permits the use of this function.", Type = typeof(Collection_Json.Error))]
        [Swagger.Net.Annotations.SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Collection_Json.Error))]
        [Route(ParameterConstraints.id)]
        [HttpDelete]
        public HttpResponseMessage Delete(int id)
        {
            try
            {
                var activityId = SequentialGuid.NewSequentialGuid();

                // The Contract is fetched first and the entity, not the id, is handed to Delete;
                // an unknown id reaches Delete as null.
                this.ContractManager.Delete(this.ContractManager.GetById(id), activityId);

                var collection = new Collection_Json.Collection()
                {
                    Href = base.Request.RequestUri,
                    Items = new List<Item>
                        {
                            new Item { Data = ActionStatus.Success.ToString() }
                        }
                };
                // Success is reported as the text form of ActionStatus.Success in a single item.
                return base.Response_Ok_WithEtag(collection);
            }
            catch (Exception ex)
            {
                return base.Response_Exception(ex, $"Failed to delete Contract with Id: {id}");
            }
        }

        /// <summary>
        /// Used by clients to restore a previously deleted Contract
        /// </summary>
        /// <param name="id">The id of the Contract to be restored</param>
        /// <returns>Collection+JSON with ActionStatus.Success (1) if restore was successfull, otherwise Internal Server Error (see 500)</returns>
        [Swagger.Net.Annotations.SwaggerResponse(HttpStatusCode.OK, Type = typeof(Boolean))]
        [Swagger.Net.Annotations.SwaggerResponse(HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of a role that permits the use of this function.", Type = typeof(Collection_Json.Error))]
        [Swagger.Net.Annotations.SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Collection_Json.Error))]
        [Route(ParameterConstraints.id + "/Restore")]
        [HttpPut]
        public HttpResponseMessage Restore(int id)
        {
            try
            {
                var activityId = SequentialGuid.NewSequentialGuid();

                // Same pattern as Delete: the looked-up entity, possibly null, goes to Restore.
                this.ContractManager.Restore(this.ContractManager.GetById(id), activityId);

                var collection = new Collection_Json.Collection()
                {
                    Href = base.Request.RequestUri,
                    Items = new List<Item>
                        {
                            new Item { Data = ActionStatus.Success.ToString() }
                        }
                };
                return base.Response_Ok_WithEtag(collection);
            }
            catch (Exception ex)
            {
                return base.Response_Exception(ex, $"Failed to restore Contract with Id: {id}");
            }
        }

        /// <summary>
        /// Used by clients to determine is a Contract name is available, if Contract specified by Id then Name on specifed Contract will return an available name
        /// A string 'available' if the Contract name available to use, otherwise the string 'not_available'
        /// </summary>
        /// <param name="name">The new name of the Contract</param>
        /// <param name="id">(Optional) The Id of the existing Contract</param>>
        /// <returns>Collection+JSON with string value of 'available' or 'not_available'</returns>
        [Swagger.Net.Annotations.SwaggerResponse(HttpStatusCode.OK, Type = typeof(Boolean))]
        [Swagger.Net.Annotations.SwaggerResponse(HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of a role that permits the use of this function.", Type = typeof(Collection_Json.Error))]
        [Swagger.Net.Annotations.SwaggerResponse(HttpStatusCode.BadRequest, Description = "The input data is invalid", Type = typeof(Collection_Json.Error))]
        [Swagger.Net.Annotations.SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Collection_Json.Error))]
        [Route("IsNameAvailable"), Route(ParameterConstraints.id + "/IsNameAvailable")]
        [HttpGet]
        [ActionName("IsNameAvailable")]
        public HttpResponseMessage IsNameAvailable(string name, int? id = null)
        {
            try
            {
                // An empty or whitespace name is rejected before any lookup.
                if (string.IsNullOrWhiteSpace(name))
                {
                    return base.Response_BadRequest("400", "Bad Request", "The 'name' parameter must be specified");
                }

                bool nameAvailable = false;

                if (id.HasValue)
                {
                    // Edit current Contract record...
                    var currentContract = this.ContractManager.GetById(id.Value);
                    if (currentContract == null)
                    {
                        return base.Response_NotFound("404", "Not Found", $"The specified Contract id '{id}' does not match with any of the existing Contracts.");
                    }

                    // Asking about the Contract's current name, in any case, counts as available;
                    // any other name falls through to the global check below.
                    if (String.Compare(currentContract.Name, name, StringComparison.CurrentCultureIgnoreCase) == 0)
                    {
                        nameAvailable = true;
                    }
                }

                // Reached with no id, or when the id's Contract has a different name.
                if (!nameAvailable)
                {
                    nameAvailable = this.ContractManager.IsNameAvailable(name);
                }

                return base.Response_Ok(this.CreateCollection_SingleOk(nameAvailable));
            }
            catch (Exception ex)
            {
                return base.Response_Exception(ex, "There is a problem to verify if the name: '" + name + "'already is in use for the Contract");
            }
        }

        /// <summary>
        /// The Contracts created during a specific Periods per Month
        /// </summary>
        /// <param name="fromDate">The first date</param>
        /// <param name="toDate">The (optional) end date</param>
        /// <returns>
        /// Collection+JSON List of Contracts created each Month
        /// </returns>
        [Swagger.Net.Annotations.SwaggerResponse(HttpStatusCode.OK, Type = typeof(IEnumerable<int>))]
        [Swagger.Net.Annotations.SwaggerResponse(HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof(Collection_Json.Error))]
        [Swagger.Net.Annotations.SwaggerResponse(HttpStatusCode.NotFound, Type = typeof(Collection_Json.Error))]
        [Swagger.Net.Annotations.SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Collection_Json.Error))]
        [Route("ContractsPerMonth")]
        [HttpGet]
        [ActionName("ContractsPerMonth")]
        [GallerelAuthorization(ProtectionLevels.Authenticated)]
        public HttpResponseMessage WidgetContractsPerMonth(DateTime fromDate, DateTime? toDate = null)
        {
            // All Contracts are read, deleted ones included, and cast to the common repository
            // item type the per-month helper works on.
            return base.WidgetPerMonth(() => { return this.ContractManager.GetAll().Cast<Model.Config.Interfaces.RepositoryItem>(); }, fromDate, toDate);
        }

        /// <summary>
        /// Route segment name for this controller, kept next to the RoutePrefix attribute value.
        /// </summary>
        internal static string RoutePrefix = "Contracts";
    }
}
