/*
 * Writes a comment on an event into the log database chosen by its id, not into the configuration
 * database the manager is built on.
 */
using System;
using Dapper;
using Gallerel.Model.Log;

namespace IBSS.Libraries.Core
{
    /// <summary>
    /// The comments on events, kept in the events' log database.
    /// </summary>
    public class CommentManager : ConfigDatabaseManager
    {
        public CommentManager(string connectionString, string userName) : base(connectionString, userName)
        {
        }

        public void Insert(Comment comment, int logDatabaseId, Guid? correlationId)
        {
            using (var connection = LogDatabasesManager.OpenLog(new LogDatabasesManager(ConnectionString, UserName).GetById(logDatabaseId)))
            {
                // CreatedBy is this manager's user name and Created is local clock time; a null
                // correlation id is passed as a null parameter.
                connection.Execute("INSERT INTO Comment (EventId, Text, CorrelationId, CreatedBy, Created) VALUES (@EventId, @Text, @correlationId, @userName, @created)",
                    new { comment.EventId, comment.Text, correlationId, userName = UserName, created = DateTime.Now });
            }
        }
    }
}
