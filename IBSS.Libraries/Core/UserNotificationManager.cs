using System;
using System.Collections.Generic;
using System.Linq;
using Dapper;
using Gallerel.Model.Config;

namespace IBSS.Libraries.Core
{
    /// <summary>
    /// The notifications shown to users on the status board.
    /// </summary>
    public class UserNotificationManager : ConfigDatabaseManager
    {
        public UserNotificationManager(string connectionString, string userName) : base(connectionString, userName)
        {
        }

        /// <summary>
        /// The notifications shown now (between their start and end) that are global or meant for
        /// one of the roles.
        /// </summary>
        public List<UserNotification> GetActiveByRoles(List<int> roleIds)
        {
            using (var connection = Open())
            {
                return connection.Query<UserNotification>(
                    "SELECT * FROM UserNotification n WHERE @now BETWEEN n.StartDate AND n.EndDate AND (n.IsGlobal = 1 OR EXISTS " +
                    "(SELECT 1 FROM UserNotificationInRole r WHERE r.UserNotificationId = n.UserNotificationId AND r.RoleId IN @roleIds)) ORDER BY n.StartDate",
                    new { now = DateTime.UtcNow, roleIds }).ToList();
            }
        }
    }
}
