using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Security;
using IBSS.Libraries.Api;
using IBSS.Libraries.Common.Assemblies;
using IBSS.Libraries.Common.Cache;
using IBSS.Libraries.Common.Generic;
using IBSS.Libraries.Core;
using IBSS.Libraries.Models.Generic.Api.Collection_Json;
using IBSS.Libraries.Utils.Helpers;
using Gallerel.Model.Config;
using Gallerel.Model.Config.Comparers;
using Gallerel.Model.Config.Interfaces;
using Gallerel.Model.Config.Types;
using Gallerel.Model.Config.Permissions;
using Gallerel.WebApi.Extensions;
using Gallerel.WebApi.Filters;
using LazyCache;
using log4net;
using Newtonsoft.Json;

namespace Gallerel.WebApi.ApiControllers
{
    /// <summary>
    /// Base of the Web API controllers: the signed-in user with the roles and permissions that decide
    /// access, the managers of the configuration database, and the replies in the collection+json
    /// envelope. Unhandled errors become envelope errors through the ExceptionHandlerFilter.
    /// </summary>
    [ExceptionHandlerFilter]
    public abstract class BaseApiController : ApiController
    {
        internal static readonly ILog log = LogManager.GetLogger("BaseApiController");

        /// <summary>
        /// The header that carries the number of items before the filter was applied.
        /// </summary>
        internal const string UnfilteredNumberOfItemsHeader = "X-Unfiltered-Number-Of-Items";

        internal static string GallerelConfigDatabaseConnectionString =>
            ConfigurationManager.ConnectionStrings["GallerelConfigDatabase"].ConnectionString;

        /// <summary>
        /// Where plugin assemblies are loaded from: the Plugins folder of the application.
        /// </summary>
        internal static string GetAssemblyPluginDirectory =>
            Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Plugins");

        internal readonly IAppCache _cache = new CachingService(CacheManager.Instance.GetCache(GallerelConfigDatabaseConnectionString));

        internal readonly string _version = FileVersionInfo.GetVersionInfo(typeof(BaseApiController).Assembly.Location).FileVersion;

        internal string currentUserName;
        internal User currentUser;

        internal bool CurrentUserIsAdministrator { get; private set; }

        internal List<Permission> CurrentUserPermissions { get; private set; } = new List<Permission>();

        internal List<Permission> CurrentUserRepositoryPermissions { get; private set; } = new List<Permission>();

        #region Managers

        private SystemParameterManager _systemParameterManager;
        private UserManager _userManager;
        private RoleManager _roleManager;
        private ActiveDirectoryGroupManager _activeDirectoryGroupManager;
        private UserNotificationManager _userNotificationManager;
        private MonitorViewManager _monitorViewManager;
        private LogDatabasesManager _logDatabasesManager;
        private MonitorAgentManager _monitorAgentManager;

        private CategoryManager _categoryManager;
        private ApplicationManager _applicationManager;
        private LogicalOperatorsManager _logicalOperatorsManager;
        private MathematicalOperatorsManager _mathematicalOperatorsManager;
        private TimeIntervalManager _timeIntervalManager;
        private TimeIntervalConfigurationManager _timeIntervalConfigurationManager;
        private LogViewManager _logViewManager;
        private ArticleTagManager _articleTagManager;
        private BPMManager _bpmManager;
        private DomainManager _domainManager;
        private DisplayFieldManager _displayFieldManager;
        private DisplayFieldConfigurationManager _displayFieldConfigurationManager;
        private StylesheetManager _stylesheetManager;
        private EndPointTypeManager _endPointTypeManager;
        private LogAgentManager _logAgentManager;
        private LogStatusCodeManager _logStatusCodeManager;
        private SystemManager _systemManager;
        private ServiceManager _serviceManager;
        private ContractManager _contractManager;
        private IntegrationManager _integrationManager;
        private CustomFieldManager _customFieldManager;
        private CustomMetaDataManager _customMetaDataManager;
        private CustomValueManager _customValueManager;
        private ResourceManager _resourceManager;
        private MessageTypeManager _messageTypeManager;
        private EndPointManager _endPointManager;
        private RepositoryManager _repositoryManager;
        private CustomFieldTypeManager _customFieldTypeManager;
        private DistributedNotificationManager _distributedNotificationManager;
        private MessageEncodingManager _messageEncodingManager;
        private LogPointManager _logPointManager;
        private MetricManager _metricManager;
        private TransportContractManager _transportContractManager;
        private MonitorAgentConfigurationBackupManager _monitorAgentConfigurationBackupManager;
        private AutoHealingManager _autoHealingManager;
        private AlarmManager _alarmManager;
        private ExternalInstanceManager _externalInstanceManager;
        private SearchFieldManager _searchFieldManager;
        private LogSearchManager _logSearchManager;
        private MessageManager _messageManager;
        private EventManager _eventManager;
        private CommentManager _commentManager;
        private LogAuditManager _logAuditManager;
        private MonitorEventManager _monitorEventManager;
        private ArticleManager _articleManager;

