/*
 * An attribute listing object types for the master role described below. It declares no
 * AttributeUsage, so the defaults apply: any target, once per target, inherited.
 */
using System;

namespace Gallerel.Model.Config.Permissions;

/// <summary>
/// Master Access Attribute can be used to add object types to a Permission Master Role.
/// A Permission Master Role has access to the Object Type specified.
/// A Master e.g. can edit and promote (global) Monitor Views.
/// If a Permission Master does not have access to the object, Administrator role is required.
/// </summary>
public class PermissionMasterAccessAttribute : Attribute
{
    /// <summary>
    /// Array.Empty gives a shared empty array. The constructor always replaces it, and a call with
    /// no arguments passes its own empty array.
    /// </summary>
    public PermissionObjectTypes[] ForObjectTypes { get; set; } = Array.Empty<PermissionObjectTypes>();

    public PermissionMasterAccessAttribute(params PermissionObjectTypes[] forObjectTypes)
    {
        ForObjectTypes = forObjectTypes;
    }
}
