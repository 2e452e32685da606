using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using IBSS.Libraries.Common.Generic;
using IBSS.Libraries.DAL;
using Gallerel.Model.Api.v1_0;
using Gallerel.Model.Config;
using Gallerel.Model.Config.Permissions;
using Gallerel.Model.Config.Types;
using IBSS.Libraries.Models.Generic.Api.Collection_Json;
using IBSS.Libraries.Models.Generic.Base.Time;
using IBSS.Libraries.Models.Generic.Metrics;
using IBSS.Libraries.Models.Generic.Metrics.Control;
using Gallerel.WebApi.Attributes;
using EndPoint = Gallerel.Model.Config.EndPoint;
using Gallerel.WebApi.Helper;
using Gallerel.WebApi.Models;
using Swagger.Net.Annotations;

namespace Gallerel.WebApi.ApiControllers
{
    /// <summary>
    /// Every action inherits this class-level authorization check unless it carries its own
    /// attribute. Graph, EndPointsPerMonth and TransportContracts replace it with a check that only
    /// requires an authenticated user. The trailing "id" names the route value the attribute reads.
    /// </summary>
    [RoutePrefix("api/EndPoints")]
    [GallerelAuthorization(ProtectionLevels.Administrator | ProtectionLevels.Access | ProtectionLevels.Repository,
        PermissionObjectTypes.Repository_EndPoints, "id")]
    public class EndPointsController : BaseRepositoryApiController<EndPoint>
    {
        /// <summary>
        /// This holds the prefix without the "api/" part, so it does not match the RoutePrefix
        /// attribute text and cannot be used in its place.
        /// </summary>
        internal static string RoutePrefix = "EndPoints";

