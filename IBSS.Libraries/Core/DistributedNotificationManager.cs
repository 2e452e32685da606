/*
 * Searches DistributedNotification rows across several log databases, each opened through
 * LogDatabasesManager.OpenLog with the same condition built by Where. NotificationSearchCount
 * reports one total per database. NotificationSearch merges the newest rows of all databases into
 * a single page.
 */
using System.Collections.Generic;
using System.Linq;
using Dapper;
using Gallerel.Model.Api.v4.NotificationSearchResult;
using Gallerel.Model.Log.NotificationSearch;

namespace IBSS.Libraries.Core
{
    /// <summary>
    /// The distributed notifications kept in the log databases: those in the search's window, from
    /// the search's alarms and monitor views when it names any, newest first.
    /// </summary>
    public class DistributedNotificationManager : ConfigDatabaseManager
    {
        public DistributedNotificationManager(string connectionString, string userName) : base(connectionString, userName)
        {
        }

        public NotificationSearchCount NotificationSearchCount(SearchParameters searchParameters)
        {
            var count = new NotificationSearchCount();

            // Each log database needs a LogDatabaseId, since .Value throws on null.
            foreach (var logDatabase in searchParameters.LogDatabases)
            {
                using (var connection = LogDatabasesManager.OpenLog(logDatabase))
                {
                    count.SearchCountInLogDatabases.Add(new SearchCountInLogDatabase
                    {
                        LogDatabaseId = logDatabase.LogDatabaseId.Value,
                        TotalNumberOfItemsAvailable = connection.ExecuteScalar<int>("SELECT COUNT(*) FROM DistributedNotification" + Where(searchParameters, out var parameters), parameters)
                    });
                }
            }

            return count;
        }

        public List<NotificationSearchResultDistributedNotification> NotificationSearch(SearchParameters searchParameters)
        {
            var notifications = new List<NotificationSearchResultDistributedNotification>();
            // Page counts from 1: page 3 of 20 items skips 40.
            int skip = searchParameters.NumberOfItems * (searchParameters.Page - 1);

            foreach (var logDatabase in searchParameters.LogDatabases)
            {
                using (var connection = LogDatabasesManager.OpenLog(logDatabase))
                {
                    string where = Where(searchParameters, out var parameters);
                    // In the example each database returns its newest 60 rows. That is enough,
                    // because every row of the merged page is among some database's newest 60. The
                    // work grows with the page number.
                    parameters.Add("take", skip + searchParameters.NumberOfItems);
                    notifications.AddRange(connection.Query<NotificationSearchResultDistributedNotification>(
                        "SELECT * FROM DistributedNotification" + where + " ORDER BY LogDateTime DESC LIMIT @take", parameters));
                }
            }

            // The per-database lists are merged newest first before the page is cut out of them.
            return notifications.OrderByDescending(n => n.LogDateTime).Skip(skip).Take(searchParameters.NumberOfItems).ToList();
        }

        private static string Where(SearchParameters searchParameters, out DynamicParameters parameters)
        {
            // Both ends of the time window are inclusive.
            parameters = new DynamicParameters(new { from = searchParameters.From, to = searchParameters.To });
            string where = " WHERE LogDateTime >= @from AND LogDateTime <= @to";

            // Null Alarms adds no alarm condition. An empty list becomes an IN over no members,
            // which matches nothing, and null entries are dropped. MonitorViews follows the same
            // rule.
            if (searchParameters.Alarms != null)
            {
                where += " AND AlarmId IN @alarmIds";
                parameters.Add("alarmIds", searchParameters.Alarms.Where(a => a != null).Select(a => a.AlarmId).ToList());
            }

            if (searchParameters.MonitorViews != null)
            {
                where += " AND MonitorViewId IN @monitorViewIds";
                parameters.Add("monitorViewIds", searchParameters.MonitorViews.Where(v => v != null).Select(v => v.MonitorViewId).ToList());
            }

            return where;
        }
    }
}
