/*
 * An attribute that carries the object types it applies to. Calling the constructor with no
 * arguments stores an empty array, while passing null explicitly leaves ForObjectTypes null.
 */
using System;

namespace Gallerel.Model.Config.Permissions
{
    /// <summary>
    ///     A global permission attribute. Can be used to globalize an object to be shared to all users with access to the
    ///     account.
    /// </summary>
    public class PermissionGlobalAttribute : Attribute
    {
        /// <summary>
        /// This initializer runs before the constructor body, which always overwrites it.
        /// </summary>
        public PermissionObjectTypes[] ForObjectTypes { get; set; } = new PermissionObjectTypes[] { };

        public PermissionGlobalAttribute(params PermissionObjectTypes[] forObjectTypes)
        {
            ForObjectTypes = forObjectTypes;
        }
    }
}
