namespace Gallerel.Model.Config;

/// <summary>
/// Field names for event details. Each constant's value is the same text as its member name, so
/// nameof on a member gives the same string. Because they are consts, callers compile the text in,
/// and renaming a value changes behaviour only after those callers are rebuilt. Changing a value
/// also changes every lookup that uses that key.
/// </summary>
public static class EventDetailNames
{
    public const string SequenceNo = "SequenceNo";
    public const string EndPointDirection = "EndPointDirection";
    public const string EventDirection = "EventDirection";
    public const string EndPointName = "EndPointName";
    public const string EndPointURI = "EndPointURI";
    public const string EventNumber = "EventNumber";
    public const string LocalInterchangeId = "LocalInterchangeId";
    public const string AgentSourceId = "AgentSourceId";
    public const string LogDateTime = "LogDateTime";
    public const string LogStatusId = "LogStatusId";
    public const string LogText = "LogText";
    public const string OriginalMessageTypeName = "OriginalMessageTypeName";
    public const string ProcessName = "ProcessName";
    public const string ProcessingMachineName = "ProcessingMachineName";
    public const string ProcessingModuleName = "ProcessingModuleName";
    public const string ProcessingState = "ProcessingState";
    public const string ProcessingTime = "ProcessingTime";
    public const string ProcessingModuleType = "ProcessingModuleType";
    public const string ServiceInstanceActivityId = "ServiceInstanceActivityId";
    public const string Size = "Size";
    public const string ApplicationInterchangeId = "ApplicationInterchangeId";
    public const string ServiceInstanceSequenceNo = "ServiceInstanceSequenceNo";
    public const string ReceiptStatusId = "ReceiptStatusId";
    public const string MessageGuid = "MessageGuid";
    public const string EventId = "EventId";
}
