/*
 * Exposes administrator endpoints that list, fetch, edit, restore, delete and name-check
 * applications, plus a lookup by service or contract ids. Every action hands its work to
 * ApplicationManager and wraps the result in a collection through the base controller's response
 * helpers. Exceptions become error responses through Response_Exception in every action except
 * Delete. Listing counts the matching applications first and fetches a page only when that count
 * and the paging arguments pass ValidPaginationGetAll. Edit and IsNameAvailable both treat an
 * application's own current name, compared case-insensitively, as available, and write actions
 * fall back to a new sequential GUID when no correlation id is given.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using IBSS.Libraries.Core;
using Gallerel.Model.Api.v1_0;
using Gallerel.Model.Config;
using IBSS.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.WebApi.Attributes;
using Gallerel.WebApi.Models;
using Swagger.Net.Annotations;

namespace Gallerel.WebApi.ApiControllers
{
    /// <summary>
    /// Every action requires at least the Administrator level set here, and List carries its own
    /// attribute that also names the Repository level.
    /// </summary>
    [RoutePrefix("api/Applications")]
    [GallerelAuthorization(ProtectionLevels.Administrator)]
    public class ApplicationsController : BaseApiController
    {
        /// <summary>
        /// Holds the bare segment "Applications", without the "api/" prefix that the RoutePrefix
        /// attribute uses.
        /// </summary>
        internal static string RoutePrefix = "Applications";

        #region GET

        /// <summary>
        /// List Applications available in Gallerel.Configuration database. 
        /// </summary>
        [GallerelAuthorization(ProtectionLevels.Administrator | ProtectionLevels.Repository)]
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(IEnumerable<Application>))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.BadRequest, Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
        [Route("")]
        [HttpGet]
        public HttpResponseMessage List(bool? includeDeleted = null, int numberOfItems = 25, int page = 1, string filter = "", string monitorAgentIds = "", string orderBy = null)
        {
            try
            {
                // Validation problems are collected here so they can be returned together as one
                // 400 response.
                var errors = new List<Error>();

                // An empty or whitespace-only monitorAgentIds skips the check and reaches the
                // manager unchanged.
                if (!string.IsNullOrWhiteSpace(monitorAgentIds))
                {
                    try
                    {
                        foreach (var s in monitorAgentIds.Split(','))
                        {
                            // The parsed value is discarded and only the raw string is passed on.
                            // The first bad entry stops the loop, so "1,x,y" yields a single
                            // error. Empty entries such as in "1,,2" fail, while "1, 2" passes
                            // because int.Parse accepts surrounding whitespace.
                            int.Parse(s);
                        }
                    }
                    catch
                    {
                        // The bare catch also covers OverflowException, so an id beyond int range
                        // produces this same message.
                        errors.Add(new Error()
                        {
                            Title = "monitorAgentIds",
                            Message = "monitorAgentIds should be a comma separated list containing only available monitorAgentIds"
                        });
                    }
                }

                // Returning here means no count or fetch query runs for malformed agent ids.
                if (errors.Count > 0)
                    return Response_BadRequest("400", "Bad Request", "Input error(s)", errors);

                //Get Applications
                IList<Application> applications = new List<Application>();
                var numberOfApplications = 0;
                var numberOfUnfilteredApplications = 0;

                // A null includeDeleted behaves like false, so deleted applications appear only
                // when the caller explicitly asks for them.
                if (includeDeleted.HasValue && includeDeleted.Value)
                {
              
                    // The count applies both filter and monitorAgentIds, and it is computed before
                    // the page is fetched so the page can be checked against it.
                    numberOfApplications = ApplicationManager.CountAll(filter, monitorAgentIds);
                    // Only a non-empty filter makes the unfiltered count cost a second query.
                    numberOfUnfilteredApplications = UnfilteredCount(true, filter, monitorAgentIds, numberOfApplications);

                    // When pagination is rejected, the empty list created above is returned with
                    // the real count rather than as an error.
                    if (ValidPaginationGetAll(numberOfApplications, numberOfItems, page))
                        applications = ApplicationManager.GetAll(numberOfItems, page, filter, monitorAgentIds, orderBy);
                }
                else
                {
                    // Mirrors the branch above but counts and fetches only active applications.
                    numberOfApplications = ApplicationManager.CountAllActive(filter, monitorAgentIds);
                    numberOfUnfilteredApplications = UnfilteredCount(false, filter, monitorAgentIds, numberOfApplications);

                    if (ValidPaginationGetAll(numberOfApplications, numberOfItems, page))
                        applications = ApplicationManager.GetAllActive(numberOfItems, page, filter, monitorAgentIds, orderBy);
                }

                // The filtered count drives the collection's paging links, and the unfiltered
                // count goes out as a separate header so clients can show both numbers.
                return Response_Ok_WithEtag(CreateCollection_MultiOk_WithLinks(applications, numberOfApplications, page, numberOfItems), CreateHeaderUnfilteredNumberOfItems(numberOfUnfilteredApplications));

            }
            catch (Exception e)
            {
                // Any exception from the manager calls or from building the response ends up here
                // as an error response.
                return Response_Exception(e, "Failed to list Applications.");
            }
        }

        /// <summary>
        /// Returns the total that the caller's filter would leave if the text filter were removed.
        /// </summary>
        private int UnfilteredCount(bool includeDeleted, string filter, string monitorAgentIds, int totalNumberOfApplications)
        {
            // The already computed count is reused when filter is empty; monitorAgentIds narrowed
            // it as it narrows the recount below.
            if (string.IsNullOrEmpty(filter))
                return totalNumberOfApplications;
            else
            {
                // Passing null drops the text filter and keeps the agent restriction. For example,
                // with 40 active applications of the agents and a filter matching 3, this returns 40.
                return (includeDeleted ? ApplicationManager.CountAll(null, monitorAgentIds) : ApplicationManager.CountAllActive(null, monitorAgentIds));
            }
        }

        /// <summary>
        /// Get Application by id
        /// </summary>
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(Application))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.NotFound, Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
        [Route("{id:int}")]
        [HttpGet]
        public HttpResponseMessage Get(int id)
        {
            try
            {
                // The application is looked up by id regardless of deleted state, as far as this
                // code decides; any exclusion happens inside GetById.
                var application = ApplicationManager.GetById(id);

                // A missing id becomes a 404 rather than an empty collection.
                if (application == null)
                    return Response_NotFound("404", "Not Found", string.Format("The specified id {0} does not match with any of the existing Applications.", id));

                return Response_Ok_WithEtag(CreateCollection_SingleOk(application));
            }
            catch (Exception e)
            {
                return Response_Exception(e, $"Failed to get the Application by Id: {id}");
            }
        }

        #endregion

        #region EDIT

        /// <summary>
        /// Edit Application
        /// </summary>
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(Application))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.BadRequest, Type = typeof(Error), Description = "The input data is invalid")]
        [SwaggerResponse(HttpStatusCode.NotFound, Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
        [Route("{id:int}")]
        [HttpPut]
        public HttpResponseMessage Edit(int id, Application data, Guid? correlationId = null)
        {
            try
            {
                var originalApplication = ApplicationManager.GetById(id);

                if (originalApplication == null)
                    return Response_NotFound("404", "Not Found", string.Format("The specified id {0} does not match with any of the existing Applications.", id));

                // The route id overrides any ApplicationId in the body, so the save always targets
                // the application that was checked above. A null body throws here and is reported
                // through the catch block.
                data.ApplicationId = id;

                //Validate input
                var errors = this.ValidateItem(data);

                // Keeping the current name needs no availability check; otherwise the new name
                // would collide with the application itself.
                var proceed = false;
                // Case-insensitive comparison means renaming "Orders" to "ORDERS" sets proceed to
                // true without querying the manager.
                if (string.Compare(originalApplication.Name, data.Name, StringComparison.CurrentCultureIgnoreCase) == 0)
                    proceed = true;
                else
                    proceed = ApplicationManager.IsNameAvailable(data.Name);

                // The name conflict is added to the validation errors, so the client receives all
                // problems in one response.
                if (!proceed)
                    errors.Add(new Error()
                    {
                        Title = "Application name",
                        Message = "Application name already in use on another Application"
                    });

                // Nothing is saved while any validation or name error exists.
                if (errors.Count > 0)
                    return Response_BadRequest("400", "Bad Request", "Input error(s)", errors);

                //Save 
                originalApplication = ApplicationManager.Save(data, correlationId.HasValue ? correlationId.Value : IBSS.Libraries.Common.Generic.SequentialGuid.NewSequentialGuid());

                // The returned collection holds what Save returned, not the submitted data.
                return Response_Ok_WithEtag(CreateCollection_SingleOk(originalApplication));
            }
            catch (Exception e)
            {
                return Response_Exception(e, "Edit Application");
            }
        }


        #region Restore

        /// <summary>
        /// Restore an already deleted Application by id
        /// </summary>
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(bool))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
        [Route("{id:int}/Restore")]
        [HttpPut]
        public HttpResponseMessage Restore(int id, Guid? correlationId = null)
        {
            try
            {
                // Without a supplied correlationId, a fresh sequential GUID is generated for this
                // call.
                ApplicationManager.Restore(id, correlationId.HasValue ? correlationId.Value : IBSS.Libraries.Common.Generic.SequentialGuid.NewSequentialGuid());

                // The body carries only a status string, not the restored application.
                var data = new Collection()
                {
                    Href = Request.RequestUri,
                    Items = new List<Item>()
                    {
                        new Item()
                        {
                            // Restore reports Completed, while Delete reports Queued.
                            Data = ActionStatus.Completed
                            .ToString() //NOT .GetHashCode()
                        }
                    }
                };

                return Response_Ok_WithEtag(data);
            }
            catch (Exception e)
            {
                return Response_Exception(e, $"Failed to restore Application {id}");
            }
        }
        #endregion

        #region Delete

        /// <summary>
        /// Delete Application by id
        /// </summary>
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(bool))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
        [Route("{id:int}")]
        [HttpDelete]
        public HttpResponseMessage Delete(int id, Guid? correlationId = null)
        {
            // Only the id is set on the Application passed to Delete, and the id is not checked
            // against existing applications first.
            ApplicationManager.Delete(new Application()
            {
                ApplicationId = id
            }, correlationId.HasValue ? correlationId.Value : IBSS.Libraries.Common.Generic.SequentialGuid.NewSequentialGuid());

            // The response is built after Delete returns, using the same single-item collection
            // shape as Restore.
            var data = new Collection()
            {
                Href = Request.RequestUri,
                Items = new List<Item>()
                {
                    new Item()
                    {
                        // The status is sent as the enum name text.
                        Data = ActionStatus.Queued
                        .ToString() //NOT .GetHashCode()
                    }
                }
            };

            return Response_Ok_WithEtag(data);
        }

        #endregion

        #endregion

        #region IsNameAvailable

        /// <summary>
        ///  Using this method to check if there is any existing Applications that match the name you want to use.  
        /// </summary>
        [HttpGet]
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(bool))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.BadRequest, Description = "The input data is invalid", Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
        [Route("IsNameAvailable")]
        [Route("{id:int}/IsNameAvailable")]
        [ActionName("IsNameAvailable")]
        public HttpResponseMessage IsNameAvailable(string name, int? id = null)
        {
            try
            {
                // Only null or empty is rejected, so a whitespace-only name still reaches the
                // availability check.
                if (string.IsNullOrEmpty(name))
                    return Response_BadRequest("400", "Bad Request", "name must be set");

                var isAvailable = false;

                // The id route variant lets an application being edited keep its own name; without
                // an id, the name is checked against all applications.
                if (id.HasValue)
                {
                    var application = ApplicationManager.GetById(id.Value);

                    if (application == null)
                        return Response_NotFound("404", "Not Found", string.Format("The provided Application id '{0}' does not match with any of the existing Application.", id));

                    // For example, if id 7 is named "Orders" and name is "orders", this yields
                    // true without calling the manager.
                    if (string.Compare(application.Name, name, StringComparison.CurrentCultureIgnoreCase) == 0)
                        isAvailable = true;
                }

                // A name that differs from the application's own falls through to the global
                // availability check.
                if (!isAvailable)
                    isAvailable = ApplicationManager.IsNameAvailable(name);

                // The boolean is cast to object so it can be placed in a single-item collection.
                // Unlike the other GET actions, this response carries no ETag.
                return Response_Ok(CreateCollection_SingleOk((object)isAvailable));
            }
            catch (Exception e)
            {
                return Response_Exception(e, "Is Application name available");
            }
        }

        #endregion

        #region GetByServiceIdsOrContractIds

        /// <summary>
        /// Get all Application by connected MonitorAgent Service Ids and/or Contract Ids.
        /// All Applications for any of the provided Service Ids or Contract Ids will be returned. 
        /// </summary>
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(List<Application>))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.NotFound, Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
        [HttpGet]
        [Route("GetByServiceIdsOrContractIds")]
        [ActionName("GetByServiceIdsOrContractIds")]
        public HttpResponseMessage GetByServiceIdsOrContractIds(string serviceIds = "", string contractIds = "", int numberOfItems = -1, int page = -1, string filter = "")
        {
            try
            {
                // Each parameter combination gets its own entry. For example, serviceIds "1,2"
                // with all other defaults gives
                // "Applications_GetByServiceIdsOrContractIds_1,2__-1_-1_".
                var cacheKey = $"{"Applications_GetByServiceIdsOrContractIds"}_{$"{serviceIds}_{contractIds}_{numberOfItems}_{page}_{filter}"}";
                // The factory runs only when no entry exists for the key. The result expires 10
                // seconds after it was added, so data can be up to that old.
                var cacheResult = _cache.GetOrAdd(cacheKey, () =>
                {
                    // Both id strings are converted to int lists here. The paging arguments,
                    // including their -1 defaults, are passed to the manager unchanged.
                    var applications = ApplicationManager.GetAllByServiceIdsOrContractIds(GetIntListFromString(serviceIds), GetIntListFromString(contractIds), numberOfItems, page, filter);
                    // The total passed to the collection is the number of items returned, not a
                    // separate count query.
                    return new CachedResult()
                    {
                        Collection = CreateCollection_MultiOk(applications, applications.Count, page, numberOfItems)
                    };
                }, DateTimeOffset.UtcNow.AddSeconds(10));

                // The cached object builds the HTTP response for this controller on every call,
                // including calls served from the cache.
                return cacheResult.Response(this);
            }
            catch (Exception e)
            {
                // The message names both id strings so a failing lookup can be traced to its
                // input.
                return Response_Exception(e, $"Failed to get monitor agents by service or contract ids: {serviceIds}; {contractIds} ");
            }
        }
        #endregion

    }
}
