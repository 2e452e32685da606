/*
 * Supplies web API and web client base addresses and prepares outgoing HttpWebRequests.
 */
using System.Net;

namespace Gallerel.WebClient.Common
{
    public interface IApiCallController
    {
        string WebApiBaseAddress { get; }

        string WebClientAddress { get; }

        void PrepareRequest(HttpWebRequest request);
    }
}
