/*
 * Serves log agent records over HTTP under api/LogAgents: a paged list, lookups by id, name or
 * value id, create, edit, delete, restore, name and value-id availability checks, and the status
 * codes of one agent. Each action hands storage work to LogAgentManager or LogStatusCodeManager
 * and wraps the result in a Collection through helpers inherited from BaseApiController. Add and
 * Edit share one validation path: ValidateItem, then uniqueness checks for name and value id, all
 * gathered into one error list that is returned as a single 400. Every write gets a fresh
 * sequential Guid that is passed to the manager along with the record.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Collections.Generic;
using System.Web.Http;

using System.Linq;

using Swagger.Net.Annotations;

using IBSS.Libraries.Common.Generic;
using Gallerel.Model.Api.v1_0;
using Gallerel.Model.Config;
using IBSS.Libraries.Models.Generic.Api.Collection_Json;

using Gallerel.WebApi.Attributes;

namespace Gallerel.WebApi.ApiControllers
{
    /// <summary>
    /// Every action here carries the class-level Administrator or Repository protection;
    /// GetByValueId also carries its own Authenticated attribute.
    /// </summary>
    [RoutePrefix("api/LogAgents")]
    [GallerelAuthorization(ProtectionLevels.Administrator | ProtectionLevels.Repository)]
    public class LogAgentsController : BaseApiController
    {
        /// <summary>
        /// Holds the same segment as the route prefix without the "api/" part; it is static and can
        /// be reassigned.
        /// </summary>
        internal static string RoutePrefix = "LogAgents";

        #region Get

        /// <summary>
        /// Lists log agents one page at a time. A null or false includeDeleted counts and fetches
        /// only active agents, and true includes deleted ones. The total is counted before any
        /// fetch, so the response always reports it, even when the page is rejected and the item
        /// list is empty. With numberOfItems 25 and page 2, the manager is asked for items 26 to 50
        /// under the same filter, value id and ordering that were used for the count.
        /// </summary>
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(IEnumerable<LogAgent>))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
        [Route("")]
        [HttpGet()]
        public HttpResponseMessage List(bool? includeDeleted = null, int numberOfItems = 25, int page = 1, string filter = "", long? logAgentValueId = null, string orderBy = null)
        {
            // Starts as an empty list so that a page the pagination check rejects still produces
            // an empty collection instead of a null.
            IEnumerable<LogAgent> allLogAgents = new List<LogAgent>();

            int totalNumberOfItems = 0;
            int unfilteredCount = 0;

            // A missing includeDeleted is handled the same as false, so by default only active
            // agents are listed.
            if (includeDeleted.HasValue && includeDeleted.Value)
            {
                totalNumberOfItems = LogAgentManager.CountAll(filter, logAgentValueId);
                unfilteredCount = UnfilteredCount(true, filter, logAgentValueId, totalNumberOfItems);

                // The manager is only queried when the base helper accepts this total, page size
                // and page together; otherwise the empty list stays in place.
                if (ValidPaginationGetAll(totalNumberOfItems, numberOfItems, page))
                {
                    allLogAgents = LogAgentManager.GetAll(numberOfItems, page, filter, logAgentValueId, orderBy);
                }
            }
            else
            {
                totalNumberOfItems = LogAgentManager.CountAllActive(filter, logAgentValueId);
                unfilteredCount = UnfilteredCount(false, filter, logAgentValueId, totalNumberOfItems);

                if (ValidPaginationGetAll(totalNumberOfItems, numberOfItems, page))
                {
                    allLogAgents = LogAgentManager.GetAllActive(numberOfItems, page, filter, logAgentValueId, orderBy);
                }
            }

            // The filtered total drives pagination in the body, while the unfiltered count goes
            // into a separate header so a client can show both, for example "3 of 40".
            return Response_Ok_WithEtag(CreateCollection_MultiOk_WithLinks<LogAgent>(allLogAgents, totalNumberOfItems, page, numberOfItems), CreateHeaderUnfilteredNumberOfItems(unfilteredCount));
        }

        /// <summary>
        /// Returns how many agents exist in the same active or deleted scope with no filter and no
        /// value id. When neither is set, the filtered count passed in is already that number, so
        /// no second query is run. When filter "abc" is given for active agents,
        /// CountAllActive(null, null) runs again without the restrictions. A filter made only of
        /// spaces is not empty, so it still counts as a filter here.
        /// </summary>
        private int UnfilteredCount(bool includeDeleted, string filter, long? logAgentValueId, int totalNumberOfItems)
        {
            // Check whether all items are returned on a request without filtering
            if (string.IsNullOrEmpty(filter) && !(logAgentValueId.HasValue))
            {
                // Identical number as no filter is set
                return totalNumberOfItems;
            }
            else if (includeDeleted)
            {
                // Passing null for both arguments drops the text filter and the value-id
                // restriction and keeps only the include-deleted scope.
                return LogAgentManager.CountAll(null, null);
            }
            else
            {
                // Remove filter
                return LogAgentManager.CountAllActive(null, null);
            }
        }

        /// <summary>
        /// Fetches one agent by numeric id; the int route constraint keeps non-numeric segments
        /// such as GetByName from matching this route.
        /// </summary>
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(LogAgent))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.NotFound, Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
        [Route("{id:int}")]
        [HttpGet()]
        public HttpResponseMessage Get(int id)
        {
            LogAgent logAgent = LogAgentManager.GetById(id);

            // A missing agent becomes a 404 whose message repeats the requested id.
            if (logAgent == null)
            {
                return Response_NotFound("404", "Not Found", $"The provided log agent source id '{id}' does not match with any of the existing log agent sources.");
            }

            // A single record is still wrapped in a Collection, so clients read every response in
            // the same shape.
            return Response_Ok_WithEtag(CreateCollection_SingleOk(logAgent));
        }

        /// <summary>
        /// Looks up an agent by exact name through the manager. With no HTTP verb attribute,
        /// ASP.NET Web API accepts GET for this method because its name starts with "Get".
        /// </summary>
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(LogAgent))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.NotFound, Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
        [Route("GetByName")]
        [ActionName("GetByName")]
        public HttpResponseMessage GetByName(string name)
        {
            // How names are matched, including case, is decided by LogAgentManager.GetByName.
            LogAgent logAgent = LogAgentManager.GetByName(name);

            if (logAgent == null)
            {
                return Response_NotFound("404", "Not Found", $"The provided log agent source name '{name}' does not match with any of the existing log agent sources.");
            }

            return Response_Ok_WithEtag(CreateCollection_SingleOk(logAgent));
        }

        /// <summary>
        /// Resolves an agent from its value id rather than its database id. This is the only action
        /// that also carries an Authenticated protection level.
        /// </summary>
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(LogAgent))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "The requesting User must be authenticated and be a member of a role that permits the use of this function.", Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.NotFound, Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
        [Route("GetByValueId")]
        [ActionName("GetByValueId")]
        [GallerelAuthorization(ProtectionLevels.Authenticated)]
        public HttpResponseMessage GetByValueId(long logAgentValueId)
        {
            LogAgent logAgent = LogAgentManager.GetByLogAgentValueId(logAgentValueId);

            if (logAgent == null)
            {
                return Response_NotFound("404", "Not Found", $"The provided log agent value id '{logAgentValueId}' does not match with any of the existing log agent sources.");
            }

            return Response_Ok_WithEtag(CreateCollection_SingleOk(logAgent));
        }

        #endregion Get

        #region Delete

        /// <summary>
        /// Deletes by id and answers with a status string instead of the record. Any exception from
        /// the manager becomes the base exception response, with the id in the message.
        /// </summary>
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(bool))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
        [Route("{id:int}")]
        [HttpDelete()]
        public HttpResponseMessage Delete(int id)
        {
            try
            {
                // A new sequential Guid identifies this operation and is handed to the manager
                // together with the record.
                Guid logEventId_ApprovedRetrived = (Guid) SequentialGuid.NewSequentialGuid();

                // Only LogAgentId is set on the record passed in, so the manager works from the id
                // alone.
                LogAgentManager.Delete(new LogAgent() { LogAgentId = id }, logEventId_ApprovedRetrived);

                // Data holds the string form of ActionStatus.Successful, not a bool, even though
                // the Swagger attribute names bool.
                Collection data = new Collection()
                {
                    Href = Request.RequestUri,
                    Items = new List<Item>() { new Item() { Data = ActionStatus.Successful.ToString() } }
                };

                return Response_Ok_WithEtag(data);
            }
            catch (Exception ex)
            {
                return Response_Exception(ex, $"Failed to delete Log Agent: {id}");
            }
        }

        #endregion Delete

        #region Put

        /// <summary>
        /// Updates an existing agent. The order matters: the existence check comes first so an
        /// unknown id gives 404 before validation runs, and all input errors are gathered so the
        /// client sees every problem in one 400. The uniqueness checks skip fields that did not
        /// change, so the record is never reported as clashing with itself.
        /// </summary>
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(LogAgent))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.BadRequest, Description = "The input data is invalid", Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.NotFound, Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
        [Route("{id:int}")]
        [HttpPut()]
        public HttpResponseMessage Edit(int id, [FromBody] LogAgent data)
        {
            try
            {
                LogAgent dataCurrentlyInDb = LogAgentManager.GetById(id);

                if (dataCurrentlyInDb == null)
                {
                    return Response_NotFound("404", "Not Found", $"The provided log agent source id '{id}' does not match with any of the existing log agent sources.");
                }

                // The route id overwrites any id in the body, so a request cannot update a
                // different record than the one in its URL; this must happen before ValidateItem
                // and Save.
                data.LogAgentId = id;

                // The list returned by ValidateItem is added to below, so further errors join the
                // same 400 response.
                var errorList = ValidateItem(data);

                bool isValidName;
                // Renaming "Agent1" to "agent1" compares equal under CurrentCultureIgnoreCase, so
                // no availability lookup is made and the case change is saved.
                if (string.Compare(dataCurrentlyInDb.Name, data.Name, StringComparison.CurrentCultureIgnoreCase) == 0)
                {
                    // Same name, that is ok. No change of name has occurred.
                    isValidName = true;
                }
                else
                {
                    isValidName = LogAgentManager.IsNameAvailable(data.Name);
                }

                bool isValidLogAgentValueId;
                // An unchanged value id is accepted straight away; otherwise the lookup would find
                // this same agent and report the id as taken.
                if (dataCurrentlyInDb.LogAgentValueId == data.LogAgentValueId)
                {
                    // Same value id, that is ok. No change of value id has occurred.
                    isValidLogAgentValueId = true;
                }
                else
                {
                    // The helper reports false whenever any agent already holds the new value id.
                    isValidLogAgentValueId = ProvateToCore_IsLogAgentValueIdAvailable(data.LogAgentValueId);
                }

                if (!isValidName)
                {
                    errorList.Add(new Error() { Title = "Log Agent Source name", Message = "Log Agent Source name already in use on another Log Agent Source" });
                }

                if (!isValidLogAgentValueId)
                {
                    errorList.Add(new Error() { Title = "Log Agent Value Id", Message = "Log Agent Value Id already in use on another Log Agent Source" });
                }

                // Nothing is saved while any validation, name or value-id error exists.
                if (errorList.Count > 0)
                {
                    return Response_BadRequest("400", "Bad Request", "Input error(s)", errorList);
                }

                Guid logEventId_ApprovedRetrived = (Guid) SequentialGuid.NewSequentialGuid();

                // The record returned by Save is not used here; the response only confirms
                // success.
                LogAgentManager.Save(data, logEventId_ApprovedRetrived);

                Collection collectionData = new Collection()
                {
                    Href = Request.RequestUri,
                    Items = new List<Item>() { new Item() { Data = ActionStatus.Successful.ToString() } }
                };

                return Response_Ok_WithEtag(collectionData);
            }
            catch (Exception ex)
            {
                return Response_Exception(ex, "Edit Log Agent Source");
            }
        }

        #endregion Put

        #region Post

        /// <summary>
        /// Creates a new agent. Both uniqueness checks always run because no existing record could
        /// already hold the name or value id. On success it answers 201 with the record returned by
        /// Save.
        /// </summary>
        [SwaggerResponse(HttpStatusCode.Created, Type = typeof(LogAgent))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.BadRequest, Description = "The input data is invalid", Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
        [Route("")]
        [ActionName("Add")]
        [HttpPost()]
        public HttpResponseMessage Add([FromBody] LogAgent data)
        {
            try
            {
                // Field validation errors come first, and the uniqueness errors are added to the
                // same list.
                var errorList = ValidateItem(data);

                if (!LogAgentManager.IsNameAvailable(data.Name))
                {
                    errorList.Add(new Error() { Title = "Log Agent Source name", Message = "Log Agent Source name already in use on another Log Agent Source" });
                }

                if (!ProvateToCore_IsLogAgentValueIdAvailable(data.LogAgentValueId))
                {
                    errorList.Add(new Error() { Title = "Log Agent Value Id", Message = "Log Agent Value Id already in use on another Log Agent Source" });
                }

                if (errorList.Count > 0)
                {
                    return Response_BadRequest("400", "Bad Request", "Input error(s)", errorList);
                }

                Guid logEventId_ApprovedRetrived = (Guid)SequentialGuid.NewSequentialGuid();

                // The saved record is taken from Save's return value, so the response shows what
                // the manager stored.
                LogAgent logAgent = LogAgentManager.Save(data, logEventId_ApprovedRetrived);

                return Response_Created(CreateCollection_SingleOk(logAgent));
            }
            catch (Exception ex)
            {
                return Response_Exception(ex, "Add Log Agent Source");
            }
        }

        #endregion Post

        #region Put

        /// <summary>
        /// Restores an agent by id. The current record is loaded and passed to the manager's
        /// Restore with a new operation Guid, and the response holds a success status string.
        /// </summary>
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(bool))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
        [Route("{id:int}/Restore")]
        [HttpPut()]
        public HttpResponseMessage Restore(int id)
        {
            try
            {
                Guid logEventId_ApprovedRetrived = (Guid) SequentialGuid.NewSequentialGuid();

                // The looked-up record is passed on as it is; whatever the manager raises goes to
                // the catch block below.
                LogAgent logAgentToRestore = LogAgentManager.GetById(id);
                LogAgentManager.Restore(logAgentToRestore, logEventId_ApprovedRetrived);

                Collection data = new Collection()
                {
                    Href = Request.RequestUri,
                    Items = new List<Item>() { new Item() { Data = ActionStatus.Successful.ToString() } }
                };

                return Response_Ok_WithEtag(data);
            }
            catch (Exception ex)
            {
                return Response_Exception(ex, $"Failed to restore Log Agent {id}");
            }
        }

        #endregion Put

        #region Misc

        /// <summary>
        /// Reports whether a name can be used, answering true or false in a single Item. Without an
        /// id it checks a new name; with an id from the second route it checks a rename, and the
        /// agent's current name counts as available.
        /// </summary>
        [HttpGet()]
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
                #region Validation

                // An empty or missing name is rejected with 400 before any lookup.
                if (name == null || name.Length == 0)
                {
                    return Response_BadRequest("400", "Bad Request", "name must be set");
                }

                #endregion Validation

                // Stays false unless the edit path finds the name unchanged, and that decides
                // whether the manager lookup below runs.
                bool available = false;

                if (id.HasValue)
                {
                    // Edit

                    LogAgent currentData = LogAgentManager.GetById(id.Value);

                    if (currentData == null)
                    {
                        // An id that matches no agent is a 404, not a false, so clients can tell
                        // an unknown agent apart from a taken name.
                        return Response_NotFound("404", "Not Found", $"The provided Log Agent Source id '{id}' does not match with any of the existing Log Agent Source.");
                    }

                    // Check if request concerns the name of the current name
                    if (string.Compare(currentData.Name, name, StringComparison.CurrentCultureIgnoreCase) == 0)
                    {
                        // Same name, that is ok. No change of name has occurred.
                        available = true;
                    }
                }

                // Add or edit with new name
                if (!available)
                {
                    // Runs for every add check and for edits where the name differs; "Agent1"
                    // against a current "agent1" never gets here.
                    available = LogAgentManager.IsNameAvailable(name);
                }

                Collection collectionData = new Collection()
                {
                    Items = new List<Item>()
                    {
                        new Item() { Data = available }
                    },
                    Href = Request.RequestUri
                };

                return Response_Ok_WithEtag(collectionData);
            }
            catch (Exception ex)
            {
                return Response_Exception(ex, "IsNameAvailable Log Agent Source");
            }
        }

        /// <summary>
        /// Reports whether a value id can be used, with the same add and edit split as
        /// IsNameAvailable. The parameter is nullable so that a missing query value binds as null
        /// and is answered with 400 instead of failing binding.
        /// </summary>
        [HttpGet()]
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(LogAgent))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.NotFound, Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
        [Route("IsValueIdAvailable")]
        [Route("{id:int}/IsValueIdAvailable")]
        [ActionName("IsValueIdAvailable")]
        public HttpResponseMessage IsValueIdAvailable(long? valueId, int? id = null)
        {
            try
            {
                #region Validation

                if (!valueId.HasValue)
                {
                    // Checked first because valueId.Value is read later.
                    return Response_BadRequest("400", "Bad Request", "Value Id must be set");
                }

                #endregion Validation

                bool available = false;

                if (id.HasValue)
                {
                    // Edit

                    LogAgent currentData = LogAgentManager.GetById(id.Value);

                    if (currentData == null)
                    {
                        return Response_NotFound("404", "Not Found", $"The provided Log Agent Source id '{id}' does not match with any of the existing Log Agent Source.");
                    }

                    // Check if request concerns the current Value Id
                    if (currentData.LogAgentValueId == valueId)
                    {
                        // Same Value Id, that is ok. No change of Value Id has occurred.
                        available = true;
                    }
                }

                // Add or edit with new Value Id
                if (!available)
                {
                    // Only reached when the value id differs from the edited agent's own value id,
                    // or when no id was given.
                    available = ProvateToCore_IsLogAgentValueIdAvailable(valueId.Value);
                }

                Collection collectionData = new Collection()
                {
                    Items = new List<Item>()
                    {
                        new Item() { Data = available }
                    },
                    Href = Request.RequestUri
                };

                return Response_Ok_WithEtag(collectionData);
            }
            catch (Exception ex)
            {
                return Response_Exception(ex, "IsValueIdAvailable Log Agent Source");
            }
        }

        /// <summary>
        /// Lists the status codes of one agent, optionally only those with a given LogStatus. The
        /// agent must exist, otherwise 404. Results are not paged: the Pagination block always
        /// reports page 1 with both counts equal to the number returned.
        /// </summary>
        [HttpGet()]
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(IEnumerable<LogStatusCode>))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.NotFound, Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
        [Route("{id:int}/LogStatusCodes")]
        [ActionName("LogStatusCodes")]
        public HttpResponseMessage GetLogStatusCodesByLogAgent(int id, int? logStatus = null)
        {
            var logAgent = LogAgentManager.GetById(id);

            if (logAgent == null)
            {
                return Response_NotFound("404", "Not Found", $"The provided log agent source id '{id}' does not match with any of the existing log agent sources.");
            }

            // ToList runs the query once so that the filter and the counts below work on one
            // in-memory list.
            var allLogStatusCodesForTheAgent = LogStatusCodeManager.GetByLogAgent(id).ToList();

            // The filter is applied in memory after all codes are loaded; with 7 codes of which 3
            // have LogStatus 2, logStatus=2 keeps 3.
            if (logStatus.HasValue)
            {
                // Filter by log status
                allLogStatusCodesForTheAgent = allLogStatusCodesForTheAgent.Where(lsc => lsc.LogStatus == logStatus.Value).ToList();
            }

            Collection collectionResponse = new Collection();

            List<Item> items = new List<Item>();

            // Each status code becomes its own Item, in the order the manager returned them.
            foreach (var item in allLogStatusCodesForTheAgent)
            {
                var statusCodes = new Item() { Data = item };
                items.Add(statusCodes);
            }

            collectionResponse.Items = items;
            collectionResponse.Href = Request.RequestUri;
            // With the 3 filtered codes above, NumberOfItems and TotalNumberOfItemsAvailable are
            // both 3 and Page is 1.
            collectionResponse.Pagination = new Pagination() { Page = 1, NumberOfItems = allLogStatusCodesForTheAgent.Count, TotalNumberOfItemsAvailable = allLogStatusCodesForTheAgent.Count };

            return Response_Ok_WithEtag(collectionResponse);
        }

        /// <summary>
        /// A value id counts as available exactly when no agent is found with it. The agent being
        /// edited is not left out of that lookup, so callers skip this helper when the value id is
        /// unchanged.
        /// </summary>
        private bool ProvateToCore_IsLogAgentValueIdAvailable(long logAgentValueId)
        {
            LogAgent logAgentByValueId = LogAgentManager.GetByLogAgentValueId(logAgentValueId);

            if (logAgentByValueId == null)
            {
                // No such Log Agent Source found, ok!
                return true;
            }

            // Log Agent Source already using the Value Id
            return false;
        }

        #endregion Misc
    }
}
