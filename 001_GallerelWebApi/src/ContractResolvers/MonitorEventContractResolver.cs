/*
 * Json.NET contract resolver that routes both the search-result event type and the monitor event
 * type through MonitorEventSimpleJsonConverter, so both are written by the same converter; other
 * types keep the default contract.
 */
using Gallerel.Model.Api.v4;
using Gallerel.Model.Api.v4.MonitorSearchResult;
using Newtonsoft.Json.Serialization;
using Gallerel.WebApi.JsonConverters;

namespace Gallerel.WebApi.ContractResolvers
{
    using Gallerel.Model.Log;

    /// <summary>
    /// Contact Resolver for Monitor Event
    /// </summary>
    class MonitorEventContractResolver : DefaultContractResolver
    {
        public static readonly MonitorEventContractResolver Instance = new MonitorEventContractResolver();

        protected override JsonContract CreateContract(System.Type objectType)
        {
            JsonContract contract = base.CreateContract(objectType);

            // The two types are matched exactly, so subclasses of either fall back to default
            // serialization.
            if (objectType == typeof(MonitorSearchResultEvent) || objectType == typeof(MonitorEvent))
                contract.Converter = new MonitorEventSimpleJsonConverter();

            return contract;
        }
    }
}
