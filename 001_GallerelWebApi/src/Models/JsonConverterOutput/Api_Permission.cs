/*
 * Output shape of a Permission that copies only ObjectType and Permitted; a null Permission throws
 * in the constructor.
 */
using Gallerel.Model.Config;
using Gallerel.Model.Config.Permissions;

namespace Gallerel.WebApi.Models.JsonConverterOutput
{
    public class Api_Permission
    {
        public Api_Permission(Permission value)
        {
            ObjectType = value.ObjectType;
            Permitted = value.Permitted;
        }

        public PermissionObjectTypes ObjectType { get; set; }

        public bool Permitted { get; set; }


    }
}
