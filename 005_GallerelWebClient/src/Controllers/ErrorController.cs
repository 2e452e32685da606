/*
 * Renders the application's error page from query parameters and, for a 401, first asks the Web
 * API for its settings again so that a user who is now authorized is sent to the start page
 * instead. Index and the GlobalError actions all fill an ErrorViewModel and render the same Index
 * view. GetData makes the settings request with the caller's Windows credentials, and a failing
 * request surfaces as a WebException that Index catches. GetErrorFromResponse turns that
 * exception's response body into an Error. Most branches set Response.StatusCode and the
 * X-XSS-Protection header before returning the view.
 */
using Gallerel.Model.Api.v1_0;
using IBSS.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.WebClient.Models;
using Gallerel.WebClient.Models.Error;
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;
using System.Web.Mvc;

namespace Gallerel.WebClient.Controllers
{
    /// <summary>
    /// The Controller is needed when setting Http in web.config and using MVC
    /// This controller handle all error in this application. No views should be used except those in the Error controller
    /// </summary>
    [AllowAnonymous]
    public class ErrorController : Controller
    {
        [AllowAnonymous]
        public ActionResult Index(bool you = false, bool webClient = false, bool webApi = false,
            int statusCode = -1, string exception = null, string exceptionEncoded = null, string title = "", string message = "", string messageEncoded = "", bool? useLayout = null
        )
        {

            // A non-blank encoded message replaces any plain message passed in; the next check
            // does the same for the exception text.
            if (!string.IsNullOrWhiteSpace(messageEncoded))
                message = Flurl.Url.Decode(messageEncoded, false);

            if (!string.IsNullOrWhiteSpace(exceptionEncoded))
                exception = Flurl.Url.Decode(exceptionEncoded, false);

            // StatusCode is left unset here because each branch below sets it.
            var model = new ErrorViewModel()
            {
                ErrorFromWebApi = webApi,
                ErrorFromUser = you,
                ErrorFromWebClient = webClient,
                Exception = exception,
                Message = message,
                Title = title
            };

            // Only a 401 starts the retry against the Web API; every other code goes to the else
            // branch.
            if (statusCode == (int)HttpStatusCode.Unauthorized)
            {
                //Kontrollera om försöker nå igen

                try
                {
                    Trace.WriteLine("Gallerel Web Client: Check Authorization for user");

                    // The request goes to WebApiBaseAddress + "api/settings". A non-success answer
                    // throws a WebException, which goes to the catch below.
                    var json = GetData(Request, "api/settings");

                    // Non-null settings mean the user now gets through, so the user is redirected
                    // home. Null settings fall through to the common ending with status 401.
                    var dataSettings = json.ToObject<Gallerel.Model.Api.v5.Settings>();

                    if (dataSettings != null)
                    {
                        Trace.WriteLine("Gallerel Web Client: Authorization is ok send to start page");

                        return RedirectToAction("Index", "Home");
                    }
                }
                catch (WebException webError)
                {
                    Trace.WriteLine(webError.ToString());

                    var apiError = GetErrorFromResponse(webError);

                    // Without an HTTP response there is no status, so the code falls through to
                    // the common ending with the requested 401.
                    if (webError.Response is HttpWebResponse)
                    {
                        var status = (webError.Response as HttpWebResponse).StatusCode;

                        model.StatusCode = (int)status;

                        // Statuses other than the three handled here also fall through. The common
                        // ending then overwrites model.StatusCode with the requested 401.
                        if (status == HttpStatusCode.Unauthorized)
                        {
                            Trace.WriteLine("Gallerel Web Client: Error in authorization show error page");

                            Response.StatusCode = (int)status;
                            Response.AddHeader("X-XSS-Protection", "0");

                            model.Title = "Unauthorized";

                            // The message says whether Windows Authentication supplied any
                            // identity name at all.
                            if (string.IsNullOrWhiteSpace(this.User.Identity.Name))
                                model.Message = $"You are not authorized. Could not get the identity for you from Windows Authentication";
                            else
                                model.Message = $"You are not authorized. User: {this.User.Identity.Name}";

                            // useLayout only overrides ViewBag when the caller supplied it;
                            // otherwise the view's own default applies.
                            if (useLayout != null) ViewBag.UseLayout = useLayout;

                            return View(model);
                        }
                        else if (status == HttpStatusCode.UpgradeRequired)
                        {
                            Response.StatusCode = (int)status;
                            Response.AddHeader("X-XSS-Protection", "0");

                            model.Title = "Product Key Invalid";
                            model.Message = $"Your product key is either expired or invalid.";

                            // The product-key page uses the layout by default, but an explicit
                            // useLayout still wins.
                            ViewBag.UseLayout = true;

                            if (useLayout != null) ViewBag.UseLayout = useLayout;

                            return View(model);
                        }
                        else if (status == HttpStatusCode.InternalServerError)
                        {
                            // The response body is parsed into an Error, and its Message becomes
                            // the page text.
                            var error = GetErrorFromResponse(webError);

                            Response.StatusCode = (int)status;
                            Response.AddHeader("X-XSS-Protection", "0");

                            model.Message = error.Message;
                            model.Title = "An error occurred";

                            if (useLayout != null) ViewBag.UseLayout = useLayout;

                            return View(model);
                        }
                    }
                }
            }
            else
            {
                // -1 is the parameter default, meaning no status was given. The result is a fixed
                // 400 page that always uses the layout and ignores useLayout.
                if (statusCode == -1)
                {
                    Response.StatusCode = 400;
                    Response.AddHeader("X-XSS-Protection", "0");

                    model.StatusCode = 400;
                    model.Title = "Error Page";
                    model.Message = "This is an error page, unknown error or you trying to go to this page directly";
                    ViewBag.UseLayout = true;

                    // The exception text comes from a new Exception's ToString, so it reads
                    // "System.Exception: Unknown error".
                    model.Exception = new Exception("Unknown error").ToString();
                    return View(model);
                }
                else if (statusCode == -401)
                {
                    statusCode = 401;
                }
                else if (statusCode == -403)
                {
                    statusCode = 403;
                }
            }

            // This is the common ending: any other code, such as 404, is echoed as both the
            // response status and the model's status.
            Response.StatusCode = statusCode;
            Response.AddHeader("X-XSS-Protection", "0");

            model.StatusCode = statusCode;

            if (useLayout != null) ViewBag.UseLayout = useLayout;

            return View(model);
        }

