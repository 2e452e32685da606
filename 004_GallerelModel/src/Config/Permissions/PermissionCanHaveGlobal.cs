/*
 * An attribute listing the object types that can be promoted to global. The property is named
 * GlobalObjectTypes while the constructor parameter is forObjectTypes; the params array is stored
 * as given.
 */
using System;

namespace Gallerel.Model.Config.Permissions
{
    /// <summary>
    /// Used by Administrator or Permit Masters User to promote (globalize) Objects, if object is access controlled.
    /// </summary>
    public class PermissionCanHaveGlobal : Attribute
    {
        public PermissionObjectTypes[] GlobalObjectTypes { get; set; } = new PermissionObjectTypes[] { };

        public PermissionCanHaveGlobal(params PermissionObjectTypes[] forObjectTypes)
        {
            GlobalObjectTypes = forObjectTypes;
        }
    }
}