        internal SystemParameterManager SystemParameterManager => GetManager(ref _systemParameterManager);

        internal CategoryManager CategoryManager => GetManager(ref _categoryManager);

        internal ApplicationManager ApplicationManager => GetManager(ref _applicationManager);

        internal LogicalOperatorsManager LogicalOperatorsManager => GetManager(ref _logicalOperatorsManager);

        internal MathematicalOperatorsManager MathematicalOperatorsManager => GetManager(ref _mathematicalOperatorsManager);

        internal TimeIntervalManager TimeIntervalManager => GetManager(ref _timeIntervalManager);

        internal TimeIntervalConfigurationManager TimeIntervalConfigurationManager => GetManager(ref _timeIntervalConfigurationManager);

        internal LogViewManager LogViewManager => GetManager(ref _logViewManager);

        internal ArticleTagManager ArticleTagManager => GetManager(ref _articleTagManager);

        internal BPMManager BPMManager => GetManager(ref _bpmManager);

        internal DomainManager DomainManager => GetManager(ref _domainManager);

        internal DisplayFieldManager DisplayFieldManager => GetManager(ref _displayFieldManager);

        internal DisplayFieldConfigurationManager DisplayFieldConfigurationManager => GetManager(ref _displayFieldConfigurationManager);

        internal StylesheetManager StylesheetManager => GetManager(ref _stylesheetManager);

        internal EndPointTypeManager EndPointTypeManager => GetManager(ref _endPointTypeManager);

        internal LogAgentManager LogAgentManager => GetManager(ref _logAgentManager);

        internal LogStatusCodeManager LogStatusCodeManager => GetManager(ref _logStatusCodeManager);

        internal SystemManager SystemManager => GetManager(ref _systemManager);

        internal ServiceManager ServiceManager => GetManager(ref _serviceManager);

        internal ContractManager ContractManager => GetManager(ref _contractManager);

        internal IntegrationManager IntegrationManager => GetManager(ref _integrationManager);

        internal CustomFieldManager CustomFieldManager => GetManager(ref _customFieldManager);

        internal CustomMetaDataManager CustomMetaDataManager => GetManager(ref _customMetaDataManager);

        internal CustomValueManager CustomValueManager => GetManager(ref _customValueManager);

        internal ResourceManager ResourceManager => GetManager(ref _resourceManager);

        internal MessageTypeManager MessageTypeManager => GetManager(ref _messageTypeManager);

        internal EndPointManager EndPointManager => GetManager(ref _endPointManager);

        internal RepositoryManager RepositoryManager => GetManager(ref _repositoryManager);

        internal CustomFieldTypeManager CustomFieldTypeManager => GetManager(ref _customFieldTypeManager);
        internal DistributedNotificationManager DistributedNotificationManager => GetManager(ref _distributedNotificationManager);
        internal MessageEncodingManager MessageEncodingManager => GetManager(ref _messageEncodingManager);

        internal LogPointManager LogPointManager => GetManager(ref _logPointManager);

        internal MetricManager MetricManager => GetManager(ref _metricManager);

        internal TransportContractManager TransportContractManager => GetManager(ref _transportContractManager);

