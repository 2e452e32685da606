using System.Collections.Generic;
using System.Data;
using System.Linq;
using Dapper;
using Gallerel.Model.Config;

namespace IBSS.Libraries.Core
{
    /// <summary>
    /// The application items of the monitor agents (a application belongs to one agent).
    /// </summary>
    public class ApplicationManager : ConfigItemManager<Application>
    {
        public ApplicationManager(string connectionString, string userName) : base(connectionString, userName)
        {
        }

        protected override string Table => "Application";

        protected override string IdColumn => "ApplicationId";

        public int CountAll(string filter, string monitorAgentIds) => CountItems(true, filter, MonitorAgentCondition(monitorAgentIds, out var parameters), parameters);

        public int CountAllActive(string filter, string monitorAgentIds) => CountItems(false, filter, MonitorAgentCondition(monitorAgentIds, out var parameters), parameters);

        public IList<Application> GetAll(int numberOfItems, int page, string filter, string monitorAgentIds, string orderBy) =>
            GetItems(true, numberOfItems, page, filter, orderBy, MonitorAgentCondition(monitorAgentIds, out var parameters), parameters);

        public IList<Application> GetAllActive(int numberOfItems, int page, string filter, string monitorAgentIds, string orderBy) =>
            GetItems(false, numberOfItems, page, filter, orderBy, MonitorAgentCondition(monitorAgentIds, out var parameters), parameters);

        /// <summary>
        /// The application items (not deleted) of the resources related to any of the services or contracts.
        /// </summary>
        public List<Application> GetAllByServiceIdsOrContractIds(List<int> serviceIds, List<int> contractIds, int numberOfItems, int page, string filter)
        {
            var parameters = new DynamicParameters(new { serviceIds, contractIds });
            var where = new List<string>
            {
                "ApplicationId IN (SELECT r.ApplicationId FROM Resource r WHERE r.IsDeleted = 0 AND (r.ResourceId IN (SELECT ResourceId FROM ResourceInService WHERE ServiceId IN @serviceIds)" +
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

        protected override void Fill(IDbConnection connection, List<Application> items)
        {
            var ids = items.Select(i => i.ApplicationId).ToList();
            var agents = connection.Query<(int ItemId, int MonitorAgentId, string Name)>(
                "SELECT i.ApplicationId, a.MonitorAgentId, a.Name FROM Application i JOIN MonitorAgent a ON a.MonitorAgentId = i.MonitorAgentId WHERE i.ApplicationId IN @ids", new { ids })
                .ToDictionary(a => a.ItemId);

            foreach (var item in items)
            {
                if (agents.TryGetValue(item.ApplicationId.Value, out var agent))
                    item.MonitorAgent = new MonitorAgent { MonitorAgentId = agent.MonitorAgentId, Name = agent.Name };
            }
        }
    }
}
