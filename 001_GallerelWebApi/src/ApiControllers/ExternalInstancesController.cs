/*
 * Exposes administrator-only HTTP endpoints over the set of external installations. Each request
 * goes straight to ExternalInstanceManager, and the result is wrapped in a Collection built by
 * BaseApiController helpers. Reads return ETag-tagged collections; writes run ValidateItem and a
 * name-uniqueness check first and gather every problem into one 400 response before anything is
 * saved. Each write hands the manager a correlation id, generating a sequential GUID when the
 * caller gives none, so related changes can be grouped. Soft delete and restore go by id alone,
 * and a liveness probe calls the stored URI of an instance through ApiConnectionManager.
 */
using IBSS.Libraries.Api;
using IBSS.Libraries.Common.Generic;
using Gallerel.Model.Api.v1_0;
using Gallerel.Model.Config;
using IBSS.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.WebApi.Attributes;
using Swagger.Net.Annotations;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Web.Http;

namespace Gallerel.WebApi.ApiControllers
{
    /// <summary>
    /// Admin (Gallerel Administrator)
    /// 
    /// Contains a Resource Interface to create, edit and remove All Instances known to Gallerel.
    /// 
    /// All Instances Resource Interface can be used from an External Source using the APIKey to allow for a single point of control for all Instances known to Gallerel.
    /// 
    /// All operations in this Resource Interface is protected with NTLM and you can use your default settings or state specific credentials.
    /// </summary>
    [RoutePrefix("api/ExternalInstances")]
    [GallerelAuthorization(ProtectionLevels.Administrator)]
    public class ExternalInstancesController : BaseApiController
    {
        /// <summary>
        /// Holds "ExternalInstances", the same segment that follows "api/" in the RoutePrefix
        /// attribute on this class; being internal static, other code in the assembly can read it
        /// without a controller instance.
        /// </summary>
        internal static string RoutePrefix = "ExternalInstances";

        /// <summary>
        /// Gets a collection of External Instances
        /// 
        /// This is really an API 2.0 function that should be placed in a separate RoutePrefix, but it can continue to live here, since we do not want to break backwards compatibility. It maintains server side pagination in API 1.0, but allows you to set ItemsPerPage = 0 to get ALL items.
        ///
        /// Use the filter to only get items with specific property values, see Developer documentation for this.
        /// </summary>
        /// <param name="includeDeleted">You can set this parameter to true and get External Instances that has been deleted (marked as deleted in /IsDeleted property etc). Default value false.</param>
        /// <param name="numberOfItems">The number of items</param>
        /// <param name="page">The page index</param>
        /// <param name="filter">Case insensitive keyword filter, use double quotes to separate fields by space, use plus sign to add a field to filter</param>
        /// <param name="orderBy">Order by field, separate more fields by comma, default Isdeleted ASC, and starts with UCASE fields</param>
        /// <returns>A collection of External Instances</returns>
        [Route]
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(IEnumerable<EventDetail>))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Type = typeof(Error), Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
        [HttpGet]
        public HttpResponseMessage List(bool? includeDeleted = null, int numberOfItems = 25, int page = 1, string filter = "", string orderBy = null)
        {
            try
            {
                // Starts as an empty list so that, when the pagination check rejects the request,
                // the response still carries a valid empty collection together with the real total
                // count.
                IList<ExternalInstance> data = new List<ExternalInstance>();

                var totalCount = 0;

                // Only an explicit true selects the full set including soft-deleted rows; both
                // null and false fall through to the active-only branch.
                if (includeDeleted is true)
                {
                    // The count is taken before any page is fetched because ValidPaginationGetAll
                    // is given it to judge numberOfItems and page; the same filter goes to both
                    // count and fetch so the total describes the rows being paged over.
                    totalCount = ExternalInstanceManager.CountAll(filter);

                    if (ValidPaginationGetAll(totalCount, numberOfItems, page))
                    {
                        data = ExternalInstanceManager.GetAll(numberOfItems, page, filter, orderBy);
                    }
                }
                else
                {
                    // Same count-then-fetch order as the branch above, using the active-only count
                    // and fetch.
                    totalCount = ExternalInstanceManager.CountAllActive(filter);

                    if (ValidPaginationGetAll(totalCount, numberOfItems, page))
                    {
                        data = ExternalInstanceManager.GetAllActive(numberOfItems, page, filter, orderBy);
                    }
                }

                // totalCount, page and numberOfItems are passed along with the data so the helper
                // can attach pagination and links; the total is reported even when the pagination
                // check left data empty.
                return Response_Ok_WithEtag(CreateCollection_MultiOk_WithLinks(data, totalCount, page, numberOfItems));
            }
            catch (Exception ex)
            {
                // Any failure from counting, fetching or building the response ends here and is
                // reported under the label "Get External Instances".
                return Response_Exception(ex, "Get External Instances");
            }
        }