        internal MonitorAgentConfigurationBackupManager MonitorAgentConfigurationBackupManager => GetManager(ref _monitorAgentConfigurationBackupManager);

        internal AutoHealingManager AutoHealingManager => GetManager(ref _autoHealingManager);

        internal AlarmManager AlarmManager => GetManager(ref _alarmManager);

        internal ExternalInstanceManager ExternalInstanceManager => GetManager(ref _externalInstanceManager);

        internal SearchFieldManager SearchFieldManager => GetManager(ref _searchFieldManager);

        internal LogSearchManager LogSearchManager => GetManager(ref _logSearchManager);

        internal MessageManager MessageManager => GetManager(ref _messageManager);

        internal EventManager EventManager => GetManager(ref _eventManager);

        internal CommentManager CommentManager => GetManager(ref _commentManager);

        internal LogAuditManager LogAuditManager => GetManager(ref _logAuditManager);

        internal MonitorEventManager MonitorEventManager => GetManager(ref _monitorEventManager);

        internal ArticleManager ArticleManager => GetManager(ref _articleManager);

        internal UserManager UserManager => GetManager(ref _userManager);

        internal RoleManager RoleManager => GetManager(ref _roleManager);

        internal ActiveDirectoryGroupManager ActiveDirectoryGroupManager => GetManager(ref _activeDirectoryGroupManager);

        internal UserNotificationManager UserNotificationManager => GetManager(ref _userNotificationManager);

        internal MonitorViewManager MonitorViewManager => GetManager(ref _monitorViewManager);

        internal LogDatabasesManager LogDatabasesManager => GetManager(ref _logDatabasesManager);

        internal MonitorAgentManager MonitorAgentManager => GetManager(ref _monitorAgentManager);

        /// <summary>
        /// Creates the manager on first use, with the configuration database and the current user name.
        /// </summary>
        private T GetManager<T>(ref T manager)
        {
            if (manager == null)
                manager = (T)Activator.CreateInstance(typeof(T), GallerelConfigDatabaseConnectionString, currentUserName);

            return manager;
        }

        #endregion

        #region Current user

        protected override void Initialize(HttpControllerContext controllerContext)
        {
            base.Initialize(controllerContext);

            currentUserName = controllerContext.RequestContext.Principal?.Identity?.Name ?? string.Empty;

            if (!string.IsNullOrEmpty(currentUserName))
                ResolveCurrentUser();
        }

        /// <summary>
        /// The stored user, with the roles of its mapped Active Directory groups when the system
        /// parameter UseActiveDirectoryGroups is true; a user who is not stored gets the roles of its
        /// mapped groups alone. Deleted users and deleted roles count as unknown.
        /// </summary>
        private void ResolveCurrentUser()
        {
            List<string> currentUserGroups = null;

            try
            {
                bool useActiveDirectoryGroups = _cache.GetOrAdd("BaseApiController_UseActiveDirectoryGroups",
                    () => bool.Parse(SystemParameterManager.GetByKey(SystemParameterKeys.UseActiveDirectoryGroups).Value));

                if (useActiveDirectoryGroups)
                {
                    currentUserGroups = _cache.GetOrAdd("BaseApiController_CurrentUserGroups_" + currentUserName,
                        () => Roles.GetRolesForUser(currentUserName).ToList(), DateTimeOffset.Now.AddMinutes(2));
                }
            }
            catch (Exception e)
            {
                log.Error("Could not get Active Directory Groups for user " + currentUserName, e);
            }

            currentUser = UserManager.GetByFullName(currentUserName, false);

            if (currentUser != null && currentUser.IsDeleted)
                currentUser = null;

            if (currentUserGroups != null && currentUserGroups.Count > 0)
            {
                var mappedRoles = ActiveDirectoryGroupManager.GetAllActive()
                    .Where(a => currentUserGroups.Any(g => Strings.Compare(g, a.DomainGroupName.Replace(".\\", ""), true)))
                    .SelectMany(a => a.Roles)
                    .ToList();

                if (currentUser != null)
                    mappedRoles.AddRange(currentUser.Roles);
                else if (mappedRoles.Count > 0)
                    currentUser = new User { DomainUserName = currentUserName };

                if (currentUser != null)
                    currentUser.Roles = mappedRoles.Distinct(new Role_Id_Comparer()).ToList();
            }

            if (currentUser == null)
                return;

            var roles = currentUser.Roles.Where(r => !r.IsDeleted).ToList();
            currentUser.Roles = roles;

            CurrentUserIsAdministrator = roles.Any(r => r.RoleId == 0);
            CurrentUserPermissions = roles.Where(r => r.Permissions != null).SelectMany(r => r.Permissions).ToList();
            CurrentUserRepositoryPermissions = CurrentUserPermissions.Where(p => p.ObjectType == PermissionObjectTypes.Repository).ToList();
        }

