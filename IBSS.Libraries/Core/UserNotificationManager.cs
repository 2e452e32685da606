/*
 * Manages UserNotification rows through ConfigItemManager, together with the roles each one
 * targets in UserNotificationInRole. GetActiveByRoles selects what a user sees now: global
 * notifications plus those linked to any of the given roles. Delete removes the rows outright
 * instead of going through the base class. Fill and SaveLinks read and rewrite the role links.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Dapper;
using Gallerel.Model.Config;

namespace IBSS.Libraries.Core
{
    /// <summary>
    /// The notifications shown to users on the status board, each global or meant for its roles.
    /// They are not kept when deleted.
    /// </summary>
    public class UserNotificationManager : ConfigItemManager<UserNotification>
    {
        public UserNotificationManager(string connectionString, string userName) : base(connectionString, userName)
        {
        }

        protected override string Table => "UserNotification";

        protected override string IdColumn => "UserNotificationId";

        protected override string NameColumn => "Title";

        /// <summary>
        /// Filter text is matched against the title and the body.
        /// </summary>
        protected override string[] FilterColumns => new[] { "Title", "Content" };

        protected override string[] OrderColumns => new[] { "Title", "StartDate", "EndDate", "Status" };

        /// <summary>
        /// With no order asked for, the newest start date comes first.
        /// </summary>
        protected override string DefaultOrder => "StartDate DESC";

        public int CountAll(string filter) => CountItems(true, filter);

        public List<UserNotification> GetAll(int numberOfItems, int page, string filter, string orderBy) => GetItems(true, numberOfItems, page, filter, orderBy);

        /// <summary>
        /// The notifications shown now (between their start and end) that are global or meant for
        /// one of the roles.
        /// </summary>
        public List<UserNotification> GetActiveByRoles(List<int> roleIds)
        {
            using (var connection = Open())
            {
                // BETWEEN includes both ends, so a notification shows from StartDate through
                // EndDate inclusive, and now is taken in UTC. Dapper expands IN @roleIds into one
                // parameter per id. A global notification matches even when no roles are given.
                return connection.Query<UserNotification>(
                    "SELECT * FROM UserNotification n WHERE @now BETWEEN n.StartDate AND n.EndDate AND (n.IsGlobal = 1 OR EXISTS " +
                    "(SELECT 1 FROM UserNotificationInRole r WHERE r.UserNotificationId = n.UserNotificationId AND r.RoleId IN @roleIds)) ORDER BY n.StartDate",
                    new { now = DateTime.UtcNow, roleIds }).ToList();
            }
        }

        /// <summary>
        /// Deletes the notification and its links to roles.
        /// </summary>
        public new void Delete(int id, Guid correlationId)
        {
            // Link rows are deleted first, then the notification, in one command. Because the
            // method is declared with new, it runs only when called through
            // UserNotificationManager; a call through a ConfigItemManager<UserNotification>
            // reference reaches the base Delete.
            using (var connection = Open())
                connection.Execute("DELETE FROM UserNotificationInRole WHERE UserNotificationId = @id; DELETE FROM UserNotification WHERE UserNotificationId = @id", new { id });
        }

        protected override void Fill(IDbConnection connection, List<UserNotification> items)
        {
            foreach (var item in items)
            {
                // Only RoleId and Name are selected, so other Role properties keep their defaults;
                // roles sort by name.
                item.Roles = connection.Query<Role>("SELECT r.RoleId, r.Name FROM Role r JOIN UserNotificationInRole l ON l.RoleId = r.RoleId WHERE l.UserNotificationId = @id ORDER BY r.Name",
                    new { id = item.UserNotificationId }).ToList();
            }
        }

        protected override void SaveLinks(IDbConnection connection, UserNotification item, int id)
        {
            // A null Roles list leaves the links as they are; an empty list removes them all.
            if (item.Roles == null)
                return;

            connection.Execute("DELETE FROM UserNotificationInRole WHERE UserNotificationId = @id", new { id });
            // Roles without an id are skipped, and repeated ids are inserted once; for example,
            // roles 4, 4 and 9 give two link rows.
            connection.Execute("INSERT INTO UserNotificationInRole (UserNotificationId, RoleId) VALUES (@id, @roleId)",
                item.Roles.Where(r => r.RoleId.HasValue).Select(r => r.RoleId.Value).Distinct().Select(roleId => new { id, roleId }));
        }
    }
}
