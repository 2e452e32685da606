/*
 * Plain settable properties with no logic: the event's ids, time, size, direction, status,
 * processing time and state, and the machine, process and module that handled it.
 */
using Gallerel.Model.Config;

namespace Gallerel.Model.Log;

/// <summary>
/// A logged event, as a search result carries it.
/// </summary>
[Serializable]
public class Event
{
    public Guid EventId { get; set; }
    /// <summary>
    /// A DateTimeOffset keeps the offset the event was logged with alongside the time.
    /// </summary>
    public DateTimeOffset LogDateTime { get; set; }
    public Guid? MessageGuid { get; set; }
    public Guid? LocalInterchangeId { get; set; }
    public string ApplicationInterchangeId { get; set; }
    public long? Size { get; set; }
    public Direction EndpointDirection { get; set; }
    /// <summary>
    /// This is nullable, so an event may have no direction. When set, its bits below TypeMask
    /// (2047) give the kind: 5 is Incoming (4) with Request (1), which is IncomingRequest.
    /// </summary>
    public EventDirection? EventDirection { get; set; }
    public string OriginalMessageTypeName { get; set; }
    public int LogStatusId { get; set; }
    public LogStatusCode LogStatusCode { get; set; }
    /// <summary>
    /// How long the processing took (milliseconds).
    /// </summary>
    public int? ProcessingTime { get; set; }
    public ProcessingState ProcessingState { get; set; }
    public string LogText { get; set; }
    public Guid ServiceInstanceActivityId { get; set; }
    public string ProcessingMachineName { get; set; }
    public string ProcessName { get; set; }
    public string ProcessingModuleName { get; set; }
    public string ProcessingModuleType { get; set; }
}
