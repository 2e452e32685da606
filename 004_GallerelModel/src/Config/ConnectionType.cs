/*
 * Kinds of connection: default or Service Bus relay.
 */
namespace Gallerel.Model.Config
{
    public enum ConnectionType
    {
        Default,
        ServiceBusRelay
    }
}
