/*
 * Relays GET, POST and PUT requests from administrators to an external URL given as the url
 * parameter, and returns that API's status code and body as JSON. Each action builds a new
 * ApiConnectionManager around an ApiConnection for that URL and sends one request with an empty
 * path. It then hands the result's StatusCode and Body to Response_Json from the base controller.
 * No state is kept between calls.
 */
using IBSS.Libraries.Api;
using Gallerel.WebApi.Attributes;
using Swagger.Net.Annotations;
using System.Net;
using System.Net.Http;
using System.Web.Http;

namespace Gallerel.WebApi.ApiControllers
{
    /// <summary>
    /// Widget REST API
    /// </summary>
    [RoutePrefix("api/Widgets")]
    [GallerelAuthorization(ProtectionLevels.Administrator)]
    public class WidgetController : BaseApiController
    {
        /// <summary>
        /// Handles the request
        /// </summary>
        /// <returns>The response of the external API</returns>
        [Route("ExternalApi")]
        [ActionName("ExternalApi")]
        [HttpGet]
        [SwaggerResponse(HttpStatusCode.OK, Description = "Will return same as external API")]
        [GallerelAuthorization(ProtectionLevels.Administrator)]
        public HttpResponseMessage ExternalApiGet(string url)
        {
            // A new connection is built on every call, so nothing about one target URL carries
            // over to the next request.
            var connectionManager = new ApiConnectionManager(new ApiConnection(url, "test"));

            // The path is empty, so the address used comes from the url given to the connection
            // above.
            var result = connectionManager.GetRequest("");
            // The external status code is reused as this response's status, so a failed external
            // call comes back as that same failure and not as 200.
            return Response_Json(result.StatusCode, result.Body);
        }

        /// <summary>
        /// Handles the request
        /// </summary>
        /// <returns>The response of the external API</returns>
        [Route("ExternalApi")]
        [ActionName("ExternalApi")]
        [HttpPost]
        [SwaggerResponse(HttpStatusCode.OK, Description = "Will return same as external API")]
        [GallerelAuthorization(ProtectionLevels.Administrator)]
        public HttpResponseMessage ExternalApiPost([FromBody] string body, string url)
        {
            var connectionManager = new ApiConnectionManager(new ApiConnection(url, "test"));

            // The body is bound from the request body as one string and handed to PostRequest as
            // it arrives.
            var result = connectionManager.PostRequest("", body);
            return Response_Json(result.StatusCode, result.Body);
        }

        /// <summary>
        /// Handles the request
        /// </summary>
        /// <returns>The response of the external API</returns>
        [Route("ExternalApi")]
        [ActionName("ExternalApi")]
        [HttpPut]
        [SwaggerResponse(HttpStatusCode.OK, Description = "Will return same as external API")]
        [GallerelAuthorization(ProtectionLevels.Administrator)]
        public HttpResponseMessage ExternalApiPut([FromBody] string body, string url)
        {
            var connectionManager = new ApiConnectionManager(new ApiConnection(url, "test"));

            // Same as the POST action, but the string body goes out through PutRequest.
            var result = connectionManager.PutRequest("", body);
            return Response_Json(result.StatusCode, result.Body);
        }
    }
}
