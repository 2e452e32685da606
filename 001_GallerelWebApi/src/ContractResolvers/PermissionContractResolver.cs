/*
 * Json.NET contract resolver that hands a single Permission, and a List of them, to
 * Permission_JsonConverter.
 */
using System.Collections.Generic;
using Gallerel.Model.Api.v4;
using Newtonsoft.Json.Serialization;
using Gallerel.WebApi.JsonConverters;

namespace Gallerel.WebApi.ContractResolvers
{
    using Gallerel.Model.Config;

    /// <summary>
    /// Contact Resolver for Permission
    /// </summary>
    class PermissionContractResolver : DefaultContractResolver
    {
        public static readonly PermissionContractResolver Instance = new PermissionContractResolver();

        protected override JsonContract CreateContract(global::System.Type objectType)
        {
            JsonContract contract = base.CreateContract(objectType);

            // The list type gets the converter too, so a List<Permission> is written by the
            // converter as a whole instead of element by element through the default list
            // contract.
            if (objectType == typeof(Permission) || objectType == typeof(List<Permission>))
                contract.Converter = new Permission_JsonConverter();

            return contract;
        }
    }
}
