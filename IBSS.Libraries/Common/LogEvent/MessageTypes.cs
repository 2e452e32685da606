using Gallerel.Model.Config;

namespace IBSS.Libraries.Common.LogEvent
{
    /// <summary>
    /// The message types a log agent gives an event whose body it could not name.
    /// </summary>
    public static class MessageTypes
    {
        public static readonly MessageType Unparsed = new MessageType { Name = "Unparsed" };
        public static readonly MessageType Serialized = new MessageType { Name = "Serialized" };
        public static readonly MessageType BizTalkRoot = new MessageType { Name = "BizTalkRoot" };
    }
}
