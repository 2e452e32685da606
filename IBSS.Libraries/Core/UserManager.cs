/*
 * Manages User rows through ConfigItemManager and keeps each user's roles with them. Reads attach
 * roles through RoleManager.GetLinkedRoles over the UserInRole table, and SaveLinks rewrites that
 * table. GetByFullName looks a single user up by DomainUserName and attaches roles the same way.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Dapper;
using Gallerel.Model.Config;

namespace IBSS.Libraries.Core
{
    /// <summary>
    /// The users known to the product and their roles.
    /// </summary>
    public class UserManager : ConfigItemManager<User>
    {
        public UserManager(string connectionString, string userName) : base(connectionString, userName)
        {
        }

        protected override string Table => "User";

        protected override string IdColumn => "UserId";

        protected override string NameColumn => "DomainUserName";

        /// <summary>
        /// Filter text is matched against the account name, display name, description and mail
        /// address.
        /// </summary>
        protected override string[] FilterColumns => new[] { "DomainUserName", "Name", "Description", "MailAddress" };

        protected override string[] OrderColumns => new[] { "DomainUserName", "Domain", "Name", "Description", "MailAddress" };

        public int CountAll(string filter) => CountItems(true, filter);

        public int CountAllActive(string filter) => CountItems(false, filter);

        public List<User> GetAll(int numberOfItems, int page, string filter, string orderBy) => GetItems(true, numberOfItems, page, filter, orderBy);

        public List<User> GetAllActive(int numberOfItems, int page, string filter, string orderBy) => GetItems(false, numberOfItems, page, filter, orderBy);

        /// <summary>
        /// The user signed in as DOMAIN\name (any case) with its roles, or null; a deleted user only
        /// when includeDeleted.
        /// </summary>
        public User GetByFullName(string fullName, bool includeDeleted)
        {
            using (var connection = Open())
            {
                // When includeDeleted is true, the second test holds for every row, so deleted
                // users match too; when it is false, only rows with IsDeleted = 0 match.
                var user = connection.QueryFirstOrDefault<User>("SELECT * FROM User WHERE DomainUserName = @fullName AND (IsDeleted = 0 OR @includeDeleted)", new { fullName, includeDeleted });

                // Roles are loaded on the same open connection as the user, before it is disposed.
                if (user != null)
                    user.Roles = RoleManager.GetLinkedRoles(connection, "UserInRole", "UserId", user.UserId.Value);

                return user;
            }
        }

        protected override void Fill(IDbConnection connection, List<User> items)
        {
            // This runs one roles query per user, so a page of n users costs n extra queries.
            foreach (var user in items)
                user.Roles = RoleManager.GetLinkedRoles(connection, "UserInRole", "UserId", user.UserId.Value);
        }

        protected override void SaveLinks(IDbConnection connection, User item, int id)
        {
            // A null Roles list leaves the user's links untouched; an empty list clears them all.
            if (item.Roles == null)
                return;

            connection.Execute("DELETE FROM UserInRole WHERE UserId = @id", new { id });
            // Roles without an id are ignored, and repeated ids are inserted once; for example,
            // roles 2, 2 and 5 give two rows.
            connection.Execute("INSERT INTO UserInRole (UserId, RoleId) VALUES (@id, @roleId)",
                item.Roles.Where(r => r.RoleId.HasValue).Select(r => r.RoleId.Value).Distinct().Select(roleId => new { id, roleId }));
        }
    }
}
