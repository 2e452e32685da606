/*
 * Reads and writes Active Directory group records and their role links through stored procedures.
 * Every read goes through the private Query helper, which folds joined group and role rows into
 * groups that each carry a Roles collection. Insert and Update write the group row and then
 * reconcile its role links inside one TransactionScope, with a shared correlation id. Afterwards
 * they reload the group through SelectById. Every write passes the base class's currentUser as
 * @domainUser.
 */
using VALRITO.Libraries.Common.Generic;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Gallerel.DAL.Dapper;

using Gallerel.Model.Config;
using Gallerel.Model.Config.Comparers;
using Gallerel.Model.Config.Interfaces;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Transactions;

namespace Gallerel.Authorization.DAL
{
    /// <summary>
    /// Connections, commands, Execute, Count and currentUser come from the DataAccess base class;
    /// only the group-to-role folding and the link reconciliation live here.
    /// </summary>
    public class ActiveDirectoryGroupsRepository : Gallerel.DAL.DataAccess, DAL.Abstractions.IActiveDirectoryGroupsRepository
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ActiveDirectoryGroupsRepository"/> class.
        /// </summary>
        /// <param name="configuration">The configuration.</param>
        /// <param name="httpContextAccessor">The HTTP context accessor.</param>
        public ActiveDirectoryGroupsRepository(IConfiguration configuration, IHttpContextAccessor httpContextAccessor) : base(configuration, httpContextAccessor) { }

        public List<ActiveDirectoryGroup> SelectAll(bool includeDeleted)
        {
            var parameters = new DynamicParameters();
            parameters.Add("@includeDeleted", includeDeleted);

            return Query("cnfg_ActiveDirectoryGroups_SelectAll", parameters);
        }

        /// <summary>
        /// numberOfItems and page are always sent. The filter is skipped only when null or empty,
        /// so a filter of " " is still sent. orderBy is skipped when null, empty or whitespace.
        /// </summary>
        public List<ActiveDirectoryGroup> SelectAll(bool includeDeleted, int numberOfItems, int page, string filter = "", string orderBy = "")
        {
            var parameters = new DynamicParameters();
            parameters.Add("@includeDeleted", includeDeleted);

            parameters.Add("@numberOfItems", numberOfItems);
            parameters.Add("@page", page);

            if (!string.IsNullOrEmpty(filter))
                parameters.Add("@filter", filter);

            if (!string.IsNullOrWhiteSpace(orderBy))
                parameters.Add("@orderBy", orderBy);

            return Query("cnfg_ActiveDirectoryGroups_SelectAll", parameters);
        }

        /// <summary>
        /// Uses the same filter rule as the paged SelectAll, so a count taken with the same
        /// includeDeleted and filter matches the set being paged.
        /// </summary>
        public int CountAll(bool includeDeleted, string filter)
        {
            var parameters = new DynamicParameters();
            parameters.Add("@includeDeleted", includeDeleted);

            if (!string.IsNullOrEmpty(filter))
                parameters.Add("@filter", filter);

            return Count(parameters, "cnfg_ActiveDirectoryGroups_CountAll");
        }

        /// <summary>
        /// Selects ActiveDirectoryGroups by id (Role).
        /// </summary>
        /// <param name="roleId">The identifier.</param>
        /// <param name="includeDeleted">Include deleted items (with IsDeleted="true") in result.</param>
        /// <returns></returns>
        public List<ActiveDirectoryGroup> SelectByRoleId(int roleId, bool includeDeleted)
        {
            var parameters = new DynamicParameters();
            parameters.Add("@roleId", roleId);
            parameters.Add("@includeDeleted", includeDeleted);

            return Query("cnfg_ActiveDirectoryGroups_SelectByRoleId", parameters);
        }


