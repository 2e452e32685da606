/*
 * Json.NET contract resolver for flow search results that gives FlowSearchResultEvent and
 * FlowSearchResultGroupBy their own converters and leaves every other type with the default
 * contract.
 */
using Gallerel.Model.Api.v4;
using Newtonsoft.Json.Serialization;
using Gallerel.WebApi.JsonConverters;

namespace Gallerel.WebApi.ContractResolvers
{
    using Gallerel.Model.Api.v4.FlowSearchResult;

    /// <summary>
    /// Contact Resolver for Flow Search
    /// </summary>
    public class FlowSearchContractResolver : DefaultContractResolver
    {
        /// <summary>
        /// Shared instance so the contract cache built by DefaultContractResolver is reused across
        /// serializations.
        /// </summary>
        public static readonly FlowSearchContractResolver Instance = new FlowSearchContractResolver();

        protected override JsonContract CreateContract(System.Type objectType)
        {
            JsonContract contract = base.CreateContract(objectType);

            // Each type is matched exactly and gets a fresh converter instance, created once when
            // the contract is first built.
            if (objectType == typeof(FlowSearchResultEvent))
                contract.Converter = new FlowSearchResultEventJsonConverter();
            else if (objectType == typeof(FlowSearchResultGroupBy))
                contract.Converter = new FlowSearchResultGroupByJsonConverter();

            return contract;
        }
    }
}
