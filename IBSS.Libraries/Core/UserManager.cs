using Dapper;
using Gallerel.Model.Config;

namespace IBSS.Libraries.Core
{
    /// <summary>
    /// The users known to the product and their roles.
    /// </summary>
    public class UserManager : ConfigDatabaseManager
    {
        public UserManager(string connectionString, string userName) : base(connectionString, userName)
        {
        }

        /// <summary>
        /// The user signed in as DOMAIN\name (any case) with its roles, or null; a deleted user only
        /// when includeDeleted.
        /// </summary>
        public User GetByFullName(string fullName, bool includeDeleted)
        {
            using (var connection = Open())
            {
                var user = connection.QueryFirstOrDefault<User>("SELECT * FROM User WHERE DomainUserName = @fullName AND (IsDeleted = 0 OR @includeDeleted)", new { fullName, includeDeleted });

                if (user != null)
                    user.Roles = RoleManager.GetLinkedRoles(connection, "UserInRole", "UserId", user.UserId.Value);

                return user;
            }
        }
    }
}