        /// <summary>
        /// The model carries only the status code, with no title or message. The view is named
        /// explicitly because the calling action names differ from Index.
        /// </summary>
        private ActionResult GlobalError(int statusCode)
        {
            var errorModel = new ErrorViewModel()
            {
                StatusCode = statusCode
            };

            return View("Index", errorModel);
        }

        /// <summary>
        /// Each GlobalError action sets the HTTP status itself and then renders the shared page for
        /// that code.
        /// </summary>
        [AllowAnonymous]
        public ActionResult GlobalError400()
        {
            Response.StatusCode = (int)HttpStatusCode.BadRequest;
            return GlobalError((int)HttpStatusCode.BadRequest);
        }

        [AllowAnonymous]
        public ActionResult GlobalError401()
        {
            Response.StatusCode = (int)HttpStatusCode.Unauthorized;
            return GlobalError((int)HttpStatusCode.Unauthorized);
        }

        [AllowAnonymous]
        public ActionResult GlobalError403()
        {
            Response.StatusCode = (int)HttpStatusCode.Forbidden;
            return GlobalError((int)HttpStatusCode.Forbidden);
        }

        [AllowAnonymous]
        public ActionResult GlobalError404()
        {
            Response.StatusCode = (int)HttpStatusCode.NotFound;
            return GlobalError((int)HttpStatusCode.NotFound);
        }

        [AllowAnonymous]
        public ActionResult GlobalError500()
        {
            Response.StatusCode = (int)HttpStatusCode.InternalServerError;
            return GlobalError((int)HttpStatusCode.InternalServerError);
        }