        /// <summary>
        /// Inserts the specified active directory group into the data store.
        /// </summary>
        /// <param name="activeDirectoryGroup">The active directory group.</param>
        /// <returns>ActiveDirectoryGroup.</returns>
        public virtual ActiveDirectoryGroup Insert(ActiveDirectoryGroup activeDirectoryGroup)
        {
            // One id is generated per call and passed to the group insert and to each role-link
            // insert, so every row written by this call carries the same correlation id.
            Guid correlationId = (Guid)SequentialGuid.NewSequentialGuid();

            var parameters = new DynamicParameters();
            parameters.Add("@domain", activeDirectoryGroup.DomainName);
            parameters.Add("@name", activeDirectoryGroup.GroupName);
            parameters.Add("@description", activeDirectoryGroup.Description);
            parameters.Add("@domainUser", this.currentUser);
            parameters.Add("@correlationId", correlationId);

            ActiveDirectoryGroup adg;
            using (var connection = GetSqlConnection())
            {
                // With Required, the group insert and the link inserts join one transaction. An
                // exception before Complete makes the scope's disposal roll back both.
                using (TransactionScope transactionScope = new TransactionScope(TransactionScopeOption.Required))
                {
                    // First throws if the procedure returns no row.
                    adg = this.Query("cnfg_ActiveDirectoryGroups_Insert", parameters).First();

                    // The returned row's Roles come from the database join, so the caller's
                    // requested roles are put back before the links are written.
                    adg.Roles = activeDirectoryGroup.Roles;

                    // Passing null as oldRoles means no link counts as existing, so every
                    // requested role gets an insert.
                    InsertOrUpdateRolesInActiveDirectoryGroup(adg, null, correlationId);

                    transactionScope.Complete();
                }
            }

            // The reload happens after the scope has completed, so the result shows the committed
            // links and has DomainGroupName filled in.
            return this.SelectById(adg.ActiveDirectoryGroupId.Value);
        }

        /// <summary>
        /// Updates the specified active directory group.
        /// </summary>
        /// <param name="activeDirectoryGroup">The active directory group.</param>
        /// <returns>ActiveDirectoryGroup.</returns>
        public virtual ActiveDirectoryGroup Update(ActiveDirectoryGroup activeDirectoryGroup)
        {
            // Shared by the group update and every link delete and insert this call makes.
            Guid correlationId = (Guid)SequentialGuid.NewSequentialGuid();

            var parameters = new DynamicParameters();
            parameters.Add("@activeDirectoryGroupId", activeDirectoryGroup.ActiveDirectoryGroupId.Value);
            parameters.Add("@domain", activeDirectoryGroup.DomainName);
            parameters.Add("@name", activeDirectoryGroup.GroupName);
            parameters.Add("@description", activeDirectoryGroup.Description);

            // IsActive and IsDeleted are read through the ConfigActiveDeletedItem and
            // ConfigDeletedItem views of the group.
            parameters.Add("@isActive", ((ConfigActiveDeletedItem)activeDirectoryGroup).IsActive);
            parameters.Add("@isDeleted", ((ConfigDeletedItem)activeDirectoryGroup).IsDeleted);

            parameters.Add("@domainUser", this.currentUser);
            parameters.Add("@correlationId", correlationId);

            using (TransactionScope transactionScope = new TransactionScope(TransactionScopeOption.Required))
            {
                // SingleOrDefault throws if the procedure's rows fold into more than one group.
                var adg = this.Query("cnfg_ActiveDirectoryGroups_Update", parameters).SingleOrDefault();

                // The stored roles are read so the delete step removes dropped links and the
                // insert step skips links that already exist.
                var storedGroup = this.SelectById(activeDirectoryGroup.ActiveDirectoryGroupId.Value);
                // A missing group or null Roles yields an empty list. In that case nothing is
                // deleted and every requested role is inserted.
                List<Role> oldRoles = storedGroup?.Roles?.ToList() ?? new List<Role>();

                // Deleting before inserting with the same stored list is a diff. For example,
                // stored roles {1,2} and requested {2,3} delete link 1, insert link 3 and leave 2
                // alone.
                this.DeleteRolesInActiveDirectoryGroup(activeDirectoryGroup, oldRoles, correlationId);

                this.InsertOrUpdateRolesInActiveDirectoryGroup(activeDirectoryGroup, oldRoles, correlationId);

                transactionScope.Complete();
            }

            return this.SelectById(activeDirectoryGroup.ActiveDirectoryGroupId.Value);
        }