        /// <summary>
        /// Null when the log view exists and the current user may use it (an administrator, or a
        /// user permitted that view); the view then holds the user's permissions on it. Otherwise the
        /// response to give: 404 for an unknown or deleted view, 401 for one the user may not use.
        /// </summary>
        internal HttpResponseMessage GetLogViewIfUserHaveAccess(int logViewId, out LogView logView)
        {
            logView = LogViewManager.GetById(logViewId);

            if (logView == null || logView.IsDeleted)
                return Response_NotFound("404", "Not Found", $"No Log View with id {logViewId}");

            if (!CurrentUserIsAdministrator && !Permission.IsPermitted(CurrentUserPermissions, PermissionObjectTypes.LogView, logViewId))
                return Response_Unauthorized("401", "Unauthorized", $"You may not use the Log View with id {logViewId}");

            var viewPermissions = PermissionsOnView(CurrentUserPermissions, PermissionObjectTypes.LogView, logViewId);

            // an administrator may use every view, so the reply says so for this one
            logView.UserPermissions = CurrentUserIsAdministrator
                ? viewPermissions.Append(new Permission { ObjectType = PermissionObjectTypes.LogView, ObjectId = logViewId, Permitted = true }).ToList()
                : viewPermissions;
            return null;
        }

        /// <summary>
        /// Null when the monitor view exists and the current user may see it (an administrator, or a
        /// user with one of the view's roles), holds the permission on it when one is named, and the
        /// view shows the resource when one is given; the view then holds the user's permissions on it.
        /// Otherwise the response to give: 404 for an unknown view, a deleted one (unless
        /// includeDeleted) or a resource the view doesn't show, 401 for a view the user may not see, 403 without the permission.
        /// </summary>
        internal HttpResponseMessage GetMonitorViewIfUserHaveAccess(int monitorViewId, out MonitorView monitorView,
            PermissionObjectTypes permission = PermissionObjectTypes.None, int? resourceId = null, bool includeDeleted = false)
        {
            monitorView = MonitorViewManager.GetById(monitorViewId);

            if (monitorView == null || (monitorView.IsDeleted && !includeDeleted))
                return Response_NotFound("404", "Not Found", $"No Monitor View with id {monitorViewId}");

            if (!CurrentUserIsAdministrator && !monitorView.IsUserAllowedAccess(currentUser))
                return Response_Unauthorized("401", "Unauthorized", $"You may not use the Monitor View with id {monitorViewId}");

            var viewPermissions = PermissionsOnView(CurrentUserPermissions, PermissionObjectTypes.MonitorView, monitorViewId);

            if (!CurrentUserIsAdministrator && permission != PermissionObjectTypes.None && !Permission.IsPermitted(viewPermissions, permission, monitorViewId))
                return Response_Error(HttpStatusCode.Forbidden, "403", "Forbidden", $"You have no {permission} permission on the Monitor View with id {monitorViewId}", null);

            if (resourceId.HasValue && !monitorView.IsResourceInMonitorView(ResourceManager, resourceId.Value))
                return Response_NotFound("404", "Not Found", $"The Monitor View with id {monitorViewId} shows no Resource with id {resourceId}");

            // an administrator may use every view, so the reply says so for this one
            monitorView.UserPermissions = CurrentUserIsAdministrator
                ? viewPermissions.Append(new Permission { ObjectType = PermissionObjectTypes.MonitorView, ObjectId = monitorViewId, Permitted = true }).ToList()
                : viewPermissions;
            return null;
        }

