/*
 * Serves logged message bodies to the browser in three ways: single downloads, batched downloads
 * of selected events, and in-page viewing with optional stylesheet transforms. Each action builds
 * a relative query for the web API and fetches the data through the base controller's helpers.
 * Failures are turned into error partial views, and most actions log them first. A batch download
 * takes two requests: DownloadSelected stores the posted selection in a cache under a fresh GUID
 * and returns a Collection+JSON link, and DownloadBatch later redeems that id and hands the batch
 * to DownloadHandler. Viewing runs through InternalView, which buffers the body and returns known
 * binary types as files; otherwise it decodes the text, detects XML, JSON or image content, and
 * formats or transforms it before rendering.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Gallerel.WebClient.Extensions;
using Gallerel.WebClient.Attributes;
using Gallerel.WebClient.Models;
using Gallerel.WebClient.Models.Exceptions;
using Gallerel.WebClient.Processes;
using System.Net;
using System.Text;
using System.Web.Mvc;
using System.Xml;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using IBSS.Libraries.Common.Generic;
using Gallerel.Model.Api.v4.MessageControl;
using IBSS.Libraries.Models.Generic.ProductSecurity.IntegrationManager;
using IBSS.Libraries.Models.Generic.Api.Collection_Json;

namespace Gallerel.WebClient.Controllers
{
    /// <summary>
    /// All actions share the logger and the API helpers inherited from BaseController; no field
    /// holds per-request state, and knownTypes is only read.
    /// </summary>
    [GallerelActivePart(IntegrationManagerLight.Monitor)]
    public class MessageController : BaseController
    {
        /// <summary>
        /// One logger is shared by every instance; the catch blocks in Download, ExportEvent and
        /// DownloadSelected write the error here before building their error view.
        /// </summary>
        internal static readonly log4net.ILog log = log4net.LogManager.GetLogger("BaseController");

        /// <summary>
        /// Streams one message body as a file. An event id takes precedence over a message id when
        /// both are given, so eventId=E with messageId=M sends only eventId=E; the database id is
        /// always sent.
        /// </summary>
        [HttpGet]
        public ActionResult Download(int logViewId, int logDatabaseId, Guid? eventId = null, Guid? messageId = null, int? messageEncodingId = null)
        {
            string webApiUri = null;
            
            if (eventId.HasValue)
                webApiUri = $"api/LogEvents/Body?logViewId={logViewId}&eventId={eventId.Value}&logDatabaseId={logDatabaseId}";
            else if (messageId.HasValue)
                webApiUri = $"api/LogEvents/Body?logViewId={logViewId}&messageId={messageId.Value}&logDatabaseId={logDatabaseId}";
            
            try
            {
                // The exception is raised inside the try, so a request with neither id falls to
                // the general catch and comes back as a 500 error view.
                if (webApiUri == null)
                    throw new Exception("EventId or MessageId must be used");

                // The encoding is appended only after the id check, so it only refines a valid
                // query, e.g. ...&logDatabaseId=3&messageEncodingId=7.
                if (messageEncodingId.HasValue)
                    webApiUri = $"{webApiUri}&messageEncodingId={messageEncodingId}";

                // Make API call

                var stream = GetDataAsStream(webApiUri, out var contentType, out var contentDisposition, out _);

                // Content type and disposition come from the API response via GetDataAsStream; the
                // third output, which InternalView reads as a log database id, is discarded here.
                return File(stream, contentType, contentDisposition);
            }
            catch (WebException webex)
            {
                // The queried API URI is attached so the error view can show which request failed.
                log.Error("Error downloading message", webex);

                // Just in case it is a structured WCF error...
                return CreatePartialViewErrorFromWebException(webex, true, new List<string>() {GetWebApiUri(webApiUri)});
            }
            catch (Exception ex)
            {
                log.Error("Error downloading message", ex);

                // Any other failure, including the missing-id case above, becomes a generic 500
                // view.
                return CreatePartialViewError500FromException(ex, true, "Error downloading message", new List<string>() {GetWebApiUri(webApiUri)});
            }
        }

        /// <summary>
        /// This is the second step of a batch download: it redeems an id issued by
        /// DownloadSelected. The explicit cast means that a cache entry of another type under the
        /// same key would throw rather than yield null.
        /// </summary>
        [HttpGet]
        public ActionResult DownloadBatch(string downloadId)
        {
            var cache = new IBSS.Libraries.Api.Extensions.Cache();

            var downloadBatch = (DownloadBatch)cache.Get(downloadId);

            // A missing entry, whether never issued or already expired, yields a 404 partial view;
            // both ViewBag and the real response carry the status.
            if (downloadBatch == null)
            {
                ViewBag.Message = "The download with id '" + downloadId + "' could not be found, or more than 60 seconds have passed";
                ViewBag.StatusCode = 404;
                Response.StatusCode = 404;
                return PartialView("Error/404");
            }

            var export = new DownloadHandler();

            // Type 1, the default posted by DownloadSelected, downloads message bodies; -1 exports
            // events; any other value is rejected. There is no try/catch here, so handler failures
            // propagate to the framework.
            if (downloadBatch.Type == 1)
                return export.Download(downloadBatch);
            
            if (downloadBatch.Type == -1)
                return export.ExportEvents(downloadBatch);

            throw new NotSupportedException();
        }

        /// <summary>
        /// Exports a single event without using the cache. It builds a one-item batch in memory
        /// with only the log view id filled in and calls ExportEvents directly, so the batch Type
        /// is never consulted.
        /// </summary>
        [HttpGet]
        public ActionResult ExportEvent(int logViewId, int logDatabaseId, Guid eventId)
        {
            try
            {
                var export = new DownloadBatch
                {
                    LogView = new Gallerel.Model.Config.LogView {LogViewId = logViewId},
                    Messages = new List<EventItem> {new EventItem(eventId, logDatabaseId) }
                };
                var dl = new DownloadHandler();

                return dl.ExportEvents(export);
            }
            catch (WebException webex)
            {
                log.Error("Error downloading message", webex);

                // Just in case it is a structured WCF error...
                return CreatePartialViewErrorFromWebException(webex, true, new List<string>());
            }
            catch (Exception ex)
            {
                log.Error("Error downloading message", ex);

                return CreatePartialViewError500FromException(ex, true, "Error downloading message", new List<string>());
            }
        }

        /// <summary>
        /// This is the first step of a batch download. The request body must be a JSON array of
        /// EventItem objects. The full log view is loaded from the API before the body is read, and
        /// it travels with the batch.
        /// </summary>
        [HttpPost]
        public ActionResult DownloadSelected(int logViewId, int type = 1, bool? useOriginalFilenames = null)
        {
            try
            {
                var messages = new List<EventItem>();
                var logView = GetData($"api/logViews/{logViewId}").ToObject<Gallerel.Model.Config.LogView>();

                // Read input
                using (var sr = new StreamReader(Request.InputStream, Encoding.GetEncoding("utf-8"))
                {
                    BaseStream =
                    {
                        Position = 0
                    }
                })
                {
                    // The reader's base stream is rewound to 0 in the initializer above because
                    // model binding may already have read the input; without that, ReadToEnd could
                    // return nothing.
                    var json = sr.ReadToEnd();
                    // A literal JSON null leaves messages null, and the batch is still cached.
                    messages = JsonConvert.DeserializeObject<List<EventItem>>(json);
                }

                var cache = new IBSS.Libraries.Api.Extensions.Cache();
                // useOriginalFilenames defaults to true when omitted. type passes through
                // unchecked, so an unsupported value is only rejected later by DownloadBatch.
                var downloadBatch = new DownloadBatch()
                {
                    Messages = messages, LogView = logView, Type = type,
                    UseOriginalFilenames = useOriginalFilenames.GetValueOrDefault(true)
                };

                // The fresh GUID string is the only key to the batch; whoever holds the returned
                // link can redeem it until the entry expires.
                var downloadId = Guid.NewGuid().ToString();

                // The lifetime argument is 60, which the not-found text in DownloadBatch describes
                // as seconds; the link must be followed within that window.
                cache.Add(downloadId, downloadBatch, IBSS.Libraries.Api.Extensions.CachePriority.Default, 60d);

                // Url.Content("~/") resolves the application root, so the link stays correct under
                // a virtual directory, e.g. an app root of /app/ gives
                // /app/Message/DownloadBatch?downloadId=<guid> on the request's host.
                var baseUrl = new Uri(Request.Url, Url.Content("~/")).ToString();
                
                // The reply is a Collection+JSON document whose href is this request and whose
                // single item points at the batch download.
                var collection = new Collection()
                {
                    Href = Request.Url,
                    Items = new List<Item>()
                };

                var item = new Item()
                {
                    Href = new Uri(baseUrl + "Message/DownloadBatch?downloadId=" + downloadId)
                };
                
                collection.Items.Add(item);

                return Json(new ApiCollection()
                {
                    Collection = collection        
                });
            }
            catch (Exception ex)
            {
                log.Error("Error downloading messages", ex);
                
                // Failures from deserialization, the cache or the API all end here, with the log
                // view query listed as context.
                return CreatePartialViewError500FromException(ex, true, "Error downloading messages", new List<string>() {GetWebApiUri($"api/logViews/{logViewId}")});
            }
        }

        /// <summary>
        /// Works the same as View but without a log database id; InternalView then sends the
        /// literal text null for it. bodyId, encoding and formatting options pass through
        /// unchanged.
        /// </summary>
        public ActionResult FindAndView(int logViewId, Guid messageId,  int? stylesheetId = null, int? messageEncodingId = null, bool prettyPrint = false, bool raw = false, int bodyId = 0)
        {
            return InternalView(logViewId, messageId, null, stylesheetId, messageEncodingId, prettyPrint, raw, bodyId);
        }
        
        /// <summary>
        /// Views a message in a given log database; all the work is done by InternalView.
        /// </summary>
        public ActionResult View(int logViewId, Guid messageId, int logDatabaseId, int? stylesheetId = null, int? messageEncodingId = null, bool prettyPrint = false, bool raw = false, int bodyId = 0)
        {
            return InternalView(logViewId, messageId, logDatabaseId, stylesheetId, messageEncodingId, prettyPrint, raw, bodyId);
        }
            
        /// <summary>
        /// Fetches a message body and decides how to present it. The body is buffered in
        /// msThirdCopy so it can be read several times: to decode text, for MIME sniffing and when
        /// bytes are returned as a file. The result is a file for binary content, the bare
        /// ContentResult when raw is set, or the StylesheetContent view otherwise.
        /// </summary>
        public ActionResult InternalView(int logViewId, Guid messageId, int? logDatabaseId, int? stylesheetId = null, int? messageEncodingId = null, bool prettyPrint = false, bool raw = false, int bodyId = 0)
        {
            try
            {
                // The value is fixed to utf-8 here; the encoding lookup, the IBM037 check and the
                // XML writer below all read it.
                var encoding = "utf-8";
                // m collects the content and content type through every branch; text/html is its
                // fallback type.
                var m = new ContentResult
                {
                    Content = "",
                    ContentType = "text/html"
                };
                // Only a loaded stylesheet can turn this on; it is passed to the view at the end.
                var renderAsHtml = false;

                using (var msThirdCopy = new MemoryStream())
                {
                    string uri = null;
                    // Without a database id the query carries the text null, e.g.
                    // logDatabaseId=null.
                    var logDb = logDatabaseId.HasValue ? logDatabaseId.Value.ToString() : "null";

                    if (!stylesheetId.HasValue)
                    {
                        // bodyId is sent only on this plain Body path; the stylesheet path does
                        // not pass it.
                        uri = $"api/LogEvents/Body?logViewId={logViewId}&messageId={messageId}&logDatabaseId={logDb}&bodyId={bodyId}";
                        if (messageEncodingId.HasValue)
                            uri = $"{uri}&messageEncodingId={messageEncodingId}";
                    }
                    else
                    {
                        // The stylesheet path uses BodySafe and adds the stylesheet id; its stream
                        // is decrypted below with the message id as key.
                        uri = $"api/LogEvents/BodySafe?logViewId={logViewId}&messageId={messageId}&logDatabaseId={logDb}&stylesheetId={stylesheetId}";

                        if (messageEncodingId.HasValue)
                            uri = $"{uri}&messageEncodingId={messageEncodingId}";
                    }

                    // Make API call
                    try
                    {
                        var stream = GetDataAsStream(uri, out var contentType, out _, out var responseLogDatabaseId);

                        // A log database id reported with the response is echoed to the client in
                        // the Gallerel-LogDatabaseId header, which gives FindAndView callers a
                        // value they did not send.
                        if (responseLogDatabaseId.HasValue)
                            Response.Headers.Add("Gallerel-LogDatabaseId", responseLogDatabaseId.Value.ToString());

                        if (stylesheetId.HasValue)
                        {
                            // The key is the message GUID as 32 hex digits with the dashes
                            // removed, e.g. 0f8fad5b-d9cb-469f-a165-70867728950e becomes
                            // 0f8fad5bd9cb469fa16570867728950e.
                            var guid = messageId.ToString().Replace("-", "");
                            var ms = stream.Decrypt(guid);
                            Streams.CopyTo(ms, msThirdCopy);
                            ms.Dispose();
                            // The buffer is rewound here after the copy, and again before each
                            // later read.
                            msThirdCopy.Position = 0;
                        }
                        else
                        {
                            Streams.CopyTo(stream, msThirdCopy);
                        }

                        // The API stream is released once its bytes are buffered, before any of
                        // the returns below.
                        stream.Dispose();

                        if (contentType != null)
                        {
                            // Parameters are dropped before the lookup, e.g. "image/png;
                            // name=a.png" becomes "image/png".
                            if (contentType.IndexOf(";") >= 0)
                                contentType = contentType.Split(';')[0];


                            // knownTypes uses the default case-sensitive string comparer, so only
                            // exact lowercase matches count.
                            if (knownTypes.Contains(contentType))
                                m.ContentType = contentType;

                            // A known binary type is returned unchanged when no formatting or
                            // stylesheet is requested. The bytes go into a new stream because
                            // msThirdCopy is disposed when the using block exits, before File
                            // writes the response.
                            if (!prettyPrint && !stylesheetId.HasValue && knownTypes.Contains(contentType))
                            {
                                msThirdCopy.Position = 0;
                                return File(new MemoryStream(msThirdCopy.ToArray()), contentType);
                            }
                        }
                    }
                    catch (WebException webex)
                    {
                        // A WebException from the fetch becomes an error view that lists the
                        // query; other exceptions reach the outer catch.
                        return CreatePartialViewErrorFromWebException(webex, true, new List<string>() {GetWebApiUri(uri)});
                    }

                    try
                    {
                        // If the name cannot be resolved, UTF-8 is used and a warning is logged,
                        // so decoding always has an encoding.
                        m.ContentEncoding = Encoding.GetEncoding(encoding);
                    }
                    catch (Exception ex)
                    {
                        log.Warn(
                            "Failed to Get Encoding from encoding string '" + encoding + "', set default UTF8", ex);
                        m.ContentEncoding = Encoding.UTF8; // Set the default
                    }

                    // An empty body skips all detection and leaves Content empty.
                    if (msThirdCopy.Length > 0)
                    {
                        msThirdCopy.Position = 0;
                        using (var sr = new StreamReader(msThirdCopy, m.ContentEncoding))
                        {
                            m.Content = sr.ReadToEnd();

                            // IBM037 is an EBCDIC code page; once the text is decoded, the
                            // response is sent as UTF-8 rather than in EBCDIC.
                            if (encoding.ToUpper() == "IBM037")
                            {
                                m.ContentEncoding = Encoding.UTF8;
                            }
                            
                            // Detection and display work on the text with any byte order mark and
                            // NUL characters removed.
                            var cleanMessage = m.Content.RemoveBom().Replace("\0", "");

                            var probablyXml = cleanMessage.IsProbablyXml();
                            var htmlContent = false;
                            var probablyJson = false;
                            var imageValue = false;
                            var contentTypeString = string.Empty;

                            // JSON is tested only when XML was not detected, so at most one of the
                            // two flags is true.
                            if (!probablyXml)
                                probablyJson = cleanMessage.IsProbablyJson();
                            
                            // Text that is neither XML nor JSON is sniffed from the raw bytes, and
                            // an image type leads to the file result further down. Detected XML or
                            // JSON is instead sniffed with the extra flag to see whether it is
                            // HTML.
                            if (!probablyJson && !probablyXml)
                            {
                                msThirdCopy.Position = 0;
                                contentTypeString = IBSS.Libraries.Common.MIME.ContentType.Get(msThirdCopy);
                                imageValue = Gallerel.Model.Config.CustomValueExtention.imageContentTypes.Contains(contentTypeString);
                            }
                            else if (IBSS.Libraries.Common.MIME.ContentType.Get(msThirdCopy, true) == "text/html")
                            {
                                htmlContent = true;
                            }

                            // Image content keeps the uncleaned decoded text; for every other kind
                            // the cleaned text replaces it.
                            if (!imageValue)
                                m.Content = cleanMessage;

                            // A stylesheet takes precedence: when one is requested, the JSON, XML
                            // and image branches are skipped.
                            if (stylesheetId.HasValue)
                            {
                                Gallerel.Model.Config.Stylesheet stylesheet = null;
                                var scriptsEnabled = false;

                                try
                                {
                                    // A WebException here, from loading either the stylesheet or
                                    // the scripts setting, yields the 404 "Stylesheet was not
                                    // found" page carrying the API's message.
                                    stylesheet =
                                        GetData($"api/stylesheets/{stylesheetId.Value}/ToTransform").ToObject<
                                            Gallerel.Model.Config.Stylesheet>();
                                    
                                    scriptsEnabled = GetStylesheetScriptsEnabled();

                                    renderAsHtml = stylesheet.RenderAsHTML;
                                }
                                catch (WebException webEx)
                                {
                                    var webError = GetErrorFromResponse(webEx);

                                    ViewBag.StatusCode = 404;
                                    Response.StatusCode = 404;
                                    ViewBag.Title = "Stylesheet was not found";
                                    ViewBag.Message = webError.Message;
                                    ViewBag.UseLayout = true;

                                    return PartialView("Error/404", webEx);
                                }

                                try
                                {
                                    // Test using XSLT transform
                                    if (stylesheet.TemplateType == Gallerel.Model.Config.StylesheetTemplateType.XSLT)
                                    {
                                        // XSLT needs XML input, so plain text is wrapped in a
                                        // single string element with XML special characters
                                        // escaped, e.g. a<b becomes <string>a&lt;b</string>.
                                        if (!probablyXml)
                                            m.Content = "<string>" + System.Security.SecurityElement.Escape(m.Content) + "</string>";
                                        
                                        // The result type is read from the template before
                                        // transforming; if it is empty, text/html is set after the
                                        // transform.
                                        m.ContentType = MessageActions.GetContentType(stylesheet.Template);
                                        m.Content = MessageActions.TransformMessageXslt(stylesheet.Template, m.Content, scriptsEnabled);
                                    }
                                    // No Xslt, take as liquid
                                    else
                                    {
                                        // Every template type other than XSLT is treated as
                                        // Liquid.
                                        m.Content = MessageActions.TransformMessageLiquid(stylesheet.Template, m.Content, scriptsEnabled);
                                    }
                                    
                                    
                                }
                                catch (TransformMessageStylesheetException transformException)
                                {
                                    // The three catches fill the same error page with the template
                                    // and the input body; the stylesheet and body exceptions also
                                    // report the line and position of the error.
                                    Response.StatusCode = 500;
                                    ViewBag.StatusCode = 500;
                                    ViewBag.Stylesheet = new Gallerel.Model.Config.Stylesheet
                                    {
                                        Template = stylesheet.Template
                                    };
                                    ViewBag.Body = m.Content;
                                    ViewBag.LineNumber = transformException.LineNumber;
                                    ViewBag.LinePosition = transformException.LinePosition;
                                    ViewBag.Message = transformException.Message;

                                    return PartialView("Error/500TransformMessage", transformException);
                                }
                                catch (TransformMessageBodyException transformException)
                                {
                                    Response.StatusCode = 500;
                                    ViewBag.StatusCode = 500;
                                    ViewBag.Stylesheet = new Gallerel.Model.Config.Stylesheet
                                    {
                                        Template = stylesheet.Template
                                    };
                                    ViewBag.Body = m.Content;
                                    ViewBag.LineNumber = transformException.LineNumber;
                                    ViewBag.LinePosition = transformException.LinePosition;
                                    ViewBag.Message = transformException.Message;

                                    return PartialView("Error/500TransformMessage", transformException);
                                }
                                catch (TransformMessageException transformException)
                                {
                                    Response.StatusCode = 500;
                                    ViewBag.StatusCode = 500;
                                    ViewBag.Stylesheet = new Gallerel.Model.Config.Stylesheet
                                    {
                                        Template = stylesheet.Template
                                    };
                                    ViewBag.Body = m.Content;
                                    ViewBag.Message = transformException.Message;

                                    return PartialView("Error/500TransformMessage", transformException);
                                }

                                // For text wrapped for XSLT, each run of line breaks in the output
                                // becomes one HTML break, e.g. "a\r\n\r\nb" becomes "a<br />b".
                                if ((stylesheet.TemplateType == Gallerel.Model.Config.StylesheetTemplateType.XSLT) && (!probablyXml))
                                {
                                    // xslt with text data has been transformed
                                    var regex = new System.Text.RegularExpressions.Regex(@"(\r\n|\r|\n)+");
                                    m.Content = regex.Replace(m.Content, "<br />");
                                }

                                if (string.IsNullOrWhiteSpace(m.ContentType))
                                    m.ContentType = "text/html";
                            }
                            else if (probablyJson)
                            {
                                // Detected JSON is always labelled application/json, whatever type
                                // the API reported.
                                m.ContentType = "application/json";

                                if (prettyPrint)
                                {
                                    try
                                    {
                                        using (var stringReader = new StringReader(m.Content))
                                        using (var jsonReader = new JsonTextReader(stringReader) { DateParseHandling = DateParseHandling.None })
                                        {
                                            // DateParseHandling.None keeps date-like strings
                                            // exactly as sent instead of reformatting them as
                                            // dates. Any parse error is swallowed, and the
                                            // unindented text stays.
                                            m.Content = JToken.Load(jsonReader).ToString(Newtonsoft.Json.Formatting.Indented);
                                        }
                                    }
                                    catch
                                    {
                                    }
                                }
                            }
                            else if (probablyXml)
                            {
                                // XML whose sniffed type is text/html is labelled HTML; all other
                                // XML is labelled text/xml.
                                if (htmlContent)
                                    m.ContentType = "text/html";
                                else
                                    m.ContentType = "text/xml";

                                if (prettyPrint)
                                {
                                   
                                    try
                                    {
                                        // Indenting reparses the document and writes it to memory
                                        // in the same encoding used for decoding. The writer is
                                        // flushed before rewinding so the reader sees every byte.
                                        // Invalid XML leaves the text as it was.
                                        var doc = new XmlDocument();
                                        doc.LoadXml(m.Content);

                                        var ms = new MemoryStream();
                                        var xmlTextWriter = new XmlTextWriter(ms, Encoding.GetEncoding(encoding))
                                        {
                                            Formatting = System.Xml.Formatting.Indented
                                        };

                                        doc.WriteContentTo(xmlTextWriter);

                                        xmlTextWriter.Flush();
                                        ms.Flush();

                                        ms.Position = 0;

                                        var msReader = new StreamReader(ms);
                                        m.Content = msReader.ReadToEnd();
                                    }
                                    catch
                                    {
                                    }
                                }
                           } else if (imageValue)
                            {
                                // An image is returned as bytes with the sniffed type, in a fresh
                                // copy for the same reason as the earlier file return.
                                m.ContentType = contentTypeString;
                                msThirdCopy.Position = 0;
                                return File(new MemoryStream(msThirdCopy.ToArray()), contentTypeString);
                            }
                        }
                    }
                }

                // raw returns the processed text with its content type directly; otherwise the
                // StylesheetContent view wraps it, as HTML or not according to renderAsHtml.
                if (raw)
                    return m;

                return View("StylesheetContent", null,
                    new StylesheetContentModel(renderAsHtml, m.Content));
            }
            catch (Exception ex)
            {
                // Any other failure, including exceptions from the stylesheet path and from
                // decoding, becomes a 500 view that cites the Body query for the message.
                return CreatePartialViewError500FromException(ex, true, "Error preparing message", new List<string>() { GetWebApiUri($"api/LogEvents/Body?logViewId={logViewId}&messageId={messageId}&logDatabaseId={logDatabaseId}") });
            }
        }
        /// <summary>
        /// These are the binary types served directly by the early return in InternalView: audio,
        /// image and video formats, PDF and archives. Membership also sets the ContentResult type
        /// for these values.
        /// </summary>
        internal readonly HashSet<string> knownTypes = new HashSet<string>
        {
            "audio/x-aiff",
            "audio/basic",
            "audio/mid",
            "audio/wav",
            "image/gif",
            "image/jpeg",
            "image/pjpeg",
            "image/png",
            "image/x-png",
            "image/tiff",
            "image/bmp",
            "image/x-xbitmap",
            "image/x-jg",
            "image/x-emf",
            "image/x-wmf",
            "video/avi",
            "video/mpeg",
            "application/pdf",
            "application/x-compressed",
            "application/x-zip-compressed",
            "application/x-gzip-compressed",
            "application/rar"
        };
    }
}
