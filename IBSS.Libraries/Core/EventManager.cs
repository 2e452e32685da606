/*
 * Deletes a set of logged events from the SQLite log databases that hold them. The events are
 * grouped by log database id, and each group's database is looked up through LogDatabasesManager
 * and opened. Within one transaction per database, the dependent rows are removed before the
 * events themselves. A failure therefore rolls back only the group being deleted, while groups
 * already committed stay deleted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dapper;
using Gallerel.Model.Api.v4.MessageControl;

namespace IBSS.Libraries.Core
{
    /// <summary>
    /// Removes events from the log databases.
    /// </summary>
    public class EventManager : ConfigDatabaseManager
    {
        public EventManager(string connectionString, string userName) : base(connectionString, userName)
        {
        }

        /// <summary>
        /// Deletes the events with their comments, search field values, message bodies and context values, one log
        /// database at a time, each in one transaction.
        /// </summary>
        public void DeleteEvents(List<EventItem> events, Guid correlationId)
        {
            var logDatabasesManager = new LogDatabasesManager(ConnectionString, UserName);

            foreach (var eventsInLogDatabase in events.GroupBy(e => e.LogDatabaseId))
            {
                using (var connection = LogDatabasesManager.OpenLog(logDatabasesManager.GetById(eventsInLogDatabase.Key)))
                using (var transaction = connection.BeginTransaction())
                {
                    var eventIds = eventsInLogDatabase.Select(e => e.EventId).ToList();
                    // Comment, SearchFieldValue, MessageBody and ContextValue go first and Event
                    // last, because both message guid deletes read Event through this subquery;
                    // deleting Event earlier would leave those bodies and context values behind.
                    const string messageGuids = "(SELECT MessageGuid FROM Event WHERE EventId IN @eventIds AND MessageGuid IS NOT NULL)";
                    connection.Execute("DELETE FROM Comment WHERE EventId IN @eventIds", new { eventIds }, transaction);
                    connection.Execute("DELETE FROM SearchFieldValue WHERE EventId IN @eventIds", new { eventIds }, transaction);
                    connection.Execute("DELETE FROM MessageBody WHERE MessageGuid IN " + messageGuids, new { eventIds }, transaction);
                    connection.Execute("DELETE FROM ContextValue WHERE MessageGuid IN " + messageGuids, new { eventIds }, transaction);
                    connection.Execute("DELETE FROM Event WHERE EventId IN @eventIds", new { eventIds }, transaction);
                    transaction.Commit();
                }
            }
        }
    }
}