        /// <summary>
        /// Get External Instance by Id
        /// </summary>
        /// <param name="id">The Id of the External Instance</param>
        /// <returns>The External Instance specified by the Id</returns>
        [Route("{id:int}")]
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(ExternalInstance))]
        [SwaggerResponse(HttpStatusCode.NotFound, Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Type = typeof(Error), Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
        [HttpGet]
        public HttpResponseMessage Get(int id)
        {
            try
            {
                var item = ExternalInstanceManager.GetById(id);

                // An unknown id yields a 404 error response rather than an empty collection.
                if (item is null)
                {
                    return Response_NotFound("404", "Not Found", $"The provided External Instance id '{id}' does not match with any of the existing External Instance.");
                }

                // The single instance is wrapped in a one-item collection and tagged with an ETag,
                // the same response shape the list uses.
                return Response_Ok_WithEtag(CreateCollection_SingleOk(item));
            }
            catch (Exception ex)
            {
                return Response_Exception(ex, "Get External Instance");
            }
        }

        /// <summary>
        /// Get External Instance by Name
        /// </summary>
        /// <param name="name">The Name of the External Instance</param>
        /// <returns>The External Instance specified by the Name</returns>
        [Route("GetByName")]
        [ActionName("GetByName")]
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(ExternalInstance))]
        [SwaggerResponse(HttpStatusCode.NotFound, Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Type = typeof(Error), Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
        [HttpGet]
        public HttpResponseMessage GetByName(string name)
        {
            try
            {
                // The name is passed on exactly as received, including null; how it is matched
                // against stored names is decided by the manager.
                var item = ExternalInstanceManager.GetByName(name);

                if (item is null)
                {
                    return Response_NotFound("404", "Not Found", $"The provided External Instance name '{name}'does not match with any of the existing External Instances.");
                }

                return Response_Ok_WithEtag(CreateCollection_SingleOk(item));
            }
            catch (Exception ex)
            {
                return Response_Exception(ex, "Get External Instance by name");
            }
        }

        /// <summary>
        /// Add new External Instance
        /// </summary>
        /// <param name="data">External Instance to add</param>
        /// <param name="correlationId">The optional CorrelationId is used to correlate a group of requests</param>
        /// <returns>Returns the added External Instance</returns>
        [Route]
        [ActionName("Add")]
        [SwaggerResponse(HttpStatusCode.Created, Type = typeof(ExternalInstance))]
        [SwaggerResponse(HttpStatusCode.BadRequest, Type = typeof(Error), Description = "The input data is invalid")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Type = typeof(Error), Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
        [HttpPost]
        public HttpResponseMessage Add(ExternalInstance data, Guid? correlationId = null)
        {
            try
            {
                // Check for errors
                List<Error> errorMessages = ValidateItem(data);

                // The name check runs even when ValidateItem already found errors, so the client
                // receives field errors and a name clash together in one response.
                if (!ExternalInstanceManager.IsNameAvailable(data.Name))
                {
                    errorMessages.Add(new Error() { Title = "External Instance name", Message = "The External Instance name is already in use" });
                }

                if (errorMessages.Count > 0)
                {
                    // Nothing is saved when any error was collected.
                    return Response_BadRequest("400", "Bad Request", "Input error(s)", errorMessages);
                }

                // Save's return value replaces the request body, so the 201 response carries the
                // manager's result rather than the raw input.
                data = ExternalInstanceManager.Save(data, correlationId ?? SequentialGuid.NewSequentialGuid());

                return Response_Created(CreateCollection_SingleOk(data));

            }
            catch (Exception ex)
            {
                return Response_Exception(ex, "Add External Instance");
            }
        }

        /// <summary>
        /// Edit External Instance
        /// </summary>
        /// <param name="id">The Id of the External Instance</param>
        /// <param name="data">External Instance to edit</param>
        /// <param name="correlationId">The optional CorrelationId is used to correlate a group of requests</param>
        /// <returns>Returns the edited External Instance</returns>
        [Route("{id:int}")]
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(ExternalInstance))]
        [SwaggerResponse(HttpStatusCode.BadRequest, Type = typeof(Error), Description = "The input data is invalid")]
        [SwaggerResponse(HttpStatusCode.NotFound, Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Type = typeof(Error), Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
        [HttpPut]
        public HttpResponseMessage Edit(int id, ExternalInstance data, Guid? correlationId = null)
        {
            try
            {
                // The existing record is loaded first so an unknown id gets 404 before any
                // validation, and so its current name can be compared below.
                ExternalInstance item = ExternalInstanceManager.GetById(id);

                if (item is null)
                {
                    return Response_NotFound("404", "Not Found", $"The provided External Instance id '{id}' does not match with any of the existing External Instance.");
                }

                // The id from the route overwrites whatever id the body carries, so Save always
                // targets the record named in the URL.
                data.ExternalInstanceId = id;

                // Check for errors
                List<Error> errorMessages = ValidateItem(data);

                // checkName ends up true when the submitted name may be used; keeping the
                // instance's own name, even in another letter case, must not count as a clash.
                // Example: stored "Prod" and submitted "PROD" compare equal under
                // CurrentCultureIgnoreCase, so the manager is not asked; submitted "Test" against
                // stored "Prod" goes to IsNameAvailable.
                bool checkName;

                // Check if name did not change
                if (string.Compare(item.Name, data.Name, StringComparison.CurrentCultureIgnoreCase) == 0)
                {
                    checkName = true;
                }
                else
                {
                    checkName = ExternalInstanceManager.IsNameAvailable(data.Name);
                }

                if (!checkName)
                {
                    errorMessages.Add(new Error() { Title = "External Instance name", Message = "The External Instance name is already in use" });
                }

                if (errorMessages.Count > 0)
                {
                    return Response_BadRequest("400", "Bad Request", "Input error(s)", errorMessages);
                }

                // The saved result replaces the loaded original in item and is what the response
                // returns.
                item = ExternalInstanceManager.Save(data, correlationId ?? SequentialGuid.NewSequentialGuid());

                // Built by hand with Href set to the request URI and no pagination, holding the
                // saved instance as its only item.
                Collection collection = new Collection()
                {
                    Href = Request.RequestUri,
                    Items = new List<Item>()
                    {
                        new Item()
                        {
                            Data = item
                        }
                    }
                };

                return Response_Ok_WithEtag(collection);

            }
            catch (Exception ex)
            {
                return Response_Exception(ex, "Edit External Instance");
            }
        }

        [Route("{id:int}/Restore")]
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(bool))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Type = typeof(Error), Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
        [HttpPut]
        public HttpResponseMessage Restore(int id, Guid? correlationId = null)
        {
            try
            {
                // Restore receives only the id and a correlation id; the response reports the
                // Updated status whenever this call returns without throwing.
                ExternalInstanceManager.Restore(id, correlationId ?? SequentialGuid.NewSequentialGuid());

                Collection collection = new Collection()
                {
                    Href = Request.RequestUri,
                    Items = new List<Item>()
                    {
                        new Item()
                        {
                            // The data is the name of ActionStatus.Updated as a string.
                            Data = ActionStatus.Updated.ToString()
                        }
                    }
                };

                return Response_Ok_WithEtag(collection);
            }
            catch (Exception ex)
            {
                // The error label includes the id so the failing restore can be told apart in the
                // error response.
                return Response_Exception(ex, $"Could not restore External Instance {id}");
            }
        }

        /// <summary>
        /// Soft Delete External Instance
        /// </summary>
        /// <param name="id">The Id of the External Instance to delete</param>
        /// <param name="correlationId">The optional CorrelationId is used to correlate a group of requests</param>
        /// <returns>Returns delete status</returns>
        [Route("{id:int}")]
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(bool))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Type = typeof(Error), Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
        [HttpDelete]
        public HttpResponseMessage Delete(int id, Guid? correlationId = null)
        {
            try
            {
                // The instance to delete is identified by a new ExternalInstance whose only set field
                // is ExternalInstanceId.
                ExternalInstanceManager.Delete(new ExternalInstance() { ExternalInstanceId = id }, correlationId ?? SequentialGuid.NewSequentialGuid());

                Collection collection = new Collection()
                {
                    Href = Request.RequestUri,
                    Items = new List<Item>()
                    {
                        new Item()
                        {
                            // Reports the name of ActionStatus.Deleted as the status string once
                            // Delete has returned.
                            Data = ActionStatus.Deleted.ToString()
                        }
                    }
                };

                return Response_Ok_WithEtag(collection);
            }
            catch (Exception ex)
            {
                return Response_Exception(ex, $"Could not delete External Instance {id}");
            }
        }

        /// <summary>
        /// Is External Instance Name Available?
        /// </summary>
        /// <param name="id">The Id of the External Instance to check</param>
        /// <param name="name">The name of the External Instance to check</param>
        /// <returns>true if the External Instance name is available; otherwise false</returns>
        [Route("IsNameAvailable")]
        [Route("{id:int}/IsNameAvailable")]
        [ActionName("IsNameAvailable")]
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(bool))]
        [SwaggerResponse(HttpStatusCode.BadRequest, Type = typeof(Error), Description = "The input data is invalid")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Type = typeof(Error), Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
        [HttpGet]
        public HttpResponseMessage IsNameAvailable(string name, int? id = null)
        {
            try
            {
                // Null and empty names are rejected with 400 before any lookup; a whitespace-only
                // name passes this check.
                if (name is null || name.Length == 0)
                {
                    return Response_BadRequest("400", "Bad Request", "name must be set");
                }

                // Despite its name, exists holds the answer to "is the name available" and is the
                // value the response returns.
                bool exists = false;

                // With an id, the instance's own current name counts as available to it, so an
                // edit form can check a name it has not changed. Example: an instance named
                // "Orders" queried with "orders" gives true without asking the manager.
                if (id.HasValue)
                {
                    var item = ExternalInstanceManager.GetById(id.Value);

                    if (item is null)
                    {
                        return Response_NotFound("404", "Not Found", $"The provided Message Type id '{id}' does not match with any of the existing Message Type.");
                    }

                    if (string.Compare(item.Name, name, StringComparison.CurrentCultureIgnoreCase) == 0)
                    {
                        exists = true;
                    }
                }

                // Reached when no id was given or the name differs from the instance's own; the
                // manager then decides availability.
                if (!exists)
                {
                    exists = ExternalInstanceManager.IsNameAvailable(name);
                }

                // The collection is built by hand with a single item whose Data is the boolean
                // answer.
                Collection collection = new Collection();

                var item2 = new List<Item>() { new Item() { Data = exists } };

                collection.Items = item2;

                collection.Href = Request.RequestUri;

                return Response_Ok_WithEtag(collection);
            }
            catch (Exception ex)
            {
                return Response_Exception(ex, "Is External Instance name available");
            }
        }

        /// <summary>
        /// Is External Instance Alive?
        /// </summary>
        /// <param name="id">The Id of the External Instance</param>
        /// <returns>true if the External Instance is alive; otherwise false</returns>
        [Route("{id:int}/IsAlive")]
        [ActionName("IsAlive")]
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(ExternalInstance))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Type = typeof(Error), Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.")]
        [SwaggerResponse(HttpStatusCode.NotFound, Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
        [HttpGet]
        public HttpResponseMessage GetIsAlive(int id)
        {
            try
            {
                // The instance must exist so that its stored URI can be probed.
                ExternalInstance item = ExternalInstanceManager.GetById(id);

                if (item is null)
                {
                    return Response_NotFound("404", "Not Found", $"The provided Source id '{id}' does not match with any of the existing Sources.");
                }

                Collection collection = new Collection();

                // The probe client targets item.URI with an empty second argument, a Timeout of 5
                // and default credentials, so the remote installation sees the identity this
                // service runs under.
                ApiConnectionManager c = new ApiConnectionManager(item.URI, string.Empty)
                {
                    Timeout = 5
                    ,
                    UseDefaultCredentials = true
                };

                // The IsAlive result becomes the response data; an exception from the probe goes
                // to the catch instead and becomes an error response.
                var isAlive = c.IsAlive();

                var item2 = new List<Item>() { new Item() { Data = isAlive } };

                collection.Items = item2;

                collection.Href = Request.RequestUri;

                // Pagination is fixed at one page of one item, matching the single alive flag the
                // collection always holds.
                collection.Pagination = new Pagination() { Page = 1, NumberOfItems = 1, TotalNumberOfItemsAvailable = 1 };

                return Response_Ok_WithEtag(collection);
            }
            catch (Exception ex)
            {
                // The error message carries the id so the failing probe can be identified.
                return Response_Exception(ex, $"There is a problem to acquire the status of the External Instance with Id: {id}");
            }
        }
    }
}
