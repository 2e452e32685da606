/*
 * Json.NET contract resolver that serializes Api_DisplayField through LogView_Field_JsonConverter
 * and leaves all other types with their default contracts.
 */
using Newtonsoft.Json.Serialization;
using Gallerel.WebApi.JsonConverters;
using Gallerel.WebApi.Models.JsonConverterOutput;
using System;

namespace Gallerel.WebApi.ContractResolvers
{
    public class LogViewContractResolver : DefaultContractResolver
    {
        public static readonly LogViewContractResolver Instance = new LogViewContractResolver();
        protected override JsonContract CreateContract(Type objectType)
        {
            JsonContract contract = base.CreateContract(objectType);

            // Only this exact type is overridden; derived types and collections of it use the
            // default contract.
            if (objectType == typeof(Api_DisplayField))
            {
                contract.Converter = new LogView_Field_JsonConverter();
            }

            return contract;
        }
    }
}
