/*
 * Serves file downloads for search results: cached JSON payloads, zipped message bodies fetched
 * per event from the API, tab-separated text exports, files relayed from the API, and custom value
 * files. There are two CSV paths. The string-building DownloadCSV overloads append rows into one
 * string through CreateCSVContent and AddItemString. BeginCSV, AppendCSV and the StringWriter
 * overload of DownloadCSV share a CsvWriter whose columns come from the view model's DisplayField
 * list: BeginCSV writes the header and must come first, AppendCSV writes group banners and rows
 * through CSVLogFlowSearchResultGroup and CSVLogFlowSearchResultRow, and DownloadCSV(StringWriter)
 * encodes the accumulated text. Every generated text file is served as text/plain under a name
 * built from a new GUID.
 */
using Gallerel.Model.Config;
using IBSS.Libraries.Api.Extensions;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Web.Mvc;
using Gallerel.WebClient.Models;
using System.IO;
using System.Text;
using System.Net;
using Newtonsoft.Json;
using Gallerel.WebClient.Processes;
using IBSS.Libraries.Common.Generic;
using System.Net.Http.Headers;
using CsvHelper.Configuration;
using CsvHelper;
using System.Globalization;
using Gallerel.WebClient.Helpers;
using Gallerel.WebClient.Extensions;
using Gallerel.Model.Config.Interfaces;
using Gallerel.Model.Api.v4.MessageControl;

namespace Gallerel.WebClient.Controllers
{
    /// <summary>
    /// GetData, GetDataAsStream and PostDataAsStream are called without a receiver and are not
    /// defined in this class, so they come through BaseController; apart from the tab delimiter
    /// constant this class keeps no state between calls.
    /// </summary>
    public class DownloadHandler : BaseController
    {

        /// <summary>
        /// Separator for the string-built exports; both string-building DownloadCSV overloads pass
        /// it to CreateCSVContent, so those files are tab-separated despite the .csv file name.
        /// </summary>
        private const string TABDELIMITER = "\t";

        /// <summary>
        /// Only this overload is restricted to GET; the batch overload below carries no verb
        /// attribute.
        /// </summary>
        [System.Web.Mvc.HttpGet]
        public ActionResult Download(string file)
        {
            // The file argument is the key under which a DownloadModel was stored; the direct cast
            // below throws InvalidCastException if the key holds some other non-null type.
            Cache c = new Cache();
            WebClient.Models.DownloadModel dModel =
                (WebClient.Models.DownloadModel)c.Get(file);

            if (dModel == null)
            {
                // The message and status code go both to ViewBag, for the Error/404 partial, and
                // to the HTTP response, so the client receives a real 404 status rather than a 200
                // carrying an error page.
                ViewBag.Message = "The file '" + file + "' could not be found any more, download must begin within 60 seconds";
                ViewBag.StatusCode = 404;
                Response.StatusCode = 404;
                return PartialView("Error/404");
            }

            // The cached string is turned into a stream and served under the stored file name,
            // which makes the browser save it as an attachment; the content type is always
            // application/json, whatever the data holds.
            return File(IBSS.Libraries.Common.Generic.Strings.GenerateStreamFromString(dModel.Data), "application/json", dModel.Filename);
        }

