/*
 * Calls the backing Web API over HTTP for the controller and turns its failures into error views.
 * Most fetch methods append the request URI to webApiBaseAddress, download with the process's
 * default credentials and UTF-8 decoding, and return raw text, bytes or a stream, or deserialize
 * the JSON into an ApiCollection. The async variants capture the current Windows identity and run
 * the synchronous fetch under it on a worker task. GetErrorFromResponse reads a failed
 * WebException's body into an Error, which the error-view builders reduce to an ErrorViewModel and
 * a partial view under Error/, while GetDataWithRedirectOnError runs ErrorController directly and
 * ends the response. Per-user-agent flags, system-parameter values and branding files (written
 * under ~/Plugins) are side results kept in the shared _cache or on disk.
 */
using IBSS.Libraries.Api.Extensions;
using IBSS.Libraries.Common.Generic;
using Gallerel.Model.Api.v4.Branding;
using IBSS.Libraries.Models.Generic.Api.Collection_Json;
using log4net;
using LazyCache;
using Newtonsoft.Json;
using Gallerel.WebClient.Common;
using Gallerel.WebClient.Helpers;
using Gallerel.WebClient.Models;
using Gallerel.WebClient.Models.Error;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http.Headers;
using System.Net.Mime;
using System.Security.Principal;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http.Results;
using System.Web.Mvc;
using System.Web.Routing;

namespace Gallerel.WebClient.Controllers
{
    /// <summary>
    /// Base controller
    /// </summary>
    /// <seealso cref="System.Web.Mvc.Controller" />
    /// <seealso cref="Gallerel.WebClient.Common.IApiCallController" />
    public partial class BaseController : Controller, IApiCallController
    {
        /// <summary>
        /// Sets ViewBag.SupportMermaid from a check cached per full user-agent string, so the regex
        /// runs once per distinct agent while _cache keeps the entry, and requests with identical
        /// agents share one result.
        /// </summary>
        private void IsSupportingMermaid(RequestContext requestContext)
        {
            var forceShowMermaid = true;

            // An agent "X" gives the key "SupportMermaid-X"; a null agent interpolates as empty,
            // giving "SupportMermaid-", so all requests without an agent share one entry.
            var cacheKey = $"SupportMermaid-{requestContext.HttpContext.Request.UserAgent}";

            forceShowMermaid = _cache.GetOrAdd(cacheKey, () =>
            {
                return InternalIsSupportingMermaid(requestContext);
            });

            ViewBag.SupportMermaid = forceShowMermaid;
        }

        /// <summary>
        /// Returns false only for agents that match the Internet Explorer 9 to 11 patterns. Every
        /// other agent yields true, and so does any failure in the match, such as the
        /// ArgumentNullException that Regex.IsMatch throws for a null agent.
        /// </summary>
        private static bool InternalIsSupportingMermaid(RequestContext requestContext)
        {
            try
            {
                // The first alternative matches the IE 11 token form "rv:11.0) ... like Gecko",
                // the second the "MSIE 9", "MSIE 10" and "MSIE 11" tokens; e.g. "Mozilla/5.0
                // (Windows NT 10.0; Trident/7.0; rv:11.0) like Gecko" matches and returns false.
                if (Regex.IsMatch(requestContext.HttpContext.Request.UserAgent, @"rv:11\.0\).*like Gecko|MSIE (?:11|10|9)", RegexOptions.Compiled))
                {
                    return false;
                }

                return true;
            }
            catch
            {
            }

            return true;
        }