        /// <summary>
        /// Deletes the roles in active directory group.
        /// </summary>
        /// <param name="activeDirectoryGroup">The active directory group.</param>
        /// <param name="correlationId">The correlation identifier.</param>
        private void DeleteRolesInActiveDirectoryGroup(ActiveDirectoryGroup activeDirectoryGroup, List<Role> oldRoles, Guid correlationId)
        {
            List<Role> rolesToDelete;

            // Stored roles whose ids are absent from the request are removed, with
            // Standard_Id_Comparer deciding equality. Null Roles removes every stored link, and so
            // does an empty list.
            if (activeDirectoryGroup.Roles != null)
                rolesToDelete = oldRoles.Except(activeDirectoryGroup.Roles, new Standard_Id_Comparer()).ToList();
            else
                rolesToDelete = oldRoles;

            // One procedure call per removed link. A role with a null RoleId throws at .Value.
            foreach (var role in rolesToDelete)
            {
                var parameters = new DynamicParameters();
                parameters.Add("@activeDirectoryGroupId", activeDirectoryGroup.ActiveDirectoryGroupId.Value);
                parameters.Add("@roleId", role.RoleId.Value);
                parameters.Add("@domainUser", this.currentUser);
                parameters.Add("@correlationId", correlationId);

                Execute(parameters, "cnfg_ActiveDirectoryGroupsInRoles_Delete");
            }
        }

        /// <summary>
        /// Selects the by identifier.
        /// </summary>
        /// <param name="activeDirectoryGroupId">The active directory group identifier.</param>
        /// <returns>ActiveDirectoryGroup.</returns>
        [System.Obsolete("Use SelectById", true)]
        public virtual ActiveDirectoryGroup SelectByKey(int? activeDirectoryGroupId)
        {
            // The Obsolete error flag makes any compiled call to this method fail the build. A
            // null id would throw at the cast.
            return SelectById((int)activeDirectoryGroupId);
        }

        public ActiveDirectoryGroup SelectById(int activeDirectoryGroupId)
        {
            ActiveDirectoryGroup activeDirectoryGroupResult = new ActiveDirectoryGroup();

            var parameters = new DynamicParameters();
            parameters.Add("@activeDirectoryGroupId", activeDirectoryGroupId);

            // Null when no row matches. The group-to-role folding in Query still applies, so the
            // single result carries all its roles.
            activeDirectoryGroupResult = Query("cnfg_ActiveDirectoryGroups_SelectByKey", parameters).FirstOrDefault();

            // Only this method fills DomainGroupName, joining Domain and Name with a backslash.
            // For example, "CORP" and "Admins" give "CORP\Admins". The list selects and
            // SelectByFullName leave it unset.
            if (activeDirectoryGroupResult != null)
                activeDirectoryGroupResult.DomainGroupName = activeDirectoryGroupResult.Domain + "\\" + activeDirectoryGroupResult.Name;

            return activeDirectoryGroupResult;
        }

        /// <summary>
        /// Selects the by full name.
        /// </summary>
        /// <param name="groupName">Name of the group.</param>
        /// <param name="domain">The domain.</param>
        /// <returns>ActiveDirectoryGroup.</returns>
        public virtual ActiveDirectoryGroup SelectByFullName(string groupName, string domain)
        {
            var parameters = new DynamicParameters();
            parameters.Add("@name", groupName);
            parameters.Add("@domain", domain);

            // Returns null when no group matches.
            return Query("cnfg_ActiveDirectoryGroups_SelectByDomainAndName", parameters).FirstOrDefault();
        }

