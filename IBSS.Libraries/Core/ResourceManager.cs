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
        public ResourceManager(string connectionString, string userName) : base(connectionString, userName)
        {
        }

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
        public void MonitorViewsCount(List<Resource> resources)
        {
            using (var connection = Open())
            {
                var counts = connection.Query<(int ResourceId, int Count)>("SELECT ResourceId, COUNT(*) FROM ResourceInMonitorView WHERE ResourceId IN @ids GROUP BY ResourceId",
                    new { ids = resources.Select(r => r.ResourceId) }).ToDictionary(c => c.ResourceId, c => c.Count);

                foreach (var resource in resources)
                    resource.MonitorViewsCount = counts.TryGetValue(resource.ResourceId.Value, out int count) ? count : 0;
            }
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
