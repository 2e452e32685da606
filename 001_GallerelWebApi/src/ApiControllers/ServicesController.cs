using IBSS.Libraries.Common.Generic;
using Gallerel.Model.Api.v1_0;
using Gallerel.Model.Config;
using Gallerel.Model.Config.Extensions;
using Gallerel.Model.Config.Permissions;
using Gallerel.Model.Config.Types;
using Gallerel.Model.Queries;
using Gallerel.Model.Queries.Interfaces;
using IBSS.Libraries.Models.Generic.Api.Collection_Json;
using Newtonsoft.Json;
using Gallerel.WebApi.Attributes;
using Gallerel.WebApi.Extensions;
using Gallerel.WebApi.Models;
using Swagger.Net.Annotations;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;

namespace Gallerel.WebApi.ApiControllers
{
    /// <summary>
    /// Services related API's
    /// </summary>
    [RoutePrefix("api/Services")]
    [GallerelAuthorization(ProtectionLevels.Administrator | ProtectionLevels.Access | ProtectionLevels.Repository, PermissionObjectTypes.Repository_Services | PermissionObjectTypes.Repository_Services, "id")]
    public class ServicesController : BaseRepositoryApiController<Service>
    {
        /// <summary>
        /// This prefix is kept apart from the RoutePrefix attribute, which carries "api/Services".
        /// </summary>
        internal static string RoutePrefix = "Services";

        #region Get

        /// <summary>
        /// Gets the member of all Services.
        /// </summary>
        /// <param name="includeDeleted">if set to <c>true</c> includes logically deleted items in result.</param>
        /// <param name="numberOfItems">The number of items to return per page.</param>
        /// <param name="page">The page to be returned from the result.</param>
        /// <param name="filter">The filter to use on the result.</param>
        /// <param name="direction">The direction, in / out, to use on the result.</param>
        /// <param name="systemId">The system id to use on the result.</param>
        /// <param name="includeCustomFields">if set to <c>true</c> [include custom fields].</param>
        /// <param name="orderBy">The order by.</param>
        /// <param name="customMetaDataFiltersJson">String with Json representation of filters to use on the result.</param>
        /// <param name="matchNameOnly">Filter on Name only.</param>
        /// <returns>The Services in the collection.</returns>
        /// <response code="200">The action was carried out</response>
        /// <response code="401">The requesting User must be a member of the Gallerel Administrators role to use this function.</response>
        /// <response code="500">There was an error with request.  Check the resulting collection object for more detail about errors.</response>
        [HttpGet]
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(IEnumerable<Service>))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
        [Route("")]
        public HttpResponseMessage List(bool? includeDeleted = null, int numberOfItems = 25, int page = 1, string filter = "", Gallerel.Model.Config.Direction? direction = null, int? systemId = null, bool includeCustomFields = false, string orderBy = null, string customMetaDataFiltersJson = null, bool matchNameOnly = false)
        {
            try
            {
                var services = new List<Service>();
                var total = 0;
                var totalNumberOfServices = 0;
                
                // Parse and create list of CustomMetaDataFilters
                // Support for filtering on metadata...
                List<CustomMetaDataFilter> customMetaDataFilters = GetCustomMetaDataFiltersFromString(customMetaDataFiltersJson);

                // Only an explicit true includes deleted services. Null and false both count and
                // list active ones only.
                if (includeDeleted.HasValue && includeDeleted.Value == true)
                {
                    // Get count...
                    total = ServiceManager.CountAll(filter, direction, systemId, customMetaDataFilters, matchNameOnly);

                    // The unfiltered total goes into a response header next to the filtered total.
                    // For example, 40 services of which 7 match the filter give total 7 and a
                    // header of 40.
                    totalNumberOfServices = this.UnfilteredCount(true, filter, direction, systemId, customMetaDataFilters, matchNameOnly, total);

                    // Get Active and Deleted
                    if (ValidPaginationGetAll(total, numberOfItems, page))
                    {
                        // Services are fetched only when ValidPaginationGetAll accepts the total,
                        // page size and page. Otherwise the empty list is returned with the
                        // counted total.
                        services = ServiceManager.GetAll(numberOfItems, page, filter, orderBy, direction, systemId, customMetaDataFilters, matchNameOnly).ToList();
                    }
                }
                else
                {
                    // Get count...
                    total = ServiceManager.CountAllActive(filter, direction, systemId, customMetaDataFilters, matchNameOnly);

                    totalNumberOfServices = this.UnfilteredCount(false, filter, direction, systemId, customMetaDataFilters, matchNameOnly, total);

                    // Only Active
                    if (ValidPaginationGetAll(total, numberOfItems, page))
                    {
                        services = ServiceManager.GetAllActive(numberOfItems, page, filter, orderBy, direction, systemId, customMetaDataFilters, matchNameOnly).ToList();
                    }
                }

                if (includeCustomFields)
                {
                    foreach (var service in services)
                    {
                        // Custom metadata is loaded only when the request has no metadata filters.
                        // With filters present, each service keeps the metadata it already carries
                        // from the manager query. Integrations are never loaded for list items.
                        SetCustomFieldsAndCustomMetaDatas(service, getIntegrations: false, includeCustomMetaDatas: customMetaDataFilters == null || customMetaDataFilters.Count == 0);
                    }
                }
                             
                var headers = BaseApiController.CreateHeaderUnfilteredNumberOfItems(totalNumberOfServices);
          
                return Response_Ok_WithEtag(CreateCollection_MultiOk_WithLinks(services, total, page, numberOfItems), headers);
            }
            catch (Exception ex)
            {
                
                return Response_Exception(ex, "Could not get Services");
            }
        }

