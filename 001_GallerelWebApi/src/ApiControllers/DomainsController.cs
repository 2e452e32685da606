using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Web.Http;
using IBSS.Libraries.Common.Generic;
using Gallerel.Model.Api.v1_0;
using Gallerel.Model.Config;
using Gallerel.Model.Config.Interfaces;
using Gallerel.Model.Config.Permissions;
using IBSS.Libraries.Models.Generic.Api.Collection_Json;
using log4net.Repository.Hierarchy;
using Newtonsoft.Json;
using Gallerel.WebApi.Attributes;
using Gallerel.WebApi.Models;
using Swagger.Net.Annotations;

namespace Gallerel.WebApi.ApiControllers
{
    /// <summary>
    /// A Domains Controller. 
    /// Used to Add, Delete, Edit, Get and manage Domains.
    /// A Domain provides logic split...
    /// This is useful if you want to protect your BAM configuration or separate BAM configuration in Gallerel, eg Production, Customer 1, Customer 2.
    /// </summary>
    [RoutePrefix("api/Domains")]
    [GallerelAuthorization(ProtectionLevels.Administrator | ProtectionLevels.Access | ProtectionLevels.Repository, PermissionObjectTypes.Repository_Integrations, "id")]
    public class DomainsController : BaseApiController
    {
        /// <summary>
        /// This is the route prefix without the "api/" part, kept apart from the RoutePrefix
        /// attribute.
        /// </summary>
        internal static string RoutePrefix = "Domains";

        /// <summary>
        /// Get a list of Domains.
        /// </summary>
        /// <remarks>The result is a list that contains zero or more Domains. For more details see the Remarks for the base Collection+JSON model.</remarks>
        /// <param name="includeDeleted" Example="true"> By enabling this value you will include deleted and perhaps restored Domains in the result.</param>
        /// <param name="numberOfItems" Example="25">The total number of items to return in the list. Use the value -1 to return all Domains.</param>
        /// <param name="page">The first page to return, minimum value is 1.Example: http://localhost:52859/api/Domains?page=1000&numberOfItems=25 will skip the first 24 975 Domains and only return the Domains of page 1000.</param>
        /// <param name="filter" Example="API">Filtered on the properties Name and Description</param>
        /// <param name="includeCustomFields" Example="true">Set to true if you want the Domains result to include Custom Fields.</param>
        /// <param name="includeFiles" Example="true">Set to true if you want the Domains result to include Attached files.</param>
        /// <param name="orderBy" Example="Name_desc"><see cref="DomainManager"/></param>
        /// <example>
        /// https://localhost:52859/api/Domains
        /// </example>
        /// <example>
        /// https://localhost:52859/api/Domains?includeDeleted=true&page=1&numberOfItems=3
        /// </example>
        /// <returns>An IEnumerable of Domains that contains zero or more Domains.</returns>
        [Route("")]
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(IEnumerable<Domain>))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
        [HttpGet]
        public HttpResponseMessage List(bool? includeDeleted = null, int numberOfItems = 25, int page = 1, string filter = "", bool includeCustomFields = false, bool includeFiles = false, string orderBy = null)
        {
            try
            {
                {
                    // The key holds every query parameter, so each distinct combination is cached
                    // on its own. Nulls join as empty text: with the defaults it is
                    // "Domains_List__25_1__False_False_". A null and a false includeDeleted give
                    // different keys even though both list the same non-deleted Domains.
                    var cacheKey = $"Domains_{nameof(List)}_" + string.Join("_", new[] { (includeDeleted is null ? (bool?)null : (bool)includeDeleted).ToString(), numberOfItems.ToString(), page.ToString(), filter, includeCustomFields.ToString(), includeFiles.ToString(), orderBy?.ToString() });

                    // Results are kept for 10 seconds. An add, edit, delete or restore may not
                    // show up in this list until that time has passed. The cached value carries
                    // both the collection and the unfiltered-count header, so both come back
                    // together on a cache hit.
                    return _cache.GetOrAdd(cacheKey, () =>
                    {
                        IEnumerable<Domain> result = new List<Domain>();
                        var totalNumberOfDomains = 0;
                        var numberOfTotalItems = 0;
                        // This total is taken with the filter applied. It drives the pagination
                        // check and the paging metadata of the collection.
                        totalNumberOfDomains = DomainManager.CountAll(includeDeleted ?? false, filter);
                        // This is the count ignoring the filter, sent as a separate header.
                        // Clients can then show "x of y" while a filter narrows the list.
                        numberOfTotalItems = UnfilteredCount(includeDeleted ?? false, filter, totalNumberOfDomains);

                        // Domains are only fetched when the requested page falls within the
                        // filtered total. Otherwise an empty list is returned with the same
                        // counts. For example, 25 items per page and page 1000 skip the first 24
                        // 975 Domains.
                        if (ValidPaginationGetAll(totalNumberOfDomains, numberOfItems, page))
                        {
                            // A numberOfItems of -1 asks the manager for all Domains, according to
                            // the parameter description above.
                            result = DomainManager.GetAll(includeDeleted ?? false, numberOfItems, page, filter, orderBy);
                        }


                        return new CachedResult { Collection = CreateCollection_MultiOk(result, totalNumberOfDomains, page, numberOfItems), Headers = CreateHeaderUnfilteredNumberOfItems(numberOfTotalItems) };
                    }, DateTimeOffset.UtcNow.AddSeconds(10d)).Response(this);
                }
            }
            catch (Exception ex)
            {
                // Any failure while building or caching the list is turned into an error response.
                return Response_Exception(ex, "Could not get Domains");
            }
        }

