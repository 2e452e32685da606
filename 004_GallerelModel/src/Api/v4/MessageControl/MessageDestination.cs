using Gallerel.Model.Config;

namespace Gallerel.Model.Api.v4.MessageControl;

/// <summary>
/// Where the message of an event is sent when it is resent or repaired; the member of the chosen
/// destination type holds its settings.
/// </summary>
public class MessageDestination
{
    public MessageDestinationType DestinationType { get; set; }
    public Guid EventId { get; set; }
    public int LogDatabaseId { get; set; }
    public MessageToFile File { get; set; }
    public MessageToMsmq Msmq { get; set; }
    public MessageToActiveMq ActiveMq { get; set; }
    public MessageToWebhook Webhook { get; set; }
    public string Comment { get; set; }
}

public enum MessageDestinationType
{
    None = -1,
    File = 0,
    Msmq = 1,
    ActiveMQ = 2,
    Webhook = 3
}

public class MessageToFile
{
    public string Path { get; set; }
    public string Filename { get; set; }
    public bool Overwrite { get; set; }
    public MessageEncoding MessageEncoding { get; set; }
    public byte[] Body { get; set; }
}

public class MessageToMsmq
{
    public string Destination { get; set; }
    public string Label { get; set; }
    public bool Transactional { get; set; }
    public MessageEncoding MessageEncoding { get; set; }
    public byte[] Body { get; set; }
}

public class MessageToActiveMq
{
    public string ConnectionString { get; set; }
    public string Destination { get; set; }
    public ActiveMqDestinationType DestinationType { get; set; }
    public string CorrelationId { get; set; }
    public bool EnabledBasicAuthentication { get; set; }
    public string Username { get; set; }
    public string Password { get; set; }
    public List<MessageContext> Context { get; set; }
    public MessageEncoding MessageEncoding { get; set; }
    public byte[] Body { get; set; }
}

public enum ActiveMqDestinationType
{
    Queue = 0,
    Topic = 1
}

/// <summary>
/// The body is posted as JSON; each context value becomes a request header.
/// </summary>
public class MessageToWebhook
{
    public string Uri { get; set; }
    public List<MessageContext> Context { get; set; }
    public byte[] Body { get; set; }
}

public class MessageContext
{
    public string Key { get; set; }
    public object Value { get; set; }
}
