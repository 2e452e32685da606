using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using VALRITO.Libraries.Common.Generic;
using Microsoft.Extensions.Configuration;
using Microsoft.AspNetCore.Http;
using Gallerel.Authorization.DAL.Abstractions;
using Gallerel.DAL;
using Gallerel.DAL.Dapper;
using Gallerel.DAL.TableTypes;
using Gallerel.Model.Config;
using Gallerel.Model.Config.Comparers;
using Gallerel.Model.Config.Interfaces;
using Gallerel.Model.Config.Permissions;

namespace Gallerel.Authorization.DAL
{
    public class PermissionsRepository : DataAccess, IPermissionsRepository
    {
        public PermissionsRepository(IConfiguration configuration, IHttpContextAccessor httpContextAccessor) : base(
            configuration, httpContextAccessor)
        {
        }

        public Permission SelectById(int permissionId)
        {
            DynamicParameters p = new DynamicParameters();
            p.Add("@permissionId", permissionId);

            List<Permission> permissions;

            using (var conn = base.GetSqlConnection())
            {
                permissions = conn.Query<Permission>("cnfg_Permissions_SelectById", p, commandType: System.Data.CommandType.StoredProcedure).ToList();
            }

            var selected = permissions.FirstOrDefault(fg => fg.PermissionId == permissionId);

            return SetRecursiveChildrenPermissions(permissions, selected?.ParentPermissionId).SingleOrDefault();
        }

        public List<Permission> SelectByRole(Role role)
        {
            DynamicParameters p = new DynamicParameters();
            p.Add("@roleId", role.RoleId.Value);

            return Query(p, "cnfg_Permissions_SelectByRoleId");
        }

        public List<Permission> SelectByRoles(List<int> roleIds)
        {
            DynamicParameters p = new DynamicParameters();
            p.AddIdTable(roleIds, "roleIds");

            return Query(p, "cnfg_Permissions_SelectByRoles");
        }

        public List<Permission> SelectByRolesAndObjectTypes(List<int> roleIds, List<PermissionObjectTypes> objectTypes)
        {
            DynamicParameters p = new DynamicParameters();
            p.AddIdTable(roleIds, "roleIds");
            p.AddIdTable(objectTypes.Select(ot => (int)ot), "objectTypes");

            return Query(p, "cnfg_Permissions_SelectByRolesAndObjectTypes");
        }

        public List<Permission> SelectByRolesAndObject(List<int> roleIds, PermissionObjectTypes objectType, int objectId)
        {
            DynamicParameters p = new DynamicParameters();
            p.AddIdTable(roleIds, "roleIds");
            p.Add("@objectType", (int)objectType);
            p.Add("@objectId", objectId);

            return Query(p, "cnfg_Permissions_SelectByRolesAndObjectId");
        }

        public List<Permission> SelectByObject(PermissionObjectTypes objectType, int objectId)
        {
            DynamicParameters p = new DynamicParameters();
            p.Add("@objectType", (int)objectType);
            p.Add("@objectId", objectId);

            return Query(p, "cnfg_Permissions_SelectByObjectId");
        }

        /// <summary>
        /// Note: No SQL ops will be run before whole solution has been validated!
        /// Function resonsibe for saving the nested permissions list.
        /// Will use InsertOrUpdate to sychronise with existing db instance.
        /// </summary>
        public void WithoutTransaction_InsertOrUpdateInRolesInObject(PermissionObjectTypes objectType, int objectId, List<Role> roles,
            List<Role> oldRoles, Guid correlationId)
        {
            // Null lists are treated as empty, so a null roles list saves nothing and deletes
            // nothing.
            if (roles == null)
            {
                roles = new List<Role>();
            }

            if (oldRoles == null)
            {
                oldRoles = new List<Role>();
            }

            foreach (var role in roles)
            {
                // RoleId.Value throws when a role has no id. Every level of the tree is stamped,
                // not only the top.
                SetRoleId(role.Permissions, role.RoleId.Value);

                //Set object type and id
                foreach (var permission in GetAllPermissions(role.Permissions))
                {
                    permission.ObjectType = objectType;
                    permission.ObjectId = objectId;
                }

                // Old permissions are collected from every old role with the same RoleId, so a
                // duplicated old role is compared as one merged set.
                WithoutTransaction_InsertOrUpdate(role.Permissions, 
                    oldRoles.Where(or => or.RoleId == role.RoleId).SelectMany(or => or.Permissions).ToList(),
                    correlationId);
            }

            //Do not delete permissions that are not present in shared list - this is done in correct context.
        }