        /// <summary>
        /// Loads branding settings from the API. When they are present, it rewrites logo.png and
        /// favicon.ico under ~/Plugins from the returned byte arrays and returns the
        /// BrandingDetails. On null branding or any exception (transport, JSON conversion or file
        /// I/O), it returns an empty anonymous object, so callers get an object either way and
        /// cannot rely on its type.
        /// </summary>
        private object GetBrandigStyle()
        {
            try
            {
                // GetData throws on transport errors and ToObject can throw on an unexpected
                // shape; both land in the catch below and are logged instead of failing the page.
                var branding = GetData("api/settings/Branding").ToObject<BrandingDetails>();
                if (branding != null)
                {
                    _log.InfoFormat("Loaded branding: {0}", branding.DisplayName);
                    // The identity is logged before and after the change so that file-permission
                    // problems can be traced to the account in effect.
                    _log.InfoFormat("Before impersonate: {0}", WindowsIdentity.GetCurrent().Name);

                    // Impersonating IntPtr.Zero reverts to the process identity for this block, so
                    // the folder and files are created under the process account instead of the
                    // caller's; disposing the context restores the previous identity.
                    using (WindowsIdentity.Impersonate(IntPtr.Zero))
                    {
                        _log.InfoFormat("After impersonate: {0}", WindowsIdentity.GetCurrent().Name);

                        var stylesBasePath = HttpContext.Server.MapPath("~/Plugins");
                        // The folder is created when absent so the file writes below do not fail
                        // on a missing directory.
                        if (!Directory.Exists(stylesBasePath))
                        {
                            Directory.CreateDirectory(stylesBasePath);
                        }

                        // FileMode.Create truncates an existing file, so each load with a logo
                        // replaces logo.png; a null or empty Logo leaves any existing file
                        // untouched.
                        if (branding.Logo != null && branding.Logo.Length > 0)
                        {
                            // re-create logo.png
                            var logofile = new BinaryWriter(new FileStream(Path.Combine(stylesBasePath, "logo.png"), FileMode.Create, FileAccess.Write));
                            logofile.Write(branding.Logo);
                            logofile.Close();
                        }
                        // Same rule as for the logo: only a non-empty Icon replaces favicon.ico.
                        if (branding.Icon != null && branding.Icon.Length > 0)
                        {
                            var icofile = new BinaryWriter(new FileStream(Path.Combine(stylesBasePath, "favicon.ico"), FileMode.Create, FileAccess.Write));
                            icofile.Write(branding.Icon);
                            icofile.Close();
                        }
                    }

                    return branding;
                }

                // Null branding returns an empty object rather than null.
                return new { };
            }
            catch (Exception ex)
            {
                _log.Error("Could not load branding", ex);
                // no need to break for non-valid JSON
                return new { };
            }
        }

        public string GetDataRaw(string requestUri)
        {
            using (var webclient = new WebClientExtension())
            {
                webclient.UseDefaultCredentials = true;
                webclient.Encoding = Encoding.UTF8;
                var url = webApiBaseAddress + requestUri;

                try
                {
                    // Error statuses and connection failures surface as WebException to the
                    // caller; nothing is caught here.
                    return webclient.DownloadString(url);
                }
                finally
                {
                    webclient.Dispose();
                }
            }
        }

        /// <summary>
        /// Gets the data and forward to default handler for this controller if error towards Web API OR Web API internal error.
        /// If not error; ApiCollection result is returned.
        /// </summary>
        /// <param name="requestUri">The request URI.</param>
        /// <param name="apiCollection">The collecction.</param>
        /// <returns></returns>
        internal bool GetDataWithRedirectOnError(string requestUri, out ApiCollection apiCollection)
        {
            try
            {
                // On success the out value holds the parsed collection and true is returned; on
                // any exception the error view is written into the current response instead.
                apiCollection = GetData(requestUri);
                return true;
            }
            catch (Exception exception)
            {
                // ErrorController is executed in-process with hand-built route data, not
                // redirected to, so the error page is written into this same request's response.
                var errorController = new ErrorController();
                var errorRouteData = new RouteData();
                errorRouteData.Values.Add("controller", nameof(ErrorController).Replace("Controller", "")); // "Error", as its views folder is spelt (names are case-sensitive on Linux)
                errorRouteData.Values.Add("action", "Index");
                errorRouteData.Values.Add("exception", exception);

                // Exact type comparison is used, so subclasses of HttpException or WebException
                // fall through to the generic 500 branch.
                if (exception.GetType() == typeof(HttpException))
                {
                    errorRouteData.Values.Add("statusCode", ((HttpException)exception).GetHttpCode());
                }
                else if (exception.GetType() == typeof(System.Net.WebException))
                {
                    // The API's error body supplies the title and message; the message is
                    // URL-encoded before it goes into the route values.
                    var response = ErrorController.GetErrorFromResponse((WebException)exception);

                    if (response != null)
                    {
                        errorRouteData.Values.Add("title", response.Title);
                        errorRouteData.Values.Add("messageEncoded", Flurl.Url.Encode(response.Message));
                    }

                    // Tracks whether a status came from an HTTP response; timeouts or connection
                    // failures leave Response null or non-HTTP, and the status then defaults to
                    // 500.
                    var responseAddedStatusCode = false;
                    if (((WebException)exception).Response is HttpWebResponse)
                    {
                        var statusCode = ((HttpWebResponse)((WebException)exception).Response).StatusCode;
                        if (statusCode == HttpStatusCode.Unauthorized)
                        {
                            // Unauthorized (401)
                            errorRouteData.Values.Add("you", true);
                            // 401 and 403 are passed as the negative values -401 and -403 together
                            // with the "you" flag, which keeps them apart from the positive codes
                            // set in the else branch.
                            errorRouteData.Values.Add("statusCode", -401);
                        }
                        else if (statusCode == HttpStatusCode.Forbidden)
                        {
                            // Forbidden (403)
                            errorRouteData.Values.Add("you", true);
                            errorRouteData.Values.Add("statusCode", -403);
                        }
                        else
                        {
                            // Any other status passes through as its number, e.g. a 404 from the
                            // API becomes statusCode 404.
                            errorRouteData.Values.Add("statusCode", (int)statusCode);
                        }

                        responseAddedStatusCode = true;
                    }

                    if (!responseAddedStatusCode)
                    {
                        errorRouteData.Values.Add("statusCode", 500);
                    }
                }
                else
                {
                    // Not handled error
                    errorRouteData.Values.Add("statusCode", 500);
                }

                ((IController)errorController).Execute(new RequestContext(
                     this.Request.RequestContext.HttpContext, errorRouteData));
                // The response is ended after the error view is written, so the calling action's
                // own output is not appended to it.
                Response.End();
            }

            // Reached only via the catch path if Response.End returns; callers must check the
            // false result before they use apiCollection.
            apiCollection = null;
            return false;
        }

