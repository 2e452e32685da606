/*
 * Acts as a pass-through for any api/{apiController} request. For PUT, POST and DELETE the
 * incoming body is read as text through TryGetBody and handed to the matching base-class call:
 * PutApiData, PostApiData or DeleteApiData. GET calls GetApiData without a body. Every verb wraps
 * the returned text, status code, ETag and headers with ETagRouteResponse, so the backend's status
 * and ETag reach the caller.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Web;
using System.Web.Http;

namespace Gallerel.WebClient.ApiControllers
{
    /// <summary>
    /// The {apiController} segment makes every api/&lt;name&gt; path land here, with the verb
    /// choosing the action.
    /// </summary>
    [RoutePrefix("api/{apiController}")]
    public class RouteController : BaseApiController
    {
        #region "Methods"

        [HttpGet]
        public HttpResponseMessage Get(string apiController)
        {
            var result = GetApiData(
                out var result_header_statuscode,
                out var result_header_etag, 
                out var headers);

            return ETagRouteResponse(
                Request, 
                result, 
                result_header_statuscode, 
                result_header_etag, headers);
        }

        [HttpPut]
        public HttpResponseMessage Put(string apiController)
        {
            var request = HttpContext.Current.Request;

            // The body is read from the ASP.NET input stream rather than from Web API's
            // Request.Content.
            var body = TryGetBody();

            var result = PutApiData(
                body,
                out var result_header_statuscode,
                out var result_header_etag,
                out var headers);

            return ETagRouteResponse(
                Request,
                result,
                result_header_statuscode,
                result_header_etag, headers);
        }

        [HttpPost]
        public HttpResponseMessage Post(string apiController)
        {
            var request = HttpContext.Current.Request;

            var body = TryGetBody();

            var result = PostApiData(
                body,
                out var result_header_statuscode,
                out var result_header_etag,
                out var headers);

            return ETagRouteResponse(
                Request,
                result,
                result_header_statuscode,
                result_header_etag, headers);
        }

        [HttpDelete]
        public HttpResponseMessage Delete(string apiController)
        {
            var request = HttpContext.Current.Request;

            // DELETE forwards a request body too, just as PUT and POST do.
            var body = TryGetBody();

            var result = DeleteApiData(
                body,
                out var result_header_statuscode,
                out var result_header_etag,
                out var headers);

            return ETagRouteResponse(
                Request,
                result,
                result_header_statuscode,
                result_header_etag, headers);
        }

        /// <summary>
        /// Reads the whole input stream as UTF-8 text; any exception while reading is swallowed and
        /// "" is returned, so callers forward an empty body rather than fail.
        /// </summary>
        private static string TryGetBody()
        {
            Encoding encoding = Encoding.GetEncoding("UTF-8");
            string requestBody = "";

            // Access to request content as string
            try
            {
                requestBody = new StreamReader(HttpContext.Current.Request.InputStream, encoding)
                    .ReadToEnd();
            }
            catch (Exception)
            {
                // Empty body
            }

            return requestBody;
        }

        #endregion
    }
}
