/*
 * Converts a flow-event details record, its raw body and an optional context into the log REST
 * API's LogEvent contract. Context values are flattened to strings, and three original message
 * type names force a flag asking for the message type to be taken from the body. The event
 * direction is masked to its low seven bits, and the other fields are copied across one to one.
 */
using IBSS.Libraries.Contracts.LogRestApi;
using Gallerel.Model.Api.v4.FlowEventDetails;
using Gallerel.Model.Config;
using Gallerel.Model.Log;
using System;
using System.Collections.Generic;

namespace Gallerel.WebApi.Helper
{
    internal class ExportEventHelper
    {
        /// <summary>
        /// The body array is assigned to the result as is, and a null contextIn leaves Context null
        /// unless the message type rule below creates it.
        /// </summary>
        internal static IBSS.Libraries.Contracts.LogRestApi.LogEvent GetModelToRestApiContract(FlowEventDetailsEvent e, byte[] body, IDictionary<string, object>? contextIn)
        {
            IDictionary<string, string>? context = null;

            if (contextIn != null)
            {
                context = new Dictionary<string, string>();

                foreach (var pair in contextIn)
                {
                    // Interpolation turns each value into its string form, and a null value
                    // becomes an empty string.
                    context.Add(pair.Key, $"{pair.Value}");
                }
            }


            // For these three message type names the context must exist so the extract flag can be
            // added, even when the caller passed none.
            if (e.OriginalMessageTypeName == IBSS.Libraries.Common.LogEvent.MessageTypes.Unparsed.Name
            || e.OriginalMessageTypeName == IBSS.Libraries.Common.LogEvent.MessageTypes.Serialized.Name
            || e.OriginalMessageTypeName == IBSS.Libraries.Common.LogEvent.MessageTypes.BizTalkRoot.Name)
            {
                if (context == null)
                {
                    context = new Dictionary<string, string>();
                }

                // The TryGetValue check guards the Add, which would throw on a duplicate key, so a
                // flag the caller already set keeps its value.
                if (!context.TryGetValue(DefaultContextProperties.MessageTypeExtractFromBody, out var _))
                {
                    context.Add(DefaultContextProperties.MessageTypeExtractFromBody, "true");
                }
            }

            LogEventEventDirection? eventDirection = null;
            if (e.EventDirection.HasValue)
            {
                // Only bits 0 to 6 survive before the enum cast. For example, a raw value of 130
                // becomes 130 & 127 = 2, and values below 128 pass through unchanged.
                eventDirection = (LogEventEventDirection)((int)e.EventDirection.Value & 127);
            }

            // An empty Guid activity id is sent as null. Endpoint type, endpoint direction and
            // agent id are plain casts of the source values.
            IBSS.Libraries.Contracts.LogRestApi.LogEvent convertedModel = new IBSS.Libraries.Contracts.LogRestApi.LogEvent
            {
                LogDateTime = e.LogDateTime.UtcDateTime,

                LogAgentValueId = (int)e.AgentSourceId,
                EndPointName = e.EndpointName,
                EndPointUri = e.EndpointUri,
                EndPointTypeId = (LogEventEndPointType)e.EndpointTypeId,
                EndPointDirection = (LogEventEndPointDirection)e.EndpointDirection,

                OriginalMessageTypeName = e.OriginalMessageTypeName,
                ServiceInstanceActivityId = e.ServiceInstanceActivityId != Guid.Empty ? e.ServiceInstanceActivityId : (Guid?)null,

                EventDirection = eventDirection,
                EventNumber = e.EventNumber,

                LogText = e.LogText,
                LogStatus = e.LogStatusId,
                SequenceNo = e.SequenceNo,
                ProcessingMachineName = e.ProcessingMachineName,
                ProcessName = e.ProcessName,
                ProcessingModuleName = e.ProcessingModuleName,
                ProcessingModuleType = e.ProcessingModuleType,
                ApplicationInterchangeId = e.ApplicationInterchangeId,
                LocalInterchangeId = e.LocalInterchangeId,
                ProcessingTime = e.ProcessingTime,

                Body = body,

                Context = context,
            };

            return convertedModel;
        }
    }
}
