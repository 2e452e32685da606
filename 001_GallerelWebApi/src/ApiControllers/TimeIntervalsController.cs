/*
 * Serves the administrator-only HTTP endpoints under api/TimeIntervals to list, read, create,
 * edit, restore, delete and availability-check time intervals. Each action hands storage work to
 * TimeIntervalManager and wraps the result in a collection response, and most actions turn any
 * exception into an error response through Response_Exception. A quantity and unit pair must not
 * be reused: Add, Edit and IsAvailable all ask TimeIntervalManager.IsAvailable, and Edit and
 * IsAvailable skip that question when the pair is unchanged for the given id. Write actions take
 * an optional correlation id and fall back to a new sequential Guid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using IBSS.Libraries.Common.Generic;
using IBSS.Libraries.Core;
using Gallerel.Model.Api.v1_0;
using Gallerel.Model.Config;
using IBSS.Libraries.Models.Generic.Api.Collection_Json;
using Swagger.Net.Annotations;
using Gallerel.WebApi.Attributes;

namespace Gallerel.WebApi.ApiControllers
{
    [RoutePrefix("api/TimeIntervals")]
    [GallerelAuthorization(ProtectionLevels.Administrator)]
    public class TimeIntervalsController : BaseApiController
    {
        /// <summary>
        /// Holds the route segment without the api/ part used by the RoutePrefix attribute above.
        /// </summary>
        internal static string RoutePrefix = "TimeIntervals";

        #region List
        /// <summary>
        /// Returns one page of intervals plus two counts: the filtered total that drives paging,
        /// and an unfiltered total sent in a separate header. Counting happens before fetching so
        /// the page can be checked against the total first.
        /// </summary>
        [Route("")]
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(IEnumerable<TimeInterval>))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
        [HttpGet]
        public HttpResponseMessage List(bool? includeDeleted = null, int numberOfItems = 25, int page = 1, string filter = "", string orderBy = null)
        {
            try
            {
                IList<TimeInterval> items = new List<TimeInterval>();
                var totalNumberOfItems = 0;
                var unfilteredNumberOfItems = 0;

                // A null includeDeleted is treated the same as false, so only active intervals are
                // listed unless the caller explicitly sends true.
                if (includeDeleted.HasValue && includeDeleted.Value)
                {
                    totalNumberOfItems = TimeIntervalManager.CountAll(filter);
                    unfilteredNumberOfItems = UnfilteredCount(true, filter, totalNumberOfItems);

                    // When the page check fails, no fetch is made and items stays the empty list
                    // created above, so the caller still gets a success response with the totals
                    // but no items.
                    if (ValidPaginationGetAll(totalNumberOfItems, numberOfItems, page))
                    {
                        items = TimeIntervalManager.GetAll(numberOfItems, page, filter, orderBy);
                    }
                }
                else
                {
                    totalNumberOfItems = TimeIntervalManager.CountAllActive(filter);
                    unfilteredNumberOfItems = UnfilteredCount(false, filter, totalNumberOfItems);

                    if (ValidPaginationGetAll(totalNumberOfItems, numberOfItems, page))
                    {
                        items = TimeIntervalManager.GetAllActive(numberOfItems, page, filter, orderBy);
                    }
                }

                // The unfiltered count travels as a header next to the filtered total, letting a
                // client show both "matching" and "overall" figures.
                return Response_Ok_WithEtag(CreateCollection_MultiOk_WithLinks(items, totalNumberOfItems, page, numberOfItems), CreateHeaderUnfilteredNumberOfItems(unfilteredNumberOfItems));
            }
            catch (Exception ex)
            {
                return Response_Exception(ex, $"Could not get Time Intervals");
            }
        }

        /// <summary>
        /// Works out the overall count that ignores the filter but respects includeDeleted. With a
        /// null or empty filter the filtered total already is the overall count, so no second query
        /// is made. Example: filter "day", active only, CountAllActive("day") gives 3 and
        /// CountAllActive() gives 40, so 40 is returned; with an empty filter and 40 active, 40 is
        /// reused directly.
        /// </summary>
        private int UnfilteredCount(bool includeDeleted, string filter, int totalNumberOfItems)
        {
            var unfilteredNumberOfItems = 0;

            if (string.IsNullOrEmpty(filter))
            {
                unfilteredNumberOfItems = totalNumberOfItems;
            }
            else if (includeDeleted)
            {
                unfilteredNumberOfItems = TimeIntervalManager.CountAll();
            }
            else
            {
                unfilteredNumberOfItems = TimeIntervalManager.CountAllActive();
            }

            return unfilteredNumberOfItems;
        }
        #endregion

        #region Get
        [HttpGet]
        [Route("{id:int}")]
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(TimeInterval))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.NotFound, Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
        public HttpResponseMessage Get(int id)
        {
            try
            {
                // A missing id yields null from the manager, which is reported as 404 rather than
                // as an exception.
                var timeInterval = TimeIntervalManager.GetById(id);
                if (timeInterval == null)
                {
                    return Response_NotFound("404", "Not Found", $"The provided Time Interval id '{id}' does not match with any of the existing Time Intervals.");
                }
                return Response_Ok_WithEtag(CreateCollection_SingleOk(timeInterval));
            }
            catch (Exception ex)
            {
                return Response_Exception(ex, $"Get Time Interval");
            }
        }
        /// <summary>
        /// Looks an interval up by its quantity and unit pair instead of its id. unit is the
        /// integer form of TimeInterval.Unit, the same form Add and Edit pass to IsAvailable.
        /// </summary>
        [HttpGet]
        [Route("GetByQuantityUnit")]
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(TimeInterval))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.NotFound, Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
        public HttpResponseMessage GetByQuantityUnit(int quantity, int unit)
        {
            try
            {
                var timeInterval = TimeIntervalManager.GetByQuantityUnit(quantity, unit);
                if (timeInterval == null)
                {
                    return Response_NotFound("404", "Not Found", $"The provided Time Interval quantity '{quantity}' and unit '{unit}' does not match with any of the existing Time Intervals.");
                }
                return Response_Ok_WithEtag(CreateCollection_SingleOk(timeInterval));
            }
            catch (Exception ex)
            {
                return Response_Exception(ex, nameof(GetByQuantityUnit));
            }
        }
        #endregion

        #region Add
        /// <summary>
        /// Creates a new interval and can also attach it to an existing time interval configuration
        /// given by timeIntervalConfigurationId.
        /// </summary>
        [Route("")]
        [ActionName("Add")]
        [HttpPost]
        [SwaggerResponse(HttpStatusCode.Created, Type = typeof(TimeInterval))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.BadRequest, Description = "The input data is invalid", Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
        public HttpResponseMessage Add(TimeInterval data, Guid? correlationId = null, int? timeIntervalConfigurationId = null)
        {
            try
            {
                // Any id sent in the request body is dropped before validation and saving, so the
                // client cannot choose it.
                data.TimeIntervalId = null;
                var inputErrors = ValidateItem(data);
                // The uniqueness error is added to the same list as the validation errors, so a
                // single 400 response reports every problem at once.
                if (!TimeIntervalManager.IsAvailable(data.Quantity, (int)data.Unit))
                {
                    inputErrors.Add(new Error() { Title = "Time Interval", Message = "Time Interval combination quantity and unit already in use on another Time Interval" });
                }
                if (inputErrors.Count > 0)
                {
                    return Response_BadRequest("400", "Bad Request", "Input error(s)", inputErrors);
                }

                // The correlation id is settled once here so the interval save and the
                // configuration save below share the same value.
                correlationId = correlationId ?? SequentialGuid.NewSequentialGuid();

                var timeInterval = TimeIntervalManager.Save(data, correlationId.Value);

                //Koppla timeInterval om det finns med i parametern och inte redan är kopplat
                if (timeIntervalConfigurationId.HasValue)
                {                        
                    var timeIntervalConfiguration = TimeIntervalConfigurationManager.GetById(timeIntervalConfigurationId.Value);
                    // An unknown configuration id is ignored: the interval is still saved and
                    // returned as created, just without being linked.
                    if (timeIntervalConfiguration != null && !timeIntervalConfiguration.TimeIntervals.Any(ti => ti.TimeIntervalId == timeInterval.TimeIntervalId))
                    {
                        timeIntervalConfiguration.TimeIntervals.Add(timeInterval);
                        TimeIntervalConfigurationManager.Save(timeIntervalConfiguration, correlationId.Value);
                    }
                }

                // The response carries the saved interval returned by the manager, not the
                // incoming data.
                return Response_Created(CreateCollection_SingleOk(timeInterval));
            }
            catch (Exception ex)
            {
                return Response_Exception(ex, $"Add Time Interval");
            }
        }
        #endregion

        #region Edit
        [Route("{id:int}")]
        [HttpPut]
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(TimeInterval))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.BadRequest, Description = "The input data is invalid", Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.NotFound, Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
        public HttpResponseMessage Edit(int id, TimeInterval data, Guid? correlationId = null)
        {
            try
            {
                // The stored record is loaded first, both to answer 404 before any validation and
                // to compare its current quantity and unit with the new ones.
                TimeInterval originalTimeInterval = TimeIntervalManager.GetById(id);
                if (originalTimeInterval == null)
                {
                    return Response_NotFound("404", "Not Found", $"The provided Time Interval id '{id}' does not match with any of the existing Time Intervals.");
                }
                // The id from the route wins over any id in the body, so the update always targets
                // the addressed record.
                data.TimeIntervalId = id;
                var inputErrors = ValidateItem(data);
                // Uniqueness is checked only when the pair changes. Example: stored 2 and unit 1,
                // request 2 and unit 1 skips the check; request 3 and unit 1 needs IsAvailable(3,
                // 1) to be true, otherwise the error is added.
                if (!(originalTimeInterval.Quantity == data.Quantity && originalTimeInterval.Unit == data.Unit) && !TimeIntervalManager.IsAvailable(data.Quantity, (int)data.Unit))
                {
                    inputErrors.Add(new Error() { Title = "Time Interval", Message = "Time Interval combination quantity and unit already in use on another Time Interval" });
                }
                if (inputErrors.Count > 0)
                {
                    return Response_BadRequest("400", "Bad Request", "Input error(s)", inputErrors);
                }
                // The saved result replaces the loaded original and is what the response returns.
                originalTimeInterval = TimeIntervalManager.Save(data, correlationId ?? SequentialGuid.NewSequentialGuid());
                return Response_Ok(CreateCollection_SingleOk(originalTimeInterval));
            }
            catch (Exception ex)
            {
                return Response_Exception(ex, $"Edit Time Interval");
            }
        }
        #endregion
        #region Restore
        [Route("{id:int}/Restore")]
        [HttpPut]
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(bool))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
        public HttpResponseMessage Restore(int id, Guid? correlationId = null)
        {
            try
            {
                // Nothing is loaded beforehand, so this action has no 404 branch; any failure
                // reported by the manager as an exception becomes an error response.
                TimeIntervalManager.Restore(id, correlationId ?? SequentialGuid.NewSequentialGuid());

                // The body is a one-item collection whose data is the Ok status name, pointing
                // back at the request URI.
                var collection = new Collection()
                {
                    Href = base.Request.RequestUri,
                    Items = new List<Item>() { new Item() { Data = ActionStatus.Ok.ToString() } }
                };
                return Response_Ok_WithEtag(collection);
            }
            catch (Exception ex)
            {
                return Response_Exception(ex, $"Could not restore Time Interval {id}");
            }
        }
        #endregion
        #region Delete
        [Route("{id:int}")]
        [HttpDelete]
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(bool))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
        public HttpResponseMessage Delete(int id, Guid? correlationId = null)
        {
            // Only the id is set on the object passed to Delete, so the manager gets a stub rather
            // than the stored record.
            TimeIntervalManager.Delete(new TimeInterval() { TimeIntervalId = id }, correlationId ?? SequentialGuid.NewSequentialGuid());

            // As with Restore, the body is a one-item collection, here holding the Deleted status
            // name.
            var collection = new Collection()
            {
                Href = base.Request.RequestUri,
                Items = new List<Item>() { new Item() { Data = ActionStatus.Deleted.ToString() } }
            };
            return Response_Ok_WithEtag(collection);
        }
        #endregion
        #region IsAvailable
        /// <summary>
        /// Reachable with or without an id in the path, so a client can ask about a new interval or
        /// about changing an existing one.
        /// </summary>
        [Route("IsAvailable")]
        [Route("{id:int}/IsAvailable")]
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(bool))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.BadRequest, Description = "The input data is invalid", Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
        [HttpGet]
        [ActionName("IsAvailable")]
        public HttpResponseMessage IsAvailable(int quantity, int unit, int? id=null)
        {
            try
            {
                // With an id, the interval's own current pair counts as available. Example: record
                // 5 holds quantity 2 and unit 1; asking about 2 and 1 for id 5 returns true
                // without asking the manager, while asking about 3 and 1 falls through to the
                // manager check below.
                bool available = false;
                //Check if in data
                if (id.HasValue)
                {
                    TimeInterval originalTimeInterval = TimeIntervalManager.GetById(id.Value);
                    if(originalTimeInterval == null)
                    {
                        return Response_NotFound("404", "Not Found", $"The provided Time Interval id '{id}' does not match with any of the existing Time Interval.");
                    }

                    if (originalTimeInterval.Quantity == quantity && (int)originalTimeInterval.Unit == unit)
                    {
                        available = true;
                    }
                }
                // Runs when no id was given or the pair differs from the record's current one.
                if (!available)
                {
                    available = TimeIntervalManager.IsAvailable(quantity, unit);
                }
                var collection = new Collection();
                // Unlike Restore and Delete, the item data here is the boolean result itself, not
                // a status name.
                var items = new List<Item>() { new Item() {Data = available} };
                collection.Items = items;
                collection.Href = base.Request.RequestUri;
                return Response_Ok_WithEtag(collection);
            }
            catch (Exception ex)
            {
                return Response_Exception(ex, "IsAvailable");
            }
        }
        #endregion
    }
}