        /// <summary>
        /// Note: No SQL ops will be run before whole solution has been validated!
        /// Function resonsibe for saving the nested permissions list.
        /// Will use InsertOrUpdate to sychronise with existing db instance.
        /// </summary>
        /// <param name="roleId">Role to insert children permission for.</param>
        /// <param name="permissions">The new list of permissions for a role.</param>
        /// <param name="oldPermissions">The previous list of permissions for a role.</param>
        /// <param name="correlationId">Distributed session id.</param>
        public List<Permission> WithoutTransaction_InsertOrUpdateInRole(int roleId,
            List<Permission> permissions, List<Permission> oldPermissions, Guid correlationId)
        {
            SetRoleId(permissions, roleId);

            return WithoutTransaction_InsertOrUpdate(permissions, oldPermissions, correlationId);
        }

        /// <summary>
        /// Note: No SQL ops will be run before whole solution has been validated!
        /// Function resonsibe for saving the nested permissions list.
        /// Will use InsertOrUpdate to sychronise with existing db instance.
        /// </summary>
        /// <param name="permissions">The new list of permissions for a role or object.</param>
        /// <param name="oldPermissions">The previous list of permissions for a role or object.</param>
        /// <param name="correlationId">Distributed session id.</param>
        public List<Permission> WithoutTransaction_InsertOrUpdate(List<Permission> permissions, 
            List<Permission> oldPermissions, Guid correlationId)
        {
            // A null new list returns an empty list without any database call. Deletion is handled
            // separately by WithoutTransaction_Delete.
            if (permissions == null)
            {
                return new List<Permission>();
            }

            if (oldPermissions == null)
            {
                oldPermissions = new List<Permission>();
            }

            // The old tree is flattened so a stored permission is found by id at any depth, even
            // after it moves to another level.
            var oldAllPermissions = GetAllPermissions(oldPermissions);

            //Insert new or not persisted permissions or update old
            var savedPermissions = WithoutTransaction_InsertOrUpdateInternal(null, permissions, oldAllPermissions, correlationId);

            return savedPermissions;
        }

        /// <summary>
        /// Recursive, so the role applies to every nested level. Null lists at any level are
        /// skipped.
        /// </summary>
        public void SetRoleId(List<Permission> permissions, int? roleId)
        {
            if (permissions != null)
            {
                foreach (var permission in permissions)
                {
                    permission.RoleId = roleId;

                    SetRoleId(permission.Permissions, roleId);
                }
            }
        }

        /// <summary>
        /// Note: No SQL ops will be run before whole solution has been validated!
        /// Function resonsibe for deleting the removed permissions from nested list.
        /// Will delete all roles inside object that exists in db but not in shared roles context.
        /// </summary>
        public void WithoutTransaction_DeleteInRolesInObject(List<Role> roles, List<Role> oldRoles,
            Guid correlationId)
        {
            foreach (Role oldRole in oldRoles)
            {
                // SingleOrDefault throws if the new roles list holds the same RoleId twice. Old
                // roles with no match lose all their permissions. New roles without an old entry
                // are untouched here.
                var role = roles.SingleOrDefault(r => r.RoleId == oldRole.RoleId);

                if (role != null)
                {
                    WithoutTransaction_Delete(role.Permissions, oldRole.Permissions, correlationId);
                }
                else
                {
                    // The role is gone from the new set, so its whole stored tree is removed.
                    WithoutTransaction_Delete(null, oldRole.Permissions, correlationId);
                }
            }
        }