        /// <summary>
        /// Each access constructs a new NAgent bound to this controller; nothing is kept between
        /// accesses.
        /// </summary>
        internal NAgent NAgent { get { return new NAgent(this); } }

        /// <summary>
        /// Copies caller context onto an outgoing API request: the browser's If-None-Match ETag (so
        /// the API can answer 304), the client IP under REMOTE_ADDR, and this web client's absolute
        /// ~/api/ address under a custom header.
        /// </summary>
        public void PrepareRequest(System.Net.HttpWebRequest request)
        {
            string etag = this.Request.Headers.Get("If-None-Match");
            if (!string.IsNullOrEmpty(etag))
            {
                request.Headers.Add("If-None-Match", etag);
            }

            var recoteAddress = RequestHelper.GetClientIpAddress(Request);
            if (!string.IsNullOrWhiteSpace(recoteAddress))
                request.Headers.Add("REMOTE_ADDR", recoteAddress);

            try
            {
                var uri = new Uri(Request.Url, this.Url.Content("~/api/"));

                if (uri != null)
                    request.Headers.Add("X-Gallerel-WebClient-API", uri.AbsoluteUri);
            }
            catch{}
        }

        /// <summary>
        /// Downloads the URL and deserializes the JSON into ApiCollection. Transport and JSON
        /// errors propagate. An empty body makes DeserializeObject return null, which replaces the
        /// initial empty collection, so callers can receive null.
        /// </summary>
        public ApiCollection GetData(string requestUri)
        {
            var apiresult = new ApiCollection();

            using (var webclient = new WebClientExtension())
            {
                webclient.UseDefaultCredentials = true;
                webclient.Encoding = Encoding.UTF8;
                var url = webApiBaseAddress + requestUri;

                try
                {
                    var aResult = webclient.DownloadString(url);

                    // Date strings are read as DateTimeOffset so their offset is kept, and
                    // reference loops in the object graph are skipped instead of raising an error.
                    var parseSettings = new JsonSerializerSettings
                    {
                        DateParseHandling = DateParseHandling.DateTimeOffset,
                        DateFormatHandling = DateFormatHandling.IsoDateFormat,
                        DateTimeZoneHandling = DateTimeZoneHandling.Local,
                        ReferenceLoopHandling = ReferenceLoopHandling.Ignore,  // NAME-1628: Fixed loop error
                    };

                    apiresult = JsonConvert.DeserializeObject<ApiCollection>(aResult, parseSettings);
                }
                finally
                {
                    webclient.Dispose();
                }
            }
            return apiresult;
        }

        /// <summary>
        /// Performs the same fetch and parse as GetData but also returns the response headers; a
        /// JSON failure still throws, so no headers reach the caller in that case.
        /// </summary>
        public ApiCollectionAndHeaders GetDataAndHeaders(string requestUri)
        {
            var result = new ApiCollectionAndHeaders();

            using (var webclient = new WebClientExtension())
            {
                webclient.UseDefaultCredentials = true;
                webclient.Encoding = Encoding.UTF8;
                var url = webApiBaseAddress + requestUri;

                try
                {
                    var parseSettings = new JsonSerializerSettings
                    {
                        DateParseHandling = DateParseHandling.DateTimeOffset,
                        DateFormatHandling = DateFormatHandling.IsoDateFormat,
                        DateTimeZoneHandling = DateTimeZoneHandling.Local,
                        ReferenceLoopHandling = ReferenceLoopHandling.Ignore,  // NAME-1628: Fixed loop error
                    };

                    var context = webclient.DownloadString(url);

                    // ResponseHeaders is read right after the download, while it still holds this
                    // response's headers.
                    result.Headers = webclient.ResponseHeaders;
                    result.ApiCollection = JsonConvert.DeserializeObject<ApiCollection>(context, parseSettings);
                }
                finally
                {
                    webclient.Dispose();
                }
            }

            return result;
        }

