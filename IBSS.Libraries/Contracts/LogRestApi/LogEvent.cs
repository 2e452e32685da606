/*
 * Defines the shape of an event as the Log API takes it in and as it is exported: one flat class
 * of metadata, the body as bytes and a string-to-string context, plus the enums its typed fields
 * use and a constant that names one context key.
 */
using System;
using System.Collections.Generic;

namespace IBSS.Libraries.Contracts.LogRestApi
{
    /// <summary>
    /// An event as the Log API takes it in, and as an event is exported.
    /// </summary>
    public class LogEvent
    {
        public DateTime LogDateTime { get; set; }
        public int LogAgentValueId { get; set; }
        public string EndPointName { get; set; }
        public string EndPointUri { get; set; }
        public LogEventEndPointType EndPointTypeId { get; set; }
        public LogEventEndPointDirection EndPointDirection { get; set; }
        public string OriginalMessageTypeName { get; set; }
        /// <summary>
        /// ServiceInstanceActivityId, EventDirection, EventNumber, SequenceNo, LocalInterchangeId
        /// and ProcessingTime are nullable, so an event may leave them unset; the other value-type
        /// fields always hold a value, their default when not set.
        /// </summary>
        public Guid? ServiceInstanceActivityId { get; set; }
        public LogEventEventDirection? EventDirection { get; set; }
        public int? EventNumber { get; set; }
        public string LogText { get; set; }
        public int LogStatus { get; set; }
        public long? SequenceNo { get; set; }
        public string ProcessingMachineName { get; set; }
        public string ProcessName { get; set; }
        public string ProcessingModuleName { get; set; }
        public string ProcessingModuleType { get; set; }
        public string ApplicationInterchangeId { get; set; }
        public Guid? LocalInterchangeId { get; set; }
        public int? ProcessingTime { get; set; }
        public byte[] Body { get; set; }
        /// <summary>
        /// Keyed by context property name; DefaultContextProperties gives one such key.
        /// </summary>
        public IDictionary<string, string> Context { get; set; }
    }

    /// <summary>
    /// The end point type ids of the EndPointType table.
    /// </summary>
    public enum LogEventEndPointType
    {
        Unknown = 0,
        Msmq = 10,
        ActiveMq = 11
    }

    public enum LogEventEndPointDirection
    {
        /// <summary>
        /// None (-2) and Unknown (-1) are the only negative values; the one-way directions are 0
        /// and 1 and the two-way ones 10 and 11.
        /// </summary>
        None = -2,
        Unknown = -1,
        Receive = 0,
        Send = 1,
        TwoWayReceive = 10,
        TwoWaySend = 11
    }

    /// <summary>
    /// The event direction is nullable on LogEvent, so an event need not carry any of these four
    /// values.
    /// </summary>
    public enum LogEventEventDirection
    {
        ExternalIncoming = 0,
        InternalIncoming = 1,
        InternalOutgoing = 2,
        ExternalOutgoing = 3
    }

    /// <summary>
    /// Context properties the Log API reads itself.
    /// </summary>
    public static class DefaultContextProperties
    {
        /// <summary>
        /// The value equals the constant's name, so it can be used directly as a key of
        /// LogEvent.Context.
        /// </summary>
        public const string MessageTypeExtractFromBody = "MessageTypeExtractFromBody";
    }
}
