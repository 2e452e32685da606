/*
 * Json.NET contract resolver that serializes Api_MonitorView through MonitorView_JsonConverter and
 * resolves every other type with the default contract.
 */
using Gallerel.Model.Api.v5;
using Newtonsoft.Json.Serialization;
using Gallerel.WebApi.JsonConverters;
using Gallerel.WebApi.Models.JsonConverterOutput;
using System;

namespace Gallerel.WebApi.ContractResolvers
{
    public class MonitorViewContractResolver : DefaultContractResolver
    {
        public static readonly MonitorViewContractResolver Instance = new MonitorViewContractResolver();
        protected override JsonContract CreateContract(Type objectType)
        {
            JsonContract contract = base.CreateContract(objectType);

            // Exact match only; the converter is assigned once, when the contract for this type is
            // first created and cached.
            if (objectType == typeof(Api_MonitorView))
                contract.Converter = new MonitorView_JsonConverter();

            return contract;
        }
    }
}
