using IBSS.Libraries.Api;
using IBSS.Libraries.Common.Generic;
using IBSS.Libraries.Core;
using Gallerel.Model.Api.v1_0;
using Gallerel.Model.Config;
using Gallerel.Model.Config.Interfaces;
using Gallerel.Model.Core;
using IBSS.Libraries.Models.Generic.Api.Collection_Json;
using IBSS.Libraries.Models.Generic.Artifacts.Extensions;
using Newtonsoft.Json;
using Gallerel.WebApi.Attributes;
using Gallerel.WebApi.Models;
using Swagger.Net.Annotations;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using Collection = IBSS.Libraries.Models.Generic.Api.Collection_Json.Collection;

namespace Gallerel.WebApi.ApiControllers
{
    [RoutePrefix("api/Alarms")]
    [GallerelAuthorization(ProtectionLevels.Administrator)]
    public class AlarmsController : BaseApiController
    {
        #region Constructor

        /// <summary>
        /// Parameterless constructor; managers come from the base controller.
        /// </summary>
        public AlarmsController()
        {
        }
        #endregion

        #region Properties

        /// <summary>
        /// Route name without the "api/" part, kept apart from the RoutePrefix attribute, which
        /// carries the full path.
        /// </summary>
        internal static string RoutePrefix = "Alarms";

        #endregion

