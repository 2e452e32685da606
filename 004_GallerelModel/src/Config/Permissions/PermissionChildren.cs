/*
 * An attribute listing child object types whose permissions add to the parent's. The params array
 * from the constructor replaces the empty default.
 */
using System;

namespace Gallerel.Model.Config.Permissions
{
    /// <summary>
    ///     Attribute for having additional Permissions from Children of objects.
    /// </summary>
    public class PermissionChildren : Attribute
    {
        public PermissionObjectTypes[] ChildrenObjectTypes { get; set; } = new PermissionObjectTypes[] { };

        public PermissionChildren(params PermissionObjectTypes[] forObjectTypes)
        {
            ChildrenObjectTypes = forObjectTypes;
        }
    }
}