        /// <summary>
        /// Captures the request thread's Windows identity before the task starts, so the
        /// synchronous GetDataAndHeaders runs under that identity whichever thread executes it.
        /// </summary>
        public async Task<ApiCollectionAndHeaders> GetDataAndHeadersAsAsync(string requestUri)
        {
            var impersonatedUser = WindowsIdentity.GetCurrent();

            return await Task<ApiCollectionAndHeaders>.Factory.StartNew(() =>
            {
                // The captured identity is disposed when the task finishes, so each call captures
                // a fresh one.
                using (impersonatedUser)
                using (impersonatedUser.Impersonate())
                {
                    return GetDataAndHeaders(requestUri);
                }
            });
        }

        /// <summary>
        /// Follows the same capture-and-impersonate pattern as GetDataAndHeadersAsAsync, wrapping
        /// GetData.
        /// </summary>
        public async Task<ApiCollection> GetDataAsAsync(string requestUri)
        {
            var impersonatedUser = WindowsIdentity.GetCurrent();

            return await Task<ApiCollection>.Factory.StartNew(() =>
            {
                using (impersonatedUser)
                using (impersonatedUser.Impersonate())
                {
                    return GetData(requestUri);
                }
            });
        }

        /// <summary>
        /// POSTs data as JSON and copies the response body into a new MemoryStream. On success,
        /// Content-Type and Content-Disposition are returned in headers when present. An HTTP error
        /// status still yields its body, with empty headers. A failure with no response at all
        /// yields an empty stream.
        /// </summary>
        internal MemoryStream PostDataAsStream(string requestUri, string data, out Dictionary<string, string> headers)
        {
            headers = new Dictionary<string, string>();
            var resultStream = new MemoryStream();

            HttpWebResponse response;
            var url = webApiBaseAddress + requestUri;

            try
            {
                response = WebRequest(data, "POST", url, null);

                var contentType = response.Headers.Get("Content-Type");
                if (!string.IsNullOrWhiteSpace(contentType))
                    headers.Add("Content-Type", contentType);
                var contentDispostion = response.Headers.Get("Content-Disposition");
                if (!string.IsNullOrWhiteSpace(contentDispostion))
                    headers.Add("Content-Disposition", contentDispostion);

                var statusCode = response.StatusCode;
            }
            catch (WebException ex)
            {
                // A WebException from an error status carries the response, whose body is still
                // copied below; a null response means nothing was received, e.g. a connection
                // failure.
                response = (HttpWebResponse)ex.Response;
                if (response == null)
                    return resultStream;
                var statusCode = response.StatusCode;
            }

            // A ContentLength of 0 gives an empty stream. Bodies with a declared positive length
            // or an unknown length (-1) are copied.
            if (response.ContentLength != 0)
                Streams.CopyTo(response.GetResponseStream(), resultStream);

            // The response is closed only after its body has been copied out.
            response.Close();

            return resultStream;
        }

