using System;
using System.Configuration;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Web;
using System.Web.Http;
using Gallerel.WebClient.Helpers;

namespace Gallerel.WebClient.ApiControllers
{
    /// <summary>
    /// Base of the client's API controllers: they pass the browser's call on to the Web API
    /// (appSettings WebApiBaseAddress) as the signed-in user, and answer with its status, ETag,
    /// headers and body.
    /// </summary>
    public abstract class BaseApiController : ApiController
    {
        private static readonly string[] PassedHeaders = { "Content-Type", "Content-Disposition", "ETag", "Transfer-Encoding", "Content-Length", "Server", "Date", "X-AspNet-Version", "X-Powered-By", "Cache-Control", "Pragma", "Expires" };

        protected string WebApiBaseAddress
        {
            get
            {
                string address = ConfigurationManager.AppSettings["WebApiBaseAddress"];
                return address.EndsWith("/") ? address : address + "/";
            }
        }

        /// <summary>
        /// GET of the Web API's resource at this request's own path below the application
        /// (api/...) and query.
        /// </summary>
        protected string GetApiData(out HttpStatusCode statusCode, out string etag, out WebHeaderCollection headers) =>
            Send("GET", RelativeUri(), null, out statusCode, out etag, out headers);

        protected string PutApiData(string body, out HttpStatusCode statusCode, out string etag, out WebHeaderCollection headers) =>
            Send("PUT", RelativeUri(), body, out statusCode, out etag, out headers);

        protected string PostApiData(string body, out HttpStatusCode statusCode, out string etag, out WebHeaderCollection headers) =>
            Send("POST", RelativeUri(), body, out statusCode, out etag, out headers);

        protected string DeleteApiData(string body, out HttpStatusCode statusCode, out string etag, out WebHeaderCollection headers) =>
            Send("DELETE", RelativeUri(), body, out statusCode, out etag, out headers);

        /// <summary>
        /// The Web API's answer as this controller's: its status code, JSON body, ETag and the
        /// headers of its own (e.g. X-Unfiltered-Number-Of-Items).
        /// </summary>
        protected HttpResponseMessage ETagRouteResponse(HttpRequestMessage request, string result, HttpStatusCode statusCode, string etag, WebHeaderCollection headers)
        {
            var response = new HttpResponseMessage(statusCode) { RequestMessage = request };

            if (statusCode != HttpStatusCode.NotModified && statusCode != HttpStatusCode.NoContent)
                response.Content = new StringContent(result ?? string.Empty, Encoding.UTF8, "application/json");

            if (!string.IsNullOrEmpty(etag))
                response.Headers.ETag = EntityTagHeaderValue.Parse(etag);

            foreach (string name in headers?.AllKeys ?? new string[0])
            {
                if (Array.IndexOf(PassedHeaders, name) < 0)
                    response.Headers.TryAddWithoutValidation(name, headers[name]);
            }

            return response;
        }

        private string RelativeUri()
        {
            string path = Request.RequestUri.PathAndQuery;
            string application = HttpRuntime.AppDomainAppVirtualPath ?? "/";
            return path.Substring(application.TrimEnd('/').Length).TrimStart('/');
        }

        private string Send(string method, string relativeUri, string body, out HttpStatusCode statusCode, out string etag, out WebHeaderCollection headers)
        {
            var request = (HttpWebRequest)WebRequest.Create(WebApiBaseAddress + relativeUri);
            request.Method = method;
            request.UseDefaultCredentials = true;
            request.Accept = "application/json";

            if (Request.Headers.IfNoneMatch.Count > 0)
                request.Headers.Add("If-None-Match", Request.Headers.IfNoneMatch.ToString());

            string address = RequestHelper.GetClientIpAddress(HttpContext.Current == null ? null : new HttpRequestWrapper(HttpContext.Current.Request));
            if (!string.IsNullOrWhiteSpace(address))
                request.Headers.Add("REMOTE_ADDR", address);

            if (method != "GET")
            {
                byte[] bytes = Encoding.UTF8.GetBytes(body ?? string.Empty);
                request.ContentType = "application/json; charset=utf-8";
                request.ContentLength = bytes.Length;
                using (var stream = request.GetRequestStream())
                    stream.Write(bytes, 0, bytes.Length);
            }

            HttpWebResponse response;
            try
            {
                response = (HttpWebResponse)request.GetResponse();
            }
            catch (WebException e) when (e.Response is HttpWebResponse errorResponse)
            {
                response = errorResponse;
            }

            using (response)
            using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                statusCode = response.StatusCode;
                etag = response.Headers["ETag"];
                headers = response.Headers;
                return reader.ReadToEnd();
            }
        }
    }
}
