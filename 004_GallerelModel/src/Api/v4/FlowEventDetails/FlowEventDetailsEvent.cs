/*
 * Carries one logged event with its ids and their resolved objects side by side, plus the log
 * agent, repository items, search fields and comments tied to it; FlowSearchResultEvent builds on
 * it.
 */
using Gallerel.Model.Config;
using Gallerel.Model.Log;

namespace Gallerel.Model.Api.v4.FlowEventDetails;

/// <summary>
/// One event of a log database with all it was logged with; MessageType, EndPoint and Context are
/// looked up when needed.
/// </summary>
[Serializable]
public class FlowEventDetailsEvent : Event
{
    /// <summary>
    /// Identifies the log database the event was read from, the pairing EventItem and
    /// MessageDestination use with an event id.
    /// </summary>
    public int LogDatabaseId { get; set; }
    public long AgentSourceId { get; set; }
    public int MessageTypeId { get; set; }
    /// <summary>
    /// Holds the object for MessageTypeId; it stays null until the type is filled in.
    /// </summary>
    public MessageType MessageType { get; set; }
    public int EndpointId { get; set; }
    public string EndpointName { get; set; }
    public string EndpointUri { get; set; }
    public int EndpointTypeId { get; set; }
    /// <summary>
    /// Holds the object for EndpointId, next to the copied name, URI and type id.
    /// </summary>
    public EndPoint EndPoint { get; set; }
    public int? EventNumber { get; set; }
    public long? SequenceNo { get; set; }
    public long? ServiceInstanceSequenceNo { get; set; }
    public string ProcessingUser { get; set; }
    public LogAgent LogAgent { get; set; }
    public List<Service> Services { get; set; }
    public List<Contract> Contracts { get; set; }
    public List<Integration> Integrations { get; set; }
    public List<Gallerel.Model.Config.System> Systems { get; set; }
    public int NumberOfMessageBodies { get; set; }
    public List<FlowEventDetailsSearchField> EventDetailsSearchFields { get; set; }
    public List<Comment> Comments { get; set; }
    public Dictionary<string, object> Context { get; set; }
    public int? AgentCategoryId { get; set; }
    public int? ReceiptStatusId { get; set; }
}