        /// <summary>
        /// The permissions on one log or monitor view: the tree without the entries for other views of
        /// that type (and what lies under them), so a child permission counts only under the entry for
        /// this view or a type-wide one.
        /// </summary>
        private static List<Permission> PermissionsOnView(List<Permission> permissions, PermissionObjectTypes viewType, int viewId) =>
            permissions?.Where(p => p.ObjectType != viewType || !p.ObjectId.HasValue || p.ObjectId == viewId)
                .Select(p => new Permission { PermissionId = p.PermissionId, RoleId = p.RoleId, ObjectType = p.ObjectType, ObjectId = p.ObjectId, Permitted = p.Permitted, Permissions = PermissionsOnView(p.Permissions, viewType, viewId) })
                .ToList();

        /// <summary>
        /// Null when the resource exists and the user may reach it: through the monitor view, as
        /// GetMonitorViewIfUserHaveAccess decides with the permission, or without a view as an
        /// administrator (else 401).
        /// </summary>
        internal HttpResponseMessage GetResourceIfUserHaveAccess(int resourceId, int? monitorViewId, PermissionObjectTypes permission, out Resource resource)
        {
            resource = ResourceManager.GetById(resourceId);

            if (resource == null)
                return Response_NotFound("404", "Not Found", $"The provided Resource id '{resourceId}' does not match with any of the existing Resources.");

            if (monitorViewId.HasValue)
                return GetMonitorViewIfUserHaveAccess(monitorViewId.Value, out _, permission, resourceId);

            return CurrentUserIsAdministrator ? null : Response_Unauthorized("401", "Unauthorized", "A Monitor View (monitorViewId) that shows the Resource must be given");
        }

        #endregion

        #region Paging and input

        /// <summary>
        /// False when there is nothing to fetch: no items, a zero page or page size, or a page past
        /// the last one. A page size and page of -1 ask for everything.
        /// </summary>
        internal bool ValidPaginationGetAll(int totalNumberOfItems, int numberOfItems, int page)
        {
            long numberOfItemsUpToPage = (long)numberOfItems * page;

            if (totalNumberOfItems == 0 || numberOfItemsUpToPage == 0)
                return false;

            if (numberOfItemsUpToPage > 0 && numberOfItemsUpToPage - numberOfItems >= totalNumberOfItems && numberOfItems != -1 && page != -1)
                return false;

            return true;
        }

        /// <summary>
        /// The data annotation errors of the item, one Error per broken rule; a null item is one error.
        /// </summary>
        internal List<Error> ValidateItem<T>(T item)
        {
            if (item == null)
                return new List<Error> { new Error { Title = typeof(T).Name, Message = "The request body is missing or could not be read" } };

            var results = new List<ValidationResult>();
            Validator.TryValidateObject(item, new ValidationContext(item, null, null), results, true);

            return results
                .Select(r => new Error { Title = string.Join(", ", r.MemberNames), Message = r.ErrorMessage })
                .ToList();
        }

        #endregion

        #region Other programs and links

        /// <summary>
        /// Logs each plugin file that could not be loaded, once per file, with the action's
        /// correlation id; nothing is thrown.
        /// </summary>
        internal void LogNotLoadedPlugins(LogAuditHelper logAuditHelper, List<PluginLoadingError> notLoadedPlugins)
        {
            foreach (var error in (notLoadedPlugins ?? new List<PluginLoadingError>()).GroupBy(e => e.Filename).Select(g => g.First()))
            {
                log.Fatal($"{logAuditHelper.CorrelationId} Could not load plugin \"{error.Instance}\" from file \"{error.Filename}\"! Error: {error.Exception.Message}", error.Exception);
            }
        }

        /// <summary>
        /// True when the program answers IsAlive; false when it can't be reached or says otherwise.
        /// </summary>
        internal static bool TryGetIsAlive(ApiConnectionManager apiConnectionManager)
        {
            try
            {
                return apiConnectionManager.IsAlive();
            }
            catch (Exception e)
            {
                log.Warn("IsAlive failed", e);
                return false;
            }
        }