        /// <summary>
        /// A collection+json body is tried first. If its Collection is null, the plain message
        /// shape is used instead: its Message becomes Title, MessageDetail becomes Message, and
        /// Code holds the HTTP status. Any exception while reading or parsing returns an empty
        /// Error.
        /// </summary>
        internal static Error GetErrorFromResponse(WebException ex)
        {
            try
            {

                // The error response's body is copied out (Mono does not buffer it in a
                // MemoryStream); a failure lands in the catch below, which gives an empty Error.
                var data = new MemoryStream();
                (ex.Response as HttpWebResponse).GetResponseStream().CopyTo(data);
                data.Position = 0;
                var sr = new StreamReader(data);
                var myStr = sr.ReadToEnd();

                var json = Newtonsoft.Json.JsonConvert.DeserializeObject<ApiCollection>(myStr);
                // The same text is parsed into both shapes; properties that don't match one shape
                // stay unset there.
                var jsonError = Newtonsoft.Json.JsonConvert.DeserializeObject<JsonErrorMessage>(myStr);

                Error error = null;

                if (json.Collection != null)
                {
                    error = json.Collection.Error;
                }
                else if (jsonError != null)
                {
                    var errorCode = "";

                    // ProtocolError means the server did answer with a status, so a 500 response
                    // gives Code "500". Any other status leaves Code empty.
                    if (ex.Status == WebExceptionStatus.ProtocolError)
                    {
                        var resp = ex.Response as HttpWebResponse;
                        if (resp != null)
                        {
                            errorCode = ((int)resp.StatusCode).ToString();
                        }
                    }

                    error = new Error()
                    {
                        Title = jsonError.Message,
                        Code = errorCode,
                        Message = jsonError.MessageDetail
                    };
                }

                return error;
            }
            catch
            {
                return new Error();
            }
        }

        /// <summary>
        /// Returns the Web API's collection+json reply for the relative requestUri and lets a
        /// WebException from a failing request reach the caller.
        /// </summary>
        private ApiCollection GetData(HttpRequestBase request, string requestUri)
        {
            var baseAddress = ConfigurationManager.AppSettings["WebApiBaseAddress"].ToString();

            if (baseAddress.Last() != '/')
                baseAddress += "/";

            ApiCollection model = new ApiCollection();

            using (IBSS.Libraries.Api.Extensions.WebClientExtension client = new IBSS.Libraries.Api.Extensions.WebClientExtension())
            {
                client.UseDefaultCredentials = true;
                client.Encoding = Encoding.UTF8;

                // Försök se till att skicka med WebClienten för att underlätta Authentication för svar ihop i Communication log
                var remoteClientIPAddress = Helpers.RequestHelper.GetClientIpAddress(request);

                if (!string.IsNullOrWhiteSpace(remoteClientIPAddress))
                {
                    // The client's IP address is forwarded only when it could be found.
                    client.Headers.Add("REMOTE_ADDR", remoteClientIPAddress);
                }

                // Any failure while building the header below is swallowed, and the request still
                // goes out without it.
                try
                {
                    var webClientApiUri = Url.Content("~/api/");

                    if (webClientApiUri.StartsWith("/"))
                    {
                        var indexOfpathToMySite = request.Url.AbsoluteUri.IndexOf(request.Url.AbsolutePath);

                        if (indexOfpathToMySite > 0)
                        {
                            webClientApiUri = request.Url.AbsoluteUri.Substring(0, indexOfpathToMySite) + webClientApiUri;
                        }
                    }

                    var absoluteUrl = new Uri(webClientApiUri);

                    if (absoluteUrl != null)
                    {
                        // This header sends the Web API this client's own absolute api address.
                        client.Headers.Add("X-Gallerel-WebClient-API", absoluteUrl.AbsoluteUri);
                    }
                }
                catch
                {
                }

                var uri = baseAddress + requestUri;

                // DownloadString throws a WebException on an error status, which Index catches for
                // the 401 check.
                model = Newtonsoft.Json.JsonConvert.DeserializeObject<ApiCollection>(client.DownloadString(uri));
            }

            return model;
        }
    }
}
