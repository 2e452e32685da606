// Stand-in for a message encoding plugin of the product (outside code that can't be had): it names
// one encoding, the plain text of UTF-8 messages, for the Web API to list and decode bodies with.
using System;
using IBSS.Libraries.Plugins.Core.MessageEncodingPlugin.Interfaces;

namespace Gallerel.Stubs.CustomFieldPlugin
{
    public class TextMessageEncodingPlugin : IMessageEncodingPluginBase
    {
        public static readonly Guid Guid = new Guid("0d7a4c2e-5b61-4e8f-9c3a-7e2f1b6d8a45");

        public Guid PluginGUID => Guid;

        public string Name => "UTF-8 text";

        public string Version => typeof(TextMessageEncodingPlugin).Assembly.GetName().Version.ToString();

        public string Description => "Messages whose bodies are text in UTF-8";

        public string Decode(byte[] message) => System.Text.Encoding.UTF8.GetString(message);
    }
}
