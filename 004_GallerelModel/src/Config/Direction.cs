namespace Gallerel.Model.Config;

/// <summary>
/// Message direction; None and Unknown are negative, and 7 to 9 are unused.
/// </summary>
public enum Direction
{
    None = -2,
    Unknown = -1,
    Receive = 0,
    Send = 1,
    ReceiveFirst = 2,
    SendLast = 3,
    ReceiveLast = 4,
    SendFirst = 5,
    All = 6,
    TwoWayReceive = 10,
    TwoWaySend = 11
}