        /// <summary>
        /// Deletes the specified active directory group.
        /// </summary>
        /// <param name="activeDirectoryGroup">The active directory group.</param>
        public virtual void Delete(ActiveDirectoryGroup activeDirectoryGroup)
        {
            // Unlike the other writes, this uses raw SqlParameters and sends no correlation id.
            var activeDirectoryGroupId = new SqlParameter("@activeDirectoryGroupId", SqlDbType.Int) { Value = activeDirectoryGroup.ActiveDirectoryGroupId };
            // Domain user as string
            var domainUser = new SqlParameter("@domainUser", SqlDbType.VarChar) { Value = currentUser };

            // ReSharper disable once InconsistentNaming
            using (var cn = this.GetSqlConnection())
            {
                using (var cmd = this.GetSqlCommand(cn, "cnfg_ActiveDirectoryGroups_Delete", new List<SqlParameter> { activeDirectoryGroupId, domainUser }))
                {
                    // Only the group procedure runs here. No role links are removed by this method
                    // itself.
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Queries the specified procedure name.
        /// </summary>
        /// <param name="procedureName">Name of the procedure.</param>
        /// <param name="p">The p.</param>
        /// <returns>List&lt;ActiveDirectoryGroup&gt;.</returns>
        private List<ActiveDirectoryGroup> Query(string procedureName, DynamicParameters p)
        {
            // Tracks the group most recently added so later rows with the same id append their
            // roles to it.
            ActiveDirectoryGroup activeDirectoryGroupContainer = null;
            List<ActiveDirectoryGroup> activeDirectoryGroups = new List<ActiveDirectoryGroup>();

            using (var connection = GetSqlConnection())
            {
                // Dapper multi-mapping splits each row at the RoleId column, mapping earlier
                // columns to the group and the rest to a Role.
                connection.Query<ActiveDirectoryGroup, Role, ActiveDirectoryGroup>(sql: procedureName,
                map: (activeDirectoryGroup, role) =>
                {
                    // Grouping compares only against the previous row, so rows must arrive ordered
                    // by group id. For example, rows (1,r1),(1,r2),(2,none) give group 1 with
                    // [r1,r2] and group 2 with an empty list. Non-adjacent rows for one group
                    // would produce two entries.
                    if (activeDirectoryGroupContainer == null || !(activeDirectoryGroupContainer.ActiveDirectoryGroupId == activeDirectoryGroup.ActiveDirectoryGroupId))
                    {// This is a new active Directory Group, add it
                        // A fresh collection replaces whatever the mapper set, so a group with no
                        // role rows still ends with an empty, non-null Roles.
                        activeDirectoryGroup.Roles = new System.Collections.ObjectModel.Collection<Role>();

                        activeDirectoryGroups.Add(activeDirectoryGroup);

                        activeDirectoryGroupContainer = activeDirectoryGroup;
                    }

                    // The role is null when its split columns are all null, as for a group with no
                    // links, and is then not added.
                    if (role != null)
                        activeDirectoryGroupContainer.Roles.Add(role);

                    // Dapper's own result list is discarded; the folded groups are collected in
                    // activeDirectoryGroups instead.
                    return activeDirectoryGroupContainer;
                },
                     param: p,
                     splitOn: "RoleId",
                     commandType: CommandType.StoredProcedure);
            }

            return activeDirectoryGroups;
        }

        /// <summary>
        /// Inserts or Updates the Roles in active directory group.
        /// </summary>
        /// <param name="activeDirectoryGroup">The active directory group.</param>
        /// <param name="correlationId">The correlation identifier.</param>
        private void InsertOrUpdateRolesInActiveDirectoryGroup(ActiveDirectoryGroup activeDirectoryGroup, List<Role> oldRoles, Guid correlationId)
        {
            // Null or empty Roles inserts nothing. In Update, the delete step has already removed
            // every stored link in that case.
            if (activeDirectoryGroup.Roles == null || activeDirectoryGroup.Roles.Count == 0)
                return;

            if (oldRoles == null)
                oldRoles = new List<Role>(); // to be able to use .Contains()

            foreach (Role role in activeDirectoryGroup.Roles)
            {
                // Only roles whose ids are not already linked get an insert, so unchanged links
                // are left as they are.
                if (!(oldRoles.Contains(role, new Standard_Id_Comparer())))
                {
                    var parameters = new DynamicParameters();
                    parameters.Add("@roleId", role.RoleId);
                    parameters.Add("@activeDirectoryGroupId", activeDirectoryGroup.ActiveDirectoryGroupId);

                    parameters.Add("@domainUser", this.currentUser);
                    parameters.Add("@correlationId", correlationId);

                    Execute(parameters, "cnfg_ActiveDirectoryGroupsInRoles_Insert");
                }
            }
        }

    }
}
