/*
 * Reads and writes the monitored resources: counts and pages of them by filters, by monitor view,
 * by monitor agent, or by a related service or contract; a single resource; and the fields an
 * administrator may change. Each filtered read builds its SQL conditions and one DynamicParameters
 * together: Where adds plain filters, Conditions adds custom metadata, and ViewConditions adds
 * view membership and log text. The result goes to the inherited Count or SelectPage. Single
 * resources and view pages then pass through WithReferences, which fills in agent, category,
 * application and article count. Plain pages from Page and Related do not.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dapper;
using Gallerel.Model.Config;

namespace IBSS.Libraries.Core
{
    /// <summary>
    /// The monitored resources (queues, folders, ports, ...) of the monitor agents.
    /// </summary>
    public class ResourceManager : ConfigDatabaseManager
    {
        /// <summary>
        /// Column list passed to SelectPage together with the caller's orderBy; when no order is
        /// given, the default is the name compared without regard to case.
        /// </summary>
        private static readonly string[] OrderColumns = { "Name", "Description", "StatusCode", "LogText" };

        public ResourceManager(string connectionString, string userName) : base(connectionString, userName)
        {
        }

        /// <summary>
        /// includeDeleted is passed through unchanged, so the caller decides whether deleted
        /// resources count.
        /// </summary>
        public int CountAll(string filter, List<MonitorStatusCode> statusCodes, List<int> monitorAgentIds, List<int> categoryIds, List<int> applicationIds,
            List<AutoHealingState> autoHealingStates, List<CustomMetaDataFilter> customMetaDataFilters, bool includeDeleted) =>
            Count(filter, statusCodes, monitorAgentIds, categoryIds, applicationIds, autoHealingStates, customMetaDataFilters, includeDeleted);

        /// <summary>
        /// As CountAll, without the deleted resources.
        /// </summary>
        public int CountAllActive(string filter, List<MonitorStatusCode> statusCodes, List<int> monitorAgentIds, List<int> categoryIds, List<int> applicationIds,
            List<AutoHealingState> autoHealingStates, List<CustomMetaDataFilter> customMetaDataFilters, bool includeDeleted) =>
            Count(filter, statusCodes, monitorAgentIds, categoryIds, applicationIds, autoHealingStates, customMetaDataFilters, false);

        /// <summary>
        /// Includes deleted resources. The page is not passed through WithReferences, so monitor
        /// agent, category, application and article count are not filled in.
        /// </summary>
        public List<Resource> GetAll(int numberOfItems, int page, string filter, List<MonitorStatusCode> statusCodes, List<int> monitorAgentIds, List<int> categoryIds,
            List<int> applicationIds, List<AutoHealingState> autoHealingStates, List<CustomMetaDataFilter> customMetaDataFilters, string orderBy) =>
            Page(numberOfItems, page, filter, statusCodes, monitorAgentIds, categoryIds, applicationIds, autoHealingStates, customMetaDataFilters, true, orderBy);

        /// <summary>
        /// As GetAll, but with deleted resources left out.
        /// </summary>
        public List<Resource> GetAllActive(int numberOfItems, int page, string filter, List<MonitorStatusCode> statusCodes, List<int> monitorAgentIds, List<int> categoryIds,
            List<int> applicationIds, List<AutoHealingState> autoHealingStates, List<CustomMetaDataFilter> customMetaDataFilters, string orderBy) =>
            Page(numberOfItems, page, filter, statusCodes, monitorAgentIds, categoryIds, applicationIds, autoHealingStates, customMetaDataFilters, false, orderBy);

        /// <summary>
        /// The resource with its monitor agent, category and application (id and name), or null.
        /// </summary>
        public Resource GetById(int id)
        {
            // The query returns at most one row. WithReferences fills it in, and FirstOrDefault
            // turns an empty result into null.
            using (var connection = Open())
                return WithReferences(connection, connection.Query<Resource>("SELECT * FROM Resource WHERE ResourceId = @id", new { id }).ToList()).FirstOrDefault();
        }

        /// <summary>
        /// Writes what an administrator may change of a resource (its description, web site, artifact
        /// renaming, expected states and custom metadata); the rest comes from its monitor agent.
        /// Null when there is no such resource.
        /// </summary>
        public Resource Save(Resource resource, Guid correlationId)
        {
            // The update and the custom metadata are written in one transaction. On the early
            // return, the transaction is disposed without a commit, so the update is rolled back.
            using (var connection = Open())
            using (var transaction = connection.BeginTransaction())
            {
                // Only these columns are written; name, status and log text are left as they are.
                // ChangedBy and Changed are stamped with the manager's user and the current UTC
                // time.
                int changed = connection.Execute("UPDATE Resource SET Description = @Description, WebSite = @WebSite, ArtifactRenaming = @ArtifactRenaming, " +
                    "ExpectedOkStatusCode = @ExpectedOkStatusCode, ExpectedWarningStatusCode = @ExpectedWarningStatusCode, ExpectedErrorStatusCode = @ExpectedErrorStatusCode, " +
                    "ExpectedUnavailableStatusCode = @ExpectedUnavailableStatusCode, ChangedBy = @user, Changed = @now WHERE ResourceId = @ResourceId",
                    new
                    {
                        resource.Description, resource.WebSite, resource.ArtifactRenaming, resource.ExpectedOkStatusCode, resource.ExpectedWarningStatusCode,
                        resource.ExpectedErrorStatusCode, resource.ExpectedUnavailableStatusCode, user = UserName, now = DateTime.UtcNow, resource.ResourceId
                    }, transaction);
                // No row changed when no resource has this id. A null ResourceId also changes no
                // row, because "= NULL" matches nothing, so .Value below is never reached with
                // null.
                if (changed == 0)
                    return null;

                // When CustomMetaDatas is null, the stored metadata is left untouched.
                if (resource.CustomMetaDatas != null)
                    CustomMetaDataManager.SaveForItem(connection, CustomMetaDataRepositoryTypes.Resource, resource.ResourceId.Value, resource.CustomMetaDatas);

                // Commits only after both the row and the metadata are written.
                transaction.Commit();
            }

            // Rereads the resource through GetById on a new connection after the commit, so the
            // result shows the stored state with its references.
            return GetById(resource.ResourceId.Value);
        }

        /// <summary>
        /// The resources (not deleted) the monitor view shows.
        /// </summary>
        public List<Resource> GetAllByMessageViewId(int messageviewid) =>
            PageOfView(messageviewid, -1, -1, null, null, null, null, null, null, null, null, null);

        /// <summary>
        /// Uses the same ViewConditions as GetByMonitorViewId, so the count matches the pages.
        /// Deleted resources are never counted here.
        /// </summary>
        public int CountByMonitorViewId(int monitorViewId, string filter, string logText, List<MonitorStatusCode> statusCodes, List<int> monitorAgentIds, List<int> categoryIds,
            List<int> applicationIds, List<AutoHealingState> autoHealingStates, List<CustomMetaDataFilter> customMetaDataFilters)
        {
            var parameters = new DynamicParameters();
            var where = ViewConditions(monitorViewId, filter, logText, statusCodes, monitorAgentIds, categoryIds, applicationIds, autoHealingStates, customMetaDataFilters, parameters);

            using (var connection = Open())
                return Count(connection, "Resource", where, parameters, null, new string[0]);
        }

        /// <summary>
        /// A page of the resources (not deleted) the monitor view shows, with their monitor agent,
        /// category and application; the filters as in CountByMonitorViewId, logText a part of the
        /// resource's log text.
        /// </summary>
        public List<Resource> GetByMonitorViewId(int monitorViewId, int numberOfItems, int page, string filter, string logText, List<MonitorStatusCode> statusCodes,
            List<int> monitorAgentIds, List<int> categoryIds, List<int> applicationIds, List<AutoHealingState> autoHealingStates, List<CustomMetaDataFilter> customMetaDataFilters, string orderBy) =>
            PageOfView(monitorViewId, numberOfItems, page, filter, logText, statusCodes, monitorAgentIds, categoryIds, applicationIds, autoHealingStates, customMetaDataFilters, orderBy);

        /// <summary>
        /// True when a monitor view of one of the roles shows the resource.
        /// </summary>
        public bool IsInMonitorViewOfRoles(int resourceId, List<int> roleIds)
        {
            // Counts the links from the resource to non-deleted monitor views that are linked to
            // any of the roles; any count above zero gives true.
            using (var connection = Open())
                return connection.ExecuteScalar<int>("SELECT COUNT(*) FROM MonitorViewResource m JOIN MonitorViewInRole r ON r.MonitorViewId = m.MonitorViewId " +
                    "JOIN MonitorView v ON v.MonitorViewId = m.MonitorViewId WHERE m.ResourceId = @resourceId AND r.RoleId IN @roleIds AND v.IsDeleted = 0", new { resourceId, roleIds }) > 0;
        }

        /// <summary>
        /// Combines the general filters (always without deleted resources), membership in the view,
        /// and, when given, a part of the log text.
        /// </summary>
        private List<string> ViewConditions(int monitorViewId, string filter, string logText, List<MonitorStatusCode> statusCodes, List<int> monitorAgentIds, List<int> categoryIds,
            List<int> applicationIds, List<AutoHealingState> autoHealingStates, List<CustomMetaDataFilter> customMetaDataFilters, DynamicParameters parameters)
        {
            var where = Conditions(filter, statusCodes, monitorAgentIds, categoryIds, applicationIds, autoHealingStates, customMetaDataFilters, false, parameters);
            where.Add("ResourceId IN (SELECT ResourceId FROM MonitorViewResource WHERE MonitorViewId = @monitorViewId)");
            parameters.Add("monitorViewId", monitorViewId);

            // A null or empty logText adds no condition.
            if (!string.IsNullOrEmpty(logText))
            {
                where.Add("LogText LIKE '%' || @logText || '%'");
                parameters.Add("logText", logText);
            }

            return where;
        }

        /// <summary>
        /// GetAllByMessageViewId calls this with -1 for numberOfItems and page and null for every
        /// filter and the order.
        /// </summary>
        private List<Resource> PageOfView(int monitorViewId, int numberOfItems, int page, string filter, string logText, List<MonitorStatusCode> statusCodes,
            List<int> monitorAgentIds, List<int> categoryIds, List<int> applicationIds, List<AutoHealingState> autoHealingStates, List<CustomMetaDataFilter> customMetaDataFilters, string orderBy)
        {
            var parameters = new DynamicParameters();
            var where = ViewConditions(monitorViewId, filter, logText, statusCodes, monitorAgentIds, categoryIds, applicationIds, autoHealingStates, customMetaDataFilters, parameters);

            // References are loaded after paging, so only for the resources on the page.
            using (var connection = Open())
                return WithReferences(connection, SelectPage<Resource>(connection, "Resource", where, parameters, null, new string[0], orderBy, OrderColumns, "Name COLLATE NOCASE", numberOfItems, page));
        }

        /// <summary>
        /// Sets on each resource its monitor agent, category and application (the agent without its
        /// connection) and the number of its articles.
        /// </summary>
        private static List<Resource> WithReferences(System.Data.IDbConnection connection, List<Resource> resources)
        {
            var ids = resources.Select(r => r.ResourceId).ToList();
            // Reads the three reference ids of all the resources in one query and keys them by
            // resource id for the loop below.
            var references = connection.Query<(int ResourceId, int? MonitorAgentId, int? CategoryId, int? ApplicationId)>(
                "SELECT ResourceId, MonitorAgentId, CategoryId, ApplicationId FROM Resource WHERE ResourceId IN @ids", new { ids }).ToDictionary(r => r.ResourceId);

            // Loads one referenced row by id from the table whose id column is the table name plus
            // "Id". A null id returns default without running a query.
            T Item<T>(string table, int? id, string columns = "*") =>
                id == null ? default : connection.QueryFirstOrDefault<T>($"SELECT {columns} FROM {table} WHERE {table}Id = @id", new { id });

            // Each resource costs up to four more queries. For example, 20 resources with all
            // three references set take 1 + 20 × 4 = 81 queries in total.
            foreach (var resource in resources)
            {
                var reference = references[resource.ResourceId.Value];
                // Only the listed agent columns are read; other properties of the agent keep their
                // default values.
                resource.MonitorAgent = Item<MonitorAgent>("MonitorAgent", reference.MonitorAgentId,
                    "MonitorAgentId, Name, Description, WebSite, ArtifactRenaming, IsAlive, Server, Environment, Version, AgentType, IsDeleted");
                resource.Category = Item<Category>("Category", reference.CategoryId);
                resource.Application = Item<Application>("Application", reference.ApplicationId);
                // Counts the non-deleted articles that match ArticleManager.OfResource, which
                // takes the resource id as @resourceId.
                resource.ArticleCount = connection.ExecuteScalar<int>($"SELECT COUNT(*) FROM Article WHERE IsDeleted = 0 AND {ArticleManager.OfResource}", new { resourceId = resource.ResourceId });
            }

            return resources;
        }

        /// <summary>
        /// Counts deleted resources too. CountActiveByMonitorAgentId below counts only the
        /// non-deleted ones.
        /// </summary>
        public int CountByMonitorAgentId(int monitorAgentId) => Count(null, null, new List<int> { monitorAgentId }, null, null, null, null, true);

        public int CountActiveByMonitorAgentId(int monitorAgentId) => Count(null, null, new List<int> { monitorAgentId }, null, null, null, null, false);

        /// <summary>
        /// A page of the resources (not deleted) the service runs on; with role ids, only those in a
        /// monitor view of one of the roles (null: all).
        /// </summary>
        public List<Resource> GetAllResourcesByServiceId(List<int> roleIds, int serviceId, int numberOfItems, int page) =>
            Related("ResourceInService", "ServiceId", serviceId, roleIds, numberOfItems, page);

        /// <summary>
        /// As GetAllResourcesByServiceId, but through the ResourceInContract link table.
        /// </summary>
        public List<Resource> GetAllResourcesByContractId(List<int> roleIds, int contractId, int numberOfItems, int page) =>
            Related("ResourceInContract", "ContractId", contractId, roleIds, numberOfItems, page);

        /// <summary>
        /// Sets on each resource the number of monitor views that hold it.
        /// </summary>
        public List<Resource> MonitorViewsCount(List<Resource> resources)
        {
            using (var connection = Open())
            {
                // One grouped query counts the links of all the given resources at once.
                var counts = connection.Query<(int ResourceId, int Count)>("SELECT ResourceId, COUNT(*) FROM MonitorViewResource WHERE ResourceId IN @ids GROUP BY ResourceId",
                    new { ids = resources.Select(r => r.ResourceId) }).ToDictionary(c => c.ResourceId, c => c.Count);

                // Resources without a link row get 0. For example, links (1, view A), (1, view B)
                // and (2, view A) give resource 1 a count of 2, resource 2 a count of 1, and
                // resource 3 a count of 0.
                foreach (var resource in resources)
                    resource.MonitorViewsCount = counts.TryGetValue(resource.ResourceId.Value, out int count) ? count : 0;
            }

            return resources;
        }

        /// <summary>
        /// The conditions on Resource for the filters that are given (null or empty lists are not
        /// used); all must hold.
        /// </summary>
        internal static List<string> Where(string filter, List<MonitorStatusCode> statusCodes, List<int> monitorAgentIds, List<int> categoryIds, List<int> applicationIds,
            List<AutoHealingState> autoHealingStates, bool includeDeleted, DynamicParameters parameters)
        {
            // "1 = 1" is always true and keeps at least one condition in the list, so with no
            // filters and includeDeleted set, every row matches.
            var where = new List<string> { "1 = 1" };
            // A null or empty list adds nothing. Values go through Convert.ToInt32, so enum values
            // such as status codes are sent as their numbers.
            void In<T>(string column, List<T> values, string name)
            {
                if (values == null || values.Count == 0) return;
                where.Add($"{column} IN @{name}");
                parameters.Add(name, values.Select(v => Convert.ToInt32(v)).ToList());
            }

            In("StatusCode", statusCodes, "statusCodes");
            In("MonitorAgentId", monitorAgentIds, "monitorAgentIds");
            In("CategoryId", categoryIds, "categoryIds");
            In("ApplicationId", applicationIds, "applicationIds");
            // Keeps resources that have a non-deleted AutoHealing row in any of the given states.
            if (autoHealingStates != null && autoHealingStates.Count > 0)
            {
                where.Add("ResourceId IN (SELECT ResourceId FROM AutoHealing WHERE IsDeleted = 0 AND State IN @autoHealingStates)");
                parameters.Add("autoHealingStates", autoHealingStates.Select(s => (int)s).ToList());
            }

            if (!includeDeleted)
                where.Add("IsDeleted = 0");

            // The text must appear in the name or in the description; both use the same parameter.
            if (!string.IsNullOrEmpty(filter))
            {
                where.Add("(Name LIKE '%' || @resourceFilter || '%' OR Description LIKE '%' || @resourceFilter || '%')");
                parameters.Add("resourceFilter", filter);
            }

            return where;
        }

        /// <summary>
        /// Adds one EXISTS condition per custom metadata filter, and all of them must hold. The
        /// parameters are numbered rf0, rf0v, rf1 and so on, so they never clash. Unlike the
        /// comma-split ContainsOr filters in RepositoryItemManager, each value is matched as one
        /// piece of text.
        /// </summary>
        private List<string> Conditions(string filter, List<MonitorStatusCode> statusCodes, List<int> monitorAgentIds, List<int> categoryIds, List<int> applicationIds,
            List<AutoHealingState> autoHealingStates, List<CustomMetaDataFilter> customMetaDataFilters, bool includeDeleted, DynamicParameters parameters)
        {
            var where = Where(filter, statusCodes, monitorAgentIds, categoryIds, applicationIds, autoHealingStates, includeDeleted, parameters);
            int n = 0;
            foreach (var customMetaDataFilter in customMetaDataFilters ?? new List<CustomMetaDataFilter>())
            {
                parameters.Add($"rf{n}", customMetaDataFilter.Id);
                // A null value becomes an empty string, and LIKE '%%' matches any value, so such a
                // filter only requires the resource to have some value for that metadata.
                parameters.Add($"rf{n}v", customMetaDataFilter.Value ?? string.Empty);
                where.Add($"EXISTS (SELECT 1 FROM CustomMetaDataValue v WHERE v.RepositoryType = {(int)CustomMetaDataRepositoryTypes.Resource} AND v.ItemId = Resource.ResourceId " +
                    $"AND v.CustomMetaDataId = @rf{n} AND v.Value LIKE '%' || @rf{n}v || '%')");
                n++;
            }

            return where;
        }

        private int Count(string filter, List<MonitorStatusCode> statusCodes, List<int> monitorAgentIds, List<int> categoryIds, List<int> applicationIds,
            List<AutoHealingState> autoHealingStates, List<CustomMetaDataFilter> customMetaDataFilters, bool includeDeleted)
        {
            var parameters = new DynamicParameters();
            var where = Conditions(filter, statusCodes, monitorAgentIds, categoryIds, applicationIds, autoHealingStates, customMetaDataFilters, includeDeleted, parameters);

            using (var connection = Open())
                return Count(connection, "Resource", where, parameters, null, new string[0]);
        }

        private List<Resource> Page(int numberOfItems, int page, string filter, List<MonitorStatusCode> statusCodes, List<int> monitorAgentIds, List<int> categoryIds,
            List<int> applicationIds, List<AutoHealingState> autoHealingStates, List<CustomMetaDataFilter> customMetaDataFilters, bool includeDeleted, string orderBy)
        {
            var parameters = new DynamicParameters();
            var where = Conditions(filter, statusCodes, monitorAgentIds, categoryIds, applicationIds, autoHealingStates, customMetaDataFilters, includeDeleted, parameters);

            using (var connection = Open())
                return SelectPage<Resource>(connection, "Resource", where, parameters, null, new string[0], orderBy, OrderColumns, "Name COLLATE NOCASE", numberOfItems, page);
        }

        /// <summary>
        /// Always leaves out deleted resources and keeps those linked to the item through the link
        /// table. When roleIds is null there is no role restriction; otherwise a resource must be
        /// in a monitor view linked to one of the roles.
        /// </summary>
        private List<Resource> Related(string linkTable, string itemColumn, int itemId, List<int> roleIds, int numberOfItems, int page)
        {
            var parameters = new DynamicParameters(new { itemId, roleIds });
            var where = new List<string> { "IsDeleted = 0", $"ResourceId IN (SELECT ResourceId FROM {linkTable} WHERE {itemColumn} = @itemId)" };
            if (roleIds != null)
                where.Add("ResourceId IN (SELECT m.ResourceId FROM MonitorViewResource m JOIN MonitorViewInRole r ON r.MonitorViewId = m.MonitorViewId WHERE r.RoleId IN @roleIds)");

            // No orderBy is passed, so the page is always sorted by name without regard to case.
            using (var connection = Open())
                return SelectPage<Resource>(connection, "Resource", where, parameters, null, new string[0], null, new string[0], "Name COLLATE NOCASE", numberOfItems, page);
        }
    }
}
