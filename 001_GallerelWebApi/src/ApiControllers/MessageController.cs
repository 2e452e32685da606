/*
 * Serves HTTP actions over logged events and their messages in a chosen log database: field and
 * context listings, JSON or zip export, re-index through a logging service, deletion, and resend
 * or repair to file, MSMQ, ActiveMQ or webhook destinations. Most actions first call
 * GetLogViewIfUserHaveAccess and return its response unchanged when it is non-null, then load the
 * LogDatabase by id and the event through LogSearchManager.FlowEvent. Resend, Destination and
 * Destinations pass the event, its context, endpoint and buffered body to
 * DecideMessageDestination, which picks a destination type and fills its settings. Resend and
 * Repair then hand the destination to SendMessage, which dispatches it, stores any comment and
 * writes an audit entry. Audit entries go through a LogAuditHelper created per request with a new
 * sequential correlation id, and IsLogAgentBizTalkLogAgent keeps log agent lookups in _cache for
 * 120 seconds.
 */
using IBSS.Libraries.Api;
using IBSS.Libraries.Common.Generic;
using IBSS.Libraries.Core;
using Gallerel.Model.Api.v1_0;
using Gallerel.Model.Api.v4.FlowEventDetails;
using Gallerel.Model.Api.v4.MessageControl;
using Gallerel.Model.Config;
using Gallerel.Model.Config.Permissions;
using Gallerel.Model.Config.SystemParameters;
using Gallerel.Model.Core;
using Gallerel.Model.Log;
using IBSS.Libraries.Models.Generic.Api.Collection_Json;
using IBSS.Libraries.Models.Generic.Artifacts.Extensions;
using IBSS.Libraries.Utils.Helpers;
using Gallerel.WebApi.Attributes;
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;
using LazyCache;
using Gallerel.WebApi.Extensions;
using Gallerel.WebApi.Helper;
using Gallerel.WebApi.Processes;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using System.Security.Cryptography;
using EndPoint = Gallerel.Model.Config.EndPoint;

