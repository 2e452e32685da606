using System.Collections.Generic;
using System.Data;
using System.Linq;
using Dapper;
using Gallerel.Model.Config;
using Gallerel.Model.Config.Permissions;

namespace IBSS.Libraries.Core
{
    /// <summary>
    /// The roles, the permissions each role holds (a tree: children under ParentPermissionId) and
    /// the users in each role.
    /// </summary>
    public class RoleManager : ConfigItemManager<Role>
    {
        public RoleManager(string connectionString, string userName) : base(connectionString, userName)
        {
        }

        protected override string Table => "Role";

        protected override string IdColumn => "RoleId";

        public int CountAll(string filter) => CountItems(true, filter);

        public int CountAllActive(string filter) => CountItems(false, filter);

        public List<Role> GetAll(int numberOfItems, int page, string filter, string orderBy) => GetItems(true, numberOfItems, page, filter, orderBy);

        public List<Role> GetAllActive(int numberOfItems, int page, string filter, string orderBy) => GetItems(false, numberOfItems, page, filter, orderBy);

        /// <summary>
        /// The roles a new log or monitor view gets: those never denied a view, i.e. the built-in
        /// administrators role (RoleId 0).
        /// </summary>
        public List<Role> GetDefaultRolesInViews() => GetItems(false, -1, -1, null, null, new List<string> { "RoleId = 0" });

        /// <summary>
        /// The roles (not deleted) that may use the log view.
        /// </summary>
        public List<Role> GetAllActiveByMessageViewId(int messageViewId) =>
            GetItems(false, -1, -1, null, null, new List<string> { "RoleId IN (SELECT RoleId FROM LogViewInRole WHERE LogViewId = @messageViewId)" }, new DynamicParameters(new { messageViewId }));

        /// <summary>
        /// The roles linked to one item through a link table (e.g. UserInRole by UserId), each with
        /// its permissions.
        /// </summary>
        internal static List<Role> GetLinkedRoles(IDbConnection connection, string linkTable, string itemIdColumn, int itemId)
        {
            var roles = connection.Query<Role>($"SELECT r.* FROM Role r JOIN {linkTable} l ON l.RoleId = r.RoleId WHERE l.{itemIdColumn} = @itemId ORDER BY r.RoleId", new { itemId }).ToList();
            FillPermissions(connection, roles);
            return roles;
        }

        private static void FillPermissions(IDbConnection connection, List<Role> roles)
        {
            foreach (var role in roles)
            {
                var permissions = connection.Query<Permission>("SELECT * FROM Permission WHERE RoleId = @RoleId ORDER BY PermissionId", new { role.RoleId }).ToList();

                foreach (var permission in permissions)
                    permission.Permissions = permissions.Where(p => p.ParentPermissionId == permission.PermissionId).ToList();

                role.Permissions = permissions.Where(p => p.ParentPermissionId == null).ToList();
            }
        }

        protected override void Fill(IDbConnection connection, List<Role> items)
        {
            FillPermissions(connection, items);

            foreach (var role in items)
                role.Users = connection.Query<User>("SELECT u.* FROM User u JOIN UserInRole l ON l.UserId = u.UserId WHERE l.RoleId = @RoleId ORDER BY u.DomainUserName", new { role.RoleId }).ToList();
        }

        protected override void SaveLinks(IDbConnection connection, Role item, int id)
        {
            if (item.Permissions != null)
            {
                connection.Execute("DELETE FROM Permission WHERE RoleId = @id", new { id });
                InsertPermissions(connection, item.Permissions, id, null, UserName);
            }

            if (item.Users != null)
            {
                connection.Execute("DELETE FROM UserInRole WHERE RoleId = @id", new { id });
                connection.Execute("INSERT INTO UserInRole (UserId, RoleId) VALUES (@userId, @id)",
                    item.Users.Where(u => u.UserId.HasValue).Select(u => u.UserId.Value).Distinct().Select(userId => new { id, userId }));
            }
        }

        /// <summary>
        /// The roles of a log or monitor view, each with its permissions on that view: the entries of
        /// the view's object type for the view, wherever they stand in the role's tree.
        /// </summary>
        internal static List<Role> GetViewRoles(IDbConnection connection, string linkTable, string viewIdColumn, int viewId, PermissionObjectTypes viewType)
        {
            List<Permission> OnView(List<Permission> permissions) =>
                permissions.SelectMany(p => p.ObjectType == viewType && p.ObjectId == viewId ? new List<Permission> { p } : OnView(p.Permissions)).ToList();

            var roles = GetLinkedRoles(connection, linkTable, viewIdColumn, viewId);
            roles.ForEach(r => r.Permissions = OnView(r.Permissions));
            return roles;
        }

        /// <summary>
        /// Stores the trees of the view's object type that the view's roles carry as their permissions
        /// on the view (ObjectId the view's id); a role left off the view loses its permissions on it,
        /// a role that carries no list keeps them.
        /// </summary>
        internal static void SaveViewPermissions(IDbConnection connection, List<Role> roles, PermissionObjectTypes viewType, int viewId, string userName)
        {
            connection.Execute("WITH RECURSIVE t(PermissionId) AS (SELECT PermissionId FROM Permission WHERE ObjectType = @viewType AND ObjectId = @viewId AND RoleId NOT IN @keep " +
                "UNION SELECT p.PermissionId FROM Permission p JOIN t ON p.ParentPermissionId = t.PermissionId) DELETE FROM Permission WHERE PermissionId IN (SELECT PermissionId FROM t)",
                new { viewType, viewId, keep = roles.Where(r => r.Permissions == null).Select(r => r.RoleId) });

            foreach (var role in roles.Where(r => r.RoleId.HasValue && r.Permissions != null))
            {
                var trees = role.Permissions.Where(p => p.ObjectType == viewType).ToList();
                trees.ForEach(p => p.ObjectId = viewId);
                InsertPermissions(connection, trees, role.RoleId.Value, null, userName);
            }
        }

        private static void InsertPermissions(IDbConnection connection, List<Permission> permissions, int roleId, long? parentId, string userName)
        {
            foreach (var permission in permissions)
            {
                long permissionId = connection.ExecuteScalar<long>(
                    "INSERT INTO Permission (ParentPermissionId, RoleId, ObjectType, ObjectId, Permitted, CreatedBy, Created) " +
                    "VALUES (@parentId, @roleId, @ObjectType, @ObjectId, @Permitted, @user, CURRENT_TIMESTAMP); SELECT last_insert_rowid();",
                    new { parentId, roleId, permission.ObjectType, permission.ObjectId, permission.Permitted, user = userName });

                if (permission.Permissions != null)
                    InsertPermissions(connection, permission.Permissions, roleId, permissionId, userName);
            }
        }
    }
}