        /// <summary>
        /// Builds and sends one HttpWebRequest with the client-IP and web-client headers, default
        /// credentials and redirect following. For POST, PUT and DELETE it sends data as a UTF-8
        /// JSON body, with ContentLength 0 when data is null or empty. GetResponse throws
        /// WebException on error statuses, which callers catch.
        /// </summary>
        private HttpWebResponse WebRequest(string data, string method, string uri, EntityTagHeaderValue requestETag)
        {
            var request = (HttpWebRequest)System.Net.WebRequest.Create(uri);

            var recoteAddress = RequestHelper.GetClientIpAddress(Request);
            if (!string.IsNullOrWhiteSpace(recoteAddress))
                request.Headers.Add("REMOTE_ADDR", recoteAddress);

            try
            {
                var uriString = new Uri(Request.Url, this.Url.Content("~/api/"));

                if (uriString != null)
                    request.Headers.Add("X-Gallerel-WebClient-API", uriString.AbsoluteUri);
            }
            catch{}

            request.AllowAutoRedirect = true; //Follow Redirect
            request.Method = method;
            request.UseDefaultCredentials = true;

            // If-None-Match is sent only when an ETag with a non-empty tag is given;
            // PostDataAsStream passes null.
            if (requestETag != null && !string.IsNullOrEmpty(requestETag.Tag))
            {
                request.Headers.Add("If-None-Match", requestETag.Tag);
            }

            // The comparison is case-sensitive, so a method spelled "post" gets no content type or
            // body.
            if (string.Compare(method, "POST") == 0 || string.Compare(method, "PUT") == 0 || string.Compare(method, "DELETE") == 0)
            {
                request.ContentType = "application/json;charset=UTF-8";

                if (data != null && data.Length > 0)
                {
                    var postData = Encoding.UTF8.GetBytes(data);
                    // ContentLength is the UTF-8 byte count, not the character count: "é" is one
                    // character but two bytes.
                    request.ContentLength = postData.Length;

                    // The request stream is written and closed before GetResponse, so the body is
                    // complete when the request is sent.
                    var stream = request.GetRequestStream();
                    stream.Write(postData, 0, postData.Length);
                    stream.Close();
                }
                else
                {
                    request.ContentLength = 0;
                }
            }

            return (HttpWebResponse)request.GetResponse();
        }

        /// <summary>
        /// Opens a read stream over the API response and reports its content type, the file name
        /// from Content-Disposition (quotes removed, empty when absent), and an id parsed from the
        /// log-database-id response header. The caller owns the returned network stream and must
        /// dispose it.
        /// </summary>
        internal Stream GetDataAsStream(string requestUri, out string contentType, out string fileName, out int? gallerelLogDatabaseId)
        {
            fileName = "";

            Stream resultStream;
            using (var webclient = new WebClientExtension())
            {
                webclient.UseDefaultCredentials = true;
                webclient.Encoding = Encoding.UTF8;
                var url = webApiBaseAddress + requestUri;

                try
                {
                    // Opening the stream is serialized among callers sharing locker; reads from
                    // the stream afterwards happen outside the lock.
                    lock (locker)
                        resultStream = webclient.OpenRead(webApiBaseAddress + requestUri);

                    contentType = webclient.ResponseHeaders.Get("Content-Type");

                    var gallerelLogDatabaseIdString = webclient.ResponseHeaders.Get("Gallerel-LogDatabaseId");
                    if(gallerelLogDatabaseIdString != null)
                    {
                        // A missing header or a non-integer value both give null; e.g. "42" gives
                        // 42 and "abc" gives null.
                        if(int.TryParse(gallerelLogDatabaseIdString, out int result))
                        {
                            gallerelLogDatabaseId = result;
                        }
                        else
                        {
                            gallerelLogDatabaseId = null;
                        }
                    }
                    else
                    {
                        gallerelLogDatabaseId = null;
                    }

                    // The first Content-Disposition value with a non-empty file name wins, e.g.
                    // attachment; filename="report.pdf" yields report.pdf. A malformed value makes
                    // Parse throw, and that exception reaches the caller.
                    var values = webclient.ResponseHeaders.GetValues("Content-Disposition");
                    if (values != null && values.Any())
                    {
                        foreach (var contValue in values)
                        {
                            var cd = ContentDispositionHeaderValue.Parse(contValue);
                            if (!string.IsNullOrEmpty(cd.FileName))
                            {
                                // Found, remove "
                                fileName = cd.FileName.Replace("\"", "");

                                break;
                            }
                        }
                    }
                }
                finally
                {
                    webclient.Dispose();
                }
            }

            return resultStream;
        }

        /// <summary>
        /// Returns the response bytes in a MemoryStream wrapped around the downloaded array, with
        /// Position at 0. DownloadData does no text decoding, so the Encoding setting has no effect
        /// here.
        /// </summary>
        public MemoryStream GetDataAsString(string requestUri)
        {
            MemoryStream resultStream;

            using (var webclient = new WebClientExtension())
            {
                webclient.UseDefaultCredentials = true;
                webclient.Encoding = Encoding.UTF8;
                var url = webApiBaseAddress + requestUri;

                try
                {
                    resultStream = new MemoryStream(webclient.DownloadData(webApiBaseAddress + requestUri));
                }
                finally
                {
                    webclient.Dispose();
                }
            }

            return resultStream;
        }

