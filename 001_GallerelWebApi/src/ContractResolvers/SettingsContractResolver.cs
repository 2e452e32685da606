/*
 * Json.NET contract resolver that serializes Settings through SettingsJsonConverter and leaves
 * every other type with its default contract.
 */
using Gallerel.Model.Api.v5;
using Newtonsoft.Json.Serialization;
using Gallerel.WebApi.JsonConverters;

namespace Gallerel.WebApi.ContractResolvers
{
    /// <summary>
    /// Contact Resolver for Settings
    /// </summary>
    class SettingsContractResolver : DefaultContractResolver
    {
        public static readonly SettingsContractResolver Instance = new SettingsContractResolver();

        protected override JsonContract CreateContract(System.Type objectType)
        {
            JsonContract contract = base.CreateContract(objectType);

            // Exact type match; a subclass of Settings would not use the converter.
            if (objectType == typeof(Settings))
                contract.Converter = new SettingsJsonConverter();

            return contract;
        }
    }
}
