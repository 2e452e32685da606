using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using Gallerel.Model.Api.v1_0;
using Gallerel.Model.Api.v4.LiveMonitor;
using Gallerel.Model.Config;
using Gallerel.Model.Config.Permissions;
using Gallerel.Model.Log;
using Gallerel.WebApi.Attributes;
using Gallerel.WebApi.ContractResolvers;
using Gallerel.WebApi.Helper;
using IBSS.Libraries.Common.Generic;
using IBSS.Libraries.Models.Generic.Api.Collection_Json;
using IBSS.Libraries.Utils.Helpers;
using Newtonsoft.Json;
using Swagger.Net.Annotations;

namespace Gallerel.WebApi.ApiControllers
{
    /// <summary>
    /// The monitor views; the status board links to them by RoutePrefix. Any signed-in user reads the
    /// views of its roles (an administrator every view); administrators add, edit, delete and restore
    /// them.
    /// </summary>
    [RoutePrefix("api/MonitorViews")]
    [GallerelAuthorization(ProtectionLevels.Authenticated)]
    public class MonitorViewsController : BaseApiController
    {
        /// <summary>
        /// The resource segment without the "api/" part that the route attribute adds.
        /// </summary>
        internal static string RoutePrefix = "MonitorViews";

        #region Read

        /// <summary>
        /// A page of the monitor views: those of the user's roles when byRole (always for a user who is
        /// not an administrator), of the status, with the integration and with one of the tags (a comma
        /// separated list of article tag ids) when given. Each view holds the user's permissions, and
        /// its integrations when includeIntegrations.
        /// </summary>
        [Route("")]
        [HttpGet]
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(IEnumerable<MonitorView>))]
        [SwaggerResponse(HttpStatusCode.BadRequest, Type = typeof(Error))]
        public HttpResponseMessage List(bool includeDeleted = false, int numberOfItems = 25, int page = 1, string filter = "", bool byRole = false,
            bool includeIntegrations = false, int? statusCode = null, int? integrationId = null, string orderBy = null, string tagIds = null)
        {
            try
            {
                var errors = new List<Error>();
                List<int> tags = VerifyInputIdList(tagIds, "tagIds", errors);

                if (errors.Count > 0)
                    return Response_BadRequest("400", "Bad Request", "Input error(s)", errors);

                List<int> roleIds = byRole || !CurrentUserIsAdministrator ? currentUser.Roles.Select(r => r.RoleId.Value).ToList() : null;
                var status = (MonitorStatusCode?)statusCode;

                int total = MonitorViewManager.CountAll(includeDeleted, filter, roleIds, status, integrationId, tags);
                int unfiltered = string.IsNullOrEmpty(filter) ? total : MonitorViewManager.CountAll(includeDeleted, null, roleIds, status, integrationId, tags);

                var items = ValidPaginationGetAll(total, numberOfItems, page)
                    ? MonitorViewManager.GetAll(includeDeleted, numberOfItems, page, filter, orderBy, roleIds, status, integrationId, tags)
                    : new List<MonitorView>();

                foreach (var monitorView in items)
                {
                    monitorView.UserPermissions = CurrentUserPermissions;
                    if (!includeIntegrations)
                        monitorView.Integrations = null;
                }

                return Response_Ok_WithEtag(CreateCollection_MultiOk_WithLinks(items, total, page, numberOfItems), CreateHeaderUnfilteredNumberOfItems(unfiltered));
            }
            catch (Exception ex)
            {
                return Response_Exception(ex, "Could not list the Monitor Views");
            }
        }

        /// <summary>
        /// The monitor view (deleted ones too) with what it shows and the user's permissions; with
        /// extractCustomValues its integrations carry their custom fields, the values of plugin fields
        /// worked out by their plugins for this view.
        /// </summary>
        [Route("{id:int}")]
        [HttpGet]
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(MonitorView))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.NotFound, Type = typeof(Error))]
        public HttpResponseMessage Get(int id, bool extractCustomValues = false)
        {
            try
            {
                var denied = GetMonitorViewIfUserHaveAccess(id, out MonitorView monitorView, includeDeleted: true);
                if (denied != null)
                    return denied;

                if (extractCustomValues)
                {
                    var logAuditHelper = new LogAuditHelper("MonitorViews", "Get", $"Monitor View {id}") { CorrelationId = SequentialGuid.NewSequentialGuid() };

                    foreach (var integration in monitorView.Integrations)
                    {
                        integration.CustomFields = CustomFieldConvertModelContractHelper.ExtractCustomValuesFromPlugins(
                            CustomFieldManager.GetCustomFieldsByIntegrationId(integration.IntegrationId.Value), monitorView, LogAuditManager, logAuditHelper);
                    }
                }

                return Response_Ok_WithEtag(CreateCollection_SingleOk(monitorView));
            }
            catch (Exception ex)
            {
                return Response_Exception(ex, $"Could not get the Monitor View with id {id}");
            }
        }

        /// <summary>
        /// The fields monitor views can show and filter on (resource details and dynamic values), each
        /// resource detail with the operators of its data type.
        /// </summary>
        [Route("{id:int}/Fields")]
        [HttpGet]
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(IEnumerable<DisplayField>))]
        public HttpResponseMessage Fields(int id)
        {
            try
            {
                var denied = GetMonitorViewIfUserHaveAccess(id, out _, includeDeleted: true);
                if (denied != null)
                    return denied;

                var fields = DisplayFieldManager.GetAllActive(-1, -1, null, new List<DisplayFieldType> { DisplayFieldType.ResourceDetail, DisplayFieldType.ResourceDynamicValue }, null);
                var operators = MathematicalOperatorsManager.GetAll();

                foreach (var field in fields.Where(f => f.ResourceDetail != null))
                    field.ResourceDetail.MathematicalOperators = operators.Where(o => o.SearchFieldDataTypeId == (int)field.ResourceDetail.GetKnownSearchFieldDataType()).ToList();

                return Response_Ok_WithEtag(CreateCollection_MultiOk(fields, fields.Count, -1, -1));
            }
            catch (Exception ex)
            {
                return Response_Exception(ex, $"Could not get the fields of the Monitor View with id {id}");
            }
        }

        /// <summary>
        /// A page of the live resources the view shows (those picked one by one and those of its
        /// monitor agents, categories and applications, less the excluded ones), filtered by agent,
        /// category, application, text of the log, status, auto healing states (a comma separated list)
        /// and custom metadata (a JSON list of filters).
        /// </summary>
        [Route("{id:int}/Resources")]
        [HttpGet]
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(IEnumerable<LiveResource>))]
        [SwaggerResponse(HttpStatusCode.BadRequest, Type = typeof(Error))]
        public HttpResponseMessage Resources(int id, int numberOfItems = 25, int page = 1, string filter = "", int? monitorAgentId = null, int? categoryId = null,
            int? applicationId = null, string logText = "", int? statusCode = null, string orderBy = null, string autoHealingStates = null, string customMetaDataFiltersJson = null)
        {
            try
            {
                var denied = GetMonitorViewIfUserHaveAccess(id, out _);
                if (denied != null)
                    return denied;

                var errors = new List<Error>();
                var states = VerifyInputIdList(autoHealingStates, "autoHealingStates", errors).Select(s => (AutoHealingState)s).ToList();
                List<CustomMetaDataFilter> customMetaDataFilters = null;
                try
                {
                    customMetaDataFilters = GetCustomMetaDataFiltersFromString(customMetaDataFiltersJson);
                }
                catch (JsonException)
                {
                    errors.Add(new Error { Title = "customMetaDataFiltersJson", Message = "customMetaDataFiltersJson should be a JSON list of custom metadata filters" });
                }

                if (errors.Count > 0)
                    return Response_BadRequest("400", "Bad Request", "Input error(s)", errors);

                List<int> One(int? value) => value.HasValue ? new List<int> { value.Value } : null;
                var statusCodes = statusCode.HasValue ? new List<MonitorStatusCode> { (MonitorStatusCode)statusCode } : null;

                int total = ResourceManager.CountByMonitorViewId(id, filter, logText, statusCodes, One(monitorAgentId), One(categoryId), One(applicationId), states, customMetaDataFilters);
                int unfiltered = ResourceManager.CountByMonitorViewId(id, null, null, null, null, null, null, null, null);

                var items = ValidPaginationGetAll(total, numberOfItems, page)
                    ? ResourceManager.GetByMonitorViewId(id, numberOfItems, page, filter, logText, statusCodes, One(monitorAgentId), One(categoryId), One(applicationId), states, customMetaDataFilters, orderBy)
                    : new List<Resource>();

                return Response_Ok_WithEtag(CreateCollection_MultiOk_WithLinks(items.Select(r => new LiveResource(r)), total, page, numberOfItems), CreateHeaderUnfilteredNumberOfItems(unfiltered));
            }
            catch (Exception ex)
            {
                return Response_Exception(ex, $"Could not list the Resources of the Monitor View with id {id}");
            }
        }

        /// <summary>
        /// A page of the monitor agents of the resources the view shows.
        /// </summary>
        [Route("{id:int}/MonitorAgents")]
        [HttpGet]
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(IEnumerable<MonitorAgent>))]
        public HttpResponseMessage MonitorAgents(int id, int numberOfItems = 25, int page = 1, string filter = "")
        {
            return OfView(id, numberOfItems, page, () => (MonitorViewManager.GetMonitorAgents(id, numberOfItems, page, filter, out int total), total));
        }

        /// <summary>
        /// A page of the categories of the resources the view shows, of the monitor agents when given
        /// (monitorAgents=3&amp;monitorAgents=7).
        /// </summary>
        [Route("{id:int}/Categories")]
        [HttpGet]
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(IEnumerable<Category>))]
        public HttpResponseMessage Categories(int id, int numberOfItems = 25, int page = 1, string filter = "", [FromUri] int[] monitorAgents = null)
        {
            return OfView(id, numberOfItems, page, () => (MonitorViewManager.GetCategories(id, monitorAgents?.ToList(), numberOfItems, page, filter, out int total), total));
        }

        /// <summary>
        /// A page of the applications of the resources the view shows, of the monitor agents when given.
        /// </summary>
        [Route("{id:int}/Applications")]
        [HttpGet]
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(IEnumerable<Application>))]
        public HttpResponseMessage Applications(int id, int numberOfItems = 25, int page = 1, string filter = "", [FromUri] int[] monitorAgents = null)
        {
            return OfView(id, numberOfItems, page, () => (MonitorViewManager.GetApplications(id, monitorAgents?.ToList(), numberOfItems, page, filter, out int total), total));
        }

        private HttpResponseMessage OfView<T>(int id, int numberOfItems, int page, Func<(List<T> Items, int Total)> get)
        {
            try
            {
                var denied = GetMonitorViewIfUserHaveAccess(id, out _);
                if (denied != null)
                    return denied;

                var (items, total) = get();
                return Response_Ok_WithEtag(CreateCollection_MultiOk_WithLinks(items, total, page, numberOfItems));
            }
            catch (Exception ex)
            {
                return Response_Exception(ex, $"Could not list the {typeof(T).Name}s of the Monitor View with id {id}");
            }
        }

        /// <summary>
        /// A page of the changes of state of the resources the view shows, logged from fromDate to
        /// toDate (each bound only when given), newest first unless orderBy is "LogDateTime asc"; the
        /// user needs to be permitted to view the view's historical events.
        /// </summary>
        [Route("{id:int}/MonitorEvents")]
        [HttpGet]
        [GallerelReformattingJson(typeof(MonitorEventContractResolver))]
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(IEnumerable<MonitorEvent>))]
        [SwaggerResponse(HttpStatusCode.BadRequest, Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.Forbidden, Type = typeof(Error))]
        public HttpResponseMessage MonitorEvents(int id, string fromDate = null, string toDate = null, string orderBy = null, int numberOfItems = 25, int page = 1)
        {
            try
            {
                var denied = GetMonitorViewIfUserHaveAccess(id, out _, PermissionObjectTypes.MonitorView_ViewHistoricalEvents);
                if (denied != null)
                    return denied;

                return MonitorEventsPage(this, id, null, fromDate, toDate, orderBy, numberOfItems, page);
            }
            catch (Exception ex)
            {
                return Response_Exception(ex, $"Could not list the Monitor Events of the Monitor View with id {id}");
            }
        }

        /// <summary>
        /// A page of the events of a view's resources or of one resource; dates that can't be read, or
        /// a window that ends before it starts, are a 400.
        /// </summary>
        internal static HttpResponseMessage MonitorEventsPage(BaseApiController controller, int? monitorViewId, int? resourceId, string fromDate, string toDate, string orderBy, int numberOfItems, int page)
        {
            var errors = new List<Error>();

            DateTime? Date(string text, string name)
            {
                if (string.IsNullOrWhiteSpace(text))
                    return null;
                if (DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out DateTime date))
                    return date;
                errors.Add(new Error { Title = name, Message = $"{name} '{text}' is not a date and time" });
                return null;
            }

            DateTime? from = Date(fromDate, "fromDate"), to = Date(toDate, "toDate");
            if (from > to)
                errors.Add(new Error { Title = "toDate", Message = "toDate is before fromDate" });

            if (errors.Count > 0)
                return controller.Response_BadRequest("400", "Bad Request", "Input error(s)", errors);

            int total = controller.MonitorEventManager.Count(monitorViewId, resourceId, from, to);
            var items = controller.ValidPaginationGetAll(total, numberOfItems, page)
                ? controller.MonitorEventManager.Get(monitorViewId, resourceId, from, to, orderBy, numberOfItems, page)
                : new List<MonitorEvent>();

            return controller.Response_Ok_WithEtag(controller.CreateCollection_MultiOk_WithLinks(items, total, page, numberOfItems));
        }

        #endregion

        #region Write

        /// <summary>
        /// Adds a monitor view with its roles and what it shows.
        /// </summary>
        [Route("")]
        [HttpPost]
        [GallerelAuthorization(ProtectionLevels.Administrator)]
        [SwaggerResponse(HttpStatusCode.Created, Type = typeof(MonitorView))]
        [SwaggerResponse(HttpStatusCode.BadRequest, Type = typeof(Error))]
        public HttpResponseMessage Add(MonitorView data)
        {
            try
            {
                var errors = ValidateItem(data);

                if (data != null && !string.IsNullOrEmpty(data.Name) && !MonitorViewManager.IsNameAvailable(data.Name))
                    errors.Add(new Error { Title = "Monitor View name", Message = "Monitor View name already in use on another Monitor View" });

                if (errors.Count > 0)
                    return Response_BadRequest("400", "Bad Request", "Input error(s)", errors);

                data.MonitorViewId = null;
                return Response_Created(CreateCollection_SingleOk(MonitorViewManager.Save(data, SequentialGuid.NewSequentialGuid())));
            }
            catch (Exception ex)
            {
                return Response_Exception(ex, "Could not add the Monitor View");
            }
        }

        /// <summary>
        /// Changes a monitor view; the lists it carries (roles, agents, ...) replace the stored ones, a
        /// list left out keeps them.
        /// </summary>
        [Route("{id:int}")]
        [HttpPut]
        [GallerelAuthorization(ProtectionLevels.Administrator)]
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(MonitorView))]
        [SwaggerResponse(HttpStatusCode.BadRequest, Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.NotFound, Type = typeof(Error))]
        public HttpResponseMessage Edit(int id, MonitorView data)
        {
            try
            {
                var stored = MonitorViewManager.GetById(id);
                if (stored == null)
                    return Response_NotFound("404", "Not Found", $"The provided Monitor View id '{id}' does not match with any of the existing Monitor Views.");

                var errors = ValidateItem(data);

                if (data != null && !string.IsNullOrEmpty(data.Name) && string.Compare(stored.Name, data.Name, StringComparison.CurrentCultureIgnoreCase) != 0 && !MonitorViewManager.IsNameAvailable(data.Name))
                    errors.Add(new Error { Title = "Monitor View name", Message = "Monitor View name already in use on another Monitor View" });

                if (errors.Count > 0)
                    return Response_BadRequest("400", "Bad Request", "Input error(s)", errors);

                data.MonitorViewId = id;
                return Response_Ok_WithEtag(CreateCollection_SingleOk(MonitorViewManager.Save(data, SequentialGuid.NewSequentialGuid())));
            }
            catch (Exception ex)
            {
                return Response_Exception(ex, $"Could not edit the Monitor View with id {id}");
            }
        }

        [Route("{id:int}")]
        [HttpDelete]
        [GallerelAuthorization(ProtectionLevels.Administrator)]
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(string))]
        public HttpResponseMessage Delete(int id)
        {
            return SetDeleted(id, true);
        }

        [Route("{id:int}/Restore")]
        [HttpPut]
        [GallerelAuthorization(ProtectionLevels.Administrator)]
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(string))]
        public HttpResponseMessage Restore(int id)
        {
            return SetDeleted(id, false);
        }

        private HttpResponseMessage SetDeleted(int id, bool deleted)
        {
            try
            {
                if (MonitorViewManager.GetById(id) == null)
                    return Response_NotFound("404", "Not Found", $"The provided Monitor View id '{id}' does not match with any of the existing Monitor Views.");

                if (deleted)
                    MonitorViewManager.Delete(id, SequentialGuid.NewSequentialGuid());
                else
                    MonitorViewManager.Restore(id, SequentialGuid.NewSequentialGuid());

                return Response_Ok(CreateCollection_SingleOk(ActionStatus.OK.ToString()));
            }
            catch (Exception ex)
            {
                return Response_Exception(ex, $"Could not {(deleted ? "delete" : "restore")} the Monitor View with id {id}");
            }
        }

        #endregion
    }
}