        /// <summary>
        /// Note: No SQL ops will be run before whole solution has been validated!
        /// Function resonsibe for deleting the removed permissions from nested list.
        /// Will work with InsertOrUpdate to sychronise current unsaved context with existing db instance.
        /// </summary>
        public void WithoutTransaction_Delete(List<Permission> permissions, List<Permission> oldPermissions, Guid correlationId)
        {
            // With no stored permissions there is nothing to remove. A null new list means every
            // old permission is deleted.
            if (oldPermissions == null ||
                oldPermissions.Count == 0)
            {
                return;
            }

            //Flatten both trees for easier comparison.
            var shared = GetAllPermissions(permissions);
            var shareObjects = GetAllPermissions(oldPermissions);

            //Determine missing object to delete.
            var toDelete = shareObjects
                .Except(shared, new Standard_Id_Comparer()).Cast<Permission>().ToList();

            //Delete recursively in database
            foreach (var permission in toDelete)
            {
                //Delete single row.
                DeleteHard_Permission(permission, correlationId);

                //For those who where dependant on group, remove the grouping to avoid hard pointer.
                foreach (var childPermission in shareObjects.Where(fg => fg.ParentPermissionId == permission.PermissionId))
                {
                    // Only the old objects are detached here. Children that still exist in the new
                    // tree get their parent from the insert or update pass.
                    childPermission.ParentPermissionId = null;
                }
            }
        }

        /// <summary>
        /// Clearing ids makes the next InsertOrUpdate insert the whole tree as new rows instead of
        /// updating the stored ones.
        /// </summary>
        public void ClearPermissionIds(List<Permission> permissions)
        {
            if (permissions != null)
            {
                foreach (var permission in permissions)
                {
                    permission.PermissionId = null;

                    ClearPermissionIds(permission.Permissions);
                }
            }
        }

        /// <summary>
        /// Pre-order flattening with top-level items first and then each subtree. The result is
        /// empty for null input.
        /// </summary>
        private List<Permission> GetAllPermissions(List<Permission> permissions)
        {
            List<Permission> p = new List<Permission>();

            if (permissions == null)
            {
                return p;
            }

            p.AddRange(permissions);

            foreach (Permission permission in permissions)
            {
                p.AddRange(GetAllPermissions(permission.Permissions));
            }

            return p;
        }

        /// <summary>
        /// InsertOrUpdate
        /// </summary>
        /// <param name="parentPermissionId">Chain of dependant groups. No validation as null is needed.</param>
        /// <param name="permissions">Shared context collection. Context currently being dealth witth.</param>
        /// <param name="oldAllPermissions">Old stored permissions for object.</param>
        /// <param name="correlationId">Stable correlationId for transaction.</param>
        private List<Permission> WithoutTransaction_InsertOrUpdateInternal(int? parentPermissionId, List<Permission> permissions, 
            List<Permission> oldAllPermissions, Guid correlationId)
        {
            if (permissions == null)
            {
                return null;
            }

            foreach (var permission in permissions)
            {
                // The tree position in the new list decides the parent, replacing whatever
                // ParentPermissionId the object carried, so a node moved under another group is
                // saved with its new parent.
                permission.ParentPermissionId = parentPermissionId;

                // A stored permission is written only when no old row has its id or when
                // Permission_Data_Comparer finds a difference. Unchanged rows cause no SQL call.
                if (permission.PermissionId.HasValue)
                {
                    var idComparer = new Standard_Id_Comparer();

                    //Current permission has been stored previously.
                    if (oldAllPermissions.SingleOrDefault(fg => idComparer.Equals(fg, permission)) == null ||
                        !new Permission_Data_Comparer().Equals(permission, oldAllPermissions.SingleOrDefault(fg => idComparer.Equals(fg, permission))))
                    {
                        //Changed - update
                        Update(permission, correlationId);
                    }
                }
                else
                {
                    // A permission without an id is new. The id produced by the insert is kept on
                    // the object so the children below and the caller see it.
                    var p = Insert(permission, correlationId);

                    permission.PermissionId = p.PermissionId;
                }

                // The parent is saved before its children, so PermissionId always has a value here
                // and becomes the ParentPermissionId of every child on the next level.
                permission.Permissions = WithoutTransaction_InsertOrUpdateInternal(permission.PermissionId.Value, permission.Permissions, oldAllPermissions, correlationId);
            }

            return permissions;
        }

