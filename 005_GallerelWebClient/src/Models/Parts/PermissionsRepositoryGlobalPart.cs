/*
 * Builds binding paths of the form staticPermissions.p{n}.value from the numeric value of
 * BaseObjectType.
 */
using Gallerel.Model.Config.Permissions;

namespace Gallerel.WebClient.Models.Parts
{
    public class PermissionsRepositoryGlobalPart
    {
        public bool ReadOnly { get; set; }
        public PermissionObjectTypes BaseObjectType { get; set; }
        private string CreateStaticPermissions(int objectType)
        {
            return string.Format("staticPermissions.p{0}.value", objectType);
        }
        public string NgModelX10 => CreateStaticPermissions((int)BaseObjectType);
        /// <summary>
        /// X200 uses (value + 10) * 10 and X201 adds one to that; an underlying value of 5 gives
        /// p5, p150 and p151.
        /// </summary>
        public string NgModelX200 => CreateStaticPermissions(((int)BaseObjectType + 10) * 10);
        public string NgModelX201 => CreateStaticPermissions((((int)BaseObjectType + 10) * 10) + 1);
    }
}
