/*
 * Pairs an ApiCollection with the WebHeaderCollection that came with it, so both travel together.
 */
namespace Gallerel.WebClient.Models
{
    using System.Net;
    using IBSS.Libraries.Models.Generic.Api.Collection_Json;

    public class ApiCollectionAndHeaders
    {
        public ApiCollection ApiCollection { get; set; }

        public WebHeaderCollection Headers { get; set; }
    }
}
