/*
 * Compares two Permission records on five fields: parent permission, role, object type, object id
 * and the permitted flag. It hashes those same fields, so it matches records by content and not by
 * any id of the record itself.
 */
using System.Collections.Generic;


namespace Gallerel.Model.Config.Comparers
{
    /// <summary>
    /// Compare two Permission class objects for equal/not equal
    /// </summary>
    public class Permission_Data_Comparer : IEqualityComparer<Permission>
    {
        public bool Equals(Permission x, Permission y)
        {
            if (x == null && y == null)
            {
                return true;
            }

            if (x == null || y == null)
            {
                return false;
            }

            // Nullable ids compare equal when both are null or both hold the same value, so two
            // permissions without a parent can still match.
            if (x.ParentPermissionId != y.ParentPermissionId)
            {
                return false;
            }

            if (x.RoleId != y.RoleId)
            {
                return false;
            }

            if (x.ObjectType != y.ObjectType)
            {
                return false;
            }

            if (x.ObjectId != y.ObjectId)
            {
                return false;
            }

            if (x.Permitted != y.Permitted)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Create unique hashcode based on Permission members
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public int GetHashCode(Permission obj)
        {
            if (obj != null)
            {
                // Null ids mix in fixed negatives, -1 for the parent and -2 for the role and
                // object id, instead of the 0 an empty nullable would hash to. Each later field
                // multiplies the running value by 16777619 before the XOR.
                int hashCode = (obj.ParentPermissionId.HasValue ? obj.ParentPermissionId.GetHashCode() : -1);
                hashCode = (hashCode * 16777619) ^ (obj.RoleId.HasValue ? obj.RoleId.GetHashCode() : -2);
                hashCode = (hashCode * 16777619) ^ (obj.ObjectType.GetHashCode());
                hashCode = (hashCode * 16777619) ^ (obj.ObjectId.HasValue ? obj.ObjectId.GetHashCode() : -2);
                hashCode = (hashCode * 16777619) ^ (obj.Permitted.GetHashCode());

                return hashCode;
            }

            return 0;
        }
    }
}