        /// <summary>
        /// Simple method to delete permission.
        /// </summary>
        private void DeleteHard_Permission(Permission permission, Guid correlationId)
        {
            DynamicParameters p = new DynamicParameters();
            // Value throws for a permission that was never stored. Only rows from the old tree
            // reach this call.
            p.Add("@permissionId", permission.PermissionId.Value);
            p.Add("@domainUser", this.currentUser);
            p.Add("@correlationId", correlationId);

            this.Execute(p, "cnfg_Permissions_DeleteHard");
        }

        private Permission Update(Permission permission, Guid correlationId)
        {
            DynamicParameters p = CreateDefaultParameters(permission, correlationId);
            // Update sends the same parameters as Insert plus the id of the row to change.
            p.Add("@permissionId", permission.PermissionId.Value);

            var UpdatedPermission = Query(p, "cnfg_Permissions_Update", permission.ParentPermissionId).Single();
            return permission;
        }

        private Permission Insert(Permission permission, Guid correlationId)
        {
            DynamicParameters p = CreateDefaultParameters(permission, correlationId);

            // Single throws unless the procedure returns exactly one row matching this parent, so
            // a failed insert never leaves PermissionId unset silently.
            var insertedPermission = Query(p, "cnfg_Permissions_Insert", permission.ParentPermissionId).Single();
            permission.PermissionId = insertedPermission.PermissionId;

            return permission;
        }

        private DynamicParameters CreateDefaultParameters(Permission permission, Guid correlationId)
        {
            DynamicParameters p = new DynamicParameters();

            if (permission.ParentPermissionId != null)
            {
                p.Add("@parentPermissionId", permission.ParentPermissionId.Value);
            }
            else
            {
                // An explicit Int32 type is given for null so the procedure receives a typed NULL
                // parameter.
                p.Add("@parentPermissionId", null, DbType.Int32);
            }
            
            if (permission.RoleId != null)
            {
                p.Add("@roleId", permission.RoleId.Value);
            }
            else
            {
                p.Add("@roleId", null, DbType.Int32);
            }
            
            p.Add("@objectType", (int)permission.ObjectType, DbType.Int32);

            // Object types marked with PermissionHasObjectIdAttribute must carry an ObjectId. For
            // other types, a null ObjectId is passed as NULL.
            var hasObjectId = permission.ObjectType.GetAttributeOfType<PermissionHasObjectIdAttribute>(false);

            if (permission.ObjectId != null)
            {
                p.Add("@objectId", permission.ObjectId.Value);
            }
            else
            {
                // The exception is thrown before any SQL runs for this permission, so nothing is
                // written for it.
                if (hasObjectId != null)
                {
                    //Strict. Check that you have set a valid objectId
                    throw new PermissionMissingObjectIdException($"No object id was found for object type {permission.ObjectType}, this object type requires an id");
                }

                p.Add("@objectId", null, DbType.Int32);
            }

            p.Add("@permitted", permission.Permitted);
            p.Add("@domainUser", this.currentUser);
            p.Add("@correlationId", correlationId);

            return p;
        }

        //It has been put interning to allow parent to know correct permossionid of next level children.
        private List<Permission> Query(DynamicParameters p, string procedureName, 
            int? parentPermissionId = null)
        {
            List<Permission> permissions = new List<Permission>();

            using (var conn = base.GetSqlConnection())
            {
                permissions = conn.Query<Permission>(procedureName, p, commandType: System.Data.CommandType.StoredProcedure).ToList();
            }

            //Return recusive, as prefered by code.
            return SetRecursiveChildrenPermissions(permissions, parentPermissionId);
        }

        private List<Permission> SetRecursiveChildrenPermissions(List<Permission> permissions, int? parentPermissionId)
        {
            if (permissions == null)
            {
                return null;
            }

            List<Permission> pList = new List<Permission>();

            // A row is returned only if its parent chain reaches parentPermissionId within this
            // result set. With the default null, a row whose parent is not in the set appears
            // nowhere in the tree.
            foreach (var permission in permissions.Where(fg => fg.ParentPermissionId == parentPermissionId))
            {
                //Set top level
                pList.Add(permission);

                //do recursive until no more children exist
                permission.Permissions = SetRecursiveChildrenPermissions(permissions, permission.PermissionId);
            }

            return pList;
        }
    }
}
