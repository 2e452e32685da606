using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using Gallerel.Model.Config;
using Gallerel.Model.Config.Permissions;
using Gallerel.Model.Log;
using Gallerel.WebApi.Attributes;
using Gallerel.WebApi.ContractResolvers;
using Gallerel.WebApi.Models.JsonConverterOutput;
using IBSS.Libraries.Api;
using IBSS.Libraries.Common.Generic;
using IBSS.Libraries.Models.Generic.Api.Collection_Json;
using IBSS.Libraries.Models.Generic.File;
using Newtonsoft.Json;
using Swagger.Net.Annotations;

namespace Gallerel.WebApi.ApiControllers
{
    /// <summary>
    /// The monitored resources (their monitor agents report them): administrators list and edit them;
    /// a user reads a resource that a view of its roles shows, and through such a view its events and
    /// the download actions its agent runs.
    /// </summary>
    [RoutePrefix("api/Resources")]
    [GallerelAuthorization(ProtectionLevels.Administrator)]
    public class ResourcesController : BaseRepositoryApiController<Resource>
    {
        internal static string RoutePrefix = "Resources";

        /// <summary>
        /// A page of the resources (with the deleted ones when includeDeleted) of the monitor agents,
        /// categories and applications (comma separated lists of ids), of the status, matching the
        /// filter and the custom metadata filters (a JSON list).
        /// </summary>
        [Route("")]
        [HttpGet]
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(IEnumerable<Resource>))]
        [SwaggerResponse(HttpStatusCode.BadRequest, Type = typeof(Error))]
        public HttpResponseMessage List(bool includeDeleted = false, int numberOfItems = 25, int page = 1, string filter = "", string monitorAgentIds = "",
            string categoryIds = "", string applicationIds = "", int? statusCode = null, string orderBy = null, string customMetaDataFiltersJson = null, bool includeMonitorViewsCount = false)
        {
            try
            {
                var errors = new List<Error>();
                var agents = VerifyInputIdList(monitorAgentIds, "monitorAgentIds", errors);
                var categories = VerifyInputIdList(categoryIds, "categoryIds", errors);
                var applications = VerifyInputIdList(applicationIds, "applicationIds", errors);

                if (errors.Count > 0)
                    return Response_BadRequest("400", "Bad Request", "Input error(s)", errors);

                var statusCodes = statusCode.HasValue ? new List<MonitorStatusCode> { (MonitorStatusCode)statusCode } : new List<MonitorStatusCode>();
                var customMetaDataFilters = GetCustomMetaDataFiltersFromString(customMetaDataFiltersJson);

                int total = ResourceManager.CountAll(filter, statusCodes, agents, categories, applications, null, customMetaDataFilters, includeDeleted);
                int unfiltered = string.IsNullOrEmpty(filter) ? total : ResourceManager.CountAll(null, statusCodes, agents, categories, applications, null, customMetaDataFilters, includeDeleted);

                var items = new List<Resource>();
                if (ValidPaginationGetAll(total, numberOfItems, page))
                {
                    items = includeDeleted
                        ? ResourceManager.GetAll(numberOfItems, page, filter, statusCodes, agents, categories, applications, null, customMetaDataFilters, orderBy)
                        : ResourceManager.GetAllActive(numberOfItems, page, filter, statusCodes, agents, categories, applications, null, customMetaDataFilters, orderBy);
                }

                if (includeMonitorViewsCount && items.Count > 0)
                    items = ResourceManager.MonitorViewsCount(items);

                return Response_Ok_WithEtag(CreateCollection_MultiOk_WithLinks(items, total, page, numberOfItems), CreateHeaderUnfilteredNumberOfItems(unfiltered));
            }
            catch (Exception ex)
            {
                return Response_Exception(ex, "Could not list the Resources");
            }
        }

        /// <summary>
        /// The resource with its monitor agent, category, application and custom metadata; a user who
        /// is not an administrator reads only a resource that a view of its roles shows.
        /// </summary>
        [Route("{id:int}")]
        [HttpGet]
        [GallerelAuthorization(ProtectionLevels.Authenticated)]
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(Resource))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.NotFound, Type = typeof(Error))]
        public HttpResponseMessage Get(int id)
        {
            try
            {
                var resource = ResourceManager.GetById(id);

                if (resource == null)
                    return Response_NotFound("404", "Not Found", $"The provided Resource id '{id}' does not match with any of the existing Resources.");

                if (!CurrentUserIsAdministrator && !ResourceManager.IsInMonitorViewOfRoles(id, currentUser.Roles.Select(r => r.RoleId.Value).ToList()))
                    return Response_Unauthorized("401", "Unauthorized", $"No Monitor View of yours shows the Resource with id {id}");

                resource.CustomMetaDatas = CustomMetaDataManager.GetCustomMetaDatasByResourceId(id);

                return Response_Ok_WithEtag(CreateCollection_SingleOk(resource));
            }
            catch (Exception ex)
            {
                return Response_Exception(ex, $"Could not get the Resource with id {id}");
            }
        }

        /// <summary>
        /// Changes what an administrator may change of a resource: its description, web site, artifact
        /// renaming, expected states and custom metadata values.
        /// </summary>
        [Route("{id:int}")]
        [HttpPut]
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(Resource))]
        [SwaggerResponse(HttpStatusCode.BadRequest, Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.NotFound, Type = typeof(Error))]
        public HttpResponseMessage Edit(int id, Resource data)
        {
            try
            {
                if (ResourceManager.GetById(id) == null)
                    return Response_NotFound("404", "Not Found", $"The provided Resource id '{id}' does not match with any of the existing Resources.");

                var errors = ValidateItem(data);
                if (errors.Count > 0)
                    return Response_BadRequest("400", "Bad Request", "Input error(s)", errors);

                data.ResourceId = id;
                var resource = ResourceManager.Save(data, SequentialGuid.NewSequentialGuid());
                resource.CustomMetaDatas = CustomMetaDataManager.GetCustomMetaDatasByResourceId(id);

                return Response_Ok_WithEtag(CreateCollection_SingleOk(resource));
            }
            catch (Exception ex)
            {
                return Response_Exception(ex, $"Could not edit the Resource with id {id}");
            }
        }

        /// <summary>
        /// The monitor views that show the resource (id, name and description).
        /// </summary>
        [Route("{id:int}/MonitorViews")]
        [HttpGet]
        [GallerelReformattingJson(typeof(MonitorViewContractResolver))]
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(IEnumerable<Api_MonitorView>))]
        public HttpResponseMessage MonitorViews(int id)
        {
            try
            {
                var views = MonitorViewManager.GetAllByResourceId(id).Select(v => new Api_MonitorView(v)).ToList();
                return Response_Ok_WithEtag(CreateCollection_MultiOk(views, views.Count, -1, -1));
            }
            catch (Exception ex)
            {
                return Response_Exception(ex, $"Could not list the Monitor Views of the Resource with id {id}");
            }
        }

        /// <summary>
        /// A page of the resource's changes of state, newest first unless orderBy is "LogDateTime asc",
        /// logged from fromDate to toDate (each bound only when given). Through a monitor view that shows
        /// the resource (monitorViewId) for a user permitted to view its historical events; without one
        /// for administrators only.
        /// </summary>
        [Route("{id:int}/MonitorEvents")]
        [HttpGet]
        [GallerelAuthorization(ProtectionLevels.Authenticated)]
        [GallerelReformattingJson(typeof(MonitorEventContractResolver))]
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(IEnumerable<MonitorEvent>))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.NotFound, Type = typeof(Error))]
        public HttpResponseMessage MonitorEvents(int id, int? monitorViewId = null, string fromDate = null, string toDate = null, string orderBy = null, int numberOfItems = 25, int page = 1)
        {
            try
            {
                var denied = GetResourceIfUserHaveAccess(id, monitorViewId, PermissionObjectTypes.MonitorView_ViewHistoricalEvents, out _);
                if (denied != null)
                    return denied;

                return MonitorViewsController.MonitorEventsPage(this, null, id, fromDate, toDate, orderBy, numberOfItems, page);
            }
            catch (Exception ex)
            {
                return Response_Exception(ex, $"Could not list the Monitor Events of the Resource with id {id}");
            }
        }

        /// <summary>
        /// Runs a download action (actionName, for the item named by identifier when given) on the
        /// resource's monitor agent, through a monitor view that shows the resource, for a user
        /// permitted to execute actions there. The reply is the file the agent sends, compressed (gzip),
        /// under its name and content type.
        /// </summary>
        [Route("{id:int}/ExecuteDownloadAction")]
        [HttpGet]
        [GallerelAuthorization(ProtectionLevels.Authenticated)]
        [SwaggerResponse(HttpStatusCode.OK, Description = "The file, compressed with gzip")]
        [SwaggerResponse(HttpStatusCode.BadRequest, Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.Forbidden, Type = typeof(Error))]
        public HttpResponseMessage ExecuteDownloadAction(int id, int monitorViewId, string actionName = null, string identifier = null)
        {
            try
            {
                var denied = GetResourceIfUserHaveAccess(id, monitorViewId, PermissionObjectTypes.MonitorView_ExecuteActions, out Resource resource);
                if (denied != null)
                    return denied;

                if (string.IsNullOrWhiteSpace(actionName))
                    return Response_BadRequest("400", "Bad Request", "actionName must be set");

                var agent = resource.MonitorAgent == null ? null : MonitorAgentManager.GetById(resource.MonitorAgent.MonitorAgentId.Value, true);
                if (agent == null)
                    return Response_BadRequest("400", "Bad Request", $"The Resource '{resource.Name}' has no Monitoring Agent to run '{actionName}'");

                var api = new ApiConnectionManager(agent.ServiceURL, agent.AuthenticationEnabled ? agent.AuthenticationKey : null);
                if (agent.Timeout.HasValue)
                    api.Timeout = agent.Timeout.Value;

                ApiResponse response = api.PostAction("ExecuteDownloadAction", new { resource.ResourceId, ResourceName = resource.Name, ActionName = actionName, Identifier = identifier });
                if (response.Exception != null)
                    return Response_Exception(response, $"Monitoring Agent '{agent.Name}' could not run '{actionName}' on the Resource '{resource.Name}'");

                var transfer = JsonConvert.DeserializeObject<ApiCollection>(response.Body).ToObject<Transfer>();
                return Response_File(new MemoryStream(transfer.Content), transfer.ContentType, transfer.Name);
            }
            catch (Exception ex)
            {
                return Response_Exception(ex, $"Could not run the download action '{actionName}' on the Resource with id {id}");
            }
        }
    }
}