        private int UnfilteredCount(bool includeDeleted, string filter, Gallerel.Model.Config.Direction? direction, int? systemId, List<CustomMetaDataFilter> customMetaDataFilters, bool matchNameOnly, int totalNumberOfServices)
        {
            // Get count for unfiltered list of Services
            var unfilteredNumberOfServices = 0;

            // The filtered count is reused only when no filter, direction, systemId, metadata filter
            // or matchNameOnly is set.
            if (string.IsNullOrEmpty(filter) &&
                direction == null &&
                systemId == null &&
                (customMetaDataFilters == null || customMetaDataFilters.Count == 0) &&
                !matchNameOnly)
            {
                unfilteredNumberOfServices = totalNumberOfServices;
            }
            else
            {
                if (includeDeleted)
                {
                    // Passing nulls for every criterion counts all services, deleted ones
                    // included.
                    unfilteredNumberOfServices = ServiceManager.CountAll(null, null, null, null);
                }
                else
                {
                    // Passing nulls for every criterion counts active services only.
                    unfilteredNumberOfServices = ServiceManager.CountAllActive(null, null, null, null);
                }
            }

            return unfilteredNumberOfServices;
        }

        #region Relations

        /// <summary>
        /// Verify if two services have a relationship through another Integration
        /// </summary>
        /// <param name="integrationId">The Integration Id.</param>
        /// <param name="serviceIdA">The id of first Service.</param>
        /// <param name="serviceIdB">The id of the second Service.</param>
        /// <returns>true if they have a relationship through another Integration</returns>
        /// <response code="200">The action was carried out</response>
        /// <response code="401">The requesting User must be a member of the Gallerel Administrators role to use this function.</response>
        /// <response code="404">If the service is not found.</response>
        /// <response code="500">There was an error with request.  Check the resulting collection object for more detail about errors.</response>
        [HttpGet]

        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(bool))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.NotFound, Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
        [Route("RelatedInOtherIntegrations")]
        [ActionName("RelatedInOtherIntegrations")]
        public HttpResponseMessage RelatedInOtherIntegrations(int integrationId, int serviceIdA, int serviceIdB)
        {
            try
            {
                var result = false;
                // No null check is made here. An unknown serviceIdA reaches the relation lookup as
                // null, and any exception from it is turned into the error response by the catch.
                var serviceA = ServiceManager.GetById(serviceIdA);

                var inboundRelations = ServiceManager.GetAllServiceRelations(serviceA, false);
                var outboundRelations = ServiceManager.GetAllServiceRelations(serviceA, true);
                // The pair counts as related when service B appears on either side of service A's
                // relations, inbound or outbound.
                var isAnyRelationship = inboundRelations.Any(s => s.ServiceId == serviceIdB) || outboundRelations.Any(s => s.ServiceId == serviceIdB);

                if (isAnyRelationship)
                {
                    // Check if have more relations into another  Integration
                    IEnumerable<Integration> integrationServices =
                        IntegrationManager.GetAll().Where(
                            i => i.Services.Any(s => s.ServiceId == serviceIdA) &&
                                 i.Services.Any(s => s.ServiceId == serviceIdB));

                    // Verify
                    if (integrationServices != null)
                    {
                        // Only the actual Integration 
                        if (integrationServices.Count() == 0 || (integrationServices.Count() == 1 && integrationServices.FirstOrDefault(i => i.IntegrationId == integrationId) != null))
                        {
                            result = false;
                        }
                        else
                        {
                            result = true;
                        }
                    }
                }

                return Response_Ok_WithEtag(CreateCollection_SingleOk(result), null);
            }
            catch (Exception ex)
            {
                return Response_Exception(ex, string.Format(
                    "Could not verify relationship between Service id '{0}' and Service id '{1}'", serviceIdA, serviceIdB));
            }
        }  

        #endregion

        /// <summary>
        /// Gets the Service by Id.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <returns>The Service in the collection.</returns>
        /// <response code="200">The action was carried out</response>
        /// <response code="401">The requesting User must be a member of the Gallerel Administrators role to use this function.</response>
        /// <response code="404">If the Service not is found.</response>
        /// <response code="500">There was an error with request.  Check the resulting collection object for more detail about errors.</response>
        [HttpGet]
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(Service))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.NotFound, Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
        [Route("{id:int}")]
        public HttpResponseMessage Get(int id)
        {
            try
            {
                // Get the Service.
                var service = ServiceManager.GetById(id);

                // A missing service gives 404 before any custom data is loaded, because loading it
                // reads ServiceId.Value.
                if (service == null)
                {
                    return
                        Response_NotFound("404",
                                          "Not Found",
                                          string.Format(
                                              "The provided service id '{0}' does not match with any of the existing services.",
                                              id));
                }

                SetCustomFieldsAndCustomMetaDatas(service);
                
                return Response_Ok_WithEtag(CreateCollection_SingleOk(service), null);
            }
            catch (Exception ex)
            {
                return Response_Exception(ex, string.Format("Could not get Service: {0}", id));
            }
        }

        /// <summary>
        /// Gets the Service by Name.
        /// </summary>
        /// <param name="name">The Name.</param>
        /// <returns>The Service in the collection.</returns>
        /// <response code="200">The action was carried out</response>
        /// <response code="401">The requesting User must be a member of the Gallerel Administrators role to use this function.</response>
        /// <response code="404">If the Service not is found.</response>
        /// <response code="500">There was an error with request.  Check the resulting collection object for more detail about errors.</response>
        [HttpGet]
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(Service))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.NotFound, Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
        [Route("GetByName")]
        [ActionName("GetByName")]
        public HttpResponseMessage GetByName(string name)
        {
            try
            {
                // Get the Service.
                var service = ServiceManager.GetByName(name);

                // Name lookup follows the same order: check for null first, then load the custom
                // data.
                if (service == null)
                {
                    return
                        Response_NotFound("404",
                                          "Not Found",
                                          "The provided Service name '" + name + "' does not match with any of the existing services.");
                }

                SetCustomFieldsAndCustomMetaDatas(service);
                
                return Response_Ok_WithEtag(CreateCollection_SingleOk(service), null);
            }
            catch (Exception ex)
            {
                return Response_Exception(ex, "Could not get Service by name: '" + name + "'");
            }
        }

        /// <summary>
        /// Gets all Systems (with some details) in Services - filtered on Permissions for current User.
        /// </summary>
        /// <param name="includeDeletedServices">if set to <c>true</c> include deleted services.</param>
        /// <param name="numberOfItems">The number of items.</param>
        /// <param name="page">The page.</param>
        /// <param name="filter">The filter.</param>
        /// <param name="orderBy">The order by.</param>
        /// <returns>The Systems in the collection.</returns>
        /// <response code="200">The action was carried out</response>
        /// <response code="401">The requesting User must be a member of the Gallerel Administrators role to use this function.</response>
        /// <response code="500">There was an error with request.  Check the resulting collection object for more detail about errors.</response>
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(IEnumerable<Gallerel.Model.Config.System>))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
        [Route("Systems")]
        [HttpGet]
        public HttpResponseMessage Systems(bool includeDeletedServices = false, int numberOfItems = 25, int page = 1, string filter = "", string orderBy = null)
        {
            try
            {
                var systems = new List<Gallerel.Model.Config.System>();
                var total = 0;
                var totalNumberOfServices = 0;

                // Get Systems for User...

                // Pagination
                if (CurrentUserPermissions.IsPermitted(PermissionObjectTypes.Repository_Services | PermissionObjectTypes.Repository_Services))
                {
                    ItemSelect itemSelect = new ItemSelect(ConfigItemTypes.System);

                    OrderedPagedResult orderedPagedResult = new OrderedPagedResult(numberOfItems, page, orderBy);

                    // Include Deleted + Filter
                    IncludeDeletedWhere includeDeletedQueryWhere = new IncludeDeletedWhere(ConfigItemTypes.Service, includeDeletedServices);

                    var queryWhere = new List<IQueryWhere>() { includeDeletedQueryWhere };
                    if (!string.IsNullOrWhiteSpace(filter))
                    {
                        queryWhere.Add(new ItemWhere(ConfigItemTypes.System, filter));
                    }

                    total = SystemManager.Count(queryWhere);

                    // The unfiltered count keeps only the include-deleted clause and drops the
                    // name filter.
                    totalNumberOfServices = this.UnfilteredSystemCount(filter, new List<IQueryWhere>() { includeDeletedQueryWhere }, total);

                    // Items are fetched only when ValidPaginationGetAll accepts the total, page
                    // size and page. Otherwise the empty list goes out with the real total.
                    if (ValidPaginationGetAll(total, numberOfItems, page))
                    {
                        systems = SystemManager.Get(itemSelect, queryWhere, orderedPagedResult);
                    }
                }
             
                var headers = BaseApiController.CreateHeaderUnfilteredNumberOfItems(totalNumberOfServices);
               
                return Response_Ok_WithEtag(CreateCollection_MultiOk_WithLinks(systems, total, page, numberOfItems), headers);
            }
            catch (Exception ex)
            {                
                return Response_Exception(ex, "Could not load Systems in Services");
            }
        }
        
        private int UnfilteredSystemCount(string filter, List<IQueryWhere> unfilteredQueryWhere, int totalNumberOfItems)
        {
            // Get count for unfiltered list of Systems
            var unfilteredNumberOfMessages = 0;

            // A blank or null filter reuses the filtered total. A whitespace-only filter is not
            // empty here, so it triggers a second count, even though List never added a name
            // clause for it.
            if (string.IsNullOrEmpty(filter))
            {
                unfilteredNumberOfMessages = totalNumberOfItems;
            }
            else
            {
                unfilteredNumberOfMessages = SystemManager.Count(unfilteredQueryWhere);
            }

            return unfilteredNumberOfMessages;
        }

        /// <summary>
        /// Get the Integrations for the Service.
        /// </summary>
        /// <param name="id">The id of the Service.</param>
        /// <param name="includeDeleted">if set to <c>true</c> include deleted Integrations.</param>
        /// <param name="numberOfItems">The number of items to return per page.</param>
        /// <param name="page">The page to be returned from the result.</param>
        /// <param name="filter">The filter to use on the result.</param>
        /// <returns>The Integrations in the Service.</returns>
        /// <response code="200">The action was carried out</response>
        /// <response code="401">The requesting User must be a member of the Gallerel Administrators role to use this function.</response> 
        /// <response code="404">If the Service is not found.</response>
        /// <response code="500">There was an error with request.  Check the resulting collection object for more detail about errors.</response>
        [HttpGet]
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(IEnumerable<Integration>))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.NotFound, Type = typeof(Error))]
        [Route("{id:int}/Integrations")]
        [ActionName("Integrations")]
        public HttpResponseMessage GetIntegrationsByServiceId(int id, bool? includeDeleted = null, int numberOfItems = 25, int page = 1, string filter = "")
        {
            try
            {
                // Get the Service.
                var service = ServiceManager.GetById(id);

                if (service == null)
                {
                    return
                        Response_NotFound("404",
                                          "Not Found",
                                          string.Format(
                                              "The provided service id '{0}' does not match with any of the existing services.",
                                              id));
                }

                IList<Integration> Integrations = new List<Integration>();
                int total = 0;

                // Only an explicit true includes deleted integrations. Null and false both list
                // active ones only.
                if (includeDeleted.HasValue && includeDeleted.Value == true)
                {
                    // Get total
                    total = IntegrationManager.CountAllByServiceId(id, filter);

                    if (ValidPaginationGetAll(total, numberOfItems, page))
                    {
                        Integrations = IntegrationManager.GetByServiceId(id, numberOfItems, page, filter);
                    }
                }
                else
                {
                    // Get total
                    total = IntegrationManager.CountActiveByServiceId(id, filter);

                    if (ValidPaginationGetAll(total, numberOfItems, page))
                    {
                        Integrations = IntegrationManager.GetActiveByServiceId(id, numberOfItems, page, filter);
                    }
                }

                // The collection reports the value counted above as its total.
                return Response_Ok_WithEtag(CreateCollection_MultiOk(Integrations, total, page, numberOfItems), null);
            }
            catch (Exception ex)
            {
                return Response_Exception(ex, "There is a problem to get the Integrations for the Service");
            }
        }

        #endregion

        #region PUT

        /// <summary>
        /// Edit an Service
        /// </summary>
        /// <param name="id">The identifier for the Service to be changed.</param>
        /// <param name="data">A Service.</param>
        /// <returns>The Service in the collection.</returns>
        /// <response code="200">The action was carried out</response>
        /// <response code="400">The input data is invalid</response>
        /// <response code="401">The requesting User must be a member of the Gallerel Administrators role to use this function.</response>
        /// <response code="500">There was an error with request.  Check the resulting collection object for more detail about errors.</response>
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(Service))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.BadRequest, Description = "The input data is invalid", Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.NotFound, Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
        [Route("{id:int}")]
        [HttpPut]
        public HttpResponseMessage Edit(int id, Service data)
        {
            try
            {
                // Set the id
                data.ServiceId = id;

                // Validate it..
                var errors = this.ValidateItem(data);
                // Validation errors and the name-clash error are gathered into one list, so a
                // single 400 response reports every input problem at once.
                bool nameAvailable;

                var serviceBeforeUpdate = ServiceManager.GetById(id);

                if (serviceBeforeUpdate == null)
                {
                    return
                        Response_NotFound("404",
                                          "Not Found",
                                          string.Format(
                                              "The provided service id '{0}' does not match with any of the existing services.",
                                              id));
                }

                // Different Name, Check the service Name...
                if (String.Compare(serviceBeforeUpdate.Name, data.Name, StringComparison.CurrentCultureIgnoreCase) == 0)
                {
                    nameAvailable = true;
                }
                else
                {
                    // Check if new service name is available...
                    nameAvailable = ServiceManager.IsNameAvailable(data.Name);
                }

                if (nameAvailable == false)
                {
                    errors.Add(new Error { Title = "Service name", Message = "Service name already in use on another Service" });
                }

                if (errors.Count > 0)
                {
                    return Response_BadRequest("400", "Bad Request", "Input error(s)", errors);
                }


                // Update the service
                // Generate sequential GUID
                var batchRoot = (Guid)SequentialGuid.NewSequentialGuid();

                // Save and Get the updated service
                var service = ServiceManager.Save(data, batchRoot);

                // Get custom fields
                SetCustomFieldsAndCustomMetaDatas(service);

                // Return
                return Response_Ok(CreateCollection_SingleOk(service));
                
            }
            catch (Exception ex)
            {
                return Response_Exception(ex, "Could not save the Service");
            }
        }

        #endregion

        #region POST

        /// <summary>
        /// Add an Service
        /// </summary>
        /// <param name="data">A Service.</param>
        /// <returns>The Service in the collection.</returns>
        /// <response code="200">The action was carried out</response>
        /// <response code="400">The input data is invalid</response>
        /// <response code="401">The requesting User must be a member of the Gallerel Administrators role to use this function.</response>
        /// <response code="500">There was an error with request.  Check the resulting collection object for more detail about errors.</response>
        [SwaggerResponse(HttpStatusCode.Created, Type = typeof(Service))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.BadRequest, Description = "The input data is invalid", Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
        [Route("")]
        [ActionName("Add")]
        [HttpPost]
        public HttpResponseMessage Add(Service data)
        {
            try
            {
                // Validate it..
                var errors = this.ValidateItem(data);

                // The availability check runs even when validation already failed, so both kinds
                // of error are reported together.
                if (ServiceManager.IsNameAvailable(data.Name) == false)
                {
                    errors.Add(new Error { Title = "Service name", Message = "Service name already in use on another Service" });
                }

                if (errors.Count > 0)
                {
                    return Response_BadRequest("400", "Bad Request", "Input error(s)", errors);
                }

                // Generate sequential GUID
                var batchRoot = (Guid)SequentialGuid.NewSequentialGuid();

                // Save and Get the service
                var service = ServiceManager.Save(data, batchRoot);

                // Get custom fields
                SetCustomFieldsAndCustomMetaDatas(service);

                // Return
                return Response_Created(CreateCollection_SingleOk(service));
                
            }
            catch (Exception ex)
            {
                return Response_Exception(ex, "Could not add the Service");
            }
        }

        internal void SetCustomFieldsAndCustomMetaDatas(Service service, bool getIntegrations = true, bool includeCustomMetaDatas = true)
        {
            // ServiceId.Value throws when the id is null, so this may only be called with a
            // service that has already been loaded or saved.
            service.CustomFields = CustomFieldManager.GetCustomFieldsByServiceId(service.ServiceId.Value);
            if (includeCustomMetaDatas) service.CustomMetaDatas = CustomMetaDataManager.GetCustomMetaDatasByServiceId(service.ServiceId.Value);
            service.ServiceRelationsInbound = ServiceManager.GetAllServiceRelations(service, service.IsInboundWithinSystem);
            service.ServiceRelationsOutbound = ServiceManager.GetAllServiceRelations(service, service.IsOutboundWithinSystem);

            // GET RESOURCES - visible for User..
            service.Resources = ResourceManager.GetAllResourcesByServiceId(CurrentUserIsAdministrator ? null : currentUser.Roles.GetUniqueItemIds(), service.ServiceId.Value, -1, -1);

            if (getIntegrations) service.Integrations = IntegrationManager.GetAllByServiceId(service.ServiceId.Value);

            // Contracts are attached only when _useContracts is set. Otherwise service.Contracts
            // is left as it came.
            if (_useContracts) service.Contracts = ContractManager.GetLightByService(service.ServiceId.Value);

            // Defaulta MonitorViewsCount till 0
            if (service.Resources != null && service.Resources.Count > 0)
            {
                // Every resource starts with MonitorViewsCount at 0, so resources that the
                // following count does not touch show 0 rather than a stale value.
                service.Resources.ForEach(r => r.MonitorViewsCount = 0);

                ResourceManager.MonitorViewsCount(service.Resources);
            }
        }

        /// <summary>
        /// Duplicate the Service
        /// </summary>
        /// <param name="id">The id to a Service.</param>
        /// <param name="data">A Service Name.</param>
        /// <returns>The Integration in the collection.</returns>
        /// <response code="200">The action was carried out</response>
        /// <response code="400">The input data is invalid</response>
        /// <response code="401">The requesting User must be a member of the Gallerel Administrators role to use this function.</response>
        /// <response code="404">If the Service is not found.</response>
        /// <response code="500">There was an error with request.  Check the resulting collection object for more detail about errors.</response>
        [SwaggerResponse(HttpStatusCode.Created, Type = typeof(Service))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.BadRequest, Description = "The input data is invalid", Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
        [Route("{id:int}/Duplicate")]
        [HttpPost]
        public HttpResponseMessage Duplicate(int id, ItemName data)
        {
            try
            {
                // Validate it..
                var errors = this.ValidateItem(data);
                // The new name must be free across all services. The source service's own name is
                // not accepted as available here.
                if (!ServiceManager.IsNameAvailable(data.Name))
                {
                    errors.Add(new Error { Title = "Service name", Message = "The Service name is already in use" });
                }

                if (errors.Count > 0)
                {
                    return Response_BadRequest("400", "Bad Request", "Input error(s)", errors);
                }

                // Get the Service before change.
                var serviceToDuplicate = ServiceManager.GetById(id);

                if (serviceToDuplicate == null)
                {
                    return
                        Response_NotFound("404",
                                          "Not Found",
                                          string.Format(
                                              "The provided service id '{0}' does not match with any of the existing services.",
                                              id));
                }
                                
                // Clone a New Service object
                Service serviceClone = JsonConvert.DeserializeObject<Service>(
                    JsonConvert.SerializeObject(serviceToDuplicate));

                #region Update Properties

                // Get CustomMetaDatas and CustomFields
                SetCustomFieldsAndCustomMetaDatas(service: serviceClone);

                // Set New Name
                serviceClone.Name = data.Name;

                // Default Id..
                serviceClone.ServiceId = null;

                // Transport contract ids are cleared as well, so the copied contracts are not tied
                // to the source service's rows.
                serviceClone.TransportContracts.ForEach(x => x.TransportContractId = null);

                // Update Custom Values
                serviceClone.UpdateCustomValueBeforeDuplicate();

                #endregion

                // Generate sequential GUID
                var batchRoot = (Guid)SequentialGuid.NewSequentialGuid();

                // Save and Get the Integration
                serviceClone = ServiceManager.Save(serviceClone, batchRoot);

                // Set Default
                SetCustomFieldsAndCustomMetaDatas(service: serviceClone);

                // Return
                return Response_Created(CreateCollection_SingleOk(serviceClone));
            }
            catch (Exception ex)
            {
                return Response_Exception(ex, "Duplicate Service");
            }
        }

        #endregion

        #region DELETE

        /// <summary>
        /// Delete the Service
        /// </summary>
        /// <param name="id">The Service id for the Service to be deleted</param>
        /// <returns>An enum value that returns the result of the action, 0 = updated, 1 = deleted.</returns>
        /// <response code="200">The action was carried out</response>
        /// <response code="401">The requesting User must be a member of the Gallerel Administrators role to use this function.</response>
        /// <response code="404">The service not found or the id is invalid.</response>
        /// <response code="500">There was an error with request.  Check the resulting collection object for more detail about errors.</response>
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(Boolean))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
        [Route("{id:int}")]
        [HttpDelete]
        public HttpResponseMessage Delete(int id)
        {
            try
            {
                // Generate sequential GUID
                var batchRoot = (Guid)SequentialGuid.NewSequentialGuid();

                var serviceToDelete = ServiceManager.GetById(id);

                if (serviceToDelete == null)
                {
                    return
                        Response_NotFound("404",
                                          "Not Found",
                                          string.Format(
                                              "The provided service id '{0}' does not match with any of the existing services.",
                                              id));
                }

                ServiceManager.Delete(serviceToDelete, batchRoot);

                var collection = new Collection
                {
                    Href = Request.RequestUri,
                    Items =
                        new List<Item>
                                                                           {
                                                                               new Item
                                                                                   {Data = ActionStatus.Deleted.ToString()}
                                                                           }
                };

                // Collection
                return Response_Ok_WithEtag(collection, null);
            }
            catch (Exception ex)
            {
                return Response_Exception(ex, string.Format("Could not delete Service {0}", id));
            }
        }

        /// <summary>
        /// Restore the Service
        /// </summary>
        /// <param name="id">The Service id for the Service to be restored</param>
        /// <returns>An enum value that returns the result of the action, 0 = updated.</returns>
        /// <response code="200">The action was carried out</response>
        /// <response code="401">The requesting User must be a member of the Gallerel Administrators role to use this function.</response>
        /// <response code="500">There was an error with request.  Check the resulting collection object for more detail about errors.</response>
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(Boolean))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
        [Route("{id:int}/restore")]
        [HttpPut]
        public HttpResponseMessage Restore(int id)
        {
            try
            {
                // Generate sequential GUID
                var batchRoot = (Guid)SequentialGuid.NewSequentialGuid();

                // The restore result is always reported as Updated when Restore returns without
                // throwing.
                ServiceManager.Restore(ServiceManager.GetById(id), batchRoot);

                var collection = new Collection
                {
                    Href = Request.RequestUri,
                    Items = new List<Item>
                                                                           {
                                                                               new Item
                                                                                   {Data = ActionStatus.Updated.ToString()}
                                                                           }
                };

                // Collection
                return Response_Ok_WithEtag(collection, null);
            }
            catch (Exception ex)
            {
                return Response_Exception(ex, string.Format("Could not restore Service {0}", id));
            }
        }

        #endregion

        #region Validate

        /// <summary>
        /// Check if a Service name is available.
        /// </summary>
        /// <param name="name">The name to be used for a Service.</param>
        /// <param name="id">The Service id  to check.</param>        
        /// <returns>true if name is available</returns>
        /// <response code="200">The action was carried out</response>
        /// <response code="400">The input data is invalid</response>
        /// <response code="401">The requesting User must be a member of the Gallerel Administrators role to use this function.</response>
        /// <response code="404">The requested Service not exist</response>
        /// <response code="500">There was an error with request.  Check the resulting collection object for more detail about errors.</response>
        [HttpGet]
        [Route("IsNameAvailable")]
        [Route("{id:int}/IsNameAvailable")]
        [ActionName("IsNameAvailable")]
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(bool))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.BadRequest, Description = "The input data is invalid", Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
        public HttpResponseMessage IsNameAvailable(string name, int? id = null)
        {
            try
            {
                // required is the name 
                if (name == null || name.Length == 0)
                    return Response_BadRequest("400", "Bad Request", "name must be set");

                bool result = false;

                // When an id is given, the service's current name, compared ignoring case, counts
                // as available, so an edit form can keep its own name. Any other name falls
                // through to the global check.
                if (id.HasValue)
                {
                    // Verify the current Service
                    var service = ServiceManager.GetById(id.Value);

                    // An unknown id gives 404 even when the name itself would be free.
                    if (service == null)
                        return
                           Response_NotFound("404",
                                             "Not Found",
                                             string.Format(
                                                 "The provided Service id '{0}' does not match with any of the existing Service.",
                                                 id));

                    // If name is used by the current service, so is available..
                    if (string.Compare(service.Name, name, StringComparison.CurrentCultureIgnoreCase) == 0)
                    {
                        result = true;
                    }
                }

                // Without an id, or when the name differs from the current one, availability is
                // decided only by the global check.
                if (result == false)
                {
                    result = ServiceManager.IsNameAvailable(name);
                }

                var collection = new Collection
                {
                    Items = new List<Item> { new Item { Data = result } },
                    Href = Request.RequestUri
                };

                // Just send the response..
                return Response_Ok_WithEtag(collection, null);
            }
            catch (Exception ex)
            {
                return Response_Exception(ex, "Could not check if the name is available for the Service");
            }
        }

        #endregion

       

        /// <summary>
        /// Gets Services created per Month.
        /// <para>Start = -12 months from Today</para>
        /// <para>End = Today</para>
        /// </summary>
        /// <param name="fromDate">Start of period</param>
        /// <param name="toDate">End of period</param>
        /// <returns>A list of Services created per month during selected period</returns>
        /// <response code="200">The action was carried out</response>
        /// <response code="401">The requesting User must be a member of the Gallerel Administrators role to use this function.</response>
        /// <response code="404">The requested record not found in Database.</response>
        /// <response code="500">There was an error with request.  Check the resulting collection object for more detail about errors.</response>
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(IEnumerable<int>))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.NotFound, Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
        [Route("ServicesPerMonth")]
        [HttpGet]
        [ActionName("ServicesPerMonth")]        
        [GallerelAuthorization(ProtectionLevels.Authenticated)]
        public HttpResponseMessage WidgetServicesPerMonth(DateTime fromDate, DateTime? toDate = null)
        {
            // This action overrides the class-level protection and needs only an authenticated
            // user. GetAll with -1, -1 and empty filter and order strings is passed as the source
            // of services to bucket per month.
            return this.WidgetPerMonth(() => ServiceManager.GetAll(-1, -1, "", ""), fromDate, toDate);
        }

        #region Contract

        /// <summary>
        /// Gets the contracts for a specific Service. Note: No Details here, to get details for every Contract, call GetById method.
        /// </summary>
        /// <param name="id">The Service id.</param>
        /// <param name="includeDeleted">Include deleted Contracts</param>
        /// <param name="numberOfItems">The number of items to return per page.</param>
        /// <param name="page">The page to be returned from the result.</param>
        /// <param name="filter">The filter to use on the result.</param>
        /// <returns>The Contracts in the collection.</returns>
        /// <response code="200">The action was carried out</response>
        /// <response code="401">The requesting User must be a member of the Gallerel Administrators role to use this function.</response>
        /// <response code="500">There was an error with request.  Check the resulting collection object for more detail about errors.</response>
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(IEnumerable<Contract>))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
        [Route("{id:int}/Contracts")]
        [HttpGet]
        public HttpResponseMessage Contracts(int id, bool? includeDeleted = null, int numberOfItems = 25, int page = 1, string filter = "", string orderBy = null)
        {
            try
            {
                var contracts = new List<Contract>();
                var total = 0;
                var totalNumberOfContracts = 0;

                // Create select...
                var itemSelect = new ItemSelect(ConfigItemTypes.Contract).Include(ConfigItemTypes.Service);
                var orderedPagedResult = new OrderedPagedResult(numberOfItems, page, orderBy);

                // Include Deleted
                var includeDeletedQueryWhere = new IncludeDeletedWhere(ConfigItemTypes.Contract, includeDeleted);

                var queryWhere = new List<IQueryWhere>()
                {
                   // Where clause for current Service
                   new ItemWhere()
                   {
                       // Contracts are limited to the requested service. The include-deleted
                       // clause is added alongside this restriction.
                       Type = ConfigItemTypes.Service,
                       Id = id
                   }, 
                   includeDeletedQueryWhere
                };

                if (!string.IsNullOrWhiteSpace(filter))
                {
                    // A single non-blank filter string is matched against both the name and the
                    // description of contracts.
                    queryWhere.Add(new ItemWhere() { Type = ConfigItemTypes.Contract, Name = filter, Description = filter });
                }

                // Count...
                total = ContractManager.Count(queryWhere);

                // The services argument is always null here, so only the filter decides whether
                // the filtered total is reused.
                totalNumberOfContracts = this.UnfilteredContractCount(
                    filter,
                    null,
                    new List<IQueryWhere>()
                    {
                        new ItemWhere() { Type = ConfigItemTypes.Service, Id = id},  
                        includeDeletedQueryWhere
                    },
                    total);

                // Get paginated...
                if (ValidPaginationGetAll(total, numberOfItems, page))
                {
                    contracts = ContractManager.Get(itemSelect, queryWhere, orderedPagedResult);
                }

                // Headers
                var headers = BaseApiController.CreateHeaderUnfilteredNumberOfItems(totalNumberOfContracts);
                              
                return Response_Ok_WithEtag(CreateCollection_MultiOk(contracts, total, page, numberOfItems), headers);
            }
            catch (Exception ex)
            {
                return Response_Exception(ex, "Could not get Contracts");
            }
        }

        private int UnfilteredContractCount(string filter, List<int> services, List<IQueryWhere> unfilteredQueryWhere, int totalNumberOfContracts)
        {
            // Get count for unfiltered list of Contracts
            var unfilteredNumberOfContracts = 0;

            // With an empty filter and no service list, the filtered total is reused. Otherwise
            // the supplied unfiltered clauses are counted.
            if (string.IsNullOrEmpty(filter) &&
                (services == null ||
                services.Count == 0))        
            {
                unfilteredNumberOfContracts = totalNumberOfContracts;
            }
            else
            {
                unfilteredNumberOfContracts = ContractManager.Count(unfilteredQueryWhere);
            }

            return unfilteredNumberOfContracts;
        }

        #endregion

        #region MessageTypes

        /// <summary>
        /// Get Message Types in a Service.
        /// </summary>
        /// <param name="id">The id of the Service.</param>
        /// <param name="includeDeleted">Include deleted Message Types.</param>
        /// <returns>The Message Types in the Service.</returns>
        /// <response code="200">The action was carried out</response>
        /// <response code="401">The requesting User must be a member of the Gallerel Administrators role to use this function.</response>
        /// <response code="404">If the Service is not found.</response>
        /// <response code="500">There was an error with request.  Check the resulting collection object for more detail about errors.</response>
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(IEnumerable<MessageType>))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.NotFound, Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
        [Route("{id:int}/MessageTypes")]
        [ActionName("MessageTypes")]
        [HttpGet]
        public HttpResponseMessage MessageTypes(int id, bool includeDeleted = false)
        {
            // Get the Service.
            var service = ServiceManager.GetById(id);

            // The lookup runs outside the try block, so an exception while loading the service is
            // not wrapped by Response_Exception.
            if (service == null)
            {
                return
                    Response_NotFound("404",
                                        "Not Found",
                                        string.Format(
                                            "The provided Service id '{0}' did not match any existing service.",
                                            id));
            }

            try
            {
                // Load MessageTypes
                var messageTypes = includeDeleted ? MessageTypeManager.GetAllByServiceId(id) : MessageTypeManager.GetAllActiveByServiceId(id);

                // Everything is returned as one page, with page size equal to the item count. For
                // example, 5 message types are sent as page 1 of size 5.
                return Response_Ok_WithEtag(CreateCollection_MultiOk(messageTypes, messageTypes.Count(), 1, messageTypes.Count()), null);
            }
            catch (Exception ex)
            {
                return Response_Exception(ex, "Could not get Message Types");
            }
        }

        #endregion

        #region EndPoints

        /// <summary>
        /// Get EndPoints in a Service.
        /// </summary>
        /// <param name="id">The id of the Service.</param>
        /// <param name="includeDeleted">Include deleted EndPoints.</param>
        /// <returns>The EndPoints in the Service.</returns>
        /// <response code="200">The action was carried out</response>
        /// <response code="401">The requesting User must be a member of the Gallerel Administrators role to use this function.</response>
        /// <response code="404">If the Service is not found.</response>
        /// <response code="500">There was an error with request.  Check the resulting collection object for more detail about errors.</response>
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(IEnumerable<MessageType>))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.NotFound, Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
        [Route("{id:int}/EndPoints")]
        [ActionName("EndPoints")]
        [HttpGet]
        public HttpResponseMessage EndPoints(int id, bool includeDeleted = false)
        {
            // Get the Service.
            var service = ServiceManager.GetById(id);

            // The service lookup runs before the try block, so a failure there escapes the error
            // wrapper.
            if (service == null)
            {
                return
                    Response_NotFound("404",
                                        "Not Found",
                                        string.Format(
                                            "The provided Service id '{0}' did not match any existing service.",
                                            id));
            }

            try
            {
                // Load EndPoints
                var endPoints = includeDeleted ? EndPointManager.GetAllByServiceId(id) : EndPointManager.GetAllActiveByServiceId(id);

                // All endpoints are sent as a single page sized to the item count.
                return Response_Ok_WithEtag(CreateCollection_MultiOk(endPoints, endPoints.Count(), 1, endPoints.Count()), null);
            }
            catch (Exception ex)
            {
                return Response_Exception(ex, "Could not get End Points");
            }
        }

        #endregion

        #region GetByServiceIds

        /// <summary>
        /// Gets the Services by ServiceIds
        /// </summary>
        /// <param name="serviceIds">A list of Service Ids that will be used for fetching Services</param>
        /// <param name="includeDeleted">if set to <c>true</c> includes logically deleted items in result.</param>
        /// <returns>All Services that are part of the ServiceIds in the list</returns>
        /// <response code="200">The action was carried out</response>
        /// <response code="401">The requesting User must be a member of the Gallerel Administrators role to use this function.</response>
        /// <response code="404">The id was not found or invalid.</response>
        /// <response code="500">There was an error with request.  Check the resulting collection object for more detail about errors.</response>
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(IEnumerable<MessageType>))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.NotFound, Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
        [Route("GetByServiceIds")]
        [ActionName("GetByServiceIds")]
        [HttpGet]
        public HttpResponseMessage GetByServiceIds([FromUri] List<int> serviceIds, bool includeDeleted = false)
        {
            try
            {
                // The light lookup returns whatever matches. Unknown ids are left out rather than
                // producing a 404.
                var services = ServiceManager.GetLightByServiceIds(serviceIds, includeDeleted);
                // The whole result is one page sized to its own count.
                return this.Response_Ok_WithEtag(
                    this.CreateCollection_MultiOk(
                        services,
                        services.Count(),
                        1,
                        services.Count()), null);
            }
            catch (Exception ex)
            {
                return this.Response_Exception(ex, "Could not get Services");
            }
        }
        #endregion

    }
}