        /// <summary>
        /// Builds a zip of the message bodies of the events in the batch. For each event it first
        /// fetches the flow event details, then the body stream, and collects both in an
        /// EventMessageBodyStream entry; MessageActions.MessagePackageStream then packs the
        /// collected entries into the archive.
        /// </summary>
        public ActionResult Download(DownloadBatch batch)
        {
            List<EventMessageBodyStream> streams = new List<EventMessageBodyStream>();

            foreach (EventItem e in batch.Messages)
            {
                // The outer try makes each event independent: a failure while fetching details, or
                // a non-404 body error rethrown below, drops only that event, and the loop
                // continues with the next one.
                try
                {
                    // Details are fetched first; if this call fails, the body is never requested
                    // and the event is skipped.
                    Gallerel.Model.Api.v4.FlowEventDetails.FlowEventDetailsEvent flowEventDetailsEvent = GetData(string.Format("api/Search/FlowEvent?logViewId={0}&eventId={1}&logDatabaseId={2}", batch.LogView.LogViewId.Value, e.EventId, e.LogDatabaseId)).ToObject<Gallerel.Model.Api.v4.FlowEventDetails.FlowEventDetailsEvent>();

                    try
                    {
                        string contentType;
                        string fileName;
                        int? contentLength;

                        // The reader wraps the live response stream and is not disposed here; it
                        // is handed on to MessagePackageStream together with the content type and
                        // file name read from the response.
                        StreamReader r = new StreamReader(GetDataAsStream(string.Format("api/LogEvents/Body?logViewId={0}&eventId={1}&logDatabaseId={2}", batch.LogView.LogViewId.Value, e.EventId, e.LogDatabaseId), out contentType, out fileName, out contentLength));

                        streams.Add(new EventMessageBodyStream() { Event = flowEventDetailsEvent, StreamReader = r, ContentType = contentType, FileName = fileName });
                    }
                    catch (WebException webEx)
                    {
                        // A 404 on the body still adds the event, with a null reader and a null
                        // content type, so its details reach MessagePackageStream alongside the
                        // other events.
                        if (webEx.Response is HttpWebResponse && (webEx.Response as HttpWebResponse).StatusCode == HttpStatusCode.NotFound)
                        {
                            streams.Add(new EventMessageBodyStream() { Event = flowEventDetailsEvent, StreamReader = null, ContentType = null });
                        }
                        else
                        {
                            // Any other HTTP failure is rethrown to the outer catch, which skips
                            // the event.
                            throw;
                        }
                    }
                }
                catch (Exception)
                {
                    // Ignore errors...
                }
            }


            // When the batch was empty or every event failed, no zip is built; MVC turns a null
            // action result into an empty response.
            if (streams.Count == 0)
            {
                return null;
            }


            // Local server time stamps the archive name, giving SearchResult-<log view
            // name>-<yyyy-MM-dd HHmmss>.zip before CleanFileName processes it;
            // UseOriginalFilenames is passed to MessagePackageStream unchanged.
            DateTime date = DateTime.Now;

            return File(global::Gallerel.WebClient.Processes.MessageActions.MessagePackageStream(streams, batch.UseOriginalFilenames), "application/zip", MessageActions.CleanFileName(string.Format("SearchResult-{0}-{1:yyyy-MM-dd HHmmss}.zip", batch.LogView.Name, date)));
        }

