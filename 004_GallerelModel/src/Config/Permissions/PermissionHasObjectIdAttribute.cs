using System;

namespace Gallerel.Model.Config.Permissions;

/// <summary>
/// Marks a class as PermitedType. Permissions will be stored in Permissions table from dbo.PermissionSync
/// </summary>
public class PermissionHasObjectIdAttribute : Attribute
{
}
