/*
 * Two log service codes: 1 for online, 2 for offline.
 */
namespace Gallerel.WebClient.Models
{
    public enum LogServiceHelpCodes
    {
        ServiceOnline = 1,
        ServiceOffline = 2,
    }
}
