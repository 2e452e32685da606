using System.Collections.Generic;
using System.Linq;
using Dapper;
using Gallerel.Model.Config;

namespace IBSS.Libraries.Core
{
    /// <summary>
    /// The Active Directory groups mapped to roles.
    /// </summary>
    public class ActiveDirectoryGroupManager : ConfigDatabaseManager
    {
        public ActiveDirectoryGroupManager(string connectionString, string userName) : base(connectionString, userName)
        {
        }

        /// <summary>
        /// The active, not deleted groups with their roles.
        /// </summary>
        public List<ActiveDirectoryGroup> GetAllActive()
        {
            using (var connection = Open())
            {
                var groups = connection.Query<ActiveDirectoryGroup>("SELECT * FROM ActiveDirectoryGroup WHERE IsActive = 1 AND IsDeleted = 0 ORDER BY DomainGroupName").ToList();

                foreach (var group in groups)
                    group.Roles = RoleManager.GetLinkedRoles(connection, "ActiveDirectoryGroupInRole", "ActiveDirectoryGroupId", group.ActiveDirectoryGroupId.Value);

                return groups;
            }
        }
    }
}
