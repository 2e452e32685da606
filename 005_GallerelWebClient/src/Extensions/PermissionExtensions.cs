using System.Collections.Generic;
using Gallerel.Model.Config;
using Gallerel.Model.Config.Permissions;

namespace Gallerel.WebClient.Extensions
{
    /// <summary>
    /// The permissions of the user, read as the model reads them.
    /// </summary>
    public static class PermissionExtensions
    {
        public static bool IsPermitted(this List<Permission> permissions, PermissionObjectTypes objectType, int? objectId = null) =>
            Permission.IsPermitted(permissions, objectType, objectId);
    }
}
