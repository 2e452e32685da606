/*
 * Base for config item managers whose rows each carry a MonitorAgentId, such as applications and
 * categories. It adds agent-scoped counting and paging, plus a lookup through the resources linked
 * to services or contracts. Subclasses name the table and id column and supply ItemIdOf and
 * SetMonitorAgent. Fill uses both of these to attach each item's agent, which it reads with one
 * joined query for all the items.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Dapper;
using Gallerel.Model.Config;

namespace IBSS.Libraries.Core
{
    /// <summary>
    /// Base of the managers of the items of the monitor agents (an item belongs to one agent), e.g.
    /// applications and categories.
    /// </summary>
    public abstract class MonitorAgentItemManager<T> : ConfigItemManager<T> where T : class
    {
        protected MonitorAgentItemManager(string connectionString, string userName) : base(connectionString, userName)
        {
        }

        /// <summary>
        /// Must return the value stored in the item's IdColumn, since Fill matches the query rows
        /// to the items by it.
        /// </summary>
        protected abstract int ItemIdOf(T item);

        protected abstract void SetMonitorAgent(T item, MonitorAgent monitorAgent);

        public int CountAll(string filter, string monitorAgentIds) => CountItems(true, filter, MonitorAgentCondition(monitorAgentIds, out var parameters), parameters);

        public int CountAllActive(string filter, string monitorAgentIds) => CountItems(false, filter, MonitorAgentCondition(monitorAgentIds, out var parameters), parameters);

        public IList<T> GetAll(int numberOfItems, int page, string filter, string monitorAgentIds, string orderBy) =>
            GetItems(true, numberOfItems, page, filter, orderBy, MonitorAgentCondition(monitorAgentIds, out var parameters), parameters);

        public IList<T> GetAllActive(int numberOfItems, int page, string filter, string monitorAgentIds, string orderBy) =>
            GetItems(false, numberOfItems, page, filter, orderBy, MonitorAgentCondition(monitorAgentIds, out var parameters), parameters);

        /// <summary>
        /// The items (not deleted) of the resources related to any of the services or contracts.
        /// </summary>
        public List<T> GetAllByServiceIdsOrContractIds(List<int> serviceIds, List<int> contractIds, int numberOfItems, int page, string filter)
        {
            // The subquery selects IdColumn from the Resource table, so Resource must have a
            // column with that same name (e.g. CategoryId) for this to work.
            var parameters = new DynamicParameters(new { serviceIds, contractIds });
            var where = new List<string>
            {
                $"{IdColumn} IN (SELECT r.{IdColumn} FROM Resource r WHERE r.IsDeleted = 0 AND (r.ResourceId IN (SELECT ResourceId FROM ResourceInService WHERE ServiceId IN @serviceIds)" +
                " OR r.ResourceId IN (SELECT ResourceId FROM ResourceInContract WHERE ContractId IN @contractIds)))"
            };

            // Deleted items are excluded, and no explicit order is passed.
            return GetItems(false, numberOfItems, page, filter, null, where, parameters);
        }

        /// <summary>
        /// Only the items of the agents in the comma-separated list, when there is one.
        /// </summary>
        private static List<string> MonitorAgentCondition(string monitorAgentIds, out DynamicParameters parameters)
        {
            parameters = new DynamicParameters();
            // A null, empty or blank list means no agent condition, so items of all agents are
            // counted or listed.
            if (string.IsNullOrWhiteSpace(monitorAgentIds))
                return new List<string>();

            // Each comma-separated part must parse as an int; e.g. "3, 7" gives 3 and 7, because
            // int.Parse accepts surrounding spaces, while "3,,7" throws a FormatException.
            parameters.Add("monitorAgentIds", monitorAgentIds.Split(',').Select(int.Parse).ToList());
            return new List<string> { "MonitorAgentId IN @monitorAgentIds" };
        }

        protected override void Fill(IDbConnection connection, List<T> items)
        {
            var ids = items.Select(ItemIdOf).ToList();
            // Reads the item id with its agent for all items at once, keyed by item id so that
            // each item is matched with a single lookup.
            var agents = connection.Query<(int ItemId, int MonitorAgentId, string Name)>(
                $"SELECT i.{IdColumn}, a.MonitorAgentId, a.Name FROM {Table} i JOIN MonitorAgent a ON a.MonitorAgentId = i.MonitorAgentId WHERE i.{IdColumn} IN @ids", new { ids })
                .ToDictionary(a => a.ItemId);

            foreach (var item in items)
            {
                // Items that have no matching agent row keep whatever MonitorAgent they already
                // had.
                if (agents.TryGetValue(ItemIdOf(item), out var agent))
                    SetMonitorAgent(item, new MonitorAgent { MonitorAgentId = agent.MonitorAgentId, Name = agent.Name });
            }
        }
    }
}