        /// <summary>
        /// Builds a tab-separated export with optional leading search field columns and optional
        /// grouping banner lines. Rows follow the order of searchResults. The banner checks look
        /// only at the next result and at the value of the last banner, so grouping follows runs in
        /// list order, not distinct values.
        /// </summary>
        public virtual ActionResult DownloadCSV(Gallerel.Model.Config.LogView logView, IList<Gallerel.Model.Config.SearchResult> searchResults, List<Gallerel.Model.Config.SearchFieldConfiguration> activeSearchFields, Gallerel.Model.Config.SearchFieldConfiguration selectedGrouping)
        {
            var content = "";
            var fileName = "";
            var type = ".csv";

            // Active search field names become extra leading columns, each followed by a tab so
            // the fixed header continues on the same line; CreateCSVContent fills these columns in
            // the same order.
            if (activeSearchFields != null)
            {
                foreach (SearchFieldConfiguration searchField in activeSearchFields)
                {
                    content += searchField.Name + "\t";
                }
                content += "#\tLog Date Time\tMessage Type\tDirection\tEndPoint\tEndPoint URI\tEndPoint Log Text\tService\tSystem\tIntegration\tSize\tLog Text\tProcessing Machine\tProcess\tProcessing Module\tProcessing Type\tProcessing Time\tLog Agent\tLog Status Code\tLocal Interchange ID\tSystem Interchange ID\tService Instance Activity ID\tProcessing State";
            }
            else
            {
                // Without active search fields only the 23 fixed columns are written, matching the
                // 23 fields that AddItemString emits per row.
                content += "#\tLog Date Time\tMessage Type\tDirection\tEndPoint\tEndPoint URI\tEndPoint Log Text\tService\tSystem\tIntegration\tSize\tLog Text\tProcessing Machine\tProcess\tProcessing Module\tProcessing Type\tProcessing Time\tLog Agent\tLog Status Code\tLocal Interchange ID\tSystem Interchange ID\tService Instance Activity ID\tProcessing State";
            }
            content +=
                Environment.NewLine;

            // searchResultCount tracks the index of searchResult so the grouping checks can look
            // at the entry after it; current holds the grouping value of the last banner written.
            var searchResultCount = 0;
            string current = "";

            foreach (var searchResult in searchResults)
            {

                if (selectedGrouping != null)
                {
                    // A result carries the grouping field when one of its SearchFieldValues has
                    // the grouping SearchFieldId; the Count check short-circuits an empty list.
                    if (searchResults[searchResultCount].SearchFieldValues.Count > 0 && searchResults[searchResultCount].SearchFieldValues.Any(sfv => sfv.SearchFieldId == selectedGrouping.SearchField.SearchFieldId))
                    {
                        // A banner with this result's value is written when the next result also
                        // carries the grouping field and its first matching value differs from
                        // this one; only the first matching value of each result is compared.
                        if (searchResultCount + 1 < searchResults.Count && searchResults[searchResultCount + 1].SearchFieldValues.Any(sfv => sfv.SearchFieldId == selectedGrouping.SearchField.SearchFieldId) && (searchResults[searchResultCount].SearchFieldValues.Where(sfv => sfv.SearchFieldId == selectedGrouping.SearchField.SearchFieldId).First().Value != searchResults[searchResultCount + 1].SearchFieldValues.Where(sfv => sfv.SearchFieldId == selectedGrouping.SearchField.SearchFieldId).First().Value))
                        {
                            current = searchResults[searchResultCount].SearchFieldValues.Where(sfv => sfv.SearchFieldId == selectedGrouping.SearchField.SearchFieldId).First().Value;
                            content += "################################################################################";
                            content += Environment.NewLine;
                            content += ("# " + selectedGrouping.SearchField.Name + " : " + current);
                            content += Environment.NewLine;
                            content += "################################################################################";
                            content += Environment.NewLine;
                        }
                        else if (searchResultCount + 1 == searchResults.Count && (current != searchResults[searchResultCount].SearchFieldValues.Where(sfv => sfv.SearchFieldId == selectedGrouping.SearchField.SearchFieldId).First().Value))
                        {
                            current = searchResults[searchResultCount].SearchFieldValues.Where(sfv => sfv.SearchFieldId == selectedGrouping.SearchField.SearchFieldId).First().Value;
                            content += "################################################################################";
                            content += Environment.NewLine;
                            content += ("# " + selectedGrouping.SearchField.Name + " : " + current);
                            content += Environment.NewLine;
                            content += "################################################################################";
                            content += Environment.NewLine;
                        }
                    }
                    else if (String.Compare(current, "N/A") != 0)
                    {
                        current = "N/A";
                        content += "################################################################################";
                        content += Environment.NewLine;
                        content += ("# " + selectedGrouping.SearchField.Name + " : " + current);
                        content += Environment.NewLine;
                        content += "################################################################################";
                        content += Environment.NewLine;
                    }

                }
                // The index is advanced before the row is written; the checks above therefore
                // always read the entry after the current one.
                searchResultCount++;
                // Passing the active fields with true makes each row start with their values,
                // lining up with the extra header columns.
                CreateCSVContent(ref content, searchResult, TABDELIMITER, "", activeSearchFields, true);
            }

            fileName = "SearchResult-" + Guid.NewGuid().ToString() + type;
            MemoryStream stream = new MemoryStream();
            // Encoding.UTF8.GetBytes adds no byte order mark, and the stream is rewound so File
            // reads it from the start.
            byte[] bytes = Encoding.UTF8.GetBytes(content);
            stream.Write(bytes, 0, bytes.Length);
            stream.Seek(0, SeekOrigin.Begin);
            return File(stream, "text/plain", fileName);
        }

        /// <summary>
        /// Relays an export produced by the API: the batch's messages are posted as JSON, and the
        /// response stream is returned as it is, with the API's content type.
        /// </summary>
        internal ActionResult ExportEvents(DownloadBatch batch)
        {
            var controller = $"api/message/ExportEvents?logViewId={batch.LogView.LogViewId}";
            Dictionary<string, string> headers;
            string fileName = String.Empty;

            // PostDataAsStream fills headers from the API response; the returned stream goes
            // straight to File, and MVC's FileStreamResult disposes it after writing.
            var stream = PostDataAsStream(controller, JsonConvert.SerializeObject(batch.Messages), out headers);

            String type;

            type = headers["Content-Type"];

            var disHeader = headers["Content-Disposition"];

            // A null Content-Disposition value leaves fileName empty, and MVC then sends the file
            // without a download name.
            if (disHeader != null)
            {
                ContentDispositionHeaderValue contentDisposition = ContentDispositionHeaderValue.Parse(disHeader);

                // The name is taken only when the disposition type equals Filename exactly, with
                // surrounding quotes removed; in every other case fileName stays empty.
                if (contentDisposition.DispositionType == "Filename")
                    fileName = contentDisposition.FileName.Replace("\"", "");
            }

            return File(stream, type, fileName);
        }

