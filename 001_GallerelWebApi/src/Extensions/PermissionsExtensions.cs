/*
 * Reads metadata attributes placed on PermissionObjectTypes values, through GetAttributeOfType, to
 * list the global types and child types a permission type declares. It also checks a user's
 * permission list with Permission.IsPermitted, including a recursive check that follows
 * master-access attributes.
 */
using System.Collections.Generic;
using System.Linq;
using Gallerel.Model.Helpers;
using Gallerel.Model.Config;
using Gallerel.Model.Config.Permissions;

namespace Gallerel.WebApi.Extensions
{
    public static class PermissionsExtensions
    {
        public static List<PermissionObjectTypes> GetGlobalPermissions(this Permission permission)
        {
            // Same lookup as the enum overload, using the permission's ObjectType.
            PermissionCanHaveGlobal permissionCanHaveGlobal = permission.ObjectType.GetAttributeOfType<PermissionCanHaveGlobal>();

            // Callers always get a list: it is empty when the attribute is absent or declares no
            // types.
            if (permissionCanHaveGlobal != null && permissionCanHaveGlobal.GlobalObjectTypes.Length > 0)
            {
                return permissionCanHaveGlobal.GlobalObjectTypes.ToList();
            }

            return new List<PermissionObjectTypes>();
        }

        public static List<PermissionObjectTypes> GetGlobalPermissions(this PermissionObjectTypes permissionObjectType)
        {
            PermissionCanHaveGlobal permissionCanHaveGlobal = permissionObjectType.GetAttributeOfType<PermissionCanHaveGlobal>();

            if (permissionCanHaveGlobal != null && permissionCanHaveGlobal.GlobalObjectTypes.Length > 0)
            {
                return permissionCanHaveGlobal.GlobalObjectTypes.ToList();
            }

            return new List<PermissionObjectTypes>();
        }

        /// <summary>
        /// Permission.IsPermitted on the user's permissions.
        /// </summary>
        public static bool IsPermitted(this List<Permission> permissions, PermissionObjectTypes objectType, int? objectId = null)
        {
            // objectId is passed through unchanged; when omitted it is null.
            return Permission.IsPermitted(permissions, objectType, objectId);
        }

        /// <summary>
        /// Depth-first check in which the type itself and every type listed in its master-access
        /// attribute, recursively, must be permitted. Example: if A lists B and C, and B lists D,
        /// the order of checks is A, B, D, C, stopping at the first failure.
        /// </summary>
        public static bool IsPermittedRecursivly(this PermissionObjectTypes objectType, List<Permission> allUserPermissions)
        {
            // Self first
            if (!Permission.IsPermitted(allUserPermissions, objectType))
            {
                return false;
            }

            // PermissionMasterAccess Children
            PermissionMasterAccessAttribute permissionMasterAccess = objectType.GetAttributeOfType<PermissionMasterAccessAttribute>();
            if (permissionMasterAccess != null && permissionMasterAccess.ForObjectTypes.Length > 0)
            {
                foreach (PermissionObjectTypes masterAccessObjectType in permissionMasterAccess.ForObjectTypes)
                {
                    // Check myself recursivly
                    if (!IsPermittedRecursivly(masterAccessObjectType, allUserPermissions))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Will find all permissions that are child permissions
        /// </summary>
        /// <param name="permissionObjectType"></param>
        /// <returns></returns>
        public static List<PermissionObjectTypes> GetChildPermissions(this PermissionObjectTypes permissionObjectType)
        {
            // Returns an empty list when the type has no children attribute or the attribute lists
            // no types.
            PermissionChildren permissionChildren = permissionObjectType.GetAttributeOfType<PermissionChildren>();
            if (permissionChildren != null && permissionChildren.ChildrenObjectTypes.Length > 0)
            {
                return permissionChildren.ChildrenObjectTypes.ToList();
            }

            return new List<PermissionObjectTypes>();
        }
    }
}