        /// <summary>
        /// Downloads bytes and fills an ActionDownloadResult with the content, the first
        /// Content-Type value and the file name parsed by System.Net.Mime.ContentDisposition. If
        /// either header is absent, GetValues returns null and the call throws, so the response
        /// must carry both headers.
        /// </summary>
        public ActionDownloadResult GetActionDownloadDataAsString(string requestUri)
        {
            var result = new ActionDownloadResult();

            using (var webclient = new WebClientExtension())
            {
                webclient.UseDefaultCredentials = true;
                webclient.Encoding = Encoding.UTF8;
                var url = webApiBaseAddress + requestUri;

                try
                {
                    result.Content = new MemoryStream(webclient.DownloadData(webApiBaseAddress + requestUri));
                    result.Content.Position = 0;
                    result.ContentType = webclient.ResponseHeaders.GetValues("Content-Type").FirstOrDefault();
                    result.Filename = new ContentDisposition(webclient.ResponseHeaders.GetValues("Content-Disposition").FirstOrDefault()).FileName;
                }
                finally
                {
                    webclient?.Dispose();
                }
            }

            return result;
        }

        /// <summary>
        /// Exposes the same concatenation that the fetch methods use, so callers can build matching
        /// absolute API addresses.
        /// </summary>
        public string GetWebApiUri(string requestUri)
        {
            return webApiBaseAddress + requestUri;
        }

        /// <summary>
        /// Turns a failed API response into an Error. A collection-JSON body yields its embedded
        /// error, which is null if the collection carries none. Otherwise a Message/MessageDetail
        /// body yields an Error coded with the HTTP status. If the body cannot be read or parsed,
        /// or ex.Response is null, a fallback Error with an HTML message is returned.
        /// </summary>
        public static Error GetErrorFromResponse(WebException ex)
        {
            var statuscode = string.Empty;
            var description = string.Empty;
            var uri = string.Empty;
            var output = string.Empty;

            try
            {
                // The error response's body is copied out (Mono does not buffer it in a
                // MemoryStream). Any parse failure lands in the catch.
                var memoryStream = new MemoryStream();
                ((HttpWebResponse)ex.Response).GetResponseStream().CopyTo(memoryStream);
                // Rewinds the copied body so StreamReader reads it from the start.
                memoryStream.Position = 0;
                output = new StreamReader(memoryStream).ReadToEnd();

                // Status details are filled only for protocol errors, where the server answered
                // with an error status; the fallback in the catch reuses them.
                if (ex.Status == WebExceptionStatus.ProtocolError)
                {
                    var response = ex.Response as HttpWebResponse;
                    if (response != null)
                    {
                        statuscode = ((int)response.StatusCode).ToString();
                        description = response.StatusDescription;
                        uri = response.ResponseUri.OriginalString;
                    }
                }

                // Both shapes are parsed from the same text, and the collection form is checked
                // first; an empty body makes parsedOutput null, which throws on the next check and
                // routes to the fallback.
                var parsedOutput = JsonConvert.DeserializeObject<ApiCollection>(output);
                var parsedErrorOutput = JsonConvert.DeserializeObject<JsonErrorMessage>(output);

                Error error = null;
                if (parsedOutput.Collection != null)
                {
                    // Uncontrolled errors from WEB API
                    error = parsedOutput.Collection.Error;
                }
                else if (parsedErrorOutput != null)
                {
                    // Handled errors from Web API
                    error = new Error
                    {
                        Title = parsedErrorOutput.Message,
                        Code = statuscode,
                        Message = parsedErrorOutput.MessageDetail
                    };
                }

                return error;
            }
            catch
            {
                // The raw body is base64-encoded into a data: URI so it renders inside an iframe
                // rather than the page itself; statuscode and description stay empty unless the
                // failure came after a protocol-error response was read.
                var error = new Error();
                error.Title = description;
                error.Code = statuscode;
                error.Message = "<strong class=\"mb-2\">Could not communicate with the Web API</strong><p>Address: <a href=\"" + uri + "\">" + uri + "</a></p>" +
                    "Response <iframe src=\"data:text/html;base64," + Convert.ToBase64String(Encoding.UTF8.GetBytes(output)) + "\" height=\"100%\" width=\"100%\"></iframe> ";

                return error;
            }
        }