        /// <summary>
        /// Exports only the 23 fixed columns, with no search field columns and no grouping banners;
        /// each result becomes one tab-separated line.
        /// </summary>
        public virtual ActionResult DownloadCSV(Gallerel.Model.Config.LogView logView, List<Gallerel.Model.Config.SearchResult> searchResults)
        {
            string content;
            string fileName;
            var type = ".csv";

            content = "#\tLog Date Time\tMessage Type\tDirection\tEndPoint\tEndPoint URI\tEndPoint Log Text\tService\tSystem\tIntegration\tSize\tLog Text\tProcessing Machine\tProcess\tProcessing Module\tProcessing Type\tProcessing Time\tLog Agent\tLog Status Code\tLocal Interchange ID\tSystem Interchange ID\tService Instance Activity ID\tProcessing State";
            content +=
                Environment.NewLine;


            foreach (var searchResult in searchResults)
            {
                // No prefix and no active fields are passed, so CreateCSVContent writes only the
                // AddItemString fields and a line break.
                CreateCSVContent(ref content, searchResult, TABDELIMITER);
            }


            fileName = "SearchResult-" + Guid.NewGuid().ToString() + type;
            MemoryStream stream = new MemoryStream();
            byte[] bytes = Encoding.UTF8.GetBytes(content);
            stream.Write(bytes, 0, bytes.Length);
            stream.Seek(0, SeekOrigin.Begin);
            return File(stream, "text/plain", fileName);
        }

        /// <summary>
        /// Fetches the custom value from the API and returns its File content. For web-safe image
        /// types no download name is given, so the browser can show the image inline; otherwise
        /// Value becomes the download name and the browser saves the response as an attachment.
        /// </summary>
        public virtual FileResult DownloadCustomValue(int customValueId)
        {
            var customValue = GetData($"api/CustomValues/{customValueId}").ToObject<CustomValue>();

            if (customValue.IsContentTypeWebSafeImage())
            {
                // We can present it with a webpage.
                return base.File(customValue.File, customValue.ContentType);
            }
            else
            {
                return File(customValue.File, customValue.ContentType, customValue.Value);
            }
        }

        /// <summary>
        /// Appends one row for a result: the optional prefix, then one value per active field, then
        /// the fixed fields and a line break. The per-field values are written only when
        /// activeSearchFields is non-null and printSearchFieldValue is true. Each search field cell
        /// holds the first matching value, or N/A, followed by the delimiter so the fixed fields
        /// start in the next column.
        /// </summary>
        public void CreateCSVContent(ref string content, SearchResult searchResult, string delimiter, string additional = "", List<SearchFieldConfiguration> activeSearchFields = null, bool printSearchFieldValue = false)
        {
            if (!string.IsNullOrEmpty(additional))
            {
                content += additional;
            }

            if ((activeSearchFields != null) && (printSearchFieldValue))
            {
                foreach (SearchFieldConfiguration searchField in activeSearchFields)
                {
                    // A null SearchFieldValues list is treated like a missing value and yields
                    // N/A.
                    if (searchResult.SearchFieldValues != null && searchResult.SearchFieldValues.Any(sfv => sfv.SearchFieldId == searchField.SearchField.SearchFieldId))
                    {
                        content += searchResult.SearchFieldValues.Where(sfv=> sfv.SearchFieldId == searchField.SearchField.SearchFieldId).First().Value + delimiter;
                    }
                    else
                    {
                        content += "N/A" + delimiter;
                    }
                }
            }

            // Continue with the default fields
            AddItemString(ref content, searchResult, delimiter);

            // The line break is added even when AddItemString stopped early, so a short row never
            // merges with the next one.
            content +=
                Environment.NewLine;
        }

