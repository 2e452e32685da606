/*
 * An ASP.NET Web API controller that lets administrators list, read, create, edit, delete and
 * restore time interval configurations. Storage, counting and name lookups are handed to
 * TimeIntervalConfigurationManager, and results are wrapped in Collection objects through
 * base-class response helpers. List reads count the records first and fetch a page only when the
 * pagination check passes. Writes validate the body and check that the name is free, then save
 * with the caller's correlation id or a newly generated sequential one. One action lowers the
 * class-level administrator requirement to authenticated users and decides access from the message
 * views reachable through the caller's roles.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Description;

using IBSS.Libraries.Common.Generic;
using Gallerel.Model.Api.v1_0;
using Gallerel.Model.Config;
using Gallerel.Model.Config.Interfaces;
using IBSS.Libraries.Models.Generic.Api.Collection_Json;

using Gallerel.WebApi.Attributes;

using Swagger.Net.Annotations;

namespace Gallerel.WebApi.ApiControllers
{
    /// <summary>
    /// Time Interval Configurations API
    /// </summary>
    [RoutePrefix("api/TimeIntervalConfigurations")]
    [GallerelAuthorization(ProtectionLevels.Administrator)]
    public class TimeIntervalConfigurationsController : BaseApiController
    {
        /// <summary>
        /// Holds the route segment without the "api/" part that the RoutePrefix attribute carries.
        /// It is a writable static field, not a const.
        /// </summary>
        internal static string RoutePrefix = "TimeIntervalConfigurations";

        /// <summary>
        /// Get a list of Time Interval Configurations
        /// </summary>
        /// <param name="includeDeleted">true or false</param>
        /// <param name="numberOfItems">Maximum number of items to retrieve</param>
        /// <param name="page">The current page from recordset</param>
        /// <param name="filter">Text to filter on</param>
        /// <param name="orderBy">Field to order by and then Order by Asc/Desc</param>
        /// <returns>Collection+Json+hal (http://stateless.co/hal_specification.html) with list of Time Interval Configurations.</returns>
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(IEnumerable<TimeIntervalConfig>))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Type = typeof(Error), Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
        [Route("")]
        [HttpGet]
        public HttpResponseMessage List(bool? includeDeleted = null, int numberOfItems = 25, int page = 1, string filter = "", string orderBy = null)
        {
            try
            {
                // Starts as an empty list, so when ValidPaginationGetAll rejects the numbers the
                // response still goes out with zero items and the real totalCount.
                IList<TimeIntervalConfig> TimeIntervalConfigs = new List<TimeIntervalConfig>();

                int totalCount = 0;

                // A null or false includeDeleted both take the active-only branch. Only an
                // explicit true counts and fetches deleted records as well.
                if (includeDeleted.HasValue && includeDeleted.Value == true)
                {
                    // The count is taken before the fetch so the pagination check can use it.
                    // Count and fetch get the same filter, so the total and the page describe the
                    // same set.
                    totalCount = TimeIntervalConfigurationManager.CountAll(filter);

                    if (ValidPaginationGetAll(totalCount, numberOfItems, page))
                    {
                        TimeIntervalConfigs = TimeIntervalConfigurationManager.GetAll(numberOfItems, page, filter, orderBy);
                    }
                }
                else
                {
                    totalCount = TimeIntervalConfigurationManager.CountAllActive(filter);

                    if (ValidPaginationGetAll(totalCount, numberOfItems, page))
                    {
                        TimeIntervalConfigs = TimeIntervalConfigurationManager.GetAllActive(numberOfItems, page, filter, orderBy);
                    }
                }

                // The total, page and page size passed with the items are what
                // CreateCollection_MultiOk_WithLinks has to build the collection from. The page
                // size is the requested one, not the number of items actually returned.
                return Response_Ok_WithEtag(CreateCollection_MultiOk_WithLinks(TimeIntervalConfigs, totalCount, page, numberOfItems));
            }
            catch (Exception e)
            {
                return Response_Exception(e, "Could not get Time Interval Configurations");
            }
        }

        /// <summary>
        /// Get Time Interval Config by id
        /// </summary>
        /// <param name="id">Time Interval Config id</param>
        /// <returns>Time Interval Config</returns>
        [HttpGet]
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(TimeIntervalConfig))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Type = typeof(Error), Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.")]
        [SwaggerResponse(HttpStatusCode.NotFound, Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
        [Route("{id:int}")]
        public HttpResponseMessage Get(int id)
        {
            try
            {
                TimeIntervalConfig timeIntervalConfig = TimeIntervalConfigurationManager.GetById(id);
                // GetById signals a missing record with null, which becomes a 404 rather than an
                // exception.
                if (timeIntervalConfig == null)
                {
                    return Response_NotFound(
                        "404",
                        "Not Found",
                        $"The provided Time Interval id '{id}' does not match with any of the existing Time Intervals.");
                }

                return Response_Ok_WithEtag(CreateCollection_SingleOk(timeIntervalConfig));
            }
            catch (Exception e)
            {
                return Response_Exception(e, "Get Time Interval Configuration");
            }
        }

        /// <summary>
        /// Get Time Interval Configuration by name
        /// </summary>
        /// <param name="name">Time Interval Configuration name</param>
        /// <returns>Time Interval Configuration</returns>
        [HttpGet]
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(TimeIntervalConfig))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Type = typeof(Error), Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.")]
        [SwaggerResponse(HttpStatusCode.NotFound, Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
        [Route("GetByName")]
        public HttpResponseMessage GetByName(string name)
        {
            try
            {
                // The name is bound from the query string and passed to the manager as it arrives.
                // If the parameter is omitted it is null, and the manager gets null.
                TimeIntervalConfig timeIntervalConfig = TimeIntervalConfigurationManager.GetByName(name);
                if (timeIntervalConfig == null)
                {
                    return Response_NotFound(
                        "404",
                        "Not Found",
                        $"The provided Time Interval name '{name}' does not match with any of the existing Time Intervals.");
                }

                return Response_Ok_WithEtag(CreateCollection_SingleOk(timeIntervalConfig));
            }
            catch (Exception e)
            {
                return Response_Exception(e, "Get Time Interval Configuration by name");
            }
        }

        /// <summary>
        /// Add a new Time Interval Configuration
        /// </summary>
        /// <param name="data">Time Interval Configuration</param>
        [SwaggerResponse(HttpStatusCode.Created, Type = typeof(TimeIntervalConfig))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Type = typeof(Error), Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.")]
        [SwaggerResponse(HttpStatusCode.BadRequest, Type = typeof(Error), Description = "The input data is invalid")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
        [Route("")]
        [ActionName("Add")]
        [HttpPost]
        public HttpResponseMessage Add(
            TimeIntervalConfig data,
            Guid? correlationId = null
        )
        {
            try
            {
                // Validation errors are collected first and the uniqueness error is appended, so
                // the client receives every problem in one 400 response.
                List<Error> errors = this.ValidateItem(data);

                if (!TimeIntervalConfigurationManager.IsNameAvailable(data.Name))
                {
                    errors.Add(new Error
                    {
                        Title = "Error",
                        Message = "The name of the Time Interval Configuration name is already in use."
                    });
                }

                if (errors.Count > 0)
                {
                    return Response_BadRequest(
                        "400",
                        "Bad Request",
                        "Input error(s)",
                        errors);
                }

                // Every save carries a correlation id, either the caller's or a new sequential
                // GUID. The object returned by Save is echoed back, not the posted body.
                TimeIntervalConfig timeIntervalConfig = TimeIntervalConfigurationManager.Save(data, correlationId ?? SequentialGuid.NewSequentialGuid());

                // Creation answers with Response_Created, while reads use Response_Ok_WithEtag.
                return Response_Created(CreateCollection_SingleOk(timeIntervalConfig));
            }
            catch (Exception e)
            {
                return Response_Exception(e, "There is a problem to Add the Time Interval Configuration");
            }
        }

        /// <summary>
        /// Edit exiting Time Interval Configuration
        /// </summary>
        /// <param name="id">Time Interval Configuration id</param>
        /// <param name="data">Time Interval Configuration data</param>
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(TimeIntervalConfig))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Type = typeof(Error), Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.")]
        [SwaggerResponse(HttpStatusCode.BadRequest, Type = typeof(Error), Description = "The input data is invalid")]
        [SwaggerResponse(HttpStatusCode.NotFound, Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
        [Route("{id:int}")]
        [HttpPut]
        public HttpResponseMessage Edit(
           int id,
           TimeIntervalConfig data,
           Guid? correlationId = null
        )
        {
            try
            {
                // Existence is checked before validation, so an unknown id yields 404 even when
                // the body is also invalid.
                TimeIntervalConfig existingRecord = TimeIntervalConfigurationManager.GetById(id);
                if (existingRecord == null)
                {
                    return Response_NotFound(
                        "404",
                        "Not Found",
                        $"The provided Time Interval Configuration id '{id}' does not match with any of the existing Time Interval Configuration.");
                }

                // The route id overwrites any id in the body. It is set before ValidateItem so
                // validation and Save both see the record named in the URL.
                data.TimeIntervalConfigId = id;

                List<Error> errors = this.ValidateItem(data);

                bool nameIsAvailable;

                // With ignoreCase true, a rename that changes only casing (for example "Daily" to
                // "daily") counts as keeping the record's own name. Otherwise IsNameAvailable
                // would find that name already taken by this very record and reject the edit.
                if (string.Compare(existingRecord.Name, data.Name, true) == 0)
                {
                    nameIsAvailable = true;
                }
                else
                {
                    nameIsAvailable = TimeIntervalConfigurationManager.IsNameAvailable(data.Name);
                }

                if (!nameIsAvailable)
                {
                    errors.Add(new Error
                    {
                        Title = "Error",
                        Message = "The name of the Time Interval is already in use."
                    });
                }

                if (errors.Count > 0)
                {
                    return Response_BadRequest(
                        "400",
                        "Bad Request",
                        "Input error(s)",
                        errors);
                }


                // The same save path as Add is used. The id set above is what ties this call to
                // the existing record.
                TimeIntervalConfig timeIntervalConfig = TimeIntervalConfigurationManager.Save(data, correlationId ?? SequentialGuid.NewSequentialGuid());

                // Edit answers with plain Response_Ok, unlike the reads, which use
                // Response_Ok_WithEtag.
                return Response_Ok(CreateCollection_SingleOk(timeIntervalConfig));
            }
            catch (Exception e)
            {
                return Response_Exception(e, "There is a problem to Edit the Time Interval Configuration.");
            }
        }

        /// <summary>
        /// Restores a deleted Time Interval Configuration
        /// </summary>
        /// <param name="id">Time Interval Configuration id</param>
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(bool))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Type = typeof(Error), Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
        [Route("{id:int}/Restore")]
        [HttpPut]
        public HttpResponseMessage Restore(
           int id,
           Guid? correlationId = null
        )
        {
            try
            {
                // No existence check runs first. Whatever the manager throws for an unknown or
                // non-deleted id reaches the catch below.
                TimeIntervalConfigurationManager.Restore(id, correlationId ?? SequentialGuid.NewSequentialGuid());

                // The reply is a one-item collection whose Data is the enum name as a string, not
                // the restored record.
                Collection collection = new Collection
                {
                    Href = Request.RequestUri,
                    Items = new List<Item> {
                        new Item
                        {
                            // ActionStatus.OK.ToString() yields the member name "OK".
                            Data =  ActionStatus.OK.ToString()
                        }
                    }
                };

                return Response_Ok_WithEtag(collection);
            }
            catch (Exception e)
            {
                return Response_Exception(e, $"There is a problem to restore the Time Interval Configuration with Id: {id}");
            }
        }


        /// <summary>
        /// Deletes an existing Time Interval Configuration
        /// </summary>
        /// <param name="id">Time Interval Configuration id</param>
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(bool))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Type = typeof(Error), Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
        [Route("{id:int}")]
        [HttpDelete]
        public HttpResponseMessage Delete(
           int id,
           Guid? correlationId = null
        )
        {
            // The manager receives a stub config with only the id set. This action has no
            // try/catch, so exceptions from Delete are not turned into a Response_Exception reply
            // as in the other actions.
            TimeIntervalConfigurationManager.Delete(new TimeIntervalConfig { TimeIntervalConfigId = id }, correlationId ?? SequentialGuid.NewSequentialGuid());

            Collection collection = new Collection
            {
                Href = Request.RequestUri,
                Items = new List<Item> {
                        new Item
                        {
                            // Mirrors Restore: the item carries the enum name "Deleted" instead of
                            // the deleted record.
                            Data = ActionStatus.Deleted.ToString()
                        }
                    }
            };

            return Response_Ok_WithEtag(collection);
        }

        /// <summary>
        /// Get Time Intervals by Time Interval Configuration
        /// </summary>
        /// <param name="id">Time Interval Configuration Id</param>
        /// <returns>Time Intervals</returns>
        [HttpGet]
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(TimeIntervalConfig))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Type = typeof(Error), Description = "The requesting User must be authenticated and be a member of a role that permits the use of this function.")]
        [SwaggerResponse(HttpStatusCode.NotFound, Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
        [Route("{id:int}/TimeIntervals")]
        [GallerelAuthorization(ProtectionLevels.Authenticated)]
        public HttpResponseMessage ListTimeIntervalsByTimeIntervalConfigId(int id)
        {
            try
            {
                // Access for non-administrators is derived from the message views that the current
                // user's roles can see.
                var myMessageViews = LogViewManager.GetLogViewsLightByRoles(currentUser.Roles.ToList());
                TimeIntervalConfig timeIntervalConfig = null;
                var userAllowedAccess = false;

                // If a message view uses the time interval configuration, then the user is allowed to see the time interval configuration time intervals
                foreach (LogView messageView in myMessageViews)
                {
                    // The loop makes one manager lookup per message view and stops at the first
                    // view whose configuration has the requested id. Views with no configuration
                    // are skipped.
                    timeIntervalConfig = TimeIntervalConfigurationManager.GetByMessageView(messageView.MessageViewId.Value);
                    if (timeIntervalConfig != null)
                    {
                        if (timeIntervalConfig.TimeIntervalConfigId.Value == id)
                        {
                            userAllowedAccess = true;
                            break;
                        }
                    };
                }

                // Administrators pass even when none of their views uses this configuration. Any
                // other user needs a matching view or gets a 401.
                if (!CurrentUserIsAdministrator && !userAllowedAccess)
                {
                    return Response_Unauthorized("401", "Unauthorized", "You are not authorized to view Time Intervals.");
                }

                // When access came from the loop, timeIntervalConfig already holds the matching
                // configuration, so the reload is skipped. On the administrator path the variable
                // may still hold the last view's different configuration, which is why it is
                // replaced by GetById here.
                if (!userAllowedAccess)
                {
                    timeIntervalConfig = TimeIntervalConfigurationManager.GetById(id);
                }

                // Null is only reachable on the administrator path, because a matched view always
                // leaves a non-null configuration.
                if (timeIntervalConfig == null)
                {
                    return Response_NotFound(
                        "404",
                        "Not Found",
                        $"The provided Time Interval id '{id}' does not match with any of the existing Time Intervals.");
                }

                var collection = new Collection();

                // Each time interval becomes one Item with the interval as its Data. An empty
                // TimeIntervals list produces an empty Items list, not a 404.
                collection.Items = timeIntervalConfig.TimeIntervals
                    .Select(ti => new Item
                    {
                        Data = ti
                    })
                    .ToList();

                collection.Href = Request.RequestUri;

                return Response_Ok_WithEtag(collection);
            }
            catch (Exception e)
            {
                return Response_Exception(e, "Could not get Time Intervals for Time Interval Configuration");
            }
        }

        /// <summary>
        /// Check if Time Interval Configuration name is available
        /// </summary>
        /// <param name="name">Name</param>
        /// <param name="id">Time Interval Configuration id</param>
        /// <returns>true or false</returns>
        [HttpGet]
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(bool))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Type = typeof(Error), Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.")]
        [SwaggerResponse(HttpStatusCode.BadRequest, Type = typeof(Error), Description = "The input data is invalid")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
        [Route("IsNameAvailable")]
        [Route("{id:int}/IsNameAvailable")]
        [ActionName("IsNameAvailable")]
        public HttpResponseMessage IsAvailable(string name, int? id = null)
        {
            try
            {
                // Null, empty and whitespace-only names are rejected before any lookup.
                if (string.IsNullOrWhiteSpace(name))
                {
                    return Response_BadRequest("400", "Bad Request", "name must be set");
                }

                bool isAvailable = false;

                // In the "{id}/IsNameAvailable" route variant, the record's own current name
                // counts as available, so an edit form can keep it.
                if (id != null)
                {
                    // Check if original item, then isAvailable = true
                    TimeIntervalConfig existingItem = TimeIntervalConfigurationManager.GetById((int)id);
                    // An unknown id is reported as 404 instead of falling back to a plain
                    // availability check.
                    if (existingItem == null)
                    {
                        return Response_NotFound(
                            "404",
                            "Not Found",
                            $"The provided Time Interval Configuration id '{id}' does not match with any of the existing Time Interval Configuration.");
                    }

                    // When Strings.Compare reports that the name matches the record's current
                    // name, the manager check below is skipped.
                    if (Strings.Compare(existingItem.Name, name, true))
                    {
                        isAvailable = true;
                    }
                }

                // This is reached when no id was given or the name differs from the record's own.
                // For example, id 5 named "Weekly" asked about "Monthly" ends here and depends on
                // IsNameAvailable.
                if (!isAvailable)
                {
                    isAvailable = TimeIntervalConfigurationManager.IsNameAvailable(name);
                }

                Collection collection = new Collection();

                var items = new List<Item>
                {
                    new Item()
                    {
                        // The single item's Data is the bare boolean, so clients read the answer
                        // from Items[0].Data.
                        Data = isAvailable
                    }
                };

                collection.Items = items;
                collection.Href = Request.RequestUri;

                return Response_Ok_WithEtag(collection);
            }
            catch (Exception e)
            {
                return Response_Exception(e, "Could not check if name is available for Time Interval Configuration");
            }
        }
    }

}