        /// <summary>
        /// The base address of the API ("…/api/"): the one the Web Client gives in the
        /// X-Gallerel-WebClient-API header, else this application's.
        /// </summary>
        internal string BaseUrlApiPath
        {
            get
            {
                string apiRoute = Request.Headers.TryGetValues("X-Gallerel-WebClient-API", out var values)
                    ? values.First()
                    : new Uri(Request.RequestUri, (RequestContext.VirtualPathRoot ?? "/").TrimEnd('/') + "/api/").AbsoluteUri;

                return Strings.AddEndingSlashIfNotExistsUri(apiRoute);
            }
        }

        /// <summary>
        /// The API address of a saved item that has one (monitor views), else null.
        /// </summary>
        internal Uri GetHrefForItem(object item)
        {
            if (item is IConfigItem configItem && configItem.GetItemId().HasValue && configItem.GetConfigItemType() == ConfigItemTypes.MonitorView)
                return new Uri($"{BaseUrlApiPath}{MonitorViewsController.RoutePrefix}/{configItem.GetItemId()}", UriKind.RelativeOrAbsolute);

            return null;
        }

        /// <summary>
        /// The numbers of a comma-separated list ("3,7"); an empty or missing list gives none.
        /// </summary>
        internal List<int> GetIntListFromString(string commaSeparatedIds)
        {
            return string.IsNullOrWhiteSpace(commaSeparatedIds)
                ? new List<int>()
                : commaSeparatedIds.Split(',').Select(id => int.Parse(id.Trim())).ToList();
        }

        /// <summary>
        /// The numbers of a comma-separated list; an entry that is not a number adds an error named
        /// after the list, and the list is then empty.
        /// </summary>
        internal List<int> VerifyInputIdList(string ids, string name, List<Error> errors)
        {
            try
            {
                return GetIntListFromString(ids);
            }
            catch (FormatException)
            {
                errors.Add(new Error { Title = name, Message = $"{name} should be a comma separated list of ids" });
                return new List<int>();
            }
        }

        /// <summary>
        /// The custom metadata filters of a JSON list; none when there is no text.
        /// </summary>
        internal List<CustomMetaDataFilter> GetCustomMetaDataFiltersFromString(string json)
        {
            return string.IsNullOrWhiteSpace(json) ? new List<CustomMetaDataFilter>() : JsonConvert.DeserializeObject<List<CustomMetaDataFilter>>(json);
        }

        /// <summary>
        /// Whether the repository uses contracts (the system parameter UseContracts).
        /// </summary>
        internal bool _useContracts => _cache.GetOrAdd("BaseApiController_UseContracts",
            () => bool.Parse(SystemParameterManager.GetByKey(SystemParameterKeys.UseContracts).Value), DateTimeOffset.Now.AddMinutes(15));

        #endregion

        #region Collections

        internal Collection CreateCollection_SingleOk(object data)
        {
            return new Collection
            {
                Href = Request?.RequestUri,
                Version = _version,
                Items = new List<Item> { new Item { Data = data } }
            };
        }

        internal Collection CreateCollection_MultiOk(IEnumerable items)
        {
            return new Collection
            {
                Href = Request?.RequestUri,
                Version = _version,
                Items = items.Cast<object>().Select(i => new Item { Data = i }).ToList()
            };
        }

        internal Collection CreateCollection_MultiOk(IEnumerable items, int totalItems, int currentPage, int numberOfItemsPerPage)
        {
            var collection = CreateCollection_MultiOk(items);

            collection.Pagination = new Pagination
            {
                Page = currentPage,
                NumberOfItems = numberOfItemsPerPage,
                TotalNumberOfItemsAvailable = totalItems
            };

            return collection;
        }

