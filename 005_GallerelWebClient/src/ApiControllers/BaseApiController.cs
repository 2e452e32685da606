using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using System.Web.Http;
using Gallerel.WebClient.Helpers;
using IBSS.Libraries.Common.Generic;
using IBSS.Libraries.Models.Generic.Api.Collection_Json;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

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

        protected string WebApiBaseAddress => Strings.AddEndingSlashIfNotExistsUri(ConfigurationManager.AppSettings["WebApiBaseAddress"]);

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
        /// GET of the Web API's resource at uri (api/...); an error answer of the Web API is given
        /// to the browser as it came.
        /// </summary>
        protected string GetApiData(string uri, out HttpStatusCode statusCode, out string etag, out WebHeaderCollection headers)
        {
            string result = Send("GET", uri, null, out statusCode, out etag, out headers);

            if ((int)statusCode >= 400)
                throw new HttpResponseException(ETagRouteResponse(Request, result, statusCode, etag, headers));

            return result;
        }

        /// <summary>
        /// The Web API's collection at uri, read as the Web Client's pages read it.
        /// </summary>
        protected ApiCollection GetData(string uri) =>
            JsonConvert.DeserializeObject<ApiCollection>(GetApiData(uri, out _, out _, out _), new JsonSerializerSettings
            {
                DateParseHandling = DateParseHandling.DateTimeOffset,
                DateTimeZoneHandling = DateTimeZoneHandling.Local,
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore
            });

        /// <summary>
        /// The Web API's collection with each item's data as T (so that the action's contract
        /// resolver slims it) and its error, version and paging; links point at this request.
        /// </summary>
        protected Collection PrepareSimpleContractResolverResponse<T>(ApiCollection apiObject) => new Collection
        {
            Error = apiObject.Collection.Error,
            Version = apiObject.Collection.Version,
            Pagination = apiObject.Collection.Pagination,
            Href = Request.RequestUri,
            Items = (apiObject.Collection.Items ?? new System.Collections.Generic.List<Item>())
                .Select(i => new Item { Data = i.Data == null ? default(T) : JToken.FromObject(i.Data).ToObject<T>() }).ToList()
        };

        /// <summary>
        /// 200 with the collection, an ETag of it and the Web API's own headers (e.g.
        /// X-Unfiltered-Number-Of-Items), or 304 when the request's If-None-Match holds that ETag.
        /// </summary>
        protected HttpResponseMessage ETagCollectionResponse(HttpRequestMessage request, Collection collection, WebHeaderCollection headers = null)
        {
            var envelope = new ApiCollection { Collection = collection };

            string hash;
            using (var md5 = MD5.Create())
                hash = Convert.ToBase64String(md5.ComputeHash(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(envelope))));
            var entityTag = new EntityTagHeaderValue("\"" + hash + "\"");

            HttpResponseMessage response = request.Headers.IfNoneMatch.Any(t => t.Tag == entityTag.Tag)
                ? request.CreateResponse(HttpStatusCode.NotModified)
                : request.CreateResponse(HttpStatusCode.OK, envelope);
            response.Headers.ETag = entityTag;
            AddHeaders(response, headers);

            return response;
        }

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

            AddHeaders(response, headers);

            return response;
        }

        private static void AddHeaders(HttpResponseMessage response, WebHeaderCollection headers)
        {
            foreach (string name in headers?.AllKeys ?? new string[0])
            {
                if (Array.IndexOf(PassedHeaders, name) < 0)
                    response.Headers.TryAddWithoutValidation(name, headers[name]);
            }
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
