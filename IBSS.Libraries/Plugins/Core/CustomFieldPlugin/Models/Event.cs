/*
 * Carries the stored details of one logged event to custom field plugins through
 * EventMessage.Event; it is a plain settable property bag with no checks or behavior.
 */
using System;
using Gallerel.Model.Config;
using Gallerel.Model.Log;

namespace IBSS.Libraries.Plugins.Core.CustomFieldPlugin.Models
{
    /// <summary>
    /// The logged event of an event message.
    /// </summary>
    public class Event
    {
        /// <summary>
        /// Guid and non-nullable int fields are value types, so an unset one reads as Guid.Empty or
        /// zero rather than null.
        /// </summary>
        public Guid EventId { get; set; }
        public DateTime LogDateTime { get; set; }
        /// <summary>
        /// The int and long fields marked nullable here may hold no value, so plugin code should
        /// test HasValue before using them.
        /// </summary>
        public long? SequenceNo { get; set; }
        public int? AgentCategoryId { get; set; }
        public int? EventNumber { get; set; }
        public Guid MessageGuid { get; set; }
        public int MessageTypeId { get; set; }
        public string OriginalMessageTypeName { get; set; }
        public int? Size { get; set; }
        public string LogText { get; set; }
        public ProcessingState ProcessingState { get; set; }
        public int LogStatusId { get; set; }
        public int? ReceiptStatusId { get; set; }
        public Guid ServiceInstanceActivityId { get; set; }
        public long? ServiceInstanceSequenceNo { get; set; }
        public string ProcessingMachineName { get; set; }
        public string ProcessName { get; set; }
        public string ProcessingModuleName { get; set; }
        public string ProcessingModuleType { get; set; }
        public int? ProcessingTime { get; set; }
        public string ApplicationInterchangeId { get; set; }
        public Guid LocalInterchangeId { get; set; }
        public string EndpointUri { get; set; }
        public string EndpointName { get; set; }
        public Direction EndpointDirection { get; set; }
        public int EndpointId { get; set; }
    }
}
