/*
 * Reads and writes Active Directory group rows of the configuration database through the shared
 * config item base, which it gives the table, id, name, filter and order columns. Loading fills
 * each group's roles from the ActiveDirectoryGroupInRole link table, and saving replaces those
 * links. The paged list and count methods differ only in the flag they pass to the base, and an
 * unpaged active list adds an IsActive condition.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Dapper;
using Gallerel.Model.Config;

namespace IBSS.Libraries.Core
{
    /// <summary>
    /// The Active Directory groups mapped to roles: a user in a group gets the group's roles.
    /// </summary>
    public class ActiveDirectoryGroupManager : ConfigItemManager<ActiveDirectoryGroup>
    {
        public ActiveDirectoryGroupManager(string connectionString, string userName) : base(connectionString, userName)
        {
        }

        protected override string Table => "ActiveDirectoryGroup";

        protected override string IdColumn => "ActiveDirectoryGroupId";

        protected override string NameColumn => "DomainGroupName";

        protected override string[] FilterColumns => new[] { "DomainGroupName", "Description" };

        protected override string[] OrderColumns => new[] { "DomainGroupName", "Domain", "Name", "Description" };

        /// <summary>
        /// CountAll and GetAll pass true where the Active variants pass false as the base's first
        /// argument; a count and its list should use the same flag so the total matches the pages.
        /// </summary>
        public int CountAll(string filter) => CountItems(true, filter);

        public int CountAllActive(string filter) => CountItems(false, filter);

        public List<ActiveDirectoryGroup> GetAll(int numberOfItems, int page, string filter, string orderBy) => GetItems(true, numberOfItems, page, filter, orderBy);

        public List<ActiveDirectoryGroup> GetAllActive(int numberOfItems, int page, string filter, string orderBy) => GetItems(false, numberOfItems, page, filter, orderBy);

        /// <summary>
        /// The group DOMAIN\group (any case), or null.
        /// </summary>
        public ActiveDirectoryGroup GetByFullName(string fullName) => GetByName(fullName);

        /// <summary>
        /// The active, not deleted groups with their roles.
        /// </summary>
        public List<ActiveDirectoryGroup> GetAllActive() => GetItems(false, -1, -1, null, null, new List<string> { "IsActive = 1" });

        /// <summary>
        /// Runs one role query per group on the open connection, so loading n groups costs n extra
        /// queries; each group must carry an id, since its Value is read.
        /// </summary>
        protected override void Fill(IDbConnection connection, List<ActiveDirectoryGroup> items)
        {
            foreach (var group in items)
                group.Roles = RoleManager.GetLinkedRoles(connection, "ActiveDirectoryGroupInRole", "ActiveDirectoryGroupId", group.ActiveDirectoryGroupId.Value);
        }

        protected override void SaveLinks(IDbConnection connection, ActiveDirectoryGroup item, int id)
        {
            // A null Roles list leaves the stored links as they are, while an empty list clears
            // them: the delete still runs and the insert gets no rows.
            if (item.Roles == null)
                return;

            // Deleting before inserting makes the links exactly the given roles. Roles without an
            // id are skipped and repeats are collapsed, e.g. role ids 3, 3, null give one row (id,
            // 3); Dapper runs the insert once per element.
            connection.Execute("DELETE FROM ActiveDirectoryGroupInRole WHERE ActiveDirectoryGroupId = @id", new { id });
            connection.Execute("INSERT INTO ActiveDirectoryGroupInRole (ActiveDirectoryGroupId, RoleId) VALUES (@id, @roleId)",
                item.Roles.Where(r => r.RoleId.HasValue).Select(r => r.RoleId.Value).Distinct().Select(roleId => new { id, roleId }));
        }
    }
}