        /// <summary>
        ///     Returns the Endpoints specified
        /// </summary>
        /// <param name="includeDeleted">Do you want to include deleted Endpoints</param>
        /// <param name="numberOfItems">Number of items per page. Default is 25</param>
        /// <param name="page">Page number</param>
        /// <param name="filter">Filter string</param>
        /// <param name="direction">Filter on Endpoint Direction.</param>
        /// <param name="type">Filter on Endpoint Type</param>
        /// <param name="includeCustomFields">Do you wish to include CustomFields linked to Endpoint, default = false.</param>
        /// <param name="orderBy">
        ///     Specify the order of how the list shall be presented <see cref="EndPointManager" />.
        ///     <remarks>See Rest API document for supported values. Note that not all collumns are supported/sortable.</remarks>
        /// </param>
        /// <param name="logAgent">Logagent Source Id filter</param>
        /// <param name="customMetaDataFiltersJson">
        ///     Filter Endpoints based on one or more Custom MetaData and their values. Json string is encoded <see cref="IBSS.Libraries.Common.HtmlEntityHelper.UrlEncode" />.
        ///     <example>
        ///         Ex. @"[{"Fields":[],"Name":"Library","IsGroup":false,"Value":"Other_Library2"}]"
        ///     </example>
        /// </param>
        /// <response code="200">OK</response>
        /// <response code="500">Failed to get Endpoints</response>
        /// <response code="401">The requesting User must be a member of the Gallerel Administrators role to use this function.</response>
        /// <response code="404">EndpointType with Id was not found or Log Agent with Id was not found</response>
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(IEnumerable<EndPoint>))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.NotFound, "EndpointType with Id was not found or Log Agent with Id was not found",
            Type = typeof(Error))]
        [Route]
        [HttpGet]
        public HttpResponseMessage List(
            bool? includeDeleted = null,
            int numberOfItems = 25,
            int page = 1,
            string filter = "",
            Direction? direction = null,
            int? type = null,
            int? logAgent = null,
            bool includeCustomFields = false,
            string orderBy = null,
            string customMetaDataFiltersJson = null)
        {
            try
            {
                EndPointType endPointType = null;
                if (type.HasValue)
                {
                    endPointType = EndPointTypeManager.GetById(type.Value);
                    if (endPointType == null)
                    {
                        return Response_NotFound("404", "Not Found", $"The provided EndpointTypeId '{type.Value}' does not match with any of the existing Endpoint Types");
                    }
                }

                LogAgent source = null;
                if (logAgent.HasValue)
                {
                    source = LogAgentManager.GetById(logAgent.Value);
                    if (source == null)
                    {
                        return Response_NotFound("404", "Not Found", $"The provided Log Agent Source id '{logAgent.Value}' does not match with any of the existing Log Agent Sources");
                    }
                }

                List<CustomMetaDataFilter> allCustomMetaDataFilter = GetCustomMetaDataFiltersFromString(customMetaDataFiltersJson);

                List<EndPoint> endpoints = new List<EndPoint>();
                int totalNumberOfItems = 0;
                int unfilteredNumberOfItems = 0;

                // A null includeDeleted is handled like false, so only active Endpoints are
                // counted and paged.
                if (includeDeleted.HasValue && includeDeleted.Value)
                {
                    // The total includes the custom metadata filter, so paging and links match the
                    // rows that are actually returned.
                    totalNumberOfItems = EndPointManager.CountAll(filter, direction, endPointType, source, allCustomMetaDataFilter);
                    // The unfiltered count is taken only after the filtered total, because it
                    // reuses that total when no ordinary filter is set.
                    unfilteredNumberOfItems = UnfilteredCount(true, filter, direction, endPointType, source, allCustomMetaDataFilter, totalNumberOfItems);

                    // Rows are fetched only when the page fits the total. Otherwise an empty list
                    // is returned along with the real total.
                    if (ValidPaginationGetAll(totalNumberOfItems, numberOfItems, page))
                    {
                        endpoints =
                            EndPointManager.GetAll(numberOfItems, page, filter, direction, endPointType, source, allCustomMetaDataFilter, orderBy).ToList();
                    }
                }
                else
                {
                    totalNumberOfItems = EndPointManager.CountAllActive(filter, direction, endPointType, source, allCustomMetaDataFilter);
                    unfilteredNumberOfItems = UnfilteredCount(false, filter, direction, endPointType, source, allCustomMetaDataFilter, totalNumberOfItems);

                    if (ValidPaginationGetAll(totalNumberOfItems, numberOfItems, page))
                    {
                        endpoints = EndPointManager.GetAllActive(
                            numberOfItems,
                            page,
                            filter,
                            direction,
                            endPointType,
                            source,
                            allCustomMetaDataFilter,
                            orderBy).ToList();
                    }
                }

                // Custom metadata is attached to each Endpoint only when the request had no custom
                // metadata filter. Custom fields, the log agent and services are loaded only if
                // includeCustomFields is true.
                ModifyEndPointsBeforeReturn(endpoints, includeCustomFields, false, false
                , allCustomMetaDataFilter == null || allCustomMetaDataFilter.Count == 0);

                // The unfiltered count is sent as a header, next to the filtered total inside the
                // collection. Clients can then show, for example, "10 of 250".
                return Response_Ok_WithEtag(CreateCollection_MultiOk_WithLinks(endpoints, totalNumberOfItems, page, numberOfItems),
                    CreateHeaderUnfilteredNumberOfItems(unfilteredNumberOfItems)
                );
            }
            catch (Exception ex)
            {
                return Response_Exception(ex, "Failed to get Endpoints");
            }
        }

        /// <summary>
        /// This prepares one Endpoint for output. Related data is loaded only when
        /// includeCustomFields is true, and the event timestamps are cleared for callers without
        /// Administration permission.
        /// </summary>
        private void ModifyEndPointsBeforeReturn(EndPoint endPoint, bool includeCustomFields = false, bool includeLogAgent = true, bool includeServices = false, bool includeCustomMetaDatas = false)
        {
            // Include Additional References at single request, if needed - Performance reasons
            if (includeCustomFields)
            {
                IncludeReferences(endPoint, includeLogAgent, includeServices, includeCustomMetaDatas);
            }

            // Remove the time stamps if the user is not allowed to see them.
            if (!Permission.IsPermitted(CurrentUserPermissions, PermissionObjectTypes.Administration))
            {
                // Both timestamps are nulled on the object that is returned. Nothing here saves
                // that object afterwards, so only the response changes.
                endPoint.EventFirstSeen = default(DateTime?);
                endPoint.EventLastSeen = default(DateTime?);
            }
        }

        /// <summary>
        /// This applies the single-Endpoint preparation to every item in place. Permission is
        /// checked again for each item.
        /// </summary>
        private void ModifyEndPointsBeforeReturn(List<EndPoint> endPoints, bool includeCustomFields = false, bool includeLogAgent = false, bool includeServices = false, bool includeCustomMetaDatas = false)
        {
            foreach (var endPoint in endPoints)
            {
                ModifyEndPointsBeforeReturn(endPoint, includeCustomFields, includeLogAgent, includeServices, includeCustomMetaDatas);
            }
        }

        /// <summary>
        /// This returns the count without the request filters, for the unfiltered-count header.
        /// When no text, direction, type, agent or custom metadata filter is set, the filtered total
        /// is reused and no second query is made.
        /// </summary>
        private int UnfilteredCount(bool includeDeleted, string filter, Direction? direction, EndPointType endPointType, LogAgent logAgentSource, List<CustomMetaDataFilter> allCustomMetaDataFilter, int totalNumberOfItems)
        {
            int unfilteredNumberOfItems;
            if (string.IsNullOrEmpty(filter) && direction == null && endPointType == null && logAgentSource == null && (allCustomMetaDataFilter == null || allCustomMetaDataFilter.Count == 0))
            {
                unfilteredNumberOfItems = totalNumberOfItems;
            }
            else if (includeDeleted)
            {
                // All five filters are null here, so every Endpoint is counted, deleted ones
                // included.
                unfilteredNumberOfItems =
                    EndPointManager.CountAll(null, null, null, null, null);
            }
            else
            {
                unfilteredNumberOfItems =
                    EndPointManager.CountAllActive(null, null, null, null, null);
            }

            return unfilteredNumberOfItems;
        }

        /// <summary>
        ///     Gets an endpoint by id
        /// </summary>
        /// <param name="id">Endpoint id</param>
        /// <param name="includeServices">Boolean flag for including all services using this endpoint</param>
        /// <response code="200">OK</response>
        /// <response code="500">Failed to Get the Endpoint with Id: {Id}</response>
        /// <response code="401">The requesting User must be a member of the Gallerel Administrators role to use this function.</response>
        /// <response code="404">Endpoint with Id was not found</response>
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(EndPoint))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.NotFound, "Endpoint with Id was not found", Type = typeof(Error))]
        [Route("{id:int}")]
        [HttpGet]
        public HttpResponseMessage Get(int id, bool includeServices = false)
        {
            try
            {
                // This lookup does not exclude deleted Endpoints by itself, so any result returned
                // is shown.
                var endPoint = EndPointManager.GetById(id);

                if (endPoint == null)
                {
                    return Response_NotFound("404", "Not Found", $"The specified EndpointId '{id}' does not match with any of the existing Endpoints.");
                }

                // A single read always loads all references. The includeServices query value is
                // not read, and services are loaded anyway.
                ModifyEndPointsBeforeReturn(endPoint, true, true, true, true);

                return Response_Ok_WithEtag(CreateCollection_SingleOk(endPoint));
            }
            catch (Exception ex)
            {
                return Response_Exception(ex, $"Failed to Get the Endpoint with Id: {id}");
            }
        }

        /// <summary>
        ///     Edits an endpoint
        /// </summary>
        /// <param name="id">Endpoint id</param>
        /// <param name="data">Endpoint data</param>
        /// <response code="200">OK</response>
        /// <response code="400">The input data is invalid</response>
        /// <response code="500">Failed to Edit the Endpoint with Id: {Id}</response>
        /// <response code="404">If the Endpoint Id does not match any of the existing Endpoints</response>
        /// <response code="401">The requesting User must be a member of the Gallerel Management role to use this function.</response>
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(EndPoint))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "The input data is invalid", Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.NotFound, Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
        [Route("{id:int}")]
        [HttpPut]
        public HttpResponseMessage Edit(int id, EndPoint data)
        {
            try
            {
                // The id in the route always wins over any id in the body. This keeps the
                // uniqueness check and the save aimed at the Endpoint in the URL.
                data.EndPointId = id; // Override if sent by mistake in the body

                // Validation errors and the uniqueness error are collected together, so one 400
                // response lists all of them.
                var inputErrors = ValidateItem(data);

                var endpointName = data.Name;
                var endpointUri = data.URI;
                var endpointDirectionId = data.DirectionId;
                // EndPointType is dereferenced directly. A body without it throws, and the catch
                // below turns that into a 500 response.
                var endPointTypeId = data.EndPointType.EndPointTypeId;
                // The log agent is optional, and a missing one is passed to the uniqueness check
                // as null.
                var logAgentId = data.LogAgent?.LogAgentId;

                // The current id is passed so that the Endpoint's own saved record does not count
                // as a duplicate of itself.
                if (!IsUniqueEndPointAvailable(endpointName, endpointUri,
                    endpointDirectionId, endPointTypeId, logAgentId, id))
                {
                    inputErrors.Add(new Error
                    {
                        Title = "Not unique",
                        Message =
                                        "The combination of Endpoint Name, URI, Direction, Endpoint Type and Log Agent is already in use on another Endpoint"
                    });
                }

                if (inputErrors.Count > 0)
                {
                    return Response_BadRequest("400", "Bad Request", "Input error(s)", inputErrors);
                }

                // Each change gets its own sequential process id, which is handed to the manager
                // with the save.
                var processId = SequentialGuid.NewSequentialGuid();
                var endpoint = EndPointManager.Save(data, processId);

                // The saved Endpoint is returned with custom fields, log agent and custom
                // metadata, but without services.
                ModifyEndPointsBeforeReturn(endpoint, true, true, false, true);

                return Response_Ok(CreateCollection_SingleOk(endpoint));
            }
            catch (Exception ex)
            {
                return Response_Exception(ex, $"Failed to Edit Endpoint with Id: {id}");
            }
        }

        /// <summary>
        ///     Adds an endpoint
        /// </summary>
        /// <param name="data">Endpoint data</param>
        /// <response code="201">Created. The new Endpoint is returned.</response>
        /// <response code="400">The input data is invalid</response>
        /// <response code="500">Failed to Add a new Endpoint {Name}</response>
        /// <response code="401">The requesting User must be a member of the Gallerel Administrators role to use this function.</response>
        [SwaggerResponse(HttpStatusCode.Created, Type = typeof(DisplayFieldConfiguration))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "The input data is invalid", Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
        [Route("")]
        [ActionName("Add")]
        [HttpPost]
        public HttpResponseMessage Add(EndPoint data)
        {
            try
            {
                var inputErrors = ValidateItem(data);

                var endpointName = data.Name;
                var endpointUri = data.URI;
                var endpointDirectionId = data.DirectionId;
                var endPointTypeId = data.EndPointType.EndPointTypeId;
                var logAgentId = data.LogAgent?.LogAgentId;

                // No id is passed here, so any existing match, even a deleted one if the lookup
                // returns it, blocks the add.
                if (!IsUniqueEndPointAvailable(endpointName, endpointUri, endpointDirectionId,
                    endPointTypeId, logAgentId))
                {
                    inputErrors.Add(new Error
                    {
                        Title = "Not unique",
                        Message =
                                        "The combination of Endpoint Name, URI, Direction, EndPointType and Log Agent is already in use"
                    });
                }

                if (inputErrors.Count > 0)
                {
                    return Response_BadRequest("400", "Bad Request", "Input error(s)", inputErrors);
                }

                var processId = SequentialGuid.NewSequentialGuid();
                var endpoint = EndPointManager.Save(data, processId);

                ModifyEndPointsBeforeReturn(endpoint, true, true, false, true);

                return Response_Created(CreateCollection_SingleOk(endpoint));
            }
            catch (Exception ex)
            {
                // data.Name is read inside the catch. If data itself is null, the name is left
                // empty.
                return Response_Exception(ex, "Failed to Add a new Endpoint " + data?.Name);
            }
        }

        /// <summary>
        /// This fills in reference data on the Endpoint in place. EndPointId must have a value, or
        /// the .Value access throws.
        /// </summary>
        private void IncludeReferences(EndPoint endPoint, bool includeLogAgent = true, bool includeServices = false, bool includeCustomMetaDatas = false)
        {
            // Custom fields are always loaded here. The flags only control the other three
            // references.
            endPoint.CustomFields = CustomFieldManager.GetCustomFieldsByEndPointId(endPoint.EndPointId.Value);

            if (includeCustomMetaDatas)
            {
                endPoint.CustomMetaDatas =
                    CustomMetaDataManager.GetCustomMetaDatasByEndPointId(endPoint.EndPointId.Value);
            }

            // The LogAgent on the Endpoint may be a stub that holds only an id, so it is replaced
            // with the full record. LogAgentId must then be set.
            if (includeLogAgent && endPoint.LogAgent != null)
            {
                endPoint.LogAgent = LogAgentManager.GetById(endPoint.LogAgent.LogAgentId.Value);
            }

            // Include services
            if (includeServices)
            {
                endPoint.Services = ServiceManager.GetAllLightByEndPointId(endPoint.EndPointId.Value).ToList();
            }
        }

        /// <summary>
        ///     Restores an Endpoint
        /// </summary>
        /// <param name="id">Endpoint Id</param>
        /// <response code="200">OK</response>
        /// <response code="500">Failed to restore the Endpoint with Id {Id}</response>
        /// <response code="401">The requesting User must be a member of the Gallerel Administrators role to use this function.</response>
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(bool))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
        [Route("{id:int}/Restore")]
        [HttpPut]
        public HttpResponseMessage Restore(int id)
        {
            try
            {
                var processId = SequentialGuid.NewSequentialGuid();
                // The Endpoint is loaded first because Restore takes a full object. No not-found
                // check is made before the call.
                EndPointManager.Restore(EndPointManager.GetById(id), processId);

                var collection = new Collection
                {
                    Href = Request.RequestUri,
                    Items = new List<IBSS.Libraries.Models.Generic.Api.Collection_Json.Item>
                {
                    new IBSS.Libraries.Models.Generic.Api.Collection_Json.Item
                    {
                        // The response body carries only the action name, not the restored
                        // Endpoint.
                        Data = ActionStatus.Restore.ToString()
                    }
                }
                };
                return Response_Ok_WithEtag(collection);
            }
            catch (Exception ex)
            {
                return Response_Exception(ex, $"Failed to restore the Endpoint with Id {id}");
            }
        }

        /// <summary>
        ///     Deletes an endpoint
        /// </summary>
        /// <param name="id">Endpoint id</param>
        /// <response code="200">OK</response>
        /// <response code="500">Failed to Delete Endpoint with Id: {Id}</response>
        /// <response code="401">The requesting User must be a member of the Gallerel Administrators role to use this function.</response>
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(bool))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
        [Route("{id:int}")]
        [HttpDelete]
        public HttpResponseMessage Delete(int id)
        {
            try
            {
                var processId = SequentialGuid.NewSequentialGuid();

                // Delete needs only the id, so a stub Endpoint is passed instead of loading the
                // record.
                EndPointManager.Delete(new EndPoint { EndPointId = id }, processId);

                var collection = new Collection
                {
                    Href = Request.RequestUri,
                    Items = new List<IBSS.Libraries.Models.Generic.Api.Collection_Json.Item>
                {
                    new IBSS.Libraries.Models.Generic.Api.Collection_Json.Item
                    {
                        Data = ActionStatus.Delete.ToString()
                    }
                }
                };
                return Response_Ok_WithEtag(collection);
            }
            catch (Exception ex)
            {
                return Response_Exception(ex, $"Failed to Delete Endpoint with Id: {id}");
            }
        }

        /// <summary>
        ///     Gets all Log Points for Endpoint by id.
        /// </summary>
        /// <param name="id">Endpoint id</param>
        /// <response code="200">OK</response>
        /// <response code="500">Failed to get Log Points for Endpoint with Id: {Id}</response>
        /// <response code="401">The requesting User must be a member of the Gallerel Administrators role to use this function.</response>
        /// <response code="503">The Gallerel Distributed Cache is offline. The Gallerel Log Web API is currently offline.</response>
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(IEnumerable<LogPoint>))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.ServiceUnavailable, Type = typeof(Error))]
        [Route("{id:int}/LogPoints")]
        [HttpGet]
        public HttpResponseMessage LogPoints(int id)
        {
            try
            {
                // Every log point linked to this Endpoint is returned in one collection. The -1
                // values are passed for the three paging arguments.
                return Response_Ok(CreateCollection_MultiOk(LogPointManager.GetByEndPointIdOrMessageTypeId(endPointId: id), -1, -1, -1));
            }
            catch (Exception ex)
            {
                return Response_Exception(ex, $"Failed to get Log Points for Endpoint with Id: {id}");
            }
        }

        /// <summary>
        ///     Returns the Endpoints Types
        /// </summary>
        /// <param name="includeDeletedEndPoints">Do you want to include deleted Endpoints</param>
        /// <param name="numberOfItems">Number of items per page. Default is 25</param>
        /// <param name="page">Page number</param>
        /// <param name="filter">Filter string</param>
        /// <response code="200">OK</response>
        /// <response code="500">Failed to get all available Endpoint Types</response>
        /// <response code="401">The requesting User must be a member of the Gallerel Administrators role to use this function.</response>
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(IEnumerable<EndPointType>))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
        [Route("EndPointTypes")]
        [HttpGet]
        public HttpResponseMessage List(bool includeDeletedEndPoints = false, int numberOfItems = 25, int page = 1, string filter = "")
        {
            // Stays empty when the requested page lies outside the total, but the total is still
            // reported.
            IList<EndPointType> endPointTypes = new List<EndPointType>();

            int totalNumberOfItems;

            if (includeDeletedEndPoints)
            {
                totalNumberOfItems =
                    EndPointTypeManager.CountAllWithEndPoints(filter);
            }
            else
            {
                totalNumberOfItems =
                    EndPointTypeManager.CountAllWithActiveEndPoints(filter);
            }

            if (ValidPaginationGetAll(totalNumberOfItems, numberOfItems, page))
            {
                if (includeDeletedEndPoints)
                {
                    endPointTypes = EndPointTypeManager.GetAllWithEndPoints
                        (numberOfItems, page, filter);
                }
                else
                {
                    endPointTypes = EndPointTypeManager.GetAllWithActiveEndPoints
                        (numberOfItems, page, filter);
                }
            }

            var unfilteredNumberOfItems =
                    UnfilteredEndPointTypesCount(includeDeletedEndPoints, filter, totalNumberOfItems);

            return Response_Ok_WithEtag(CreateCollection_MultiOk_WithLinks(endPointTypes, totalNumberOfItems, page, numberOfItems),
                    CreateHeaderUnfilteredNumberOfItems(unfilteredNumberOfItems));
        }

        /// <summary>
        /// Only the text filter counts here. With no filter, the total is reused without a second
        /// query.
        /// </summary>
        private int UnfilteredEndPointTypesCount(bool includeDeletedEndPoints, string filter, int totalNumberOfItems)
        {
            int unfilteredNumberOfItems;
            if (string.IsNullOrEmpty(filter))
            {
                unfilteredNumberOfItems = totalNumberOfItems;
            }
            else if (includeDeletedEndPoints)
            {
                unfilteredNumberOfItems = EndPointTypeManager.CountAllWithEndPoints(null);
            }
            else
            {
                unfilteredNumberOfItems = EndPointTypeManager.CountAllWithActiveEndPoints(null);
            }

            return unfilteredNumberOfItems;
        }

        /// <summary>
        ///     Returns Log Points Graph data for all Log Points in Gallerel
        /// </summary>
        /// <param name="metricIds">Metric Ids</param>
        /// <param name="metricIntervalType">MetricIntervalType (ex. DailyStatistics)</param>
        /// <param name="graphType">GraphType</param>
        /// <param name="options">Graph Options</param>
        /// <response code="200">OK</response>
        /// <response code="404">Invalid ListViewItems</response>
        /// <response code="401">The requesting User must be a member of the Gallerel Administrators role to use this function.</response>
        /// <response code="500">Failed</response>
        [SwaggerResponse(HttpStatusCode.OK)]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.NotFound, Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
        [Route("Graph")]
        [HttpGet]
        [ActionName(nameof(Graph))]
        [GallerelAuthorization(ProtectionLevels.Authenticated)]
        public HttpResponseMessage Graph(string metricIds, MetricIntervalTypes metricIntervalType, GraphType graphType = GraphType.Bar, string options = null)
        {
            try
            {
                GraphOptionsModel allOptions;
                // Used as the graph's time range label when the options do not supply one.
                var timeRange = "monthly";
                DateTimeRange range = null;
                if (string.IsNullOrWhiteSpace(options) == false)
                {
                    allOptions = Newtonsoft.Json.JsonConvert.DeserializeObject<GraphOptionsModel>(options); // input model
                    // A custom range is used only when both dates are given. With only one date,
                    // the current month is used. Both values are parsed with the server culture
                    // and then converted to UTC.
                    if (string.IsNullOrWhiteSpace(allOptions.StartDate) == false && string.IsNullOrWhiteSpace(allOptions.EndDate) == false)
                    {
                        range = new DateTimeRange(DateTime.Parse(allOptions.StartDate).ToUniversalTime(), DateTime.Parse(allOptions.EndDate).ToUniversalTime());
                    }

                    if (string.IsNullOrWhiteSpace(allOptions.TimeRange) == false)
                    {
                        timeRange = allOptions.TimeRange;
                    }
                }

                // validate
                var metrics = MetricsHelper.GetMetrics(metricIds, out var errors);

                if (range == null)
                {
                    // The default range uses local server time and is not converted to UTC, unlike
                    // a supplied range. It starts at midnight on day 1 and ends at midnight at the
                    // start of the last day. In a 30-day month, that is day 1 00:00 to day 30
                    // 00:00.
                    var now = DateTime.Now;
                    range = new DateTimeRange(new DateTime(now.Year, now.Month, 1),
                        new DateTime(now.Year, now.Month, DateTime.DaysInMonth(now.Year, now.Month)));
                }

                // Get Metrics
                metrics = MetricManager.GetMetricValues(metrics, metricIntervalType, range);

                // Get LogPoints
                var logPoints = LogPointManager.GetByMetrics(metrics);

                // The error check comes after the data calls. Invalid metric ids still cost those
                // calls before the 400 response is sent.
                if (errors.Count > 0)
                {
                    return Response_BadRequest("400", "Bad Request", "Input error(s)", errors);
                }

                var action = new GraphAction()
                {
                    GraphType = graphType,
                    Options = new GraphOptions()
                    {
                        Name = "Number of events",
                        TimeRange = timeRange,
                    },
                };
                // The graph is always built as log point metrics, whatever the requested metric
                // ids refer to.
                var model = MetricsHelper.GetLogPointMetrics(metrics, logPoints, action, ConfigItemTypes.LogPoint, metricIntervalType, range);

                return Response_Ok_WithEtag(CreateCollection_SingleOk(model));
            }
            catch (Exception ex)
            {
                return Response_Exception(ex, "Could not get Log Points");
            }
        }

        /// <summary>
        ///     Checks if an Endpoint with the provided name is available
        /// </summary>
        /// <param name="name">The Endpoint name</param>
        /// <param name="uri">The Endpoint Uri</param>
        /// <param name="direction">The Endpoint Direction</param>
        /// <param name="endPointTypeId">The Endpoint Type Id</param>
        /// <param name="logAgentId">The Log Agent Source Id</param>
        /// <param name="id">
        ///     <empty />
        ///     The Endpoint Id or nothing or empty Guid
        /// </param>
        /// <response code="200">OK, boolean true/false</response>
        /// <response code="400">Name and URI is combination must be unique</response>
        /// <response code="404">If the Endpoint Id does not match any of the existing Endpoints when provided.</response>
        /// <response code="401">The requesting User must be a member of the Gallerel Administrators role to use this function.</response>
        /// <response code="500">Failed to evaluate if the Endpoint '{name}' is unique, or not.</response>
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(bool))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.NotFound, "If the Endpoint Id does not match any of the existing Endpoints", Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "Name and URI must be set", Type = typeof(Error))]
        [HttpGet]
        [Route("IsUnique")]
        [Route("{id:int}/IsUnique")]
        [ActionName("IsUnique")]
        public HttpResponseMessage GetIsUnique(string name, string uri, Direction direction, int endPointTypeId,
            int? logAgentId, int? id = null)
        {
            try
            {
                var endpoint = new EndPoint
                {
                    EndPointId = id,
                    Name = name,
                    URI = uri,
                    DirectionId = direction,
                    EndPointType = new EndPointType { EndPointTypeId = endPointTypeId },
                    LogAgent = new LogAgent { LogAgentId = logAgentId }
                };

                // The same validation as Add and Edit is used, so a failing combination gets a 400
                // response here too, not just false.
                var inputErrors = ValidateItem(endpoint);

                if (inputErrors.Count > 0)
                {
                    return Response_BadRequest("400", "Bad Request", "Input error(s)", inputErrors);
                }

                // Uniqueness is checked before the id is confirmed to exist. An unknown id with a
                // clashing combination returns false rather than 404.
                var uniqnessAvailability = IsUniqueEndPointAvailable(name, uri,
                    direction, endPointTypeId, logAgentId, id);

                if (!uniqnessAvailability)
                {
                    return Response_Ok(CreateCollection_SingleOk(false));
                }

                // The existence check runs only when the combination is otherwise unique.
                if (id.HasValue)
                {
                    var reference = EndPointManager.GetById(id.Value);

                    if (reference == null)
                    {
                        return Response_NotFound("404", "Not Found", $"The provided EndpointId '{id}' does not match with any of the existing Endpoints.");
                    }
                }

                return Response_Ok(CreateCollection_SingleOk(true));
            }
            catch (Exception ex)
            {
                return Response_Exception(ex, "Failed to evaluate if the Endpoint '" + name + "' is unique, or not.");
            }
        }

        /// <summary>
        ///     Returns "Endpoints Created Per Month - since...to".
        ///     Normally Datetime.Now minus x months.
        /// </summary>
        /// <param name="fromDate">From Date. Start Statistics</param>
        /// <param name="toDate">
        ///     <empty />
        ///     To Date. End Statistics. NULL = Datetime.Now
        /// </param>
        /// <response code="200">OK</response>
        /// <response code="500">Failed to get 'EndPointsPerMonth'</response>
        /// <response code="401">The requesting User must be a member of the Gallerel Administrators role to use this function.</response>
        /// <response code="404">Invalid ListViewItems</response>
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(IEnumerable<int>))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.NotFound, Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
        [Route("EndPointsPerMonth")]
        [HttpGet]
        [ActionName("EndPointsPerMonth")]
        [GallerelAuthorization(ProtectionLevels.Authenticated)]
        public HttpResponseMessage WidgetEndPointsPerMonth(DateTime fromDate, DateTime? toDate = null)
        {
            // The local function loads every Endpoint, deleted ones included.
            IEnumerable<Gallerel.Model.Config.Interfaces.RepositoryItem> fetchItem() => EndPointManager.GetAll();
            return WidgetPerMonth(fetchItem, fromDate, toDate);
        }

        /// <summary>
        /// Returns true when no Endpoint has this exact name, URI, direction, type and log agent,
        /// or when the only match is the Endpoint being edited. A null endPointId means any match
        /// counts as a clash.
        /// </summary>
        private bool IsUniqueEndPointAvailable(string endPointName, string endPointUri, Direction endPointDirectionId,
            int endPointTypeId, int? logAgentId, int? endPointId = null)
        {
            // The lookup returns one Endpoint at most. If several ever matched, only the one
            // returned is compared with endPointId.
            var irrefutableOne =
                        EndPointManager.GetByNameUriDirectionTypeAgent(endPointName, endPointUri, endPointDirectionId, endPointTypeId, logAgentId);

            if (irrefutableOne == null)
            {
                return true;
            }

            // Exception if same endpoint
            if (endPointId.HasValue)
            {
                // This compares nullable ints. A match with no id never equals a given endPointId.
                if (irrefutableOne.EndPointId == endPointId)
                {
                    return true;
                }
            }


            return false;
        }

        /// <summary>
        ///     Gets the TransportContracts associated with the Endpoint by Id.
        /// </summary>
        /// <param name="id">Endpoint id</param>
        /// <response code="200">OK</response>
        /// <response code="401">The requesting User must be a member of the Gallerel Administrators role to use this function.</response>
        /// <response code="404">Invalid ListViewItems</response>
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(IEnumerable<int>))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.NotFound, Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
        [Route("{id:int}/TransportContracts")]
        [HttpGet]
        [ActionName("TransportContracts")]
        [GallerelAuthorization(ProtectionLevels.Authenticated)]
        public HttpResponseMessage TransportContract(int id)
        {
            // -1 is passed as the message type id so that the lookup goes by Endpoint only. No
            // not-found check is made, so an unknown id returns an empty collection.
            var contracts = TransportContractManager.GetByMessageTypeIdAndEndPointId(messageTypeId: -1, endPointId: id);
            return Response_Ok(CreateCollection_MultiOk(contracts, -1, -1, -1));
        }
    }
}
