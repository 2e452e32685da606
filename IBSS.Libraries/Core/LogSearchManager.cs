using System;
using System.Linq;
using Dapper;
using Gallerel.Model.Api.v4.FlowEventDetails;
using Gallerel.Model.Config;

namespace IBSS.Libraries.Core
{
    /// <summary>
    /// Reads the events of the log databases.
    /// </summary>
    public class LogSearchManager : ConfigDatabaseManager
    {
        public LogSearchManager(string connectionString, string userName) : base(connectionString, userName)
        {
        }

        /// <summary>
        /// The event with all it was logged with and the number of its message bodies, or null when
        /// the log database holds no such event (or it is deleted).
        /// </summary>
        public FlowEventDetailsEvent FlowEvent(Guid eventId, LogDatabase logDatabase)
        {
            using (var connection = LogDatabasesManager.OpenLog(logDatabase))
            {
                return connection.Query<FlowEventDetailsEvent>(
                    "SELECT e.*, @logDatabaseId AS LogDatabaseId, e.LogAgentValueId AS AgentSourceId, e.LogStatus AS LogStatusId, " +
                    "(SELECT COUNT(*) FROM MessageBody b WHERE b.MessageGuid = e.MessageGuid) AS NumberOfMessageBodies " +
                    "FROM Event e WHERE e.EventId = @eventId AND e.IsDeleted = 0",
                    new { eventId, logDatabaseId = logDatabase.LogDatabaseId }).SingleOrDefault();
            }
        }
    }
}
