/*
 * Stores and loads user records and their role links through cnfg_Users_* and cnfg_UsersInRoles_*
 * stored procedures. Reads go through the private Query helper, which turns joined user and role
 * rows into User objects, each with a Roles collection. Insert and Update run the user write and
 * the role-link changes inside one TransactionScope, then read the user back with SelectById so
 * the caller gets the stored state. Update compares the submitted roles with the stored ones and
 * unlinks dropped roles before it links new ones. All writes pass the inherited currentUser, and
 * the writes inside a transaction share one correlation id per call.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection.Metadata;
using System.Transactions;

using Gallerel.DAL.Dapper;

using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;

using Gallerel.DAL;
using Gallerel.Model.Config;
using Gallerel.Model.Config.Comparers;

using IsolationLevel = System.Data.IsolationLevel;

namespace Gallerel.Authorization.DAL
{
    using VALRITO.Libraries.Common.Generic;

    using Gallerel.Authorization.DAL.Abstractions;

    public class UsersRepository : DataAccess, IUsersRepository
    {
        public UsersRepository(IConfiguration configuration, IHttpContextAccessor httpContextAccessor) : base(configuration, httpContextAccessor)
        {
        }

        /// <summary>
        /// Selects all users with specified roles
        /// </summary>
        /// <returns>A list with <see cref="User">users</see></returns>
        public IList<User> SelectAll(bool includeDeleted)
        {
            var p = new DynamicParameters();
            p.Add("@includeDeleted", includeDeleted);

            // Only the include-deleted flag is sent, so no paging or filter values reach the
            // procedure.
            return this.Query("cnfg_Users_SelectAll", p).ToList<User>();
        }

        /// <summary>
        /// <inheritdoc cref="IUsersRepository.SelectAll(bool, int, int, string, string)"/>
        /// </summary>
        public IList<User> SelectAll(bool includeDeleted, int numberOfItems, int page, string filter = "", string orderBy = "")
        {
            var p = new DynamicParameters();

            p.Add("@includeDeleted", includeDeleted);
            p.Add("@numberOfItems", numberOfItems);
            p.Add("@page", page);

            // A null or empty filter leaves @s out of the call rather than sending an empty
            // search; a filter of only whitespace is still sent.
            if (!string.IsNullOrEmpty(filter))
            {
                p.Add("@s", filter);
            }

            // Here text that is only whitespace also counts as absent, unlike the filter check
            // above.
            if (!string.IsNullOrWhiteSpace(orderBy))
            {
                p.Add("@orderBy", orderBy);
            }

            return this.Query("cnfg_Users_SelectAll", p).ToList();
        }

        /// <summary>
        /// <inheritdoc cref="IUsersRepository.CountAll"/>
        /// </summary>
        public int CountAll(bool includeDeleted, string filter)
        {
            var p = new DynamicParameters();

            p.Add("@includeDeleted", includeDeleted);

            if (!string.IsNullOrEmpty(filter))
            {
                p.Add("@s", filter);
            }

            // The filter is handled as in the paged SelectAll, so a count and a page asked for
            // with the same flag and filter send the same @includeDeleted and @s values.
            return this.Count(p, "cnfg_Users_CountAll");
        }

        /// <summary>
        /// Selects all users with specified roles
        /// </summary>
        /// <returns>A list with <see cref="User">users</see></returns>
        public IList<User> SelectByRoleId(int roleId, bool includeDeleted)
        {
            var p = new DynamicParameters();

            p.Add("@roleId", roleId);
            p.Add("@includeDeleted", includeDeleted);

            return this.Query("cnfg_Users_SelectByRoleId", p).ToList();
        }

        /// <summary>
        /// Insert a new user
        /// </summary>
        /// <returns>
        /// <see cref="User" />
        /// A Users
        /// </returns>
        public virtual User Insert(User user)
        {
            // One id is made here and passed to the role-link inserts too, so the user row and its
            // links share it.
            Guid correlationId = SequentialGuid.NewSequentialGuid();

            var p = new DynamicParameters();
            p.Add("@domain", user.DomainName);
            p.Add("@name", user.UserName);
            p.Add("@description", user.Description);
            p.Add("@mailAddress", user.MailAddress);
            p.Add("@domainUser", this.currentUser);
            p.Add("@correlationId", correlationId);

            User result;
            // With Required the scope joins an ambient transaction if one exists; if anything
            // throws before Complete, the user insert and its role links roll back together.
            using (TransactionScope scope = new(TransactionScopeOption.Required))
            {
                result = this.Query("cnfg_Users_Insert", p).First();

                // The roles come from the caller's object, while the user id comes from the
                // inserted row, which the link inserts need.
                result.Roles = user.Roles;
                // Passing null for the old roles makes every submitted role count as new, so each
                // one is linked.
                this.InsertOrUpdateRolesInUser(result, null, correlationId);

                scope.Complete();
            }

            // The user is read back after the scope ends so that its roles are the stored ones;
            // UserId is nullable, so the cast throws if the inserted row carried no id.
            return this.SelectById((int)result.UserId);
        }

        /// <summary>
        /// Updates a user
        /// </summary>
        /// <returns>A <see cref="User">users</see></returns>
        public virtual User Update(User user)
        {
            Guid correlationId = SequentialGuid.NewSequentialGuid();

            var p = new DynamicParameters();
            // UserId.Value throws if the user has no id, so Update needs a user that is already
            // stored.
            p.Add("@userId", user.UserId.Value);
            p.Add("@domain", user.DomainName);
            p.Add("@name", user.UserName);
            p.Add("@description", user.Description);
            p.Add("@mailAddress", user.MailAddress);
            p.Add("@isActive", user.IsActive);
            p.Add("@isDeleted", user.IsDeleted);
            p.Add("@domainUser", this.currentUser);
            p.Add("@correlationId", correlationId);

            using (TransactionScope scope = new(TransactionScopeOption.Required))
            {
                // The row the update procedure returns is not used; the result comes from the
                // later SelectById.
                this.Query("cnfg_Users_Update", p).SingleOrDefault();

                // The stored role list is read back so removed roles are unlinked and only new
                // roles are inserted.
                var oldRoles = this.SelectById(user.UserId.Value)?.Roles?.ToList() ?? new List<Role>();

                // Deletions run before inserts: with stored roles {1, 2} and submitted roles {2,
                // 3}, role 1 is unlinked here, role 3 is linked by the next call and role 2 stays
                // untouched.
                this.DeleteRolesInUser(user, oldRoles, correlationId);
                this.InsertOrUpdateRolesInUser(user, oldRoles, correlationId);

                scope.Complete();
            }

            return this.SelectById(user.UserId.Value);
        }

        /// <summary>
        /// Unlinks each stored role that has no match in user.Roles, matching with
        /// Standard_Id_Comparer.
        /// </summary>
        private void DeleteRolesInUser(User user, List<Role> oldRoles, Guid correlationId)
        {
            var rolesToDelete = oldRoles.Except<Role>(user.Roles, new Standard_Id_Comparer()).ToList();

            foreach (var oldRole in rolesToDelete)
            {
                var p = new DynamicParameters();

                p.Add("@userId", user.UserId.Value);
                p.Add("@roleId", oldRole.RoleId.Value);
                p.Add("@domainUser", this.currentUser);
                p.Add("@correlationId", correlationId);

                this.Execute(p, "cnfg_UsersInRoles_DeleteByUserIdAndRoleId");
            }
        }

        private void InsertOrUpdateRolesInUser(User user, List<Role> oldRoles, Guid correlationId)
        {
            // With no submitted roles nothing is inserted; any removals are left to
            // DeleteRolesInUser.
            if (user.Roles == null || user.Roles.Count == 0)
            {
                return;
            }

            oldRoles ??= new List<Role>();

            foreach (Role role in user.Roles)
            {
                // Roles that are already stored are skipped, so saving a user again with unchanged
                // roles makes no inserts.
                if (!oldRoles.Contains(role, new Standard_Id_Comparer()))
                {
                    var p = new DynamicParameters();

                    p.Add("@roleId", role.RoleId);
                    p.Add("@userId", user.UserId);
                    p.Add("@domainUser", this.currentUser);
                    p.Add("@correlationId", correlationId);

                    this.Execute(p, "cnfg_UsersInRoles_Insert");
                }
            }
        }

        /// <summary>
        /// Select a user based on Id
        /// </summary>
        /// <param name="userId">The specified user Id</param>
        /// <returns>
        /// <see cref="User" />
        /// A user from specified Id
        /// </returns>
        [Obsolete("Use SelectById", true)]
        public virtual User SelectByKey(int? userId)
        {
            // The obsolete attribute is set to error, so any call to this method fails to compile;
            // a null userId would throw on Value.
            return this.SelectById(userId.Value);
        }

        /// <summary>
        /// <inheritdoc cref="IUsersRepository.SelectById"/>
        /// </summary>
        public User SelectById(int userId)
        {
            var p = new DynamicParameters();

            p.Add("@userId", userId);

            // FirstOrDefault takes the first assembled user, or null when the procedure returns no
            // rows.
            return this.Query("cnfg_Users_SelectByKey", p).FirstOrDefault();
        }

        /// <summary>
        /// Select a user based by domain user
        /// </summary>
        /// <param name="userName">The specified userName</param>
        /// <param name="domain">The domain name</param>
        /// <param name="includeDeleted"></param>
        /// <returns>
        /// <see cref="User" />
        /// A user from specified userName
        /// </returns>
        public virtual User SelectByFullName(string userName, string domain, bool includeDeleted = false)
        {
            var p = new DynamicParameters();

            p.Add("@name", userName);
            p.Add("@domain", domain);
            p.Add("@includeDeleted", includeDeleted);

            // includeDeleted is sent as false unless the caller sets it; the method gives null
            // when no user comes back.
            return this.Query("cnfg_Users_SelectByDomainAndName", p).FirstOrDefault();
        }

        /// <summary>
        /// Deletes a user from data source
        /// </summary>
        public virtual void Delete(User user)
        {
            // This method builds ADO.NET SqlParameter objects and runs the command through
            // GetSqlCommand rather than the DynamicParameters path used elsewhere.
            var userId = new SqlParameter("@userId", SqlDbType.Int);
            var domainUser = new SqlParameter("@domainUser", SqlDbType.VarChar);

            userId.Value = user.UserId;
            domainUser.Value = this.currentUser;

            using (var sqlConnection = this.GetSqlConnection())
            {
                using var sqlCommand = this.GetSqlCommand(sqlConnection, "cnfg_Users_Delete", new List<SqlParameter>() { userId, domainUser });

                sqlCommand.ExecuteNonQuery();
            }
        }

        private IEnumerable<User> Query(string procedureName, DynamicParameters p)
        {
            // currentItem holds the user built from the previous row, so rows for one user must
            // come next to each other or that user is split into separate objects.
            Gallerel.Model.Config.User currentItem = null;
            var items = new List<User>();

            using (var sqlConnection = this.GetSqlConnection())
            {
                // Each row is split at the RoleId column: the columns before it fill u and the
                // rest fill r, which is null when the row carries no role.
                sqlConnection.Query<User, Role, User>(
                    procedureName,
                    (u, r) => // Map data
                    {
                        // Rows (user 1, role A), (user 1, role B), (user 2, no role) give two
                        // users: user 1 with roles A and B, and user 2 with an empty Roles
                        // collection.
                        if (currentItem == null ||
                            currentItem.UserId != u.UserId)
                        {
                            // For Domain D and Name N this gives D\N.
                            u.DomainUserName = u.Domain + "\\" + u.Name;
                            u.Roles = new Collection<Role>();
                            items.Add(u);

                            currentItem = u;
                        }

                        if (r != null)
                        {
                            currentItem.Roles.Add(r);
                        }

                        // The value returned here is ignored; results are collected through items
                        // instead.
                        return currentItem;
                    },
                    p,
                    commandType: CommandType.StoredProcedure,
                    splitOn: "RoleId");
            }

            return items;
        }

        /// <summary>
        /// Returns a User with only DomainUserName set, holding the SQL Server login name that
        /// SYSTEM_USER reports for this connection.
        /// </summary>
        public User GetDBUser()
        {
            var user = new User();

            using (var sqlConnection = this.GetSqlConnection())
            {
                var sqlCommand = new SqlCommand
                {
                    CommandText = "SELECT SYSTEM_USER", CommandType = CommandType.Text, Connection = sqlConnection, CommandTimeout = 0
                };

                // The CommandTimeout of 0 set above means ADO.NET waits for this scalar with no
                // time limit.
                user.DomainUserName = (string)sqlCommand.ExecuteScalar();
            }

            return user;
        }
    }
}
