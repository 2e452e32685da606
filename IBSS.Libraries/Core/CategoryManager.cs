using System.Collections.Generic;
using System.Data;
using System.Linq;
using Dapper;
using Gallerel.Model.Config;

namespace IBSS.Libraries.Core
{
    /// <summary>
    /// The category items of the monitor agents (a category belongs to one agent).
    /// </summary>
    public class CategoryManager : ConfigItemManager<Category>
    {
        public CategoryManager(string connectionString, string userName) : base(connectionString, userName)
        {
        }

        protected override string Table => "Category";

        protected override string IdColumn => "CategoryId";

        public int CountAll(string filter, string monitorAgentIds) => CountItems(true, filter, MonitorAgentCondition(monitorAgentIds, out var parameters), parameters);

        public int CountAllActive(string filter, string monitorAgentIds) => CountItems(false, filter, MonitorAgentCondition(monitorAgentIds, out var parameters), parameters);

        public IList<Category> GetAll(int numberOfItems, int page, string filter, string monitorAgentIds, string orderBy) =>
            GetItems(true, numberOfItems, page, filter, orderBy, MonitorAgentCondition(monitorAgentIds, out var parameters), parameters);

        public IList<Category> GetAllActive(int numberOfItems, int page, string filter, string monitorAgentIds, string orderBy) =>
            GetItems(false, numberOfItems, page, filter, orderBy, MonitorAgentCondition(monitorAgentIds, out var parameters), parameters);

        /// <summary>
        /// The category items (not deleted) of the resources related to any of the services or contracts.
        /// </summary>
        public List<Category> GetAllByServiceIdsOrContractIds(List<int> serviceIds, List<int> contractIds, int numberOfItems, int page, string filter)
        {
            var parameters = new DynamicParameters(new { serviceIds, contractIds });
            var where = new List<string>
            {
                "CategoryId IN (SELECT r.CategoryId FROM Resource r WHERE r.IsDeleted = 0 AND (r.ResourceId IN (SELECT ResourceId FROM ResourceInService WHERE ServiceId IN @serviceIds)" +
                " OR r.ResourceId IN (SELECT ResourceId FROM ResourceInContract WHERE ContractId IN @contractIds)))"
            };

            return GetItems(false, numberOfItems, page, filter, null, where, parameters);
        }

        /// <summary>
        /// Only the items of the agents in the comma-separated list, when there is one.
        /// </summary>
        private static List<string> MonitorAgentCondition(string monitorAgentIds, out DynamicParameters parameters)
        {
            parameters = new DynamicParameters();
            if (string.IsNullOrWhiteSpace(monitorAgentIds))
                return new List<string>();

            parameters.Add("monitorAgentIds", monitorAgentIds.Split(',').Select(int.Parse).ToList());
            return new List<string> { "MonitorAgentId IN @monitorAgentIds" };
        }

        protected override void Fill(IDbConnection connection, List<Category> items)
        {
            var ids = items.Select(i => i.CategoryId).ToList();
            var agents = connection.Query<(int ItemId, int MonitorAgentId, string Name)>(
                "SELECT i.CategoryId, a.MonitorAgentId, a.Name FROM Category i JOIN MonitorAgent a ON a.MonitorAgentId = i.MonitorAgentId WHERE i.CategoryId IN @ids", new { ids })
                .ToDictionary(a => a.ItemId);

            foreach (var item in items)
            {
                if (agents.TryGetValue(item.CategoryId.Value, out var agent))
                    item.MonitorAgent = new MonitorAgent { MonitorAgentId = agent.MonitorAgentId, Name = agent.Name };
            }
        }
    }
}
