using System.Collections.Generic;
using System.Linq;
using Dapper;
using Gallerel.Model.Config;

namespace IBSS.Libraries.Core
{
    /// <summary>
    /// The status codes a log agent reports.
    /// </summary>
    public class LogStatusCodeManager : ConfigDatabaseManager
    {
        public LogStatusCodeManager(string connectionString, string userName) : base(connectionString, userName)
        {
        }

        /// <summary>
        /// The log agent's status codes that are not deleted, by status.
        /// </summary>
        public IEnumerable<LogStatusCode> GetByLogAgent(int logAgentId)
        {
            using (var connection = Open())
                return connection.Query<LogStatusCode>("SELECT * FROM LogStatusCode WHERE LogAgentId = @logAgentId AND IsDeleted = 0 ORDER BY LogStatus", new { logAgentId }).ToList();
        }
    }
}