        /// <summary>
        /// Builds the Error/Index partial from the API's error code. For "WebAPI-12", the split
        /// gives ["WebAPI","12"]: ErrorFromWebApi is set when Strings.Compare matches the prefix,
        /// and StatusCode becomes 12. A code without a dash, such as "404", is parsed directly.
        /// </summary>
        public PartialViewResult CreateViewErrorFromWebException(WebException ex, bool useLayout, List<string> apiUrls)
        {
            // Web API Error (Format: WebAPI-xx)
            // OR
            // Web API internal error
            // OR
            // Not handled Web API error

            var apiFail = false;

            // Try to get JSON response from Web API
            var webApiError = GetErrorFromResponse(ex);
            var statusCode = webApiError.Code;

            if (!string.IsNullOrEmpty(statusCode) && statusCode.Contains('-'))
            {
                var splitted = statusCode.Split(new[] { '-' });
                if (Strings.Compare(splitted[0], "WebAPI", true))
                {
                    apiFail = true;
                }
                // Only the segment after the first dash is kept, so "WebAPI-12-3" gives "12".
                statusCode = splitted[1];
            }

            // Try parse number
            int.TryParse(statusCode, out var intStatusCode);

            var errorModel = new ErrorViewModel
            {
                ErrorFromWebApi = apiFail,
                Exception = ex.ToString(),
                Message = webApiError.Message,
                StatusCode = intStatusCode,
                Title = webApiError.Title,

                // Add referenced API URL:s
                ApiUrls = apiUrls
            };

            if (!useLayout)
                errorModel.NoLayout = true;

            return PartialView("Error/Index", errorModel);
        }

        /// <summary>
        /// Creates the partial view error500 from exception.
        /// Used to return 500 controlled response if AJAX call.
        /// </summary>
        /// <param name="ex">The ex.</param>
        /// <param name="useLayout">if set to <c>true</c> [use layout].</param>
        /// <param name="title">The title.</param>
        /// <param name="message">Optional message.</param>
        /// <param name="apiUrls"> (new in 5.6) API:s referenced by Gallerel.WebClient</param>
        /// <returns></returns>
        public PartialViewResult CreatePartialViewError500FromException(Exception ex, bool useLayout, string title, List<string> apiUrls, string message = "")
        {
            // The status is set on the live response here, so an AJAX caller sees a 500 even
            // though the result is only a partial view.
            Response.StatusCode = 500;

            var errorModel = new ErrorViewModel
            {
                ErrorFromWebApi = false,
                Exception = ex.ToString(),
                Message = message,
                StatusCode = 500,
                Title = title,

                // Add referenced API URL:s
                ApiUrls = apiUrls
            };

            if (!useLayout)
                errorModel.NoLayout = true;

            return PartialView("Error/500", errorModel);
        }

        /// <summary>
        /// Renders Error/404 and sets the live response to 404. When layout is requested, it also
        /// sets ViewBag.UseLayout.
        /// </summary>
        public PartialViewResult CreatePartialViewError404FromException(Exception ex, bool useLayout, string title, List<string> apiUrls, string message = "")
        {
            Response.StatusCode = 404;

            var errorModel = new ErrorViewModel
            {
                ErrorFromWebApi = false,
                Exception = ex.ToString(),
                Message = message,
                StatusCode = 404,
                Title = title,

                // Add referenced API URL:s
                ApiUrls = apiUrls
            };

            // NoLayout starts as true and is cleared only when useLayout is set.
            errorModel.NoLayout = true;
            if (useLayout)
            {
                errorModel.NoLayout = false;
                ViewBag.UseLayout = true;
            }

            return PartialView("Error/404", errorModel);
        }

        /// <summary>
        /// Creates view error from file download exception.
        /// </summary>
        /// <param name="ex">The ex.</param>
        /// <param name="useLayout">if set to <c>true</c> [use layout].</param>
        /// <returns></returns>
        public PartialViewResult CreatePartialViewDownloadErrorFromException(WebException ex, bool useLayout, List<string> apiUrls)
        {
            // Web API Error (Format: WebAPI-xx)
            // OR
            // Web API internal error
            // OR
            // Not handled Web API error

            var apiFail = false;

            // Try to get JSON response from Web API
            var webApiError = GetErrorFromResponse(ex);
            // The code parsing is the same as in CreateViewErrorFromWebException; only the view,
            // Error/Index_FileDownloadError, differs.
            var statusCode = webApiError.Code;

            if (!string.IsNullOrEmpty(statusCode) && statusCode.Contains('-'))
            {
                var splitted = statusCode.Split(new[] { '-' });
                if (Strings.Compare(splitted[0], "WebAPI", true))
                {
                    apiFail = true;
                }
                statusCode = splitted[1];
            }

            // Try parse number
            int.TryParse(statusCode, out var intStatusCode);

            var errorModel = new ErrorViewModel
            {
                ErrorFromWebApi = apiFail,
                Exception = ex.ToString(),
                Message = webApiError.Message,
                StatusCode = intStatusCode,
                Title = webApiError.Title,

                // Add referenced API URL:s
                ApiUrls = apiUrls
            };

            if (!useLayout)
                errorModel.NoLayout = true;

            return PartialView("Error/Index_FileDownloadError", errorModel);
        }

