using System;

namespace IBSS.Libraries.Plugins.Core.MessageEncodingPlugin.Interfaces
{
    /// <summary>
    /// A message encoding that a plugin adds, known by its GUID.
    /// </summary>
    public interface IMessageEncodingPluginBase
    {
        Guid PluginGUID { get; }

        string Name { get; }

        string Version { get; }

        string Description { get; }

        /// <summary>
        /// The text of a message body in this encoding.
        /// </summary>
        string Decode(byte[] message);
    }
}
