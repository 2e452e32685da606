using Newtonsoft.Json;
using Gallerel.Model.Config.Interfaces;
using Gallerel.Model.Config.Permissions;
using Gallerel.Model.Config.Types;
using Gallerel.Model.Helpers;
using System.Collections.Generic;
using System.Linq;

namespace Gallerel.Model.Config
{
    /// <summary>
    /// Contains Role to rights mappning (access the object e.g. Resource or Category)
    /// </summary>
    /// <seealso cref="Gallerel.Model.Config.Interfaces.ConfigCreatedChangedItem" />
    public class Permission : ConfigCreatedChangedItem
    {
        public Permission()
        {

        }

        public int? PermissionId { get; set; }

        /// <summary>
        /// Not serialized; the tree shape is carried by the nested Permissions list.
        /// </summary>
        [JsonIgnore]
        public int? ParentPermissionId { get; set; }

        /// <summary>
        /// Current role that should have right, e.g. User
        /// </summary>
        public int? RoleId { get; set; }

        /// <summary>
        /// The object type, e.g. Resource or Category etc
        /// </summary>
        public PermissionObjectTypes ObjectType { get; set; }

        /// <summary>
        /// If giving right to an specific object (Resource or Category/Application etc) the the Id is used in ObjectId
        /// </summary>
        public int? ObjectId { get; set; }

        public object Object { get; set; }

        //Check that an ObjectType Attribute says that it can have a Global settings
        public bool CanHaveGlobalPermission
        {
            get
            {
                if (GlobalPermissions.Count > 0)
                    return true;

                return false;
            }
        }

        /// <summary>
        /// Returns if the item can have an override permission item attached to it. Check the Permission enum PermissionObjectTypes/[PermissionCanHaveChildren]
        /// </summary>
        [JsonIgnore]
        public List<PermissionObjectTypes> GlobalPermissions
        {
            get
            {
                // Reads the PermissionCanHaveGlobal attribute on the ObjectType enum value; an
                // empty list means the type takes no global permission.
                PermissionCanHaveGlobal global = Enums.GetAttributeOfType<PermissionCanHaveGlobal>(ObjectType);

                if (global != null && global.GlobalObjectTypes.Length > 0)
                    return global.GlobalObjectTypes.ToList<PermissionObjectTypes>(); //Found a Permission mapping

                return new List<PermissionObjectTypes>(); //Whoops, this means that there is a ObjectType that can't have any children...
            }
        }

        //Check that an ObjectType Attribute says that it can have a resources item
        public bool CanHaveChildPermission
        {
            get
            {
                if (ChildPermissions.Count > 0)
                    return true;

                return false;
            }
        }

        /// <summary>
        /// Returns if the item can have an override permission item attached to it. Check the Permission enum PermissionObjectTypes/[PermissionCanHaveChildren]
        /// </summary>
        [JsonIgnore]
        public List<PermissionObjectTypes> ChildPermissions
        {
            get
            {
                // Reads the PermissionChildren attribute on the ObjectType enum value; an empty
                // list means the type takes no child permissions.
                PermissionChildren parent = Enums.GetAttributeOfType<PermissionChildren>(ObjectType);

                if (parent != null && parent.ChildrenObjectTypes.Length > 0)
                    return parent.ChildrenObjectTypes.ToList<PermissionObjectTypes>(); //Found a Permission mapping

                return new List<PermissionObjectTypes>(); //Whoops, this means that there is a ObjectType that can't have any children...
            }
        }

        /// <summary>
        /// Child permissions checked recursively by IsPermitted; null is treated as no children.
        /// </summary>
        public List<Permission> Permissions { get; set; }

        /// <summary>
        /// False is a denial, and a denial outranks any grant for the same type.
        /// </summary>
        public bool Permitted { get; set; }

        public override int? GetItemId()
        {
            return PermissionId;
        }

        public override ConfigItemTypes GetConfigItemType() =>
            ConfigItemTypes.Permission;

        /// <summary>
        /// Checks the permissions (and their child permissions) for the object type and optional object id. A denied permission wins.
        /// </summary>
        public static bool IsPermitted(List<Permission> permissions, PermissionObjectTypes objectType, int? objectId = null)
        {
            if (permissions != null)
            {
                bool? permitted = IsPermittedRecursive(permissions, objectType, objectId);

                if (permitted.HasValue)
                    return permitted.Value;
            }

            return false;
        }

        /// <summary>
        /// Returns true, false, or null when no entry of the type exists in the tree.
        /// </summary>
        private static bool? IsPermittedRecursive(List<Permission> permissions, PermissionObjectTypes objectType, int? objectId)
        {
            bool? result = null;

            if (permissions != null)
            {
                Permission match;

                if (objectId.HasValue)
                {
                    // OrderBy on the bool puts false before true, so any matching denial is picked
                    // over a grant. Entries without an ObjectId apply to every object of the type,
                    // so a type-wide denial also blocks a specific object.
                    match = permissions
                        .Where(p => p.ObjectType == objectType && (p.ObjectId == objectId || !p.ObjectId.HasValue))
                        .OrderBy(p => p.Permitted)
                        .FirstOrDefault();
                }
                else
                {
                    // With no objectId, every entry of this type matches whatever its ObjectId, so
                    // a denial on one specific object denies the whole type check.
                    match = permissions
                        .Where(p => p.ObjectType == objectType)
                        .OrderBy(p => p.Permitted)
                        .FirstOrDefault();
                }

                if (match != null)
                    result = match.Permitted;

                //Denied on this level, no need to check the children
                if (result.HasValue && !result.Value)
                    return false;

                // Children of every entry are searched, not only the matched one, so a denial
                // nested anywhere under this list wins.
                foreach (Permission permission in permissions)
                {
                    bool? childResult = IsPermittedRecursive(permission.Permissions, objectType, objectId);

                    if (childResult.HasValue)
                    {
                        // A child denial is final for the whole check, and returns false up
                        // through every level.
                        if (!childResult.Value)
                            return false;

                        // A child grant replaces a null or true result; a false result has already
                        // returned above.
                        result = childResult;
                    }
                }
            }

            // Null means nothing matched at this level or below, so the caller can tell "no rule"
            // from "denied".
            return result;
        }
    }
}
