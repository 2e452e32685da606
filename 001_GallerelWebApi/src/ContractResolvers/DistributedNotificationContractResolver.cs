/*
 * Json.NET contract resolver that attaches DistributedNotificationSimpleJsonConverter to the
 * contracts of exactly two notification types, so a serializer configured with it writes those
 * objects through that converter while every other type keeps the default contract.
 */
using Gallerel.Model.Api.v4;
using Gallerel.Model.Api.v4.NotificationSearchResult;
using Newtonsoft.Json.Serialization;
using Gallerel.WebApi.JsonConverters;

namespace Gallerel.WebApi.ContractResolvers
{
    using Gallerel.Model.Log;

    /// <summary>
    /// Contact Resolver for Distributed Notification
    /// </summary>
    class DistributedNotificationContractResolver : DefaultContractResolver
    {
        /// <summary>
        /// Shared instance; DefaultContractResolver caches each contract it creates, so reusing one
        /// resolver builds each type's contract only once.
        /// </summary>
        public static readonly DistributedNotificationContractResolver Instance = new DistributedNotificationContractResolver();

        protected override JsonContract CreateContract(System.Type objectType)
        {
            JsonContract contract = base.CreateContract(objectType);

            // Exact type comparison: subclasses of these types keep the default contract and are
            // not routed to the converter.
            if (objectType == typeof(NotificationSearchResultDistributedNotification) 
                || objectType == typeof(DistributedNotification))
                contract.Converter = new DistributedNotificationSimpleJsonConverter();

            return contract;
        }
    }
}
