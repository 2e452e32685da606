using System.Collections.Generic;
using System.Data;
using System.Linq;
using Dapper;
using Gallerel.Model.Config;

namespace IBSS.Libraries.Core
{
    /// <summary>
    /// The roles and the permissions each role holds.
    /// </summary>
    public class RoleManager : ConfigDatabaseManager
    {
        public RoleManager(string connectionString, string userName) : base(connectionString, userName)
        {
        }

        /// <summary>
        /// The roles linked to one item through a link table (e.g. UserInRole by UserId), each with
        /// its permissions as a tree (children under ParentPermissionId).
        /// </summary>
        internal static List<Role> GetLinkedRoles(IDbConnection connection, string linkTable, string itemIdColumn, int itemId)
        {
            var roles = connection.Query<Role>($"SELECT r.* FROM Role r JOIN {linkTable} l ON l.RoleId = r.RoleId WHERE l.{itemIdColumn} = @itemId ORDER BY r.RoleId", new { itemId }).ToList();

            foreach (var role in roles)
            {
                var permissions = connection.Query<Permission>("SELECT * FROM Permission WHERE RoleId = @RoleId ORDER BY PermissionId", new { role.RoleId }).ToList();

                foreach (var permission in permissions)
                    permission.Permissions = permissions.Where(p => p.ParentPermissionId == permission.PermissionId).ToList();

                role.Permissions = permissions.Where(p => p.ParentPermissionId == null).ToList();
            }

            return roles;
        }
    }
}
