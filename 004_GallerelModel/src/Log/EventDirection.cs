namespace Gallerel.Model.Log;

/// <summary>
/// Where an event was logged, as flags: the low bits (TypeMask) tell the kind (request or
/// response, incoming or outgoing, external, internal or in a process) and the combinations of
/// them; the bits above tell how a BizTalk log agent saw the message.
/// </summary>
[Flags]
public enum EventDirection
{
    Undefined = 0,
    Request = 1,
    Response = 2,
    Incoming = 4,
    Outgoing = 8,
    External = 16,
    Internal = 32,
    Process = 64,
    IncomingRequest = Incoming | Request,
    IncomingResponse = Incoming | Response,
    OutgoingRequest = Outgoing | Request,
    OutgoingResponse = Outgoing | Response,
    ExternalIncoming = External | Incoming,
    ExternalOutgoing = External | Outgoing,
    InternalIncoming = Internal | Incoming,
    InternalOutgoing = Internal | Outgoing,
    ProcessIncoming = Process | Incoming,
    ProcessOutgoing = Process | Outgoing,
    ExternalIncomingRequest = ExternalIncoming | Request,
    ExternalIncomingResponse = ExternalIncoming | Response,
    ExternalOutgoingRequest = ExternalOutgoing | Request,
    ExternalOutgoingResponse = ExternalOutgoing | Response,
    TypeMask = 2047,
    In = 1 << 11,
    InSync = 1 << 12,
    InAdm = 1 << 13,
    InBinary = 1 << 14,
    InTrace = 1 << 15,
    InEvent = 1 << 16,
    InUndefined = 1 << 17,
    ReceivedOut = 1 << 18,
    ReceivedOutSync = 1 << 19,
    ReceivedInternal = 1 << 20,
    ReceivedInternalSync = 1 << 21,
    ReceivedInternalAdm = 1 << 22,
    ReceivedInternalEvent = 1 << 23
}
