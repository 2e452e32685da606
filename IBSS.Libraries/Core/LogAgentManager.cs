/*
 * Counts, pages and looks up log agents through the generic config item manager, with an optional
 * exact match on LogAgentValueId added as an extra condition, a lookup by value id, and a list
 * limited to the agents linked to a log view.
 */
using System.Collections.Generic;
using Dapper;
using Gallerel.Model.Config;

namespace IBSS.Libraries.Core
{
    /// <summary>
    /// The log agents: the sources that log events, each known by its unique value id.
    /// </summary>
    public class LogAgentManager : ConfigItemManager<LogAgent>
    {
        public LogAgentManager(string connectionString, string userName) : base(connectionString, userName)
        {
        }

        protected override string Table => "LogAgent";

        protected override string IdColumn => "LogAgentId";

        protected override string[] OrderColumns => new[] { "Name", "Description", "LogAgentValueId" };

        /// <summary>
        /// The out variable is set by ValueIdCondition before CountItems reads it, since C#
        /// evaluates arguments left to right.
        /// </summary>
        public int CountAll(string filter, long? logAgentValueId) => CountItems(true, filter, ValueIdCondition(logAgentValueId, out var parameters), parameters);

        public int CountAllActive(string filter, long? logAgentValueId) => CountItems(false, filter, ValueIdCondition(logAgentValueId, out var parameters), parameters);

        public IEnumerable<LogAgent> GetAll(int numberOfItems, int page, string filter, long? logAgentValueId, string orderBy) =>
            GetItems(true, numberOfItems, page, filter, orderBy, ValueIdCondition(logAgentValueId, out var parameters), parameters);

        public IEnumerable<LogAgent> GetAllActive(int numberOfItems, int page, string filter, long? logAgentValueId, string orderBy) =>
            GetItems(false, numberOfItems, page, filter, orderBy, ValueIdCondition(logAgentValueId, out var parameters), parameters);

        /// <summary>
        /// The log agents that are not deleted and that the log view keeps to.
        /// </summary>
        public List<LogAgent> GetAllActiveByLogViewId(int logViewId) =>
            GetItems(false, -1, -1, null, null, new List<string> { "LogAgentId IN (SELECT LogAgentId FROM LogAgentInLogView WHERE LogViewId = @logViewId)" }, new DynamicParameters(new { logViewId }));

        /// <summary>
        /// Looks the agent up by its value id rather than by the LogAgentId key.
        /// </summary>
        public LogAgent GetByLogAgentValueId(long logAgentValueId) => Get("LogAgentValueId = @logAgentValueId", new { logAgentValueId });

        private static List<string> ValueIdCondition(long? logAgentValueId, out DynamicParameters parameters)
        {
            parameters = new DynamicParameters(new { logAgentValueId });
            return logAgentValueId.HasValue ? new List<string> { "LogAgentValueId = @logAgentValueId" } : new List<string>();
        }
    }
}
