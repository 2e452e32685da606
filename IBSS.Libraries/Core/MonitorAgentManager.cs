using System.Collections.Generic;
using Dapper;
using Gallerel.Model.Config;

namespace IBSS.Libraries.Core
{
    /// <summary>
    /// The monitor agents: the programs that watch resources and report to the monitor views.
    /// </summary>
    public class MonitorAgentManager : ConfigDatabaseManager
    {
        private static readonly string[] FilterColumns = { "Name", "Description" };
        private static readonly string[] OrderColumns = { "Name", "Description", "AgentType", "Server", "Environment", "LastPing" };

        public MonitorAgentManager(string connectionString, string userName) : base(connectionString, userName)
        {
        }

        /// <summary>
        /// A page of the agents that are not deleted, of one agent type when it is given. The basic
        /// model is the agent alone (its resources, categories and applications are not read).
        /// </summary>
        public List<MonitorAgent> GetAllActive(int numberOfItems, int page, string filter, string agentType, bool basicModel, string orderBy)
        {
            var where = new List<string> { "IsDeleted = 0" };
            var parameters = new DynamicParameters();

            if (!string.IsNullOrEmpty(agentType))
            {
                where.Add("AgentType = @agentType");
                parameters.Add("agentType", agentType);
            }

            using (var connection = Open())
                return SelectPage<MonitorAgent>(connection, "MonitorAgent", where, parameters, filter, FilterColumns, orderBy, OrderColumns, "Name COLLATE NOCASE", numberOfItems, page);
        }
    }
}