        /// <summary>
        /// As CreateCollection_MultiOk, with links to the first, previous, next and last page (a page
        /// size of -1 is one page).
        /// </summary>
        internal Collection CreateCollection_MultiOk_WithLinks<T>(IEnumerable<T> items, int totalItems, int currentPage, int numberOfItemsPerPage)
        {
            var collection = CreateCollection_MultiOk(items, totalItems, currentPage, numberOfItemsPerPage);
            collection.Links = new List<Link>();

            if (Request == null || numberOfItemsPerPage <= 0 || currentPage <= 0)
                return collection;

            int lastPage = Math.Max(1, (totalItems + numberOfItemsPerPage - 1) / numberOfItemsPerPage);

            collection.Links.Add(PageLink("first", 1, numberOfItemsPerPage));
            if (currentPage > 1)
                collection.Links.Add(PageLink("prev", Math.Min(currentPage - 1, lastPage), numberOfItemsPerPage));
            if (currentPage < lastPage)
                collection.Links.Add(PageLink("next", currentPage + 1, numberOfItemsPerPage));
            collection.Links.Add(PageLink("last", lastPage, numberOfItemsPerPage));

            return collection;
        }

        private Link PageLink(string rel, int page, int numberOfItems)
        {
            var query = Request.GetQueryNameValuePairs()
                .Where(p => !string.Equals(p.Key, "page", StringComparison.OrdinalIgnoreCase) && !string.Equals(p.Key, "numberOfItems", StringComparison.OrdinalIgnoreCase))
                .Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value))
                .Concat(new[] { "numberOfItems=" + numberOfItems, "page=" + page });

            var builder = new UriBuilder(Request.RequestUri) { Query = string.Join("&", query) };

