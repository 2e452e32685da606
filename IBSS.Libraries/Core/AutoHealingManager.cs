using System.Collections.Generic;
using Dapper;
using Gallerel.Model.Config;

namespace IBSS.Libraries.Core
{
    /// <summary>
    /// The auto healings: actions a monitor agent takes by itself when a resource gets a status.
    /// </summary>
    public class AutoHealingManager : ConfigDatabaseManager
    {
        public AutoHealingManager(string connectionString, string userName) : base(connectionString, userName)
        {
        }

        /// <summary>
        /// The number of auto healings (of the states, when given) of the resources that match the
        /// filters as ResourceManager applies them.
        /// </summary>
        public int CountByResource(bool includeDeleted, string filter, List<MonitorStatusCode> statusCodes, List<int> monitorAgentIds, List<int> categoryIds,
            List<int> applicationIds, List<AutoHealingState> autoHealingStates)
        {
            var parameters = new DynamicParameters();
            var resources = ResourceManager.Where(filter, statusCodes, monitorAgentIds, categoryIds, applicationIds, null, includeDeleted, parameters);
            var where = new List<string> { $"ResourceId IN (SELECT ResourceId FROM Resource WHERE {string.Join(" AND ", resources)})" };
            if (!includeDeleted) where.Add("IsDeleted = 0");
            if (autoHealingStates != null && autoHealingStates.Count > 0)
            {
                where.Add("State IN @states");
                parameters.Add("states", autoHealingStates);
            }

            using (var connection = Open())
                return Count(connection, "AutoHealing", where, parameters, null, new string[0]);
        }
    }
}
