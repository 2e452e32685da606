/*
 * Lists the configuration backups of monitor agents through the generic config item manager. Hash
 * serves as the name and filter column, and newest first is the default order. Count and Get both
 * get their agent condition from OfAgent, which turns the first ItemIdWhere that carries an id
 * into a MonitorAgentId condition. Without such a where, the backups of every agent are counted
 * and listed. Fill then attaches each returned backup's agent, with only its id and name.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Dapper;
using Gallerel.Model.Config;
using Gallerel.Model.Queries;
using Gallerel.Model.Queries.Interfaces;

namespace IBSS.Libraries.Core
{
    /// <summary>
    /// The backups of monitor agents' configurations.
    /// </summary>
    public class MonitorAgentConfigurationBackupManager : ConfigItemManager<MonitorAgentConfigurationBackup>
    {
        public MonitorAgentConfigurationBackupManager(string connectionString, string userName) : base(connectionString, userName)
        {
        }

        protected override string Table => "MonitorAgentConfigurationBackup";

        protected override string IdColumn => "MonitorAgentConfigurationBackupId";

        protected override string NameColumn => "Hash";

        protected override string[] FilterColumns => new[] { "Hash" };

        protected override string[] OrderColumns => new[] { "Created", "Hash" };

        protected override string DefaultOrder => "Created DESC";

        /// <summary>
        /// The number of backups of the agent whose id an ItemIdWhere gives.
        /// </summary>
        public int Count(List<IQueryWhere> queryWheres) => CountItems(true, null, OfAgent(queryWheres, out var parameters), parameters);

        /// <summary>
        /// A page of those backups, newest first, each with its agent.
        /// </summary>
        public List<MonitorAgentConfigurationBackup> Get(ItemSelect itemSelect, List<IQueryWhere> queryWheres, OrderedPagedResult orderedPagedResult) =>
            GetItems(true, orderedPagedResult.NumberOfItems, orderedPagedResult.Page, null, orderedPagedResult.OrderBy, OfAgent(queryWheres, out var parameters), parameters);

        public MonitorAgentConfigurationBackup GetByMonitorAgentConfigurationBackupId(int id) => GetById(id);

        private static List<string> OfAgent(List<IQueryWhere> queryWheres, out DynamicParameters parameters)
        {
            // Only the first ItemIdWhere with a value counts; any others in the list are ignored.
            var agent = queryWheres.OfType<ItemIdWhere>().FirstOrDefault(w => w.Id.HasValue);
            // The parameter is added even when no agent is found; it is then null and unused,
            // because no condition refers to it.
            parameters = new DynamicParameters(new { monitorAgentId = agent?.Id });
            // An empty list adds no condition, so the caller gets backups of all agents.
            return agent == null ? new List<string>() : new List<string> { "MonitorAgentId = @monitorAgentId" };
        }

        protected override void Fill(IDbConnection connection, List<MonitorAgentConfigurationBackup> items)
        {
            foreach (var item in items)
            {
                // Runs one query per backup; a backup whose agent row is missing gets a null
                // MonitorAgent.
                item.MonitorAgent = connection.QueryFirstOrDefault<MonitorAgent>(
                    "SELECT a.MonitorAgentId, a.Name FROM MonitorAgent a JOIN MonitorAgentConfigurationBackup b ON b.MonitorAgentId = a.MonitorAgentId WHERE b.MonitorAgentConfigurationBackupId = @id",
                    new { id = item.MonitorAgentConfigurationBackupId });
            }
        }
    }
}