            return new Link { Rel = rel, Href = builder.Uri };
        }

        internal static Dictionary<string, string> CreateHeaderUnfilteredNumberOfItems(int unfilteredNumberOfItems)
        {
            return new Dictionary<string, string> { { UnfilteredNumberOfItemsHeader, unfilteredNumberOfItems.ToString() } };
        }

        #endregion

        #region Responses

        internal HttpResponseMessage Response_Ok(Collection collection)
        {
            return Reply(HttpStatusCode.OK, collection);
        }

        internal HttpResponseMessage Response_Created(Collection collection)
        {
            return Reply(HttpStatusCode.Created, collection);
        }

        /// <summary>
        /// 200 with an ETag of the body and the given headers, or 304 when the request's If-None-Match
        /// holds that ETag.
        /// </summary>
        internal HttpResponseMessage Response_Ok_WithEtag(Collection collection, Dictionary<string, string> eTag = null)
        {
            var envelope = Envelope(collection);
            string body = JsonConvert.SerializeObject(envelope, Configuration?.Formatters.JsonFormatter.SerializerSettings ?? new JsonSerializerSettings());

            string hash;
            using (var md5 = MD5.Create())
                hash = Convert.ToBase64String(md5.ComputeHash(Encoding.UTF8.GetBytes(body)));

            var entityTag = new EntityTagHeaderValue("\"" + hash + "\"");

            HttpResponseMessage response = Request.Headers.IfNoneMatch.Any(t => t.Tag == entityTag.Tag)
                ? Request.CreateResponse(HttpStatusCode.NotModified)
                : Request.CreateResponse(HttpStatusCode.OK, envelope);

            response.Headers.ETag = entityTag;

            if (eTag != null)
            {
                foreach (var header in eTag)
                    response.Headers.Add(header.Key, header.Value);
            }

            return response;
        }

        internal HttpResponseMessage Response_NotFound(string code, string title, string message, List<Error> errors = null)
        {
            return Response_Error(HttpStatusCode.NotFound, code, title, message, errors);
        }

        internal HttpResponseMessage Response_BadRequest(string code, string title, string message, List<Error> errors = null)
        {
            return Response_Error(HttpStatusCode.BadRequest, code, title, message, errors);
        }

        internal HttpResponseMessage Response_InternalServerError(string code, string title, string message, List<Error> errors = null)
        {
            return Response_Error(HttpStatusCode.InternalServerError, code, title, message, errors);
        }

        internal HttpResponseMessage Response_Unauthorized(string code, string title, string message, List<Error> errors = null)
        {
            return Response_Error(HttpStatusCode.Unauthorized, code, title, message, errors);
        }

        internal HttpResponseMessage Response_Forbidden(string code, string title, string message, List<Error> errors = null)
        {
            return Response_Error(HttpStatusCode.Forbidden, code, title, message, errors);
        }

        internal HttpResponseMessage Response_ServiceUnavailable(string code, string title, string message, List<Error> errors = null)
        {
            return Response_Error(HttpStatusCode.ServiceUnavailable, code, title, message, errors);
        }

        internal HttpResponseMessage Response_NotImplemented(string code, string title, string message, List<Error> errors = null)
        {
            return Response_Error(HttpStatusCode.NotImplemented, code, title, message, errors);
        }

        /// <summary>
        /// 500 with the message and the exception's messages; the exception is logged.
        /// </summary>
        internal HttpResponseMessage Response_Exception(Exception exception, string message)
        {
            log.Error(message, exception);

            var messages = new List<string> { message };
            for (var e = exception; e != null; e = e.InnerException)
                messages.Add(e.Message);

            return Response_Error(HttpStatusCode.InternalServerError, "500", "Internal Server Error", string.Join("\r\n", messages), null);
        }

        /// <summary>
        /// A failed call to another program: its status code, with the message and what it answered.
        /// </summary>
        internal HttpResponseMessage Response_Exception(ApiResponse response, string message)
        {
            log.Error(message, response.Exception);

            return Response_Error(response.StatusCode == 0 ? HttpStatusCode.InternalServerError : response.StatusCode, ((int)response.StatusCode).ToString(), message,
                string.Join("\r\n", new[] { response.Exception?.Message, response.Body }.Where(m => !string.IsNullOrEmpty(m)).Distinct()), null);
        }

        /// <summary>
        /// The JSON text as it is, with the status code.
        /// </summary>
        internal HttpResponseMessage Response_Json(HttpStatusCode statusCode, string json)
        {
            return new HttpResponseMessage(statusCode)
            {
                RequestMessage = Request,
                Content = new StringContent(json, Encoding.UTF8, "application/json")
            };
        }

        /// <summary>
        /// The stream as the JSON body, with the status code.
        /// </summary>
        internal HttpResponseMessage Response_Json(HttpStatusCode statusCode, HttpRequestMessage request, Stream json)
        {
            var content = new StreamContent(json);
            content.Headers.ContentType = new MediaTypeHeaderValue("application/json") { CharSet = "utf-8" };

            return new HttpResponseMessage(statusCode) { RequestMessage = request, Content = content };
        }

        /// <summary>
        /// The stream as a file download (or shown in the browser when inline).
        /// </summary>
        internal HttpResponseMessage Response_File(Stream stream, string contentType, string fileName, bool inline = false)
        {
            var content = new StreamContent(stream);
            content.Headers.ContentType = new MediaTypeHeaderValue(string.IsNullOrEmpty(contentType) ? "application/octet-stream" : contentType);
            content.Headers.ContentDisposition = new ContentDispositionHeaderValue(inline ? "inline" : "attachment") { FileName = fileName };

            return new HttpResponseMessage(HttpStatusCode.OK) { RequestMessage = Request, Content = content };
        }

        /// <summary>
        /// Errors go in the envelope's Error, the detailed ones one per item.
        /// </summary>
        private HttpResponseMessage Response_Error(HttpStatusCode statusCode, string code, string title, string message, List<Error> errors)
        {
            var collection = new Collection
            {
                Error = new Error { Code = code, Title = title, Message = message },
                Items = errors?.Select(e => new Item { Data = e }).ToList()
            };

            return Reply(statusCode, collection);
        }

        private HttpResponseMessage Reply(HttpStatusCode statusCode, Collection collection)
        {
            return Request.CreateResponse(statusCode, Envelope(collection));
        }

        private ApiCollection Envelope(Collection collection)
        {
            collection.Href = collection.Href ?? Request?.RequestUri;
            collection.Version = collection.Version ?? _version;

            return new ApiCollection { Collection = collection };
        }

        #endregion
    }
}