namespace Gallerel.WebApi.ApiControllers
{
    /// <summary>
    /// Message API Controller
    /// </summary>
    [RoutePrefix("api/Message")]
    [GallerelAuthorization(ProtectionLevels.Administrator)]
    public class MessageController : BaseApiController
    {
        /// <summary>
        /// Gets the value of the specifed field for the specified event
        /// </summary>
        /// <returns></returns>
        [System.Web.Http.Route("GetMessageFieldValues")]
        [HttpGet]
        [Swagger.Net.Annotations.SwaggerResponse(HttpStatusCode.OK)]
        [Swagger.Net.Annotations.SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
        [GallerelAuthorization(ProtectionLevels.Authenticated)]
        public HttpResponseMessage GetMessageFieldValues(int logViewId, Guid eventId, int logDatabaseId)
        {
            // Only the failure path of this action writes an audit entry with this helper; a
            // successful read is not audited.
            var logAuditHelper = new LogAuditHelper("Web API", "MessageController GetMessage", $"IP-address: {HttpContext.Current.Request.UserHostAddress}") {CorrelationId = SequentialGuid.NewSequentialGuid()};
            logAuditHelper.StartTimer();

            try
            {
                // A non-null result is a ready-made error response from the access check and is
                // returned unchanged; the LogView itself is not needed here, so it is discarded.
                HttpResponseMessage logViewIfUserHaveAccessResult = GetLogViewIfUserHaveAccess(logViewId, out LogView _);
                if (logViewIfUserHaveAccessResult != null)
                {
                    return logViewIfUserHaveAccessResult;
                }

                // The database comes from logDatabaseId, not from the log view, so the view id and
                // the database id are independent inputs and the event is searched only in this
                // database.
                LogDatabase logDatabase = LogDatabasesManager.GetById(logDatabaseId);

                var @event = LogSearchManager.FlowEvent(eventId, logDatabase);

                // When no event is found, GetFieldValues reads a property of null, and the
                // resulting exception is handled by the catch below, which audits it and returns
                // the exception response.
                List<KeyValuePair<string, object>> fieldValues = GetFieldValues(@event).ToList();

                // Each field becomes one collection item whose Data is the whole KeyValuePair, so
                // every item carries both the field name and its value.
                var collection = new Collection()
                {
                    Items = fieldValues.Select(x => new Item()
                    {
                        Data = x
                    }).ToList()
                };

                return this.Response_Ok_WithEtag(collection);
            }
            catch (Exception ex)
            {
                // Only the outer message and the first inner exception's message are kept; deeper
                // inner exceptions are not part of the audit text.
                string exMessageList = $"Exception: '{ex.Message}'";
                if (ex.InnerException != null)
                    exMessageList += $", InnerException: '{ex.InnerException.Message}'";

                string logAuditMessage =
                $"An error occurred while accessing the message with event id '{eventId}', exception '{exMessageList}'";

                // Saved as Failed at Error level, then the exception is turned into the shared
                // error response tagged with this action's name.
                LogAuditManager.Save(logAuditHelper.CreateLog(logAuditMessage, LogAuditStatus.Failed, LogAuditLevel.Error));

                return Response_Exception(ex, "GetMessageFieldValues");
            }
        }

        /// <summary>
        /// Flattens the event's summary into a name-to-value map. The two direction enums are
        /// turned into their member names with ToString, so the response carries text rather than
        /// numbers, and the identifier values are stored as they are, so an unset one appears as
        /// null. The message type is taken from OriginalMessageTypeName.
        /// </summary>
        private Dictionary<string, object> GetFieldValues(Event e)
        {
            string operationName = e.OriginalMessageTypeName;
            
            return new Dictionary<string, object>
            {
                { "EventId", e.EventId },
                { "LogDateTime", e.LogDateTime },
                { "MessageGUID", e.MessageGuid },
                { "LocalInterchangeId", e.LocalInterchangeId },
                { "ApplicationInterchangeId", e.ApplicationInterchangeId },
                { "TotalSize", e.Size },
                { "EndPointDirection", e.EndpointDirection.ToString() },
                { "EventDirection", e.EventDirection.ToString() },
                { "OriginalMessageTypeName", operationName }


            };
        }

        /// <summary>
        /// Gets the context of the specified message.
        /// </summary>
        /// <returns></returns>
        [System.Web.Http.Route("GetMessageContext")]
        [HttpGet]
        [Swagger.Net.Annotations.SwaggerResponse(HttpStatusCode.OK)]
        [Swagger.Net.Annotations.SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
        [GallerelAuthorization(ProtectionLevels.Authenticated)]
        public HttpResponseMessage GetMessageContext(int logViewId, Guid messageId, int logDatabaseId)
        {
            var logAuditHelper = new LogAuditHelper("Web API", "MessageController GetMessageContext", $"IP-address: {HttpContext.Current.Request.UserHostAddress}") { CorrelationId = SequentialGuid.NewSequentialGuid() };
            logAuditHelper.StartTimer();

            try
            {
                HttpResponseMessage logViewIfUserHaveAccessResult = GetLogViewIfUserHaveAccess(logViewId, out LogView _);
                if (logViewIfUserHaveAccessResult != null)
                {
                    return logViewIfUserHaveAccessResult;
                }

                LogDatabase logDatabase = LogDatabasesManager.GetById(logDatabaseId);

                // The context is looked up by the message id supplied by the caller, not by an
                // event id.
                Dictionary<string, object> messageContext = MessageManager.GetMessageContext(messageId, logDatabase);

                var collection = new Collection()
                {
                    Items = new List<Item>()
                };

                // Each value is rendered through string interpolation, so a null value becomes an
                // empty string and any other value its ToString form; keys pass through unchanged.
                foreach (KeyValuePair<string, object> keyValuePair in messageContext)
                {
                    collection.Items.Add(new Item()
                    {
                        Data = new Gallerel.Model.Api.v4.MessageControl.MessageContext()
                        {
                            Key = keyValuePair.Key,
                            Value = $"{keyValuePair.Value}"
                        }
                    });
                }

                return this.Response_Ok_WithEtag(collection);
            }
            catch (Exception ex)
            {
                string exMessageList = $"Exception: '{ex.Message}'";
                if (ex.InnerException != null)
                    exMessageList += $", InnerException: '{ex.InnerException.Message}'";

                string logAuditMessage =
                $"An error occurred while accessing the message with message id '{messageId}', exception '{exMessageList}'";

                LogAuditManager.Save(logAuditHelper.CreateLog(logAuditMessage, LogAuditStatus.Failed, LogAuditLevel.Error));

                return Response_Exception(ex, "GetMessageContext");
            }
        }

        /// <summary>
        /// Export the events with the specified id, in the specified instance, with separate rows for each field.
        /// </summary>
        /// <returns></returns>
        [System.Web.Http.Route("ExportEvents")]
        [HttpPost]
        [Swagger.Net.Annotations.SwaggerResponse(HttpStatusCode.OK, Type = typeof(IBSS.Libraries.Contracts.LogRestApi.LogEvent))]
        [Swagger.Net.Annotations.SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
        [GallerelAuthorization(ProtectionLevels.Administrator)]
        public HttpResponseMessage ExportEvents([FromBody] List<EventItem> eventsToExport, int logViewId)
        {
            LogAuditHelper logAuditHelper = new LogAuditHelper("Web API", "MessageController ExportEvent", $"IP-address: {HttpContext.Current.Request.UserHostAddress}") { CorrelationId = SequentialGuid.NewSequentialGuid() };
            logAuditHelper.StartTimer();

            try
            {
                // Exactly one event produces a plain JSON file; any other count takes the zip
                // branch, so an empty list gives an archive with no entries. A null body makes
                // Count throw, and the catch audits that as a failure.
                if (eventsToExport.Count == 1)
                {
                    // The out values feed the audit text with the database, server and whether a
                    // body was included; the log time only matters for zip entry timestamps, so it
                    // is discarded.
                    string json = ExportEventInternal(eventsToExport.Single(), out LogDatabase logDatabase, out bool containsBody, out DateTimeOffset _);

                    string auditMessage = $"User exported event with event id '{eventsToExport.Single().EventId}' in database '{logDatabase.Database}' on server '{logDatabase.Server}' referring to Log View with id {logViewId}{(containsBody ? " containing a body" : "")}";

                    // Only the single-event branch writes a success audit entry; the zip branch
                    // returns without one.
                    LogAuditManager.Save(logAuditHelper.CreateLog(auditMessage, LogAuditStatus.Succeeded, LogAuditLevel.Information));

                    var response = Response_File(json.GenerateStreamFromString(), "application/json", $"event_{eventsToExport.Single().EventId}.json");

                    return response;
                }
                else
                {
                    // Multiple files selected from Monitoring | Events | Export
                    byte[] readBytes = null;

                    using (MemoryStream messageExportStream = new MemoryStream())
                    {
                        // The package stream is disposed when this block ends, so its bytes are
                        // copied into messageExportStream and then snapshot with ToArray; the
                        // response gets its own MemoryStream built from that array.
                        using (var messagePackageStream = MessagePackageStream(eventsToExport))
                        {
                            CopyTo(messagePackageStream, messageExportStream);
                        }
                        readBytes = messageExportStream.ToArray();

                        // The archive name uses the current local date formatted through
                        // ToFormatedShortDate with the sv-SE culture.
                        var response = Response_File(new MemoryStream(readBytes), "application/zip", $"Gallerel_event_export_{DateTime.Now.ToFormatedShortDate("sv-SE")}.zip");

                        return response;
                    }
                }
            }
            catch (Exception ex)
            {
                string exMessageList = $"Exception: '{ex.Message}'";
                if (ex.InnerException != null)
                    exMessageList += $", InnerException: '{ex.InnerException.Message}'";

                string logAuditMessage = $"An error occurred while exporting the events, exception '{exMessageList}'";

                LogAuditManager.Save(logAuditHelper.CreateLog(logAuditMessage, LogAuditStatus.Failed, LogAuditLevel.Error));

                return Response_Exception(ex, "ExportEvent");
            }
        }

        /// <summary>
        /// Builds an in-memory zip holding one JSON entry per event, named
        /// event_&lt;EventId&gt;.json and stamped with the event's log time, in request order. The
        /// returned stream is rewound to its start and is owned by the caller, which must dispose
        /// it.
        /// </summary>
        private Stream MessagePackageStream(List<EventItem> eventsToExport)
        {
            MemoryStream memoryStream = new MemoryStream();

            using (ZipOutputStream zipOutputStream = new ZipOutputStream(memoryStream))
            {
                foreach (EventItem eventToExport in eventsToExport)
                {
                    string json = ExportEventInternal(eventToExport, out LogDatabase _, out bool _, out DateTimeOffset logDateTime);

                    ZipEntry zipEntry = new ZipEntry($"event_{eventToExport.EventId}.json");
                    // DateTimeOffset.DateTime drops the offset, so the entry time is the stored
                    // clock time with no conversion to local time or UTC.
                    zipEntry.DateTime = logDateTime.DateTime;

                    // Each entry must be opened with PutNextEntry, filled, and closed with
                    // CloseEntry before the next one starts; the 4096-byte buffer is only used for
                    // this copy.
                    zipOutputStream.PutNextEntry(zipEntry);
                    StreamUtils.Copy(json.GenerateStreamFromString(), zipOutputStream, new byte[4096]);
                    zipOutputStream.CloseEntry();
                }

                // With IsStreamOwner cleared, disposing the zip stream at the end of the using
                // block finishes the archive but leaves memoryStream open, which the rewind and
                // return below rely on.
                zipOutputStream.IsStreamOwner = false;
            }

            // Rewinds so that readers start at the first byte of the finished archive rather than
            // at its end.
            memoryStream.Position = 0;

            return memoryStream;
        }

        /// <summary>
        /// Copies from the source's current position until Read returns 0, in chunks of at most
        /// 4096 bytes; neither stream is rewound or closed here.
        /// </summary>
        private static void CopyTo(Stream src, Stream dest)
        {
            byte[] bytes = new byte[4096];

            int cnt;

            while ((cnt = src.Read(bytes, 0, bytes.Length)) != 0)
            {
                dest.Write(bytes, 0, cnt);
            }
        }

        /// <summary>
        /// Loads one event and, when it has a message id, its context and body, then serializes the
        /// contract built by ExportEventHelper.GetModelToRestApiContract to JSON. The out
        /// parameters report the database used, whether a body made it into the export and the
        /// event's log time, for callers that audit or timestamp the export.
        /// </summary>
        private string ExportEventInternal(EventItem eventToExport, out LogDatabase logDatabase, out bool containsBody, out DateTimeOffset logDateTime)
        {
            logDatabase = LogDatabasesManager.GetById(eventToExport.LogDatabaseId);

            FlowEventDetailsEvent flowEvent = LogSearchManager.FlowEvent(eventToExport.EventId, logDatabase);

            logDateTime =
           flowEvent.LogDateTime;

            Dictionary<string, object> eventContext = null;
            byte[] body = null;

            // Without a message id there is nothing to fetch, so context and body both stay null
            // in the exported contract.
            if (flowEvent.MessageGuid != null)
            {
                eventContext = MessageManager.GetMessageContext(flowEvent.MessageGuid.Value, logDatabase);

                // Body reading has its own guard: any failure while fetching or reading it leaves
                // body null, the export still succeeds with the event and its context, and
                // containsBody reports false.
                try
                {
                    // The body is requested only when the event reports at least one message body,
                    // so events logged without one skip the lookup.
                    if (flowEvent.NumberOfMessageBodies > 0)
                    {
                        StreamReader streamReader = MessageManager.GetMessageBodyStream(
                                                            flowEvent.MessageGuid.Value,
                                                            logDatabase);

                        if (streamReader != null)
                        {
                            // The reader's underlying stream is read as raw bytes, so no character
                            // decoding happens and the export keeps the body bytes as stored.
                            body = ReadFully(streamReader.BaseStream);
                        }
                    }
                }
                catch
                {
                    // Nothing, body could not be read.
                }
            }

            var dataContractJsonString =
           JsonConvert.SerializeObject(ExportEventHelper.GetModelToRestApiContract(flowEvent, body, eventContext));

            // Derived from the bytes actually read rather than from NumberOfMessageBodies, so an
            // event whose body could not be read reports false.
            containsBody = body != null;

            return dataContractJsonString;
        }

        /// <summary>
        /// Re-Index the specified events in the defined Event Database for the specified Log View.
        /// User must be in the Gallerel Administrators role to perform this action.
        /// </summary>
        /// <param name="logViewId">
        /// Log View with a connected Event Database to use for the operation
        /// </param>
        /// <param name="eventsToReindex"></param>
        [System.Web.Http.Route("Reindex")]
        [HttpPost]
        [Swagger.Net.Annotations.SwaggerResponse(HttpStatusCode.OK)]
        [Swagger.Net.Annotations.SwaggerResponse(HttpStatusCode.Unauthorized, Type = typeof(Error), Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.")]
        [Swagger.Net.Annotations.SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
        [Swagger.Net.Annotations.SwaggerResponse(HttpStatusCode.ServiceUnavailable, Type = typeof(Error))]
        public HttpResponseMessage Reindex(int logViewId, List<EventItem> eventsToReindex)
        {
            try
            {
                // Only access to the log view is checked here; the event list is forwarded
                // unchanged to the logging service by Reindex_Internal.
                HttpResponseMessage logViewIfUserHaveAccessResult = GetLogViewIfUserHaveAccess(logViewId, out LogView _);
                if (logViewIfUserHaveAccessResult != null)
                {
                    return logViewIfUserHaveAccessResult;
                }

                return Reindex_Internal(eventsToReindex);
            }
            catch (Exception ex)
            {
                // A failure whose message contains "IsAlive failed" is reported as a 500 saying
                // the logging service is offline; any other exception gets the generic exception
                // response. IndexOf here is a case-sensitive, culture-based search.
                if(ex.Message.IndexOf("IsAlive failed")!=-1)
                    return this.Response_InternalServerError("500", $"Failed to re-index messages", $"Failed to re-index messages, logging service is offline");
                else
                    return this.Response_Exception(ex, $"Failed to re-index messages");
            }
        }

        /// <summary>
        /// Calls the logging service described by the LoggingService artifact in the
        /// ProductArtifactsPath system parameter. A Started audit entry is written before the
        /// liveness check, so the attempt is recorded even when the service is down. The outcome is
        /// the service's own collection on success, an error mapped from its error body, or 503
        /// when IsAlive returns false.
        /// </summary>
        private HttpResponseMessage Reindex_Internal(List<EventItem> eventsToResend)
        {
            // Check if Logging Service is up and running
            var artifact = SystemParameterManager.GetByKey(SystemParameterKeys.ProductArtifactsPath).Value.GetArtifactFromJsonString(ArtifactTypes.LoggingService);
            var apiConnectionManager = new ApiConnectionManager(artifact);

            LogAuditHelper logAuditHelper = new LogAuditHelper("Web API", "MessageController Re-index",
                $"IP-address: {HttpContext.Current.Request.UserHostAddress}")
            { CorrelationId = SequentialGuid.NewSequentialGuid() };
            logAuditHelper.StartTimer();

            var auditLogMessage =
                $"User started a Re-index operation of {eventsToResend.Count} Events(s)";

            LogAuditManager.Save(logAuditHelper.CreateLog(auditLogMessage, LogAuditStatus.Started, LogAuditLevel.Information));

            if (apiConnectionManager.IsAlive())
            {
                // The events are posted as they arrived to the ReindexEvents action; there is no
                // per-event check in this controller.
                ApiResponse response = apiConnectionManager.PostAction("ReindexEvents", eventsToResend);

                // An exception on the response marks the call as failed; a missing body gives the
                // generic exception response, and otherwise the body is read as a collection whose
                // error code, title and message are passed on.
                if (response.Exception != null)
                {
                    if (response.Body == null)
                    {
                        // No content from Logging Service.
                        return Response_Exception(response.Exception,
                            $"Missing response body, could not re-index");
                    }

                    try
                    {
                        var errorBody =
                            JsonConvert.DeserializeObject<IBSS.Libraries.Models.Generic.Api.Collection_Json.ApiCollection>(response.Body);

                        return this.Response_InternalServerError(errorBody.Collection.Error.Code, errorBody.Collection.Error.Title,
                            errorBody.Collection.Error.Message);
                    }
                    catch
                    {
                        // Reached when the body is not a parsable collection or lacks Collection
                        // or Error so that reading them throws; the raw body text then becomes the
                        // message of a plain 500.
                        return this.Response_InternalServerError("500", $"Internal Server Error",
                            $"{response.Body}");
                    }
                }

                var resendResult =
                    JsonConvert.DeserializeObject<IBSS.Libraries.Models.Generic.Api.Collection_Json.ApiCollection>(
                        response.Body);

                // The service's collection is returned with Href replaced by this request's URI,
                // so the link points at this API's action.
                resendResult.Collection.Href = this.Request.RequestUri;

                return this.Response_Ok_WithEtag(resendResult.Collection);
            }

            // Failed.
            return Response_ServiceUnavailable("503", $"Service Unavailable",
                $"To start a re-index operation, the Logging Service must be operational");
        }

        /// <summary>
        /// Removes specified events from tblEventsData (along with message body, message context and comments for those events).
        /// User must be in the Gallerel Administrators role to perform this action.
        /// </summary>
        /// <param name="logViewId">
        /// Log View with a connected Event Database to use for the operation
        /// </param>
        /// <param name="events"></param>
        [System.Web.Http.Route("Remove")]
        [HttpDelete]
        [Swagger.Net.Annotations.SwaggerResponse(HttpStatusCode.OK)]
        [Swagger.Net.Annotations.SwaggerResponse(HttpStatusCode.Unauthorized, Type = typeof(Error), Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.")]
        [Swagger.Net.Annotations.SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
        [Swagger.Net.Annotations.SwaggerResponse(HttpStatusCode.ServiceUnavailable, Type = typeof(Error))]
        public HttpResponseMessage RemoveEvents(int logViewId, List<EventItem> events)
        {
            // One builder gathers the per-event lines for a single audit entry and is cleared and
            // reused for the summary and for the error text.
            StringBuilder sb = new StringBuilder();

            LogAuditHelper logAuditHelper = new LogAuditHelper("Web API", "MessageController Remove",
                $"IP-address: {HttpContext.Current.Request.UserHostAddress}")
            { CorrelationId = SequentialGuid.NewSequentialGuid() };
            logAuditHelper.StartTimer();

            try
            {
                HttpResponseMessage logViewIfUserHaveAccessResult = GetLogViewIfUserHaveAccess(logViewId, out LogView _);
                if (logViewIfUserHaveAccessResult != null)
                {
                    return logViewIfUserHaveAccessResult;
                }

                // Per-request memo tables so a message type or endpoint shared by many events is
                // loaded once. A null result from a manager is stored as well, so a missing id is
                // not looked up again within the request.
                var messageTypeLookup = new Dictionary<int, MessageType>();
                var endPointLookup = new Dictionary<int, EndPoint>();

                MessageType GetMessageType(int messageTypeId)
                {
                    if (!messageTypeLookup.ContainsKey(messageTypeId))
                    {
                        MessageType messageType = MessageTypeManager.GetById(messageTypeId);

                        messageTypeLookup[messageTypeId] = messageType;
                    }

                    return messageTypeLookup[messageTypeId];
                }

                EndPoint GetEndPoint(int endPointId)
                {
                    if (!endPointLookup.ContainsKey(endPointId))
                    {
                        EndPoint endPoint = EndPointManager.GetById(endPointId);

                        endPointLookup[endPointId] = endPoint;
                    }

                    return endPointLookup[endPointId];
                }

                // Only events that were found are collected; ids with no matching event are
                // skipped with no error and are neither deleted nor returned.
                var eventsToResend = new List<EventItem>();

                // Group message destinations by Log Database
                foreach (var messageDestinationGroupedByLogDatabaseId in events.GroupBy(eventItem => eventItem.LogDatabaseId))
                {
                    // Grouping by LogDatabaseId means each database is loaded once regardless of
                    // request order; items in databases 1, 2, 1 cause two loads, not three.
                    LogDatabase logDatabase = LogDatabasesManager.GetById(messageDestinationGroupedByLogDatabaseId.Key);

                    // Get Flow events and add context etc.
                    foreach (EventItem messageDestination in messageDestinationGroupedByLogDatabaseId)
                    {
                        FlowEventDetailsEvent @event = LogSearchManager.FlowEvent(messageDestination.EventId, logDatabase);

                        if (@event != null)
                        {
                            // These lookups only feed the audit text: the configured message type
                            // and endpoint names are used when found, otherwise the names stored
                            // on the event.
                            @event.MessageType = GetMessageType(@event.MessageTypeId);
                            @event.EndPoint = GetEndPoint(@event.EndpointId);

                            eventsToResend.Add(messageDestination);

                            var messageTypeNameToLog = @event.OriginalMessageTypeName;
                            if (@event.MessageType != null)
                            {
                                messageTypeNameToLog =
                                @event.MessageType.Name;
                            }

                            var endPointDisplayName = @event.EndpointName;
                            if (@event.EndPoint != null)
                            {
                                endPointDisplayName =
                               @event.EndPoint.Name;
                            }

                            // Each event adds lines with its id, log time, message type, endpoint
                            // and source database; the extra line break at the end leaves a blank
                            // line between events in the single audit entry.
                            sb.AppendLine(
                                $"User will remove Event ({messageDestination.EventId}), Log Date Time: {@event.LogDateTime},")
                                .AppendLine($"Message Type: '{messageTypeNameToLog}', Endpoint: (Id: {@event.EndpointId}) '{endPointDisplayName}'")
                                .AppendLine(
                                    $"From database '{logDatabase.Database}' on server '{logDatabase.Server}' referring to Log View with id {logViewId}\r\n");
                        }
                    }
                }

                // The entry listing every event is saved before anything is deleted, so the
                // intended removal is recorded even if DeleteEvents throws, in which case the
                // catch adds a Failed entry.
                LogAuditManager.Save(logAuditHelper.CreateLog(sb.ToString(), LogAuditStatus.Succeeded, LogAuditLevel.Information));

                // All found events are deleted in one call that receives this request's
                // correlation id.
                EventManager.DeleteEvents(eventsToResend, logAuditHelper.CorrelationId.Value);

                sb.Clear();
                // The count is of found events only, so it can be lower than the number requested.
                sb.AppendLine($"All {eventsToResend.Count} events where removed");

                LogAuditManager.Save(logAuditHelper.CreateLog(sb.ToString(), LogAuditStatus.Succeeded, LogAuditLevel.Information));

                // The returned items are the request's own EventItem objects with Comment
                // overwritten, so the client gets its found items echoed back with a removal note.
                foreach (EventItem eventItem in eventsToResend)
                {
                    eventItem.Comment = $"Event was removed";
                }

                return this.Response_Ok_WithEtag(CreateCollection_SingleOk(eventsToResend));
            }
            catch (Exception ex)
            {
                sb.Clear();
                sb.AppendLine(
                    $"Failed to remove one or more events, error: {ex.Message}");

                // Saved with Failed status but at Information level, with only the outer exception
                // message.
                LogAuditManager.Save(logAuditHelper.CreateLog(sb.ToString(), LogAuditStatus.Failed, LogAuditLevel.Information));

                return this.Response_Exception(ex, $"Failed to remove one or more events");
            }
        }

        [HttpPost]
        [Swagger.Net.Annotations.SwaggerResponse(HttpStatusCode.OK, Type = typeof(IEnumerable<RequestStatus>))]
        [Swagger.Net.Annotations.SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
        [Swagger.Net.Annotations.SwaggerResponse(HttpStatusCode.Unauthorized, Type = typeof(Error))]
        [Swagger.Net.Annotations.SwaggerResponse(HttpStatusCode.BadRequest, Type = typeof(Error))]
        [Swagger.Net.Annotations.SwaggerResponse(HttpStatusCode.NotFound, Type = typeof(Error))]
        [Route("Resend")]
        [GallerelAuthorization(ProtectionLevels.Authenticated)]
        public async Task<HttpResponseMessage> Resend(int logViewId, [FromBody] List<MessageDestination> eventsToResend, bool useOriginalFilenames = false,
            bool? tryResolveCustomLocation = false, bool overwrite = false, string editedDestination = null)
        {
            try
            {
                // The helper is created inside the try, and no failure audit is written in the
                // catch, so an exception anywhere in this action only reaches the caller as the
                // exception response.
                LogAuditHelper logAuditHelper = new LogAuditHelper("Web API", "MessageController Resend",
                        $"IP-address: {HttpContext.Current.Request.UserHostAddress}") { CorrelationId = SequentialGuid.NewSequentialGuid() };
                logAuditHelper.StartTimer();

                HttpResponseMessage logViewIfUserHaveAccessResult = GetLogViewIfUserHaveAccess(logViewId, out LogView logView);
                if (logViewIfUserHaveAccessResult != null)
                {
                    return logViewIfUserHaveAccessResult;
                }

                // Besides access to the view, the view must grant LogView_Resend; otherwise 400 is
                // returned before any event is loaded or sent.
                if (logView.IsPermitted(PermissionObjectTypes.LogView_Resend) == false)
                {
                    return Response_BadRequest("400", "Bad Request", $"Resend operation is not allowed for you in this Log View");
                }

                List<RequestStatus> result = new List<RequestStatus>();
                LogDatabase logDatabase = null;

                // 4.7 Resend message with event id.
                // Get Messages from SQL. One Log Database at a time.
                foreach (var messageDestination in eventsToResend.Where(m => m.EventId != Guid.Empty)) // NOTE!!! Skip the ones with message id.
                {
                    // Items with an empty EventId were filtered out by the loop and get no status.
                    // The last database is reused and reloaded only when the id differs from the
                    // previous item, so items in databases 1, 1, 2, 1 cost three loads.
                    if (logDatabase == null || logDatabase.LogDatabaseId != messageDestination.LogDatabaseId)
                    {
                        logDatabase = LogDatabasesManager.GetById(messageDestination.LogDatabaseId);
                    }

                    FlowEventDetailsEvent @event = LogSearchManager.FlowEvent(messageDestination.EventId, logDatabase);

                    // A missing event adds a failed status and the loop moves on, so one bad id
                    // does not stop the rest of the batch.
                    if (@event == null)
                    {
                        result.Add(new RequestStatus
                        {
                            StatusOk = false,
                            Message = $"No Event found for Event Id {messageDestination.EventId}"
                        });
                        continue;
                    }

                    // Without a message id no body is fetched, so the event ends up with the
                    // missing message body status below.
                    StreamReader streamReader = null;
                    if (@event.MessageGuid != null)
                    {
                        streamReader = MessageManager.GetMessageBodyStream(@event.MessageGuid.Value, logDatabase);
                    }

                    if (streamReader != null)
                    {
                        // The whole body is buffered because DecideMessageDestination rewinds it
                        // and reads it more than once, for XML detection and for the byte copy.
                        MemoryStream memoryStream = new MemoryStream();
                        streamReader.BaseStream.CopyTo(memoryStream);

                        if (@event.MessageGuid != null)
                            @event.Context = MessageManager.GetMessageContext((Guid)@event.MessageGuid, logDatabase);
                        // DecideMessageDestination picks ActiveMQ or MSMQ from the endpoint type
                        // only when both Context and EndPoint are set, so both are attached first.
                        @event.EndPoint = EndPointManager.GetById(@event.EndpointId);

                        // skipBody is left false, so the destination carries the body bytes to
                        // send, and the encoding it detects from the body is handed to
                        // SendMessage.
                        MessageDestination messageDestination1 =
                            DecideMessageDestination(@event, memoryStream, out Encoding encoding, useOriginalFilename: useOriginalFilenames, tryResolveCustomLocation: tryResolveCustomLocation, editedDestination: editedDestination);

                        if (messageDestination1.File != null)
                        {
                            // The request's overwrite flag replaces the Overwrite value
                            // DecideMessageDestination chose for file destinations.
                            messageDestination1.File.Overwrite = overwrite;
                        }    

                        // The comment comes from the request item; SendMessage stores it on the
                        // event only if the send succeeds.
                        messageDestination1.Comment = messageDestination.Comment;

                        // Only Transactional is taken from the request for MSMQ; destination,
                        // label and body still come from the logged event.
                        if (messageDestination1.Msmq != null && messageDestination.Msmq != null)
                        {
                            // Use message setting from resend request
                            messageDestination1.Msmq.Transactional = messageDestination.Msmq.Transactional;
                        }

                        // When new names are wanted and the request carries a file, the physical
                        // id derived from the request's file name replaces the new GUID name from
                        // DecideMessageDestination, so the file gets the name the client already
                        // holds. A blank derived id keeps the generated name.
                        if (useOriginalFilenames == false && messageDestination.File != null && messageDestination1.File != null)
                        {
                            string physicalId = LogEventsController.GetPhysicalIdFromPath(messageDestination.File.Filename ?? "");

                            if (string.IsNullOrWhiteSpace(physicalId) == false)
                            {
                                messageDestination1.File.Filename = physicalId;
                            }
                        }

                        // Sends are awaited one at a time, so results keep the order of the
                        // filtered items; an exception from SendMessage ends the loop and the
                        // catch returns an error response instead of the statuses gathered so far.
                        RequestStatus requestStatus = await SendMessage(messageDestination1, logAuditHelper, @event.EventId, "resent", encoding);

                        result.Add(requestStatus);
                    }
                    else
                    {
                        result.Add(new RequestStatus
                        {
                            StatusOk = false,
                            Message = $"Message for event {@event.EventId} was not resent due to missing message body"
                        });
                    }
                }

                // The response is 200 even when every item failed; success is reported per item in
                // each RequestStatus.
                return this.Response_Ok_WithEtag(CreateCollection_MultiOk(result));
            }
            catch (Exception ex)
            {
                return Response_Exception(ex, "Resend multiple messages");
            }
        }
     
        /// <summary>
        /// Gets message destination
        /// </summary>
        /// <param name="logViewId"></param>
        /// <param name="eventId"></param>
        /// <param name="logDatabaseId"></param>
        /// <returns></returns>
        [HttpGet]
        [Swagger.Net.Annotations.SwaggerResponse(HttpStatusCode.OK, Type = typeof(MessageDestination))]
        [Swagger.Net.Annotations.SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
        [Swagger.Net.Annotations.SwaggerResponse(HttpStatusCode.Unauthorized, Type = typeof(Error))]
        [Swagger.Net.Annotations.SwaggerResponse(HttpStatusCode.BadRequest, Type = typeof(Error))]
        [Swagger.Net.Annotations.SwaggerResponse(HttpStatusCode.NotFound, Type = typeof(Error))]
        [Route("Destination")]
        [GallerelAuthorization(ProtectionLevels.Authenticated)]
        public HttpResponseMessage Destination(int logViewId, Guid eventId, int logDatabaseId, bool? tryResolveCustomLocation = false)
        {
            // Edits for looking up the destination of where the resend is going
            try
            {
                HttpResponseMessage logViewIfUserHaveAccessResult = GetLogViewIfUserHaveAccess(logViewId, out LogView _);
                if (logViewIfUserHaveAccessResult != null)
                {
                    return logViewIfUserHaveAccessResult;
                }
                LogDatabase logDatabase = LogDatabasesManager.GetById(logDatabaseId);
                FlowEventDetailsEvent @event = LogSearchManager.FlowEvent(eventId, logDatabase);

                // Two 404 cases: no event, or an event without a message id. A null body reader is
                // not an error; the buffer below then stays empty.
                if (@event == null)
                    return this.Response_NotFound("404", "Not Found", $"No message found for Event id: {eventId}");

                if (@event.MessageGuid == null)
                {
                    string message = $"There is no message body for event id '{eventId}'";

                    return this.Response_NotFound("404", "Not Found", message);
                }

                StreamReader streamReader = MessageManager.GetMessageBodyStream(
                                                        @event.MessageGuid.Value,
                                                        logDatabase);

                @event.Context = MessageManager.GetMessageContext(@event.MessageGuid.Value, logDatabase);
                @event.EndPoint = EndPointManager.GetById(@event.EndpointId);

                MemoryStream memoryStream = new MemoryStream();

                if (streamReader != null)
                    streamReader.BaseStream.CopyTo(memoryStream);

                // skipBody and useOriginalFilename are both true, so the preview carries no body
                // bytes and keeps the file name found in context instead of a generated one.
                MessageDestination messageDestination =
                        DecideMessageDestination(@event, memoryStream, out Encoding encoding, true, true, tryResolveCustomLocation);

                return this.Response_Ok_WithEtag(CreateCollection_SingleOk(messageDestination));
            }
            catch (Exception ex)
            {
                return Response_Exception(ex, $"Resend");
            }
        }

        /// <summary>
        /// Wraps a MessageDestination for the Destinations preview with a warning flag and text.
        /// The constructor copies each listed property, so setting ShowWarning or Warning leaves
        /// the source untouched, while File, Msmq, ActiveMq and Webhook still refer to the same
        /// objects as the source.
        /// </summary>
        public class MessageDestinationsResend : MessageDestination
        {
            /// <summary>
            ///  Constructor
            /// </summary>
            /// <param name="messageDestination"></param>
            public MessageDestinationsResend(MessageDestination messageDestination)
            {
                ActiveMq = messageDestination.ActiveMq;
                Comment = messageDestination.Comment;
                DestinationType = messageDestination.DestinationType;
                EventId = messageDestination.EventId;
                File = messageDestination.File;
                LogDatabaseId = messageDestination.LogDatabaseId;
                Msmq = messageDestination.Msmq;
                Webhook = messageDestination.Webhook;
            }

            /// <summary>
            /// If warning message is relevant to show
            /// </summary>
            public bool ShowWarning { get; set; }

            /// <summary>
            /// warning message
            /// </summary>
            public string Warning { get; set; }
        }

        /// <summary>
        /// Gets the destinations of the selected eventId
        /// </summary>
        /// <returns></returns>
        [Route("Destinations")]
        [HttpPost]
        [Swagger.Net.Annotations.SwaggerResponse(HttpStatusCode.OK, Type = typeof(IEnumerable<MessageDestinationsResend>))]
        [Swagger.Net.Annotations.SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
        [Swagger.Net.Annotations.SwaggerResponse(HttpStatusCode.Unauthorized, Type = typeof(Error))]
        [Swagger.Net.Annotations.SwaggerResponse(HttpStatusCode.BadRequest, Type = typeof(Error))]
        [Swagger.Net.Annotations.SwaggerResponse(HttpStatusCode.NotFound, Type = typeof(Error))]
        [GallerelAuthorization(ProtectionLevels.Authenticated)]
        public HttpResponseMessage Destinations(int logViewId, [FromBody] List<MessageDestination> events, bool useOriginalFilename = false, bool? tryResolveCustomLocation = false, string editedDestination = null)
        {
            try
            {
                HttpResponseMessage logViewIfUserHaveAccessResult = GetLogViewIfUserHaveAccess(logViewId, out LogView _);
                if (logViewIfUserHaveAccessResult != null)
                {
                    return logViewIfUserHaveAccessResult;
                }

                var response = new List<MessageDestinationsResend>();

                // Each item loads its own database; nothing is reused between items.
                foreach (var messageDestination in events)
                {
                    LogDatabase logDatabase = LogDatabasesManager.GetById(messageDestination.LogDatabaseId);

                    FlowEventDetailsEvent @event = LogSearchManager.FlowEvent(messageDestination.EventId, logDatabase);

                    // Events that are missing or have no message id are left out without a status,
                    // so the response can be shorter than the request.
                    if (@event != null)
                    {
                        StreamReader messageBody = null;
                        if (@event.MessageGuid != null)
                        {
                            @event.Context = MessageManager.GetMessageContext((Guid)@event.MessageGuid, logDatabase);

                            @event.EndPoint = EndPointManager.GetById(@event.EndpointId);

                            MemoryStream memoryStream = new MemoryStream();
                            // A failure while fetching or copying the body skips this event with
                            // continue and no status; a null reader is not a failure and gives an
                            // empty body.
                            try
                            {
                                messageBody = MessageManager.GetMessageBodyStream(@event.MessageGuid.Value, logDatabase);
                                if (messageBody != null)
                                    messageBody.BaseStream.CopyTo(memoryStream);
                            }
                            catch
                            {
                                continue;
                            }

                            // skipBody true keeps body bytes out of the preview, while
                            // useOriginalFilename, tryResolveCustomLocation and editedDestination
                            // are passed as Resend passes them, so the preview applies the same
                            // name and path rules.
                            response.Add(new MessageDestinationsResend(DecideMessageDestination(@event, memoryStream, out Encoding encoding, true, useOriginalFilename, tryResolveCustomLocation, editedDestination)));
                        }
                    }
                }

                // Display warning message for same destination files.
                foreach (var sameDestinationMessages in response.Where(md => md.DestinationType == MessageDestinationType.File).GroupBy(md => Path.Combine(md.File.Path ?? "", md.File.Filename ?? "")))
                {
                    // File previews are grouped by path combined with file name, null parts
                    // counted as empty; the existence check uses that combined path on the web
                    // server's own file system.
                    bool fileExists = File.Exists(sameDestinationMessages.Key);

                    // Every item in a shared group gets a warning naming the others: three items
                    // give "2 files will be written to the same path", two give "1 file ..."; an
                    // existing file prefixes "File already exists at the specified path, and ".
                    if (sameDestinationMessages.Count() > 1)
                    {
                        foreach (var sameDestinationMessage in sameDestinationMessages)
                        {
                            sameDestinationMessage.ShowWarning = true;

                            if (fileExists)
                            {
                                sameDestinationMessage.Warning = "File already exists at the specified path, and ";
                            }

                            sameDestinationMessage.Warning += $"{sameDestinationMessages.Count() - 1} file{(sameDestinationMessages.Count() > 2 ? "s" : "")} will be written to the same path";
                        }
                    }
                    else if (fileExists)
                    {
                        // A destination used by a single item only warns when the file already
                        // exists.
                        foreach (var sameDestinationMessage in sameDestinationMessages)
                        {
                            sameDestinationMessage.ShowWarning = true;
                            sameDestinationMessage.Warning = $"File already exists at the specified path";
                        }
                    }
                }

                foreach (var resend in response)
                {
                    // Runs after the group warnings, so this text goes on a new line after any
                    // warning already set; a null path also counts as missing because
                    // Directory.Exists returns false for it.
                    if (resend.DestinationType == MessageDestinationType.File && Directory.Exists(resend.File.Path) == false)
                    {
                        resend.ShowWarning = true;
                        if (!string.IsNullOrEmpty(resend.Warning))
                            resend.Warning += "\n";
                        resend.Warning += "Destination path does not exist";
                    }
                }

                return this.Response_Ok_WithEtag(CreateCollection_MultiOk(response, response.Count, -1, -1));
            }
            catch (Exception ex)
            {
                return Response_Exception(ex, $"Destinations");
            }
        }

        /// <summary>
        /// Builds context entries from configured rules. Rules listing MessageTypeIds apply only to
        /// events of those types; a null or empty list applies to all. Each rule's pattern is tried
        /// against every context key, and the text of the chosen group becomes the new key while
        /// the value is kept. The first value found for a key wins, so earlier rules and earlier
        /// entries take precedence. Example: KeyRegEx "^ns:(\w+)$" with KeyGroup 1 turns key
        /// "ns:OrderId" into "OrderId". Context must not be null here.
        /// </summary>
        private List<MessageContext> ExtractContextValues(FlowEventDetailsEvent flowEvent,
            List<ResubmitContextValuesForActiveMQ> extracts)
        {
            List<MessageContext> targetContext = new List<MessageContext>();

            if (extracts != null)
            {
                // IgnorePatternWhitespace makes unescaped spaces in a configured pattern
                // insignificant and an unescaped # start a comment, so a literal space or # must
                // be escaped.
                RegexOptions options = RegexOptions.IgnoreCase | RegexOptions.IgnorePatternWhitespace;

                foreach (var extract in extracts)
                {
                    // A null rule, a negative KeyGroup or an empty pattern is logged as a warning
                    // and skipped instead of failing the whole extraction.
                    if (extract == null || extract.KeyGroup < 0 || string.IsNullOrEmpty(extract.KeyRegEx))
                    {
                        log.Warn("Invalid value in System Parameter ResubmitContextValuesForActiveMQ");
                        continue;
                    }

                    if ((extract.MessageTypeIds != null && extract.MessageTypeIds.Count > 0) &&
                        extract.MessageTypeIds.Contains(flowEvent.MessageTypeId) == false)
                        continue;

                    foreach (var keyValuePair in flowEvent.Context)
                    {
                        // Each match has a five-second timeout; a pattern that runs longer throws
                        // RegexMatchTimeoutException out of this method.
                        Match match = Regex.Match(keyValuePair.Key, extract.KeyRegEx, options, TimeSpan.FromSeconds(5));
                        if (match.Success)
                        {
                            // A KeyGroup beyond the pattern's group count yields an unsuccessful
                            // group, so that rule adds nothing rather than throwing.
                            if (match.Groups[extract.KeyGroup].Success)
                            {
                                // Add new context name, otherwise don't change it
                                if (targetContext.Any(c => c.Key.Compare(match.Groups[extract.KeyGroup].Value, true)) == false)
                                {
                                    targetContext.Add(new MessageContext()
                                    {
                                        Key = match.Groups[extract.KeyGroup].Value,
                                        Value = keyValuePair.Value
                                    });
                                }
                            }
                        }
                    }
                }
            }

            return targetContext;
        }

        /// <summary>
        /// Endpoint type ids that DecideMessageDestination compares with
        /// EndPointType.EndPointTypeId to build a queue destination straight from the endpoint's
        /// URI.
        /// </summary>
        private const int ActiveMqEndPointTypeId = 11;
        private const int MsmqEndPointTypeId = 10;

        /// <summary>
        /// Chooses where a logged message goes and fills that destination. ActiveMQ and MSMQ
        /// endpoints return early; otherwise a File or MSMQ destination is built from context keys
        /// and the endpoint or event URI, and the webhook step can then switch the type to Webhook.
        /// The -1 starting type is replaced on every path. encoding is always set: UTF-8 for the
        /// endpoint cases, else the encoding TryParseXml reports for XML bodies, else UTF-8. The
        /// body buffer is rewound before each read and is not disposed here; skipBody only leaves
        /// Body unset.
        /// </summary>
        private MessageDestination DecideMessageDestination(FlowEventDetailsEvent flowEvent, MemoryStream body,
            out Encoding encoding, bool skipBody = false, bool useOriginalFilename = false, bool? tryResolveCustomLocation = false, string editedDestination = null)
        {
            MessageDestination result = new MessageDestination
            {
                DestinationType = (MessageDestinationType)(-1), // Bad design, but let's keep the enum small/nice.
                LogDatabaseId = flowEvent.LogDatabaseId,
                EventId = flowEvent.EventId
            };

            // Loaded once per call and used both by the ActiveMQ branch and for mapping the
            // detected encoding further down.
            List<Gallerel.Model.Config.MessageEncoding> messageEncodings = MessageEncodingManager.GetAll();

            if (flowEvent.Context != null)
            {
                if (flowEvent.EndPoint != null)
                {
                    // The endpoint type takes precedence over context: an ActiveMQ endpoint
                    // returns here before any transport-type or file logic runs.
                    if (flowEvent.EndPoint.EndPointType.EndPointTypeId == ActiveMqEndPointTypeId)
                    {
                        string queueName = ActiveMqHelper.GetQueueName(flowEvent.EndPoint.URI);

                        encoding = Encoding.UTF8;

                        result.DestinationType = MessageDestinationType.ActiveMQ;
                        result.ActiveMq = new MessageToActiveMq()
                        {
                            MessageEncoding = messageEncodings.Single(me => me.MessageEncodingId.GetValueOrDefault() == 1),
                            ConnectionString = ActiveMqHelper.GetServer(flowEvent.EndPoint.URI),
                            Destination = queueName,
                            DestinationType = ActiveMqDestinationType.Queue
                        };
                        
                        // Add correlation id from the flow event.
                        if (flowEvent.LocalInterchangeId != null)
                        {
                            if (flowEvent.LocalInterchangeId != Guid.Empty)
                            {
                                // LocalInterchangeId becomes the correlation id only when it is
                                // set and not Guid.Empty; otherwise none is assigned.
                                result.ActiveMq.CorrelationId = flowEvent.LocalInterchangeId.Value.ToString();
                            }
                        }


                        // The body is read from the start of the buffer; with skipBody set the
                        // ActiveMQ destination has no body.
                        if (skipBody == false)
                        {
                            body.Position = 0L;
                            byte[] bodyBytes = ReadFully(body);

                            result.ActiveMq.Body = bodyBytes;
                        }

                        // Go for regex based context values
                        try
                        {
                            // Context rules come from the ResubmitContextValuesForActiveMQ system
                            // parameter. A parse failure or an exception during extraction is
                            // logged as a warning and the destination is returned without context;
                            // a null parse result is warned about separately.
                            var context = JsonConvert
                                .DeserializeObject<List<ResubmitContextValuesForActiveMQ>>(SystemParameterManager.GetByKey(
                                    SystemParameterKeys
                                        .ResubmitContextValuesForActiveMQ).Value);
                            if (context != null)
                            {
                                result.ActiveMq.Context = ExtractContextValues(flowEvent, context);
                            }
                            else
                            {
                                log.Warn(
                                    "Invalid System Parameter ResubmitContextValuesForActiveMQ");
                            }
                        }
                        catch (Exception e)
                        {
                            log.Warn(
                                "Invalid System Parameter ResubmitContextValuesForActiveMQ, not converter correctly",
                                e);
                        }

                        return result;
                    }

                    if (flowEvent.EndPoint.EndPointType.EndPointTypeId == MsmqEndPointTypeId)
                    {
                        // The destination is derived by MsmqHelper from the endpoint URI; no
                        // label, encoding or transactional flag is set on this path, unlike the
                        // context-driven MSMQ branch below.
                        string destination = MsmqHelper.GetDestination(flowEvent.EndPoint.URI);

                        encoding = Encoding.UTF8;

                        result.DestinationType = MessageDestinationType.Msmq;
                        result.Msmq = new MessageToMsmq()
                        {
                            Destination = destination
                        };

                        if (skipBody == false)
                        {
                            body.Position = 0L;
                            byte[] bodyBytes = ReadFully(body);

                            result.Msmq.Body = bodyBytes;
                        }

                        return result;
                    }
                }
            }

            // Reached when the endpoint is neither queue type or when Context or EndPoint is
            // missing. The transport type is read only for events from agents that
            // IsLogAgentBizTalkLogAgent accepts, and the outbound key is checked before the
            // inbound one.
            string transportType = "";
            if (flowEvent.Context != null)
            {
                if (IsLogAgentBizTalkLogAgent(flowEvent.AgentSourceId))
                {
                    // System Properties
                    if (flowEvent.Context.ContainsKey("http://schemas.microsoft.com/BizTalk/2003/system-properties#OutboundTransportType"))
                    {
                        transportType = flowEvent.Context["http://schemas.microsoft.com/BizTalk/2003/system-properties#OutboundTransportType"].ToString();
                    }
                    else if (flowEvent.Context.ContainsKey("http://schemas.microsoft.com/BizTalk/2003/system-properties#InboundTransportType"))
                    {
                        // Message received
                        transportType = flowEvent.Context["http://schemas.microsoft.com/BizTalk/2003/system-properties#InboundTransportType"].ToString();
                    }
                }
            }

            // Only the exact, case-sensitive value "MSMQ" selects MSMQ; any other value, including
            // the empty default, gives a File destination with Overwrite on.
            if (transportType == "MSMQ")
            {
                result.DestinationType = MessageDestinationType.Msmq;
                // Starts without a Destination; it is filled from the endpoint or event URI
                // further down.
                result.Msmq = new MessageToMsmq();
            }
            else
            {
                result.DestinationType = MessageDestinationType.File;
                result.File = new MessageToFile()
                {
                    Overwrite = true
                };
            }

            if (flowEvent.Context != null)
            {
                if (IsLogAgentBizTalkLogAgent(flowEvent.AgentSourceId))
                {
                    #region BizTalk Specifics

                    if (result.DestinationType == MessageDestinationType.Msmq)
                    {
                        // The label is copied only when the context holds the MSMQ label key;
                        // otherwise it stays unset.
                        if (flowEvent.Context.ContainsKey("http://schemas.microsoft.com/BizTalk/2003/msmq-properties#Label"))
                        {
                            result.Msmq.Label = flowEvent.Context["http://schemas.microsoft.com/BizTalk/2003/msmq-properties#Label"].ToString();
                        }
                    }

                    if (result.DestinationType == MessageDestinationType.File)
                    {
                        if (flowEvent.Context.ContainsKey("http://schemas.microsoft.com/BizTalk/2003/file-properties#FileName"))
                        {
                            // Try to extract Physical id from filename
                            string path = flowEvent.Context["http://schemas.microsoft.com/BizTalk/2003/file-properties#FileName"].ToString();

                            // The case-sensitive %MessageID% placeholder becomes the message GUID
                            // in upper case inside braces, so "out\%MessageID%.xml" becomes
                            // "out\{<GUID>}.xml".
                            if (flowEvent.MessageGuid != null)
                                path = path.Replace("%MessageID%", $"{{{flowEvent.MessageGuid.Value.ToString().ToUpper()}}}");

                            SetPathAndFilename(result, path);
                        }
                        else if (flowEvent.Context.ContainsKey("http://schemas.microsoft.com/BizTalk/2003/file-properties#ReceivedFileName"))
                        {
                            // Try to extract Physical id from filename
                            string path = flowEvent.Context["http://schemas.microsoft.com/BizTalk/2003/file-properties#ReceivedFileName"].ToString();

                            // ReceivedFileName is used only when FileName is absent, and no
                            // placeholder replacement is applied to it.
                            SetPathAndFilename(result, path);
                        }
                    }

                    #endregion
                }

                // Fallback order for file destinations: the name from GetPathFilenameFromContext
                // when none was found; then the endpoint URI when both name and path are still
                // blank; or only the URI's physical id when just the name is blank; or only the
                // URI's directory when just the path is blank.
                if (result.File != null)
                {
                    // Set filename and path from context if it exists.
                    if (string.IsNullOrEmpty(result.File.Filename))
                    {
                        SetPathAndFilename(result,
                            LogEventsController.GetPathFilenameFromContext(flowEvent.Context));
                    }

                    // No path and filename in selected context keys.
                    if (string.IsNullOrWhiteSpace(result.File.Filename) && string.IsNullOrWhiteSpace(result.File.Path))
                    {
                        // The URI comes from the loaded EndPoint if any, then from the URI stored
                        // on the event, then empty.
                        SetPathAndFilename(result, flowEvent.EndPoint?.URI ?? flowEvent.EndpointUri ?? "");
                    }
                    else if (string.IsNullOrWhiteSpace(result.File.Filename))
                    {
                        result.File.Filename =
                            LogEventsController.GetPhysicalIdFromPath(flowEvent.EndPoint?.URI ?? flowEvent.EndpointUri ?? "");
                    }
                    // Settting path seperatly, e.g. filename was found and path is not included.
                    else if (string.IsNullOrWhiteSpace(result.File.Path))
                    {
                        // Any failure getting the directory is ignored and leaves the path blank,
                        // including when EndPoint is null.
                        try
                        {
                            result.File.Path =
                                LogEventsController.GetPathFromFullPathFile(flowEvent.EndPoint.URI);
                        }
                        catch
                        {
                        }
                    }
                }
            }

            // Set from XML detection and later chooses between the .xml and .txt extensions for
            // generated file names.
            bool isXml = false;

            // Rewound before detection and again before ReadFully, which reads from the current
            // position to the end.
            body.Position = 0L;

            // For an XML body the encoding reported by TryParseXml is kept; anything else is
            // treated as UTF-8.
            if (body.TryParseXml(out string xml, out encoding))
                isXml = true;
            else
                encoding = Encoding.UTF8;

            // Maps the detected encoding to a configured MessageEncoding; names without a mapping
            // fall back to the configured UTF-8 entry.
            MessageEncoding messageEncoding = GetMessageEncodingFromEncoding(encoding, messageEncodings);

            body.Position = 0L;

            // Read once and shared by whichever MSMQ, File or Webhook body is filled below; with
            // skipBody set the bytes are read but not assigned.
            byte[] bodyBytesAll = ReadFully(body);

            if (result.DestinationType == MessageDestinationType.Msmq)
            {
                result.Msmq.MessageEncoding = messageEncoding;

                if (flowEvent.EndPoint != null)
                {
                    // Overrides any destination set earlier with the endpoint URI, or with the URI
                    // stored on the event when no endpoint is loaded.
                    result.Msmq.Destination = flowEvent.EndPoint.URI;
                }
                else
                {
                    result.Msmq.Destination = flowEvent.EndpointUri;
                }

                result.Msmq.Transactional = false;
                // The MsmqTransactional app setting decides the flag when bool.TryParse accepts it
                // ("true" or "false", any case); a missing or invalid value leaves false.
                if (bool.TryParse(System.Configuration.ConfigurationManager.AppSettings["MsmqTransactional"], out bool transactional))
                {
                    result.Msmq.Transactional = transactional;
                }

                if (skipBody == false)
                {
                    result.Msmq.Body = bodyBytesAll;
                }
            }
            else if (result.DestinationType == MessageDestinationType.File)
            {
                result.File.MessageEncoding = messageEncoding;

                // Unless original names are wanted, the name becomes a new sequential GUID with
                // the original extension, so "order.csv" becomes "<guid>.csv"; without an
                // extension the name ends in .xml for XML bodies and .txt otherwise.
                if (useOriginalFilename == false)
                {
                    var ext = Path.GetExtension(result.File.Filename);
                    if (result.File.Filename != null && !string.IsNullOrWhiteSpace(ext))
                    {
                        result.File.Filename = $"{(Guid)SequentialGuid.NewSequentialGuid()}{ext}";
                    }
                    else
                    {
                        if (isXml)
                        {
                            result.File.Filename = $"{(Guid)SequentialGuid.NewSequentialGuid()}.xml";
                        }
                        else
                        {
                            result.File.Filename = $"{(Guid)SequentialGuid.NewSequentialGuid()}.txt";
                        }
                    }
                }

                // A blank path with a loaded endpoint is set to empty for URIs longer than 248
                // characters; otherwise, only for agents accepted by IsLogAgentBizTalkLogAgent, it
                // takes the URI's directory part.
                if (string.IsNullOrWhiteSpace(result.File.Path) && flowEvent.EndPoint != null)
                {
                    if (flowEvent.EndPoint.URI.Length > 248)
                    {
                        result.File.Path = ""; // Max has been reached, actually 260.
                    }
                    else
                    {
                        if (IsLogAgentBizTalkLogAgent(flowEvent.AgentSourceId))
                        {
                            // Can path also exist in flowEvent.EndPoint.URI
                            try
                            {
                                result.File.Path = Path.GetDirectoryName(flowEvent.EndPoint.URI);
                            }
                            catch (Exception ex)
                            {
                                log.Warn("Problem to get path form End Point URI", ex);
                            }
                        }
                    }
                }
                else if (IsLogAgentBizTalkLogAgent(flowEvent.AgentSourceId))
                {
                    // For those agents an already set path, or one with no endpoint loaded, is
                    // replaced: with tryResolveCustomLocation by the directory of the context file
                    // name when there is one, otherwise by the directory of the URI stored on the
                    // event. Failures are logged and keep the previous path.
                    try
                    {
                        if (tryResolveCustomLocation != null && tryResolveCustomLocation.Value)
                        {
                            // Extract path from Context
                            if (flowEvent.Context != null)
                            {
                                string path = LogEventsController.GetPathFilenameFromContext(flowEvent.Context);

                                if (string.IsNullOrWhiteSpace(path) == false)
                                {
                                    string temporaryPath = Path.GetDirectoryName(path);

                                    if (string.IsNullOrWhiteSpace(temporaryPath) == false)
                                    {
                                        result.File.Path = temporaryPath;
                                    }
                                }
                            }
                        }
                        else
                        {
                            result.File.Path = Path.GetDirectoryName(flowEvent.EndpointUri);
                        }
                    }
                    catch (Exception ex)
                    {
                        log.Warn("Problem to get path form End Point URI", ex);
                    }
                }

                if (skipBody == false)
                {
                    result.File.Body = bodyBytesAll;
                }
                // Applied last, so editedDestination replaces any path chosen above while the file
                // name is kept.
                if (!string.IsNullOrWhiteSpace(editedDestination))
                {
                    result.File.Path = editedDestination;
                }
            }

            #region Webhook context handling

            // Webhook settings come from the ResendWebhookSettings system parameter, with
            // WebhookAuthenticationConverter reading the authentication part. When enabled, a
            // Webhook block with extracted context is attached whatever type was chosen above.
            if (flowEvent.Context != null)
            {
                var webhook = JsonConvert.DeserializeObject<ResendWebhookSettings>(SystemParameterManager.GetByKey(SystemParameterKeys.ResendWebhookSettings).Value, new JsonSerializerSettings
                { Converters = new List<JsonConverter> { new WebhookAuthenticationConverter() } });

                if (webhook != null && webhook.Enabled)
                {
                    result.Webhook = new MessageToWebhook();

                    result.Webhook.Context = new List<MessageContext>();

                    if (webhook.ExtractContextValues != null)
                    {
                        // A null ExtractContextValues is warned about and leaves an empty context
                        // list, so the type can then not switch to Webhook.
                        result.Webhook.Context = ExtractContextValues(flowEvent, webhook.ExtractContextValues);
                    }
                    else
                    {
                        log.Warn(
                            "Invalid System Parameter ResentWebhookSettings.ExtractContextValues");
                    }

                    // The case-sensitive key "EndPointUri" must come from an extraction rule; its
                    // value becomes the webhook URI and the type switches to Webhook, while the
                    // File or MSMQ settings already filled stay on the result.
                    MessageContext endPointUriInfo =
                    result.Webhook.Context.FirstOrDefault(item => item.Key == "EndPointUri");
                    if (endPointUriInfo != null)
                    {
                        result.DestinationType = MessageDestinationType.Webhook;
                        result.Webhook.Uri = endPointUriInfo.Value.ToString();

                        if (skipBody == false)
                        {
                            result.Webhook.Body = bodyBytesAll;
                        }
                    }
                }
            }

            #endregion Webhook context handling

            return result;
        }

        /// <summary>
        /// Maps an Encoding to a configured MessageEncoding by its BodyName, compared
        /// case-insensitively; Encoding.Unicode has BodyName "utf-16" and maps to
        /// MessageEncodingType.UTF16. A mapped name takes the first non-plugin entry with that id
        /// and gives null when none is configured; an unmapped name takes the UTF-8 entry, where
        /// Single throws unless exactly one such entry exists.
        /// </summary>
        private static MessageEncoding GetMessageEncodingFromEncoding(Encoding encoding,
            List<MessageEncoding> messageEncodings)
        {
            Dictionary<string, MessageEncodingType> encodings =
                new Dictionary<string, MessageEncodingType>(StringComparer.InvariantCultureIgnoreCase)
                {
                    {"utf-8", MessageEncodingType.UTF8},
                    {"utf-16", MessageEncodingType.UTF16},
                    {"us-ascii", MessageEncodingType.ASCII},
                    {"Windows-1252", MessageEncodingType.Windows1252},
                    {"iso-8859-1", MessageEncodingType.ISO8859_1},
                    {"IBM037", MessageEncodingType.EBCDIC}
                };

            MessageEncoding messageEncoding;

            if (encodings.ContainsKey(encoding.BodyName))
            {
                string bodyName = encoding.BodyName;

                messageEncoding = messageEncodings.FirstOrDefault(me =>
                    !me.PluginGUID.HasValue && me.MessageEncodingId == (int)encodings[bodyName]);
            }
            else
            {
                messageEncoding =
                messageEncodings.Single(me => me.MessageEncodingId.GetValueOrDefault() == (int)MessageEncodingType.UTF8);
                // Default : UTF8
            }

            return messageEncoding;
        }

        /// <summary>
        /// Splits a full name into the file name from GetPhysicalIdFromPath and the directory from
        /// GetPathFromFullPathFile. A failure on the directory is ignored and leaves Path as it
        /// was, while a failure on the name propagates; result.File must already be set.
        /// </summary>
        private static void SetPathAndFilename(MessageDestination result, string name)
        {
            result.File.Filename = LogEventsController.GetPhysicalIdFromPath(name);
            try
            {
                result.File.Path = LogEventsController.GetPathFromFullPathFile(name);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Reads from the stream's current position to its end through a 16384-byte buffer and
        /// returns a new array; the input is neither rewound nor closed, so callers set Position
        /// first when they need the whole stream.
        /// </summary>
        internal static byte[] ReadFully(Stream input)
        {
            byte[] buffer = new byte[16384];
            using (MemoryStream ms = new MemoryStream())
            {
                int read;
                while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    ms.Write(buffer, 0, read);
                }
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Caches the log agent found for a value id for 120 seconds under a key built from the id.
        /// A null lookup is not cached: a plain object is used for this call only, fails the
        /// LogAgent type check, and the next call queries again. Returns true only for a LogAgent
        /// whose BizTalkLogAgent is set.
        /// </summary>
        private bool IsLogAgentBizTalkLogAgent(long logAgentValueId)
        {
            string key = $"IsLogAgentBizTalkLogAgent_{logAgentValueId}";

            object result = _cache.Get<object>(key);
            if (result == null)
            {
                result = LogAgentManager.GetByLogAgentValueId(logAgentValueId);
                if (result != null)
                    _cache.Add<object>(key, result, DateTime.Now.AddSeconds(120));
                else
                    result = new object();
            }

            bool resultIsBizTalkLogAgent = false;

            if (result != null && result.GetType() == typeof(LogAgent) && ((LogAgent)result).BizTalkLogAgent != null)
            {
                resultIsBizTalkLogAgent = true;
            }
            
            return resultIsBizTalkLogAgent;
        }

        /// <summary>
        /// Repairs the message with the specified information
        /// </summary>
        /// <param name="logViewId"></param>
        /// <param name="messageDestination"></param>
        /// <returns></returns>
        [HttpPost]
        [Swagger.Net.Annotations.SwaggerResponse(HttpStatusCode.OK, Type = typeof(RequestStatus))]
        [Swagger.Net.Annotations.SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
        [Swagger.Net.Annotations.SwaggerResponse(HttpStatusCode.Unauthorized, Type = typeof(Error))]
        [Swagger.Net.Annotations.SwaggerResponse(HttpStatusCode.BadRequest, Type = typeof(Error))]
        [Swagger.Net.Annotations.SwaggerResponse(HttpStatusCode.NotFound, Type = typeof(Error))]
        [Route("Repair")]
        [GallerelAuthorization(ProtectionLevels.Authenticated)]
        public async Task<HttpResponseMessage> Repair(int logViewId, [FromBody] MessageDestination messageDestination)
        {
            // Unlike Resend, the destination is taken from the request body as sent; the event is
            // loaded only to confirm it exists, and the encoding is fixed to UTF-8 instead of
            // being detected from a body.
            try
            {
                LogAuditHelper logAuditHelper =
                    new LogAuditHelper("Web API", "MessageController Repair",
                        $"IP-address: {HttpContext.Current.Request.UserHostAddress}")
                        { CorrelationId = SequentialGuid.NewSequentialGuid() };
                logAuditHelper.StartTimer();

                HttpResponseMessage logViewIfUserHaveAccessResult = GetLogViewIfUserHaveAccess(logViewId, out LogView logView);
                if (logViewIfUserHaveAccessResult != null)
                {
                    return logViewIfUserHaveAccessResult;
                }

                // The view must grant LogView_Repair; otherwise 400 is returned before the event
                // is looked up.
                if (logView.IsPermitted(PermissionObjectTypes.LogView_Repair) == false)
                {
                    return Response_BadRequest("400", "Bad Request", $"Repair of messages is not allowed for you in this Log View");
                }

                LogDatabase logDatabase = LogDatabasesManager.GetById(messageDestination.LogDatabaseId);

                FlowEventDetailsEvent @event = LogSearchManager.FlowEvent(messageDestination.EventId, logDatabase);

                if (@event == null)
                    return this.Response_NotFound("404", "Not Found", $"No message found for Event id: {messageDestination.EventId}");

                Encoding encoding = Encoding.UTF8;

                RequestStatus result = await SendMessage(messageDestination, logAuditHelper, messageDestination.EventId, "repaired", encoding);

                return this.Response_Ok_WithEtag(CreateCollection_SingleOk(result));
            }
            catch (Exception ex)
            {
                return Response_Exception(ex, $"Repair");
            }
        }
       
        /// <summary>
        /// Dispatches by DestinationType to MessageActions. On success a non-empty comment is
        /// stored on the event and a Succeeded entry is audited; on failure a Failed entry at
        /// Warning level. type fills the wording, so "resent" gives "has been resent". Any other
        /// DestinationType, including -1, throws NotImplementedException to the caller.
        /// </summary>
        private async Task<RequestStatus> SendMessage(MessageDestination messageDestination,
            LogAuditHelper logAuditHelper, Guid eventId, string type, Encoding encoding)
        {
            RequestStatus result;

            if (messageDestination.DestinationType == MessageDestinationType.File)
            {
                result = MessageActions.SaveMessageToFile(messageDestination.File, encoding);
            }
            else if (messageDestination.DestinationType == MessageDestinationType.Msmq)
            {
                result = MessageActions.SendMessageToMSMQ(messageDestination.Msmq, encoding);
            }
            else if (messageDestination.DestinationType == MessageDestinationType.ActiveMQ)
            {
                result = MessageActions.SendMessageToActiveMq(messageDestination.ActiveMq, encoding);
            }
            else if (messageDestination.DestinationType == MessageDestinationType.Webhook)
            {
                ClientCredentialsAuth clientCredentialsAuth = null;
                BasicAuth basicAuth = null;
                // Webhook sends reload the settings on every call and pick the configured webhook
                // whose URI equals the destination URI as absolute URIs compared
                // case-insensitively; a URI string that is not absolute makes new Uri throw.
                ResendWebhookSettings webhooks = JsonConvert.DeserializeObject<ResendWebhookSettings>(SystemParameterManager.GetByKey(SystemParameterKeys.ResendWebhookSettings).Value, new JsonSerializerSettings
                { Converters = new List<JsonConverter> { new WebhookAuthenticationConverter() } });

                ResendWebhookSettings_WebHooks selectedWebHook = webhooks.Webhooks.FirstOrDefault(w =>
                Uri.Compare(new Uri(w.URI), new Uri(messageDestination.Webhook.Uri),
                    System.UriComponents.AbsoluteUri,
                    System.UriFormat.UriEscaped, System.StringComparison.OrdinalIgnoreCase) == 0);

                // If Webhook not found, log message
                if (selectedWebHook == null)
                {
                    // An unknown URI is audited as a warning and logged; it is refused only when
                    // EditableURI is false, otherwise it is sent with no authentication entry
                    // added.
                    string logMessage = $"Webhook not found from the pre-configured webhooks for uri '{messageDestination.Webhook.Uri}'";

                    LogAuditManager.Save(logAuditHelper.CreateLog(logMessage, LogAuditStatus.Warning, LogAuditLevel.Information));

                    log.Info(logMessage);

                    // Allow a Gallerel customer to refuse to use predefined webhooks from GUI. 
                    if (webhooks.EditableURI == false)
                    {
                        return new RequestStatus { StatusOk = false, Message = logMessage };                        
                    }
                }

                else
                {
                    // Authentication applies only when enabled, and only Protected credentials are
                    // decrypted and added; with Protected false no Authorization entry is added
                    // for either type.
                    if (selectedWebHook.Authentication != null && selectedWebHook.Authentication.Enabled)
                    {
                        if (selectedWebHook.Authentication.Type.Compare("client_credentials"))
                        {
                            if (selectedWebHook.Authentication.Protected)
                            {
                                clientCredentialsAuth = selectedWebHook.Authentication as ClientCredentialsAuth;
                                if (clientCredentialsAuth != null)
                                {
                                    // The secret is Base64 text of data protected with
                                    // ProtectedData in LocalMachine scope, so it decrypts only on
                                    // a machine where it was protected; the plain text is written
                                    // back onto the settings object loaded for this call.
                                    var unprotectByteArray =
                                        ProtectedData.Unprotect(Convert.FromBase64String(clientCredentialsAuth.ClientSecret), null, DataProtectionScope.LocalMachine);

                                    clientCredentialsAuth.ClientSecret = System.Text.Encoding.UTF8.GetString(unprotectByteArray);

                                    // A token is requested on every send and added as an
                                    // "Authorization" context entry with a "Bearer " prefix, which
                                    // SendMessageToWebhook receives with the rest of the context.
                                    string accesstoken = await TokenServiceHelper.GetAccessTokenAsync(clientCredentialsAuth);

                                    if (messageDestination.Webhook.Context == null)
                                    {
                                        messageDestination.Webhook.Context = new List<MessageContext>();
                                    }

                                    messageDestination.Webhook.Context.Add(new MessageContext { Key = "Authorization", Value = "Bearer " + accesstoken });
                                }
                            }                         
                        }

                        else if (selectedWebHook.Authentication.Type.Compare("basic"))
                        {
                            if (selectedWebHook.Authentication.Protected)
                            {
                                basicAuth = selectedWebHook.Authentication as BasicAuth;
                                if (basicAuth != null)
                                {
                                    var unprotectByteArray =
                                            ProtectedData.Unprotect(Convert.FromBase64String(basicAuth.Password), null, DataProtectionScope.LocalMachine);

                                    basicAuth.Password = System.Text.Encoding.UTF8.GetString(unprotectByteArray);

                                    // The decrypted credentials are turned into a token by
                                    // TokenServiceHelper and added in the same Authorization entry
                                    // with a "Basic " prefix.
                                    string basicAuthToken = TokenServiceHelper.GetABasicAuthToken(basicAuth);

                                    if (messageDestination.Webhook.Context == null)
                                    {
                                        messageDestination.Webhook.Context = new List<MessageContext>();
                                    }

                                    messageDestination.Webhook.Context.Add(new MessageContext { Key = "Authorization", Value = "Basic " + basicAuthToken });
                                }
                            }                        
                        }

                        else
                        {
                            // Any other type, as matched through the Compare extension, throws;
                            // the exception leaves SendMessage and reaches the caller's catch.
                            throw new NotImplementedException($"Webhook Authentication Type not implemented: {selectedWebHook.Authentication.Type}. Please use client_credential for authentication since it's the only option currently supported. Otherwise, you can disable authentication");
                        }
                    }                    
                }
                    
                result = await MessageActions.SendMessageToWebhook(messageDestination.Webhook);
            }
            else
            {
                throw new NotImplementedException("Destination Type not implemented");
            }

            if (result.StatusOk)
            {
                // Save comment.
                if (string.IsNullOrEmpty(messageDestination.Comment) == false)
                {
                    Gallerel.Model.Log.Comment comment = new Gallerel.Model.Log.Comment()
                    {
                        EventId = eventId,
                        Text = messageDestination.Comment
                    };

                    // Stored only after a successful send, against the event in its log database
                    // and with this request's correlation id.
                    CommentManager.Insert(comment, messageDestination.LogDatabaseId, logAuditHelper.CorrelationId);
                }
                LogAuditManager.Save(logAuditHelper.CreateLog($"Message for event '{eventId}' has been {type}. {result.Message}", LogAuditStatus.Succeeded, LogAuditLevel.Information));
            }
            else
            {
                LogAuditManager.Save(logAuditHelper.CreateLog($"Message for event '{eventId}' was not {type}. {result.Message}", LogAuditStatus.Failed, LogAuditLevel.Warning));
            }

            // Appended after auditing, so the audit text lacks it while the caller's status
            // message ends with the event id.
            result.Message += $" EventId: '{eventId}'";

            return result;
        }

        /// <summary>
        /// Maps snake_case token fields such as access_token and expires_in onto properties through
        /// JsonProperty; ExpiresIn is read as an int.
        /// </summary>
        public class TokenResponse
        {
            [JsonProperty("access_token")]
            public string AccessToken { get; set; }

            [JsonProperty("token_type")]
            public string TokenType { get; set; }

            [JsonProperty("expires_in")]
            public int ExpiresIn { get; set; }

            [JsonProperty("refresh_token")]
            public string RefreshToken { get; set; }

            [JsonProperty("scope")]
            public string Scope { get; set; }
        }

        #region GetResendWebhookSettings

        /// <summary>
        ///   Gets Webhook Resend settings.
        /// </summary>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        [HttpGet, Route("GetResendWebhookSettings")]
        [Swagger.Net.Annotations.SwaggerResponse(HttpStatusCode.OK, Type = typeof(MessageDestination))]
        [Swagger.Net.Annotations.SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
        [Swagger.Net.Annotations.SwaggerResponse(HttpStatusCode.Unauthorized, Type = typeof(Error))]
        [Swagger.Net.Annotations.SwaggerResponse(HttpStatusCode.BadRequest, Type = typeof(Error))]
        [Swagger.Net.Annotations.SwaggerResponse(HttpStatusCode.NotFound, Type = typeof(Error))]
        [GallerelAuthorization(ProtectionLevels.Authenticated)]
        public HttpResponseMessage GetResendWebhookSettings()
        {
            // Reads the webhook settings and keeps only enabled entries, ordered by Order and then
            // DisplayName.
            ResendWebhookSettings webhooks = JsonConvert.DeserializeObject<ResendWebhookSettings>(SystemParameterManager.GetByKey(SystemParameterKeys.ResendWebhookSettings).Value, new JsonSerializerSettings
            { Converters = new List<JsonConverter> { new WebhookAuthenticationConverter() } });

            // Get only enabled webhooks, sorted by order and display name.
            webhooks.Webhooks = webhooks.Webhooks.Where(item => item.Enabled).OrderBy(item => item.Order)
                .ThenBy(item => item.DisplayName).ToList();

            // Authentication is cleared on each returned webhook so no credentials, protected or
            // not, appear in the response; only this freshly deserialized copy changes, not the
            // stored system parameter.
            foreach (var webhook in webhooks.Webhooks)
            {
                webhook.Authentication = null;
            }

            return this.Response_Ok_WithEtag(CreateCollection_SingleOk(webhooks));
        }

        #endregion GetResendWebhookSettings
    }
}