        /// <summary>
        /// Returns the number of Domains that match includeDeleted but no filter.
        /// </summary>
        private int UnfilteredCount(bool includeDeleted, string filter, int totalNumberOfDomains)
        {
            // Without a filter, the filtered total already is the unfiltered total, so a second
            // count query is avoided.
            if (string.IsNullOrEmpty(filter)) return totalNumberOfDomains;

            return DomainManager.CountAll(includeDeleted, "");

        }

        /// <summary>
        /// Get a Domain that match the provided Domain id.
        /// </summary>
        /// <remarks>The result is a single Domain. For more details see the Remarks for the base Collection+JSON model.</remarks>
        /// <param name="id">The id of the Domain to get.</param>
        /// <example>
        /// https://localhost:52859/api/Domains/1
        /// </example>
        /// <returns>An IEnumerable of Domains that match the provided Domain id that contains zero or more items.</returns>
        /// <response code="404">Not Found</response>
        [Route("{id:int}")]
        [ActionName("GetById")]
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(Domain))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.NotFound, Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
        [HttpGet]
        public HttpResponseMessage Get(int id)
        {
            try
            {
                // A null result means no Domain has this id, and the caller gets 404 instead of an
                // empty collection.
                var item = DomainManager.GetById(id);

                if (item is null)
                    return Response_NotFound("404", "Not Found", $"The provided Domain id '{id}' does not match with any of the existing Domains.");

                // The single Domain is returned with an ETag.
                return Response_Ok_WithEtag(CreateCollection_SingleOk(item));
            }
            catch (Exception ex)
            {
                // Errors from the lookup are turned into an error response rather than thrown to
                // the caller.
                return Response_Exception(ex, "Could not get Domain by id");
            }
        }

        /// <summary>
        /// Get Domain that match the provided name.
        /// </summary>
        /// <remarks>The result is a single Domain. For more details see the Remarks for the base Collection+JSON model.</remarks>
        /// <param name="name">The name of the Domain to get.<example>API Gateway Selection Service</example></param>
        /// <example>
        /// https://localhost:52859/api/Domains/GetByName?name=API%20Gateway%20Selection%20Service
        /// </example>
        /// <returns>The Domain that match the provided Domain name. If no Domain found a 404 Not Found status code will be returned.</returns>
        /// <response code="404">Not Found</response>
        [Route("GetByName")]
        [ActionName("GetByName")]
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(Domain))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.NotFound, Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
        public HttpResponseMessage GetByName(string name)
        {
            try
            {
                // A lookup by name returns at most one Domain, and null gives 404.
                var item = DomainManager.GetByName(name);

                if (item is null)
                    return Response_NotFound("404", "Not Found", $@"The provided Domain name '{name}' does not match with any of the existing Domains.");

                return Response_Ok_WithEtag(CreateCollection_SingleOk(item));
            }
            catch (Exception ex)
            {
                // Errors from the name lookup are turned into an error response.
                return Response_Exception(ex, "Could not get Domains by Name");
            }
        }

        /// <summary>
        /// Add a new Domain to the Gallerel Configuration Database.
        /// </summary>
        /// <remarks>If the POST operation is successful the new Domain will be included in the response body. For more details see the Remarks for the base Collection+JSON model.</remarks>
        /// <example>
        /// https://localhost:52859/api/Domains/
        /// </example>
        /// <returns>The newly added Domain.</returns>
        /// <param name="data">The new Domain to add to the Config database.<example> {"template": {"data": [{"name": "name","value": "Name of Domain"}]}}> </example></param>
        /// <response code="400">Bad Request</response>
        [Route("")]
        [ActionName("Add")]
        [SwaggerResponse(HttpStatusCode.Created, Type = typeof(Domain))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.BadRequest, Description = "The input data is invalid", Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
        [HttpPost]
        public HttpResponseMessage Add(Domain data)
        {
            try
            {
                // Validate input
                List<Error> errors;

                // Valid ?
                errors = ValidateItem(data);

                // Duplicate names?
                if (!DomainManager.IsNameAvailable(data.Name))
                {
                    errors.Add(new Error { Title = "Domain name", Message = "The Domain name is already in use" });
                }

                // Nothing is saved unless validation and the name check both pass.
                if (errors.Count > 0)
                {
                    return Response_BadRequest("400", "Bad Request", "Input error(s)", errors);
                }

                // Each save gets its own sequential job id, which is passed along to the manager
                // with the change.
                Guid job = SequentialGuid.NewSequentialGuid();

                // The Domain returned by Save is the one sent back, so the response holds the
                // values as stored.
                var result = DomainManager.Save(data, job);

                return Response_Created(CreateCollection_SingleOk(result));
            }
            catch (Exception ex)
            {
                // Errors from validation or saving are turned into an error response.
                return Response_Exception(ex, "Could not add the Domain");
            }
        }

        /// <summary>
        /// Duplicate a Domain.
        /// </summary>
        /// <param name="id"><example>52</example> </param>
        /// <param name="data">The new Domain name.<example> {"template": {"data": [{"name": "name","value": "New Domain name"}]}}> </example></param>
        /// <remarks>If the POST operation is successful the new Domain will be included in the response body. For more details see the Remarks for the base Collection+JSON model.</remarks>
        /// <example>https://localhost:52859/api/Domains/52/Duplicate</example>
        /// <returns>The newly added Domain.</returns>
        /// <exception cref="System.NullReferenceException"></exception>
        /// <response code="400">Bad Request</response>
        [Route("{id:int}/Duplicate")]
        [SwaggerResponse(HttpStatusCode.Created, Type = typeof(Domain))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.BadRequest, Description = "The input data is invalid", Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
        [HttpPost]
        public HttpResponseMessage Duplicate(int id, ItemName data)
        {
            try
            {
                // Validate input
                var errors = ValidateItem(data);

                // Duplicate names?
                if (!DomainManager.IsNameAvailable((data).Name))
                {
                    errors.Add(new Error { Title = "Domain name", Message = "The Domain name is already in use" });
                }

                if (errors.Count > 0)
                {
                    return Response_BadRequest("400", "Bad Request", "Input error(s)", errors);
                }

                // Copy the domain
                var sourceDomain = DomainManager.GetById(id);

                if (sourceDomain is null)
                    return Response_NotFound("404", "Not Found", $@"The provided Domain id '{id}' does not match with any of the existing Domains.");

                var newDomain = JsonConvert.DeserializeObject<Domain>(JsonConvert.SerializeObject(sourceDomain));
                newDomain.Name = data.Name;
                // The id is cleared so that Save stores the copy as a new Domain rather than
                // writing over the source Domain.
                newDomain.DomainId = null;

                Guid job = SequentialGuid.NewSequentialGuid();

                newDomain = DomainManager.Save(newDomain, job);

                return Response_Created(CreateCollection_SingleOk(newDomain));
            }
            catch (Exception ex)
            {
                // Errors from copying or saving are turned into an error response.
                return Response_Exception(ex, "Duplicate Domain");
            }
        }

        /// <summary>
        /// Edit an existing Domain.
        /// </summary>
        /// <remarks>The updated Domain wit will be included in the response body if the PUT operation is successful. For more details see the Remarks for the base Collection+JSON model.</remarks>
        /// <param name="id">The id of the Domain to edit. <example>3</example></param>
        /// <param name="data">The edited Domain. <example>{"template": {"data": [{"name": "name","value": "Domain name"}]}}></example></param>
        /// <example>
        /// https://localhost:52859/api/Domains/1
        /// </example>
        /// <returns>The updated Domain.</returns>
        /// <response code="404">Not Found</response>
        /// <response code="400">Bad Request</response>
        [Route("{id:int}")]
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(Domain))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.BadRequest, Description = "The input data is invalid", Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.NotFound, Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
        [HttpPut]
        public HttpResponseMessage Edit(int id, Domain data)
        {
            try
            {

                var existingDomain = DomainManager.GetById(id);

                if (existingDomain is null)
                    return Response_NotFound("404", "Not Found", $@"The provided Domain id '{id}' does not match with any of the existing Domains.");

                // The id from the route takes precedence over any id in the request body. This
                // ensures the Domain that was looked up is the one saved.
                data.DomainId = id;

                // Validate input
                var errors = ValidateItem(data);

                // Duplicate names?
                if (!Strings.Compare(existingDomain.Name, data.Name, true))
                {
                    if (!DomainManager.IsNameAvailable(data.Name))
                        errors.Add(new Error { Title = "Domain name", Message = "The Domain name is already in use" });
                }

                if (errors.Count > 0)
                {
                    return Response_BadRequest("400", "Bad Request", "Input error(s)", errors);
                }

                Guid job = SequentialGuid.NewSequentialGuid();

                // The stored result of Save replaces the earlier copy and is returned to the
                // caller.
                existingDomain = DomainManager.Save(data, job);

                return Response_Ok(CreateCollection_SingleOk(existingDomain));
            }
            catch (Exception ex)
            {
                // Errors from validation or saving are turned into an error response.
                return Response_Exception(ex, "Could not edit Domain");
            }
        }

        /// <summary>
        /// Restore deleted Domains.
        /// </summary>
        /// <example>
        /// https://localhost:52859/api/Domains/1/Restore
        /// </example>
        /// <returns>The status of the restore operation.</returns>
        /// <param name="id">The id of the Domain to restore.</param>
        [Route("{id:int}/Restore")]
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(bool))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
        [HttpPut]
        public HttpResponseMessage Restore(int id)
        {
            try
            {
                // A new job id is created for the restore operation.
                Guid job = SequentialGuid.NewSequentialGuid();

                // The response reports Success once Restore returns without throwing.
                DomainManager.Restore(id, job);

                var collection = new Collection
                {
                    Href = Request.RequestUri,
                    Items = new List<Item> { new Item { Data = ActionStatus.Success.ToString() } }
                };

                return Response_Ok_WithEtag(collection);
            }
            catch (Exception ex)
            {
                // The error message includes the id that was requested.
                return Response_Exception(ex, $"Could not restore Domain {id}");
            }
        }

        /// <summary>
        /// Delete the Domain that match the provided Domain id.
        /// </summary>
        /// <example>
        /// https://localhost:52859/api/Domains/1
        /// </example>
        /// <returns>The status of the delete operation.</returns>
        /// <param name="id">The id of the Domain to delete.</param>
        [Route("{id:int}")]
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(bool))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
        [HttpDelete]
        public HttpResponseMessage Delete(int id)
        {
            // A new job id is created for the delete operation.
            Guid job = SequentialGuid.NewSequentialGuid();

            DomainManager.Delete(id, job);

            // The response reports Deleted once Delete returns.
            var collection = new Collection
            {
                Href = Request.RequestUri,
                Items = new List<Item> { new Item { Data = ActionStatus.Deleted.ToString() } }
            };

            return Response_Ok_WithEtag(collection);
        }

        /// <summary>
        /// Check if the provided Domain name is available.
        /// </summary>
        /// <param name="name">The name of the Domain to check.<example>API Gateway Selection Service</example></param>
        /// <param name="id">If supplied the provided Domain name will be checked to see if it's available or used by the provided Domain id.</param>
        /// <example>
        /// https://localhost:52859/api/Domains/IsNameAvailable?name=API%20Gateway%20Selection%20Service
        /// </example>
        /// <example>https://localhost:52859/api/Domains/34/IsNameAvailable?name=API%20Gateway%20Selection%20Service</example>
        /// <returns>Returns <c>true</c> if the Domain name is available; otherwise <c>false</c> will be returned.</returns>
        /// <response code="400">Bad Request</response>
        [Route("IsNameAvailable")]
        [Route("{id:int}/IsNameAvailable")]
        [ActionName("IsNameAvailable")]
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(bool))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.BadRequest, Description = "The input data is invalid", Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
        [HttpGet]
        public HttpResponseMessage IsNameAvailable(string name, int? id = null)
        {
            try
            {
                // Both a null and an empty name are rejected with 400 before any lookup is made.
                if (name is null || name.Length == 0) { return Response_BadRequest("400", "Bad Request", "Missing parameter 'name'"); }

                // When an id is given, the name counts as available if it is that Domain's own
                // current name or if no Domain uses it. Without an id, only the general
                // availability check applies.
                var result = id != null ? (DomainManager.GetById((int)id) is Domain existingDomain && Strings.Compare(existingDomain.Name, name, true)) || DomainManager.IsNameAvailable(name) : DomainManager.IsNameAvailable(name);

                var collection = new Collection();
                List<Item> items = new List<Item> { new Item { Data = result } };
                collection.Items = items;
                collection.Href = Request.RequestUri;

                return Response_Ok_WithEtag(collection);
            }
            catch (Exception ex)
            {
                // A failed check is turned into an error response and does not report the name as
                // available.
                return Response_Exception(ex, "Could not perform the unique check by Domain name");
            }
        }
    }
}