        // GET: Alarm All
        /// <summary>
        /// Get the list of Alarm.
        /// </summary>
        /// <param name="includeDeleted">Optional to filter result.</param>
        /// <param name="numberOfItems">Optional Max number of Endpoints to get. Default 25</param>
        /// <param name="page">Optional page of data in Endpoints collection. Default 1</param>
        /// <param name="filter">Optional filter to use to find one or more Endpoints.
        ///Here are some example.
        ///?filter=Name eq 'John Wayne' - This will return a Endpoint with the Name 'John Wayne'.</param>
        /// <param name="orderBy">Optional filter to use to find one or more Endpoints.
        /// Here are some example.
        /// <br />?orderBy=Name asc - Will return Collection of Endpoints ordered by Name in an ascending sort order.
        /// <br />?orderBy=Name desc - Will return Collection of Endpoints ordered by Name in an descending sort order.
        /// </param>
        /// <remarks>Sample request:
        ///
        ///     GET /api/Alarms
        /// </remarks>
        /// <returns>All Alarms in collection+json format.</returns>
        [HttpGet]
        [Route("")]
        [SwaggerResponse(HttpStatusCode.OK, type: typeof(IEnumerable<Alarm>))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, description: "The requesting User must be a member of the Gallerel Administrators role to use this function.", type: typeof(Error))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, type: typeof(Error))]
        public HttpResponseMessage List(bool? includeDeleted = null, int numberOfItems = 25, int page = 1, string filter = "", string orderBy = null)
        {
            try
            {
                // Starts empty so an out-of-range page still yields a valid, empty collection
                // rather than null.
                IList<Alarm> alarms = new List<Gallerel.Model.Config.Alarm>();

                var numberOfAlarms = 0;

                var unfilteredCount = 0;

                // A null includeDeleted is treated the same as false, so by default only active
                // alarms are counted and listed.
                if (includeDeleted != null && includeDeleted.Value == true)
                {
                    numberOfAlarms = AlarmManager.CountAll(filter);
                    // With no filter the filtered count is reused; otherwise a second, unfiltered
                    // count is taken for the header so clients can show "x of y".
                    unfilteredCount = UnfilteredCount(true, filter, numberOfAlarms);

                    // Items are only fetched when the requested page fits the count; otherwise
                    // alarms stays empty and an empty collection is still returned with the paging
                    // links.
                    if (ValidPaginationGetAll(numberOfAlarms, numberOfItems, page))
                    {
                        alarms = AlarmManager.GetAll(
                                    numberOfItems,
                                    page,
                                    filter,
                                    orderBy);
                    }
                }
                else
                {
                    numberOfAlarms = AlarmManager.CountAllActive(filter);
                    unfilteredCount = UnfilteredCount(false, filter, numberOfAlarms);

                    if (ValidPaginationGetAll(numberOfAlarms, numberOfItems, page))
                    {
                        alarms = AlarmManager.GetAllActive(
                                    numberOfItems,
                                    page,
                                    filter,
                                    orderBy);
                    }
                }

                // Pagination is built from the filtered count, not the unfiltered one, so page
                // links follow the filtered result. For example, 60 matches at 25 per page gives 3
                // pages.
                var collection = CreateCollection_MultiOk_WithLinks(
                                                                alarms,
                                                                numberOfAlarms,
                                                                page,
                                                                numberOfItems);

                return Response_Ok_WithEtag(collection, CreateHeaderUnfilteredNumberOfItems(unfilteredCount));
            }
            catch (Exception e)
            {
                // Every failure, including count and fetch errors, is turned into the shared error
                // response labelled with this operation name.
                return Response_Exception(e, "Get Alarms");
            }
        }

        /// <summary>
        /// Returns the total ignoring the filter, matching the deleted/active scope of the listing.
        /// An empty or null filter reuses totalNumberOfAlarms and skips a second count query.
        /// </summary>
        private int UnfilteredCount(bool includeDeleted, string filter, int totalNumberOfAlarms)
        {
            if (string.IsNullOrEmpty(filter)) return totalNumberOfAlarms;

            // Passing null as the filter asks the manager for the count with no filter applied, in
            // the same scope as the listing.
            return includeDeleted
                ? AlarmManager.CountAll(null)
                : AlarmManager.CountAllActive(null);
        }

        // GET: Alarm By Id
        /// <summary>
        /// Get Alarm from Gallerel by Alarm Id.
        /// </summary>
        /// <param name="id">Alarm Id</param>
        /// <remarks>Sample request:
        ///
        ///     GET /api/Alarms/{id}
        /// </remarks>
        /// <returns>One Alarm as a collection+json item in the collection+json data property.</returns>
        [HttpGet]
        [Route("{id:int}")]
        [ActionName("GetById")]
        [SwaggerResponse(HttpStatusCode.OK, type: typeof(Alarm))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, description: "The requesting User must be a member of the Gallerel Administrators role to use this function.", type: typeof(Error))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, type: typeof(Error))]
        public HttpResponseMessage Get(int id)
        {
            try
            {
                Alarm alarm = AlarmManager.GetById(id);

                // A missing id returns 404 instead of an empty collection.
                if (alarm == null) return Response_NotFound("404", "Not Found", $"The provided Alarms id '{id}' does not match with any of the existing Alarms.");

                var collection = CreateCollection_SingleOk(alarm);

                return Response_Ok_WithEtag(collection, null);
            }
            catch (Exception e)
            {
                return Response_Exception(e, "Get Alarm");
            }
        }

        // GET: Alarm By Id withFields
        /// <summary>
        /// Get Alarm from Gallerel All fields suppported for a Alarm.
        /// </summary>
        /// <param name="id">Alarm Id</param>
        /// <remarks>Sample request:
        ///
        ///     GET /api/Alarms/{id}/WithFields
        /// </remarks>
        /// <returns>One Alarm as a collection+json item in the collection+json data property with the fields and all structures.</returns>
        [HttpGet]
        [Route("{id:int}/WithFields")]
        [ActionName("WithFields")]
        [SwaggerResponse(HttpStatusCode.OK, type: typeof(FieldsValues))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, description: "The requesting User must be a member of the Gallerel Administrators role to use this function.", type: typeof(Error))]
        [SwaggerResponse(HttpStatusCode.BadRequest, description: "The input data is invalid", type: typeof(Error))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, type: typeof(Error))]
        public HttpResponseMessage WithFields(int id)
        {
            try
            {
                Alarm alarm = AlarmManager.GetById(id);

                if (alarm == null) return Response_NotFound("404", "Not Found", $"Alarm id '{id}' does not match with any of the existing Alarms");

                // Pairs the alarm values with its settings schema so a client can render an edit
                // form from one response.
                var alarmValuesWithFields = new FieldsValues
                {
                    Values = alarm,
                    Fields = alarm.SettingsSchema
                };

                var collection = CreateCollection_SingleOk(alarmValuesWithFields);

                return Response_Ok_WithEtag(collection, null);
            }
            catch (Exception e)
            {
                return Response_Exception(e, "There is a problem to get the fields for the Alarm");
            }
        }

        // PUT: Alarm Edit
        /// <summary>
        /// Edit a Alarm.
        /// </summary>
        /// <remarks>Sample request:
        ///
        ///     PUT /api/Alarms/{id}
        ///     {
        ///
        ///    }
        /// </remarks>
        /// <returns>The one Alarm after the change has been applied.</returns>
        [HttpPut]
        [Route("{id:int}")]
        [SwaggerResponse(HttpStatusCode.OK, type: typeof(Alarm))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, description: "The requesting User must be a member of the Gallerel Administrators role to use this function.", type: typeof(Error))]
        [SwaggerResponse(HttpStatusCode.BadRequest, description: "The input data is invalid", type: typeof(Error))]
        [SwaggerResponse(HttpStatusCode.NotFound, type: typeof(Error))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, type: typeof(Error))]
        public HttpResponseMessage Edit(int id, Alarm data, Guid? correlationId = null)
        {
            try
            {
                // The id from the route overrides any AlarmId in the body, so the body cannot
                // redirect the save to another alarm. This must happen before validation so the
                // validator sees the final id.
                data.AlarmId = id;
                var validateItem = ValidateItem(data);

                if (validateItem.Count > 0)
                {
                    return Response_BadRequest("400",
                        "Bad Request",
                        "Input error(s)", validateItem);
                }


                // A sequential guid is generated when the caller gives no correlation id, so every
                // save carries one.
                var savedAlarm = AlarmManager.Save(data, correlationId ?? SequentialGuid.NewSequentialGuid());

                var collection = CreateCollection_SingleOk(savedAlarm);

                // Unlike the read actions, this response is sent without an ETag.
                return Response_Ok(collection);
            }
            catch (Exception e)
            {
                return Response_Exception(e, "Could not edit Alarm");
            }
        }

        // PUT: Alarm Restore
        /// <summary>
        /// Restore deleted Alarm with a specific Alarm id.
        /// </summary>
        /// <param name="id">Alarm Id of the Alarm to restore.</param>
        /// <remarks>Sample request:
        ///
        ///     PUT /api/Alarms/4711/Restore
        /// </remarks>
        /// <returns>A collection-json response with c.data.status (Gallerel.Model.Api.v1_0.ActionStatus) containing the action status, .ie. Gallerel.Model.Api.v1_0.ActionStatus.Restored.</returns>
        [HttpPut]
        [Route("{id:int}/Restore")]
        [SwaggerResponse(HttpStatusCode.OK, type: typeof(bool))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, description: "The requesting User must be a member of the Gallerel Administrators role to use this function.", type: typeof(Error))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, type: typeof(Error))]
        public HttpResponseMessage Restore(int id, Guid? correlationId = null)
        {
            try
            {
                AlarmManager.Restore(id, correlationId ?? SequentialGuid.NewSequentialGuid());

                var collection = new Collection
                {
                    Href = Request.RequestUri,
                    Items = new List<Item>
                    {
                        new Item
                        {
                            // The status is sent as the enum name text, for example "Deleted", not
                            // as its numeric value.
                            Data = $"{ActionStatus.Restored}"
                        }
                    }
                };

                return Response_Ok_WithEtag(collection, null);
            }
            catch (Exception e)
            {
                return Response_Exception(e, $"There is a problem to restore Alarm with Id: {id}");
            }
        }

        // DELETE: Alarm
        /// <summary>
        /// Delete Alarm with a specific Alarm id.
        /// </summary>
        /// <param name="id">Alarm Id of the Alarm to delete.</param>
        /// <returns>A collection-json response with c.data.status containing the action status, .ie. Gallerel.Model.Api.v1_0.ActionStatus.Deleted</returns>
        [HttpDelete]
        [Route("{id:int}")]
        [SwaggerResponse(HttpStatusCode.OK, type: typeof(bool))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, description: "The requesting User must be a member of the Gallerel Administrators role to use this function.", type: typeof(Error))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, type: typeof(Error))]
        public HttpResponseMessage Delete(int id, Guid? correlationId = null)
        {
            try
            {
                // Delete needs only the id; the other fields are left at their defaults.
                var alarm = new Alarm
                {
                    AlarmId = id
                };

                AlarmManager.Delete(alarm, correlationId ?? SequentialGuid.NewSequentialGuid());

                var collection = new Collection
                {
                    Href = Request.RequestUri,
                    Items = new List<Item>
                    {
                        new Item
                        {
                            // Sent as the enum name text, the same form as the Restored status.
                            Data = $"{ActionStatus.Deleted}"
                        }
                    }
                };

                return Response_Ok_WithEtag(collection, null);
            }
            catch (Exception e)
            {
                return Response_Exception(e, $"There is a problem to delete the Alarm with Id: {id}");
            }
        }

        // POST: Alarm ExecuteTest
        /// <summary>
        /// Execute Alarm Test.
        /// </summary>
        /// <param name="data">An Alarm and the TestMessageId to execute </param>
        /// <remarks>Sample request:
        ///
        ///     POST /api/Alarms/{id}/ExecuteTest
        ///     {
        ///
        ///    }
        /// </remarks>
        /// <returns>A collection-json response with the test result from the Monitoring Service in c.data</returns>
        [HttpPost]
        [Route("{id:int}/ExecuteTest")]
        [SwaggerResponse(HttpStatusCode.OK, type: typeof(IEnumerable<SearchFieldExpressionType>))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, description: "The requesting User must be a member of the Gallerel Administrators role to use this function.", type: typeof(Error))]
        [SwaggerResponse(HttpStatusCode.BadRequest, description: "The input data is invalid", type: typeof(Error))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, type: typeof(Error))]
        public HttpResponseMessage ExecuteTest(int id, TestAlarm data)
        {
            try
            {

                // Only the alarm part of the test request is validated; the rest of data is
                // forwarded unchecked.
                var validateItem = ValidateItem(data.alarm);

                if (validateItem.Count > 0)
                {
                    return Response_BadRequest("400",
                        "Bad Request",
                        "Input error(s)", validateItem);
                }

                // The monitoring service address is read from the product artifacts system
                // parameter on each call, so a changed setting takes effect without a restart.
                var artifact = SystemParameterManager.GetByKey(SystemParameterKeys.ProductArtifactsPath).Value.GetArtifactFromJsonString(ArtifactTypes.MonitoringService);
                var client = new ApiConnectionManager(artifact);


                // A liveness check is done first so an unavailable monitoring service is reported
                // as a 400 with a clear message instead of an exception from the post.
                if (client.IsAlive())
                {
                    var response = client.PostAction("ExecuteTest", data);

                    var collectionMonitoringService = JsonConvert.DeserializeObject<ApiCollection>(response.Body);

                    // An error reported inside the monitoring service's collection is passed on as
                    // a 500 carrying its message, even though the HTTP call itself succeeded.
                    if (collectionMonitoringService.Collection.Error != null)
                        return Response_InternalServerError("500", "Internal Server Error", $"Error: '{collectionMonitoringService.Collection.Error.Message}'", null);

                    // The test result is passed through as a single string item.
                    var res = collectionMonitoringService.ToObject<string>();

                    var items = new List<Item> { new Item() { Data = res } };

                    // The pagination is fixed at one page of one item because the result is always
                    // exactly one item.
                    var collection = new Collection
                    {
                        Href = Request.RequestUri,
                        Items = items,
                        Pagination = new Pagination()
                        {
                            Page = 1,
                            NumberOfItems = 1,
                            TotalNumberOfItemsAvailable = 1
                        }
                    };

                    return Response_Ok_WithEtag(collection, null);
                }
                else
                    return Response_BadRequest("400",
                        "The Monitoring Service is not available",
                        $"To perform plugin tests; The Monitoring Service must be started, ");
            }
            catch (Exception e)
            {
                return Response_Exception(e, "There is a problem Executing the Test for an Alarm");
            }
        }
    }
}