        /// <summary>
        /// Picks the view from the failed response's HTTP status. 401, 404 and 400 get their own
        /// views with the API's message. Any other status, or a failure without an HTTP response,
        /// falls to Error/500 titled "Internal server error". The live response status is copied
        /// from the API only when an HTTP response exists; otherwise the model alone says 500.
        /// </summary>
        public ActionResult CreatePartialViewErrorFromWebException(WebException ex, bool useLayout, List<string> apiUrls)
        {
            var errorModel = new ErrorViewModel
            {
                ErrorFromWebApi = false,
                Exception = ex.ToString(),
                StatusCode = 500,

                // Add referenced API URL:s
                ApiUrls = apiUrls
            };

            if (!useLayout)
            {
                errorModel.NoLayout = true;
            }
            else
            {
                ViewBag.UseLayout = true;
            }

            if (ex.Response is HttpWebResponse)
            {
                var statusCode = (ex.Response as HttpWebResponse).StatusCode;
                errorModel.StatusCode = (int)statusCode;
                Response.StatusCode = (int)statusCode;

                // Try to get JSON response from Web API
                var error = GetErrorFromResponse(ex);

                if (statusCode == HttpStatusCode.Unauthorized)
                {
                    // Unauthorized
                    errorModel.Title = "Unauthorized";
                    // The message may be the fallback HTML block from GetErrorFromResponse when
                    // the body could not be parsed.
                    errorModel.Message = error.Message;

                    return PartialView("Error/401", errorModel);
                }
                else if (statusCode == HttpStatusCode.NotFound)
                {
                    // Not found
                    if (!string.IsNullOrEmpty(error.Title))
                    {
                        errorModel.Title = error.Title;
                    }
                    errorModel.Message = error.Message;
                    return PartialView("Error/404", errorModel);
                }
                else if (statusCode == HttpStatusCode.BadRequest)
                {
                    // Bad request
                    errorModel.Title = "Bad request";
                    errorModel.Message = error.Message;

                    return PartialView("Error/400", errorModel);
                }
            }

            // Reached for other statuses such as 403 or 500, and for failures with no HTTP
            // response.
            var repsonseError = GetErrorFromResponse(ex);
            errorModel.Title = "Internal server error";
            errorModel.Message = repsonseError.Message;

            return PartialView("Error/500", errorModel);
        }

        /// <summary>
        /// Builds a blank MessageType whose three retention day counts come from system-parameter
        /// endpoints. Each value is cached for 15 minutes under its request path as key, so each
        /// setting triggers at most one API call per 15 minutes while the entry lives. Names are
        /// empty strings and the lists are empty.
        /// </summary>
        internal Gallerel.Model.Config.MessageType GetDaysToKeepDefaultValuesFromSystemParameters()
        {
            var messageDataDefaultKey = $"api/systemParameters/DaysToKeepMessageDataDefault";
            var messageEventsDefaultKey = $"api/systemParameters/DaysToKeepMessageEventsDefault";
            var messageContextDefaultKey = $"api/systemParameters/DaysToKeepMessageContextDefault";

            var result = new Gallerel.Model.Config.MessageType
            {
                Name = "",
                Description = "",
                WebSite = "",

                DaysToKeepBodies = GetCacheValue(messageDataDefaultKey, () => GetData(messageDataDefaultKey).ToObject<int>(), new TimeSpan(0, 15, 0)),
                DaysToKeepEvents = GetCacheValue(messageEventsDefaultKey, () => GetData(messageEventsDefaultKey).ToObject<int>(), new TimeSpan(0, 15, 0)),
                DaysToKeepContext = GetCacheValue(messageContextDefaultKey, () => GetData(messageContextDefaultKey).ToObject<int>(), new TimeSpan(0, 15, 0)),

                CustomFields = new List<Gallerel.Model.Config.CustomField>(),
                CustomMetaDatas = new List<Gallerel.Model.Config.CustomMetaData>()
            };

            return result;
            
        }

        /// <summary>
        /// Returns the cached value for key, or runs dataRetriever and stores its result for
        /// cacheDuration; keys share one _cache with the user-agent entries, so they must not
        /// collide with those.
        /// </summary>
        internal T GetCacheValue<T>(string key, Func<T> dataRetriever, TimeSpan cacheDuration)
        {
            return _cache.GetOrAdd<T>(key, () => dataRetriever.Invoke(), cacheDuration);
        }
    }
}