        /// <summary>
        /// Writes the 23 fixed fields in the header's order, each followed by the delimiter except
        /// ProcessingState, which ends the row. Any exception, such as a null MessageType or
        /// EndPoint, is swallowed, and the fields written so far remain as a shorter row.
        /// </summary>
        public void AddItemString(ref string content, SearchResult sr, string delimiter)
        {
            try
            {
                content += sr.Event.EventId.ToString() + delimiter;
                content += sr.Event.LogDateTime.ToString() + delimiter;
                content += sr.MessageType.Name + delimiter;
                content += sr.EndPoint.DirectionName + delimiter;
                content += sr.EndPoint.Name + delimiter;
                // The EndPoint URI column is filled from the endpoint's WebSite.
                content += sr.EndPoint.WebSite + delimiter;
                content += sr.EndPoint.LogText + delimiter;

                // Services, Systems and Integrations are each flattened by NameList, and an empty
                // collection gives an empty cell.
                content += (sr.Services.Count() > 0 ? NameList(sr.Services) : "") + delimiter;
                content += (sr.Systems.Count() > 0 ? NameList(sr.Systems) : "") + delimiter;
                content += (sr.Integrations.Count() > 0 ? NameList(sr.Integrations) : "") + delimiter;
                content += (sr.Event != null ? sr.Event.Size.ToString() : "") + delimiter;

                content += (string.IsNullOrEmpty(sr.Event.LogText) ? "" : sr.Event.LogText) + delimiter;
                content += (string.IsNullOrEmpty(sr.Event.ProcessingMachineName) ? "" : sr.Event.ProcessingMachineName) + delimiter;
                content += (string.IsNullOrEmpty(sr.Event.ProcessName) ? "" : sr.Event.ProcessName) + delimiter;
                content += (string.IsNullOrEmpty(sr.Event.ProcessingModuleName) ? "" : sr.Event.ProcessingModuleName) + delimiter;
                content += (string.IsNullOrEmpty(sr.Event.ProcessingModuleType) ? "" : sr.Event.ProcessingModuleType) + delimiter;

                // A missing processing time prints N/A, while the other absent optional values
                // below print an empty cell.
                content += (sr.Event.ProcessingTime.HasValue ? sr.Event.ProcessingTime.ToString() : "N/A") + delimiter;
                content += (sr.LogAgent != null ? sr.LogAgent.Name : "") + delimiter;
                content += sr.Event.LogStatusId.ToString() + delimiter;
                content += (sr.Event.LocalInterchangeId.HasValue ? sr.Event.LocalInterchangeId.ToString() : "") + delimiter;
                content += (sr.Event.ApplicationInterchangeId != null ? sr.Event.ApplicationInterchangeId.ToString() : "") + delimiter;
                content += sr.Event.ServiceInstanceActivityId.ToString() + delimiter;
                content += sr.Event.ProcessingState.ToString();
             
            }
            catch (System.Exception)
            {
                // Continue
            }
        }

