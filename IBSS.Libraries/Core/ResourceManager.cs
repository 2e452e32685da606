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
        private static readonly string[] OrderColumns = { "Name", "Description", "StatusCode", "LogText" };

        public ResourceManager(string connectionString, string userName) : base(connectionString, userName)
        {
        }

        public int CountAll(string filter, List<MonitorStatusCode> statusCodes, List<int> monitorAgentIds, List<int> categoryIds, List<int> applicationIds,
            List<AutoHealingState> autoHealingStates, List<CustomMetaDataFilter> customMetaDataFilters, bool includeDeleted) =>
            Count(filter, statusCodes, monitorAgentIds, categoryIds, applicationIds, autoHealingStates, customMetaDataFilters, includeDeleted);

        /// <summary>
        /// As CountAll, without the deleted resources.
        /// </summary>
        public int CountAllActive(string filter, List<MonitorStatusCode> statusCodes, List<int> monitorAgentIds, List<int> categoryIds, List<int> applicationIds,
            List<AutoHealingState> autoHealingStates, List<CustomMetaDataFilter> customMetaDataFilters, bool includeDeleted) =>
            Count(filter, statusCodes, monitorAgentIds, categoryIds, applicationIds, autoHealingStates, customMetaDataFilters, false);

        public List<Resource> GetAll(int numberOfItems, int page, string filter, List<MonitorStatusCode> statusCodes, List<int> monitorAgentIds, List<int> categoryIds,
            List<int> applicationIds, List<AutoHealingState> autoHealingStates, List<CustomMetaDataFilter> customMetaDataFilters, string orderBy) =>
            Page(numberOfItems, page, filter, statusCodes, monitorAgentIds, categoryIds, applicationIds, autoHealingStates, customMetaDataFilters, true, orderBy);

        public List<Resource> GetAllActive(int numberOfItems, int page, string filter, List<MonitorStatusCode> statusCodes, List<int> monitorAgentIds, List<int> categoryIds,
            List<int> applicationIds, List<AutoHealingState> autoHealingStates, List<CustomMetaDataFilter> customMetaDataFilters, string orderBy) =>
            Page(numberOfItems, page, filter, statusCodes, monitorAgentIds, categoryIds, applicationIds, autoHealingStates, customMetaDataFilters, false, orderBy);

        public int CountByMonitorAgentId(int monitorAgentId) => Count(null, null, new List<int> { monitorAgentId }, null, null, null, null, true);

        public int CountActiveByMonitorAgentId(int monitorAgentId) => Count(null, null, new List<int> { monitorAgentId }, null, null, null, null, false);

        /// <summary>
        /// A page of the resources (not deleted) the service runs on; with role ids, only those in a
        /// monitor view of one of the roles (null: all).
        /// </summary>
        public List<Resource> GetAllResourcesByServiceId(List<int> roleIds, int serviceId, int numberOfItems, int page) =>
            Related("ResourceInService", "ServiceId", serviceId, roleIds, numberOfItems, page);

        public List<Resource> GetAllResourcesByContractId(List<int> roleIds, int contractId, int numberOfItems, int page) =>
            Related("ResourceInContract", "ContractId", contractId, roleIds, numberOfItems, page);

        /// <summary>
        /// Sets on each resource the number of monitor views that hold it.
        /// </summary>
        public List<Resource> MonitorViewsCount(List<Resource> resources)
        {
            using (var connection = Open())
            {
                var counts = connection.Query<(int ResourceId, int Count)>("SELECT ResourceId, COUNT(*) FROM ResourceInMonitorView WHERE ResourceId IN @ids GROUP BY ResourceId",
                    new { ids = resources.Select(r => r.ResourceId) }).ToDictionary(c => c.ResourceId, c => c.Count);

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
            var where = new List<string> { "1 = 1" };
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
            if (autoHealingStates != null && autoHealingStates.Count > 0)
            {
                where.Add("ResourceId IN (SELECT ResourceId FROM AutoHealing WHERE IsDeleted = 0 AND State IN @autoHealingStates)");
                parameters.Add("autoHealingStates", autoHealingStates.Select(s => (int)s).ToList());
            }

            if (!includeDeleted)
                where.Add("IsDeleted = 0");

            if (!string.IsNullOrEmpty(filter))
            {
                where.Add("(Name LIKE '%' || @resourceFilter || '%' OR Description LIKE '%' || @resourceFilter || '%')");
                parameters.Add("resourceFilter", filter);
            }

            return where;
        }

        private List<string> Conditions(string filter, List<MonitorStatusCode> statusCodes, List<int> monitorAgentIds, List<int> categoryIds, List<int> applicationIds,
            List<AutoHealingState> autoHealingStates, List<CustomMetaDataFilter> customMetaDataFilters, bool includeDeleted, DynamicParameters parameters)
        {
            var where = Where(filter, statusCodes, monitorAgentIds, categoryIds, applicationIds, autoHealingStates, includeDeleted, parameters);
            int n = 0;
            foreach (var customMetaDataFilter in customMetaDataFilters ?? new List<CustomMetaDataFilter>())
            {
                parameters.Add($"rf{n}", customMetaDataFilter.Id);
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

        private List<Resource> Related(string linkTable, string itemColumn, int itemId, List<int> roleIds, int numberOfItems, int page)
        {
            var parameters = new DynamicParameters(new { itemId, roleIds });
            var where = new List<string> { "IsDeleted = 0", $"ResourceId IN (SELECT ResourceId FROM {linkTable} WHERE {itemColumn} = @itemId)" };
            if (roleIds != null)
                where.Add("ResourceId IN (SELECT m.ResourceId FROM ResourceInMonitorView m JOIN MonitorViewInRole r ON r.MonitorViewId = m.MonitorViewId WHERE r.RoleId IN @roleIds)");

            using (var connection = Open())
                return SelectPage<Resource>(connection, "Resource", where, parameters, null, new string[0], null, new string[0], "Name COLLATE NOCASE", numberOfItems, page);
        }
    }
}
