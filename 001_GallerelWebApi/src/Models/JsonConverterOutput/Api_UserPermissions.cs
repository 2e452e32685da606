/*
 * Maps a Permission list to Api_Permission objects in the same order; a null list leaves
 * UserPermissions null instead of empty.
 */
using Gallerel.Model.Config;
using System.Collections.Generic;
using System.Linq;

namespace Gallerel.WebApi.Models.JsonConverterOutput
{
    public class Api_UserPermissions
    {
        public Api_UserPermissions(List<Permission> value)
        {
            if (value != null)
            {
                UserPermissions = value.Select(v => new Api_Permission(v)).ToList();
            }
        }

        public List<Api_Permission> UserPermissions { get; private set; }
    }
}