        /// <summary>
        /// Joins item names with "; " and adds the web site in angle brackets when one is set: for
        /// A with site s and B without one, the result is "A &lt;s&gt;; B". An empty sequence
        /// yields an empty string. Count() and ElementAt enumerate the sequence again on each pass.
        /// </summary>
        public string NameList(IEnumerable<IRepositoryItem> items)
        {
            StringBuilder stringBuilder = new StringBuilder();

            for (var i = 0; i <= items.Count() - 1; i++)
            {
                var item = items.ElementAt(i);

                if (!string.IsNullOrEmpty(item.WebSite))
                {
                    stringBuilder.AppendFormat("{0} <{1}>", item.Name, item.WebSite);
                }
                else
                {
                    stringBuilder.AppendFormat("{0}", item.Name);
                }

                // No separator follows the last item.
                if ((items.Count() - 1) != i)
                {
                    stringBuilder.Append("; ");
                }
            }

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Creates the CsvWriter over the caller's StringWriter with the current culture and the
        /// given delimiter, a semicolon by default, and writes one header field per model column.
        /// AppendCSV continues with the returned writer; the false argument means that disposing
        /// the writer also disposes csvString.
        /// </summary>
        internal CsvWriter BeginCSV(FlowSearchResultViewModel model, StringWriter csvString, string delimiter = ";")
        {
            System.Globalization.CultureInfo cultureInfo = System.Globalization.CultureInfo.CurrentCulture;
            CsvConfiguration csvConfiguration = new CsvConfiguration(cultureInfo) { Delimiter = delimiter };

            CsvWriter csv = new CsvWriter(csvString, csvConfiguration, false);

            foreach (var col in model.Columns)
            {
                csv.WriteField(GetColumnName(col));
            }

            csv.NextRecord();

            return csv;
        }

        /// <summary>
        /// Writes the data rows. With grouping, each group gets a banner row before its events, and
        /// the running index continues across groups: groups of 3 and 2 events get indexes 0 to 2
        /// and 3 to 4.
        /// </summary>
        internal void AppendCSV(FlowSearchResultViewModel model, CsvWriter csv)
        {
            if (model.IsSearchResultGroupBy)
            {
                var idxStart = 0;

                foreach (var group in model.SearchResultGroupBy)
                {
                    CSVLogFlowSearchResultGroup(csv, new FlowSearchResultGroupViewModel() { LogView = model.LogView, Columns = model.Columns, Group = group, GroupByField = model.GroupByField, IndexStart = idxStart, IsPrintMode = true });

                    idxStart += group.Events.Count;
                }
            }
            else
            {
                var idxStart = 0;

                foreach (var e in model.SearchResult)
                {
                    // Ungrouped rows use group 0 and a zero-based running index.
                    CSVLogFlowSearchResultRow(csv, new FlowSearchResultRowViewModel() { LogView = model.LogView, Columns = model.Columns, Event = e, FlowSearchGroup = 0, Index = idxStart++, IsPrintMode = true });
                }
            }
        }


        /// <summary>
        /// Encodes everything written to the StringWriter as UTF-8 without a byte order mark and
        /// serves it under a GUID-based .csv name.
        /// </summary>
        internal ActionResult DownloadCSV(StringWriter csvString)
        {
            var fileName = "SearchResult-" + Guid.NewGuid().ToString() + ".csv";
            MemoryStream stream = new MemoryStream();
            byte[] bytes = Encoding.UTF8.GetBytes(csvString.ToString());
            stream.Write(bytes, 0, bytes.Length);
            stream.Seek(0, SeekOrigin.Begin);
            return File(stream, "text/plain", fileName);
        }

        /// <summary>
        /// A non-blank ArtifactRenaming overrides the column title; otherwise the title comes from
        /// the object that matches the column type. Any other type throws, which stops the header
        /// row and so the whole export.
        /// </summary>
        private static string GetColumnName(DisplayField displayField)
        {
            if (!string.IsNullOrWhiteSpace(displayField.ArtifactRenaming))
            {
                return displayField.ArtifactRenaming;
            }
            else if (displayField.DisplayFieldType == DisplayFieldType.EventDetail)
            {
                return displayField.EventDetail.DisplayName;
            }
            else if (displayField.DisplayFieldType == DisplayFieldType.EventComment)
            {
                return displayField.EventComment.DisplayName;
            }
            else if (displayField.DisplayFieldType == DisplayFieldType.SearchField)
            {
                return displayField.SearchField.Name;
            }
            else if (displayField.DisplayFieldType == DisplayFieldType.Repository)
            {
                return displayField.Repository.DisplayName;
            }
            else
            {
                throw new NotImplementedException($"CSV support for column of type: {displayField.DisplayFieldType} is not implemented");
            }
        }

        /// <summary>
        /// Writes one record with exactly one field per entry in model.Columns, so records line up
        /// with the header from BeginCSV. EventComment or Repository columns with an unknown name,
        /// and absent source values, leave an empty field; an unknown EventDetail name throws
        /// instead.
        /// </summary>
        private void CSVLogFlowSearchResultRow(CsvWriter csv, FlowSearchResultRowViewModel model)
        {
            foreach (var col in model.Columns)
            {
                string data = "";

                if (col.DisplayFieldType == DisplayFieldType.EventDetail)
                {
                    // 
                    // Handle Columns 
                    //
                    if (col.EventDetail.Name == "LogDateTime")
                    {
                        // Times are converted to UTC and written with milliseconds and a Z suffix,
                        // whatever the writer's culture.
                        data = model.Event.LogDateTime.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss.fffZ");
                    }
                    else if (col.EventDetail.Name == "LogStatusId")
                    {
                        data = string.Format("{0}", model.Event.LogStatusId);

                        // When a status code is loaded, the cell reads its description followed by
                        // the id in parentheses, so id 5 becomes "<description> (5)"; otherwise
                        // the cell holds the id alone.
                        if (model.Event.LogStatusCode != null)
                        {
                            data = model.Event.LogStatusCode.Description + " (" + data + ")";
                        }
                    }
                    else if (col.EventDetail.Name == "ProcessingState")
                    {
                        data = NameHelper.GetProcessingStateText(model.Event.ProcessingState);
                    }
                    else if (col.EventDetail.Name == "EndPointDirection")
                    {
                        data = NameHelper.GetDirectionText(model.Event.EndpointDirection);
                    }
                    else if (col.EventDetail.Name == "EventDirection")
                    {
                        data = NameHelper.GetEventDirectionText(model.Event.EventDirection);
                    }
                    else if (col.EventDetail.Name == "SequenceNo")
                    {
                        data = string.Format("{0}", model.Event.SequenceNo);
                    }
                    else if (col.EventDetail.Name == "EndPointName")
                    {
                        data = model.Event.EndpointName;
                    }
                    else if (col.EventDetail.Name == "EndPointURI")
                    {
                        data = model.Event.EndpointUri;
                    }
                    else if (col.EventDetail.Name == "EventNumber")
                    {
                        data = string.Format("{0}", model.Event.EventNumber);
                    }
                    else if (col.EventDetail.Name == "LocalInterchangeId")
                    {
                        data = string.Format("{0}", model.Event.LocalInterchangeId);
                    }
                    else if (col.EventDetail.Name == "AgentSourceId")
                    {
                        // The agent name is read through the endpoint, so without an endpoint the
                        // cell stays empty.
                        if (model.Event.EndPoint != null)
                        {
                            data = model.Event.EndPoint.LogAgent.Name;
                        }
                    }
                    else if (col.EventDetail.Name == "LogText")
                    {
                        // The assignment inside the condition already copies LogText, so the cell
                        // holds LogText whether or not it is blank.
                        if (!string.IsNullOrWhiteSpace(data = model.Event.LogText))
                        {
                            data = model.Event.LogText;
                        }
                    }
                    else if (col.EventDetail.Name == "OriginalMessageTypeName")
                    {
                        data = model.Event.OriginalMessageTypeName;
                    }
                    else if (col.EventDetail.Name == "ProcessName")
                    {
                        data = model.Event.ProcessName;
                    }
                    else if (col.EventDetail.Name == "ProcessingMachineName")
                    {
                        data = model.Event.ProcessingMachineName;
                    }
                    else if (col.EventDetail.Name == "ProcessingModuleName")
                    {
                        data = model.Event.ProcessingModuleName;
                    }
                    else if (col.EventDetail.Name == "ProcessingModuleType")
                    {
                        data = model.Event.ProcessingModuleType;
                    }
                    else if (col.EventDetail.Name == "ProcessingTime")
                    {
                        // Processing time goes through MsToSec and size through SizeToTGMK; an
                        // absent value gives an empty cell.
                        data = model.Event.ProcessingTime.HasValue ? model.Event.ProcessingTime.Value.MsToSec() : "";
                    }
                    else if (col.EventDetail.Name == "Size")
                    {
                        data = model.Event.Size.HasValue ? SearchResultExtension.SizeToTGMK(model.Event.Size.Value) : "";
                    }
                    else if (col.EventDetail.Name == "ApplicationInterchangeId")
                    {
                        data = model.Event.ApplicationInterchangeId;
                    }
                    else if (col.EventDetail.Name == "ServiceInstanceActivityId")
                    {
                        data = string.Format("{0}", model.Event.ServiceInstanceActivityId);
                    }
                    else if (col.EventDetail.Name == "ServiceInstanceSequenceNo")
                    {
                        data = string.Format("{0}", model.Event.ServiceInstanceSequenceNo);
                    }
                    else if (col.EventDetail.Name == "MessageGuid")
                    {
                        data = model.Event.MessageGuid.HasValue ? string.Format("{0}", model.Event.MessageGuid.Value) : "";
                    }
                    else if (col.EventDetail.Name == "EventId")
                    {
                        data = string.Format("{0}", model.Event.EventId);
                    }
                    else
                    {
                        // Should never happen! But in case we got some issues and not pickup on it....
                        throw new Exception($"Missing Column/Display Field '{col.EventDetail.DisplayName}' contact an administrator for an upgrade of Gallerel!");
                    }
                }
                else if (col.DisplayFieldType == DisplayFieldType.SearchField)
                {
                    // All values for the column's search field are joined with " | "; a null value
                    // list leaves the cell empty.
                    if (model.Event.SearchFieldValues != null)
                    {
                        data = CSVSearchFieldValues(col.SearchField, model.Event.SearchFieldValues, " | ");
                    }
                }
                else if (col.DisplayFieldType == DisplayFieldType.EventComment)
                {
                    if (col.EventComment.Name == "Created")
                    {
                        // Comment cells join one entry per comment with "|", in the order of
                        // model.Event.Comments; creation times use the universal sortable "u"
                        // format in UTC, and a null time gives an empty entry.
                        data = string.Join("|", model.Event.Comments.Select(e => e.Created?.ToUniversalTime().ToString("u")).ToList());
                    }
                    else if (col.EventComment.Name == "CreatedBy")
                    {
                        data = string.Join("|", model.Event.Comments.Select(e => e.CreatedBy).ToList());
                    }
                    else if (col.EventComment.Name == "Text")
                    {
                        data = string.Join("|", model.Event.Comments.Select(e => e.Text).ToList());
                    }
                    else if (col.EventComment.Name == "TextLatest")
                    {
                        // TextLatest takes the first comment in list order; with no comments the
                        // cell stays empty.
                        var comment = model.Event.Comments.FirstOrDefault();

                        if (comment != null)
                        {
                            data = comment.Text;
                        }
                    }
                }
                else if (col.DisplayFieldType == DisplayFieldType.Repository)
                {
                    // Repository cells prefer the artifact's renaming over its name; for EndPoint
                    // and MessageType, a missing artifact falls back to the raw endpoint name or
                    // the original message type name stored on the event.
                    if (col.Repository.Name == "EndPoint")
                    {
                        data = model.Event.EndPoint != null ? ArtifactRenamingOrName(model.Event.EndPoint) : model.Event.EndpointName;
                    }
                    else if (col.Repository.Name == "MessageType")
                    {
                        data = model.Event.MessageType != null ? ArtifactRenamingOrName(model.Event.MessageType) : model.Event.OriginalMessageTypeName;
                    }
                    else if (col.Repository.Name == "Integrations")
                    {
                        data = ArtifactRenamingOrNameList(model.Event.Integrations);
                    }
                    else if (col.Repository.Name == "Services")
                    {
                        data = ArtifactRenamingOrNameList(model.Event.Services);
                    }
                    else if (col.Repository.Name == "Contracts")
                    {
                        data = ArtifactRenamingOrNameList(model.Event.Contracts);
                    }
                    else if (col.Repository.Name == "Systems")
                    {
                        data = ArtifactRenamingOrNameList(model.Event.Systems);
                    }
                }

                csv.WriteField(data);
            }

            csv.NextRecord();
        }

        /// <summary>
        /// Joins the values of one search field in list order, with the delimiter between them:
        /// values a and b with " | " give "a | b", and no match gives an empty string.
        /// </summary>
        private string CSVSearchFieldValues(SearchField searchField, List<Gallerel.Model.Log.SearchFieldValue> searchFieldValues, string delimiter)
        {
            StringBuilder stringBuilder = new StringBuilder();

            var first = true;

            foreach (var searchFieldValue in searchFieldValues.Where(sfv => sfv.SearchFieldId == searchField.SearchFieldId))
            {
                if (!first)
                {
                    stringBuilder.Append(delimiter);
                }
                else
                {
                    first = false;
                }

                stringBuilder.Append(searchFieldValue.Value);
            }

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Joins ArtifactRenamingOrName of each item with " | "; a null sequence gives an empty
        /// string.
        /// </summary>
        private static string ArtifactRenamingOrNameList(IEnumerable<IRepositoryItem> items)
        {
            StringBuilder stringBuilder = new StringBuilder();

            if (items != null)
            {
                var first = true;

                foreach (var item in items)
                {
                    if (!first)
                    {
                        stringBuilder.Append(" | ");
                    }
                    else
                    {
                        first = false;
                    }

                    stringBuilder.Append(ArtifactRenamingOrName(item));
                }
            }

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Returns the renaming when it holds anything other than whitespace, and the item's Name
        /// otherwise.
        /// </summary>
        public static string ArtifactRenamingOrName(IRepositoryItem item)
        {
            if (!string.IsNullOrWhiteSpace(item.ArtifactRenaming))
            {
                return item.ArtifactRenaming;
            }
            else
            {
                return item.Name;
            }
        }

        /// <summary>
        /// Writes a four-field banner row for the group: first event time, group values, duration,
        /// and an event count such as "# 3" for three events. It then writes one row per event. The
        /// banner always has four fields, whatever the number of columns.
        /// </summary>
        private void CSVLogFlowSearchResultGroup(CsvWriter csv, FlowSearchResultGroupViewModel model)
        {
            //
            // Handle group row...
            // 

            csv.WriteField(model.LogDateTimeOfFirstEvent(true));
            csv.WriteField(model.GetGroupNameValuesString());
            csv.WriteField(model.GetGroupDurationTimeString(false));
            csv.WriteField($"# {model.Group.Events.Count}");
            csv.NextRecord();

            //
            // Log regular rows
            //

            var idxstart = (int)model.IndexStart;

            // Event rows carry the group number and continue the running index from IndexStart,
            // with the print mode and collapse settings passed on from the group model.
            foreach (var evnt in model.Group.Events)
            {
                CSVLogFlowSearchResultRow(csv, new FlowSearchResultRowViewModel() { LogView = model.LogView, Columns = model.Columns, Event = evnt, FlowSearchGroup = (int)model.Group.GroupNumber, Index = idxstart++, IsPrintMode = model.IsPrintMode, DisplayCollapsed = model.DisplayCollapsed });
            }
        }
    }
}
