using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Dapper;
using Gallerel.Model.Config;

namespace IBSS.Libraries.Core
{
    /// <summary>
    /// The monitor agents: the programs that watch resources (grouped in categories and applications)
    /// and report to the monitor views.
    /// </summary>
    public class MonitorAgentManager : ConfigItemManager<MonitorAgent>
    {
        public MonitorAgentManager(string connectionString, string userName) : base(connectionString, userName)
        {
        }

        protected override string Table => "MonitorAgent";

        protected override string IdColumn => "MonitorAgentId";

        protected override string[] OrderColumns => new[] { "Name", "Description", "AgentType", "Server", "Environment", "LastPing" };

        public int CountAll(string filter, string agentType) => CountItems(true, filter, AgentType(agentType, out var parameters), parameters);

        public int CountAllActive(string filter, string agentType) => CountItems(false, filter, AgentType(agentType, out var parameters), parameters);

        public List<MonitorAgent> GetAll(int numberOfItems, int page, string filter, string agentType, bool basicModel, string orderBy) =>
            WithParts(GetItems(true, numberOfItems, page, filter, orderBy, AgentType(agentType, out var parameters), parameters), basicModel);

        /// <summary>
        /// A page of the agents that are not deleted, of one agent type when it is given. The basic
        /// model is the agent alone (its resources, categories and applications are not read).
        /// </summary>
        public List<MonitorAgent> GetAllActive(int numberOfItems, int page, string filter, string agentType, bool basicModel, string orderBy) =>
            WithParts(GetItems(false, numberOfItems, page, filter, orderBy, AgentType(agentType, out var parameters), parameters), basicModel);

        public MonitorAgent GetById(int id, bool basicModel)
        {
            var agent = GetById(id);
            return agent == null ? null : WithParts(new List<MonitorAgent> { agent }, basicModel).Single();
        }

        /// <summary>
        /// The agents (not deleted) of the resources related to any of the services or contracts.
        /// </summary>
        public List<MonitorAgent> GetAllByServiceIdsOrContractIds(List<int> serviceIds, List<int> contractIds, int numberOfItems, int page, string filter)
        {
            var parameters = new DynamicParameters(new { serviceIds, contractIds });
            var where = new List<string>
            {
                "MonitorAgentId IN (SELECT r.MonitorAgentId FROM Resource r WHERE r.IsDeleted = 0 AND (r.ResourceId IN (SELECT ResourceId FROM ResourceInService WHERE ServiceId IN @serviceIds)" +
                " OR r.ResourceId IN (SELECT ResourceId FROM ResourceInContract WHERE ContractId IN @contractIds)))"
            };

            return GetItems(false, numberOfItems, page, filter, null, where, parameters);
        }

        /// <summary>
        /// Records whether the agent answered now; the time of the ping.
        /// </summary>
        public DateTime AliveStatus(MonitorAgent monitorAgent, bool isAlive)
        {
            var now = DateTime.UtcNow;

            using (var connection = Open())
                connection.Execute("UPDATE MonitorAgent SET IsAlive = @isAlive, LastPing = @now WHERE MonitorAgentId = @id", new { isAlive, now, id = monitorAgent.MonitorAgentId });

            return now;
        }

        private static List<string> AgentType(string agentType, out DynamicParameters parameters)
        {
            parameters = new DynamicParameters(new { agentType });
            return string.IsNullOrEmpty(agentType) ? new List<string>() : new List<string> { "AgentType = @agentType" };
        }

        /// <summary>
        /// The agents with their categories, applications and resources (not deleted), unless the basic model.
        /// </summary>
        private List<MonitorAgent> WithParts(List<MonitorAgent> agents, bool basicModel)
        {
            if (basicModel)
                return agents;

            using (var connection = Open())
            {
                foreach (var agent in agents)
                {
                    agent.Categories = connection.Query<Category>("SELECT * FROM Category WHERE MonitorAgentId = @id AND IsDeleted = 0 ORDER BY Name", new { id = agent.MonitorAgentId }).ToList();
                    agent.Applications = connection.Query<Application>("SELECT * FROM Application WHERE MonitorAgentId = @id AND IsDeleted = 0 ORDER BY Name", new { id = agent.MonitorAgentId }).ToList();
                    agent.Resources = connection.Query<Resource>("SELECT * FROM Resource WHERE MonitorAgentId = @id AND IsDeleted = 0 ORDER BY Name", new { id = agent.MonitorAgentId }).ToList();
                }
            }

            return agents;
        }
    }
}
