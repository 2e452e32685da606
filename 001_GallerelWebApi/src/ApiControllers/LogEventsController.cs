using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Web.Http;
using Gallerel.Model.Config;
using Gallerel.WebApi.Attributes;
using IBSS.Libraries.Common.Assemblies;
using IBSS.Libraries.Common.Generic;
using IBSS.Libraries.Models.Generic.Api.Collection_Json;
using IBSS.Libraries.Plugins.Core.MessageEncodingPlugin.Interfaces;
using Swagger.Net.Annotations;

namespace Gallerel.WebApi.ApiControllers
{
    /// <summary>
    /// Log events: the bodies of their messages (as they are, decoded with a message encoding, or
    /// encrypted for the Web Client), and where their messages came from, as file paths in their
    /// context and end points. Paths may be Windows paths, so both '\' and '/' separate their parts.
    /// </summary>
    [RoutePrefix("api/LogEvents")]
    [GallerelAuthorization(ProtectionLevels.Authenticated)]
    public class LogEventsController : BaseApiController
    {
        /// <summary>
        /// The header that names the log database the body was found in.
        /// </summary>
        internal const string LogDatabaseIdHeader = "Gallerel-LogDatabaseId";

        private static readonly char[] PathSeparators = { '\\', '/' };

        /// <summary>
        /// The context keys (the part after '#' of a namespaced key) that hold a message's file name with its path.
        /// </summary>
        private static readonly string[] FileNameContextKeys = { "FileName", "ReceivedFileName" };

        /// <summary>
        /// The file name part of a path, e.g. "order.xml" of "C:\In\order.xml"; empty for none.
        /// </summary>
        public static string GetPhysicalIdFromPath(string path)
        {
            path = path ?? string.Empty;
            return path.Substring(path.LastIndexOfAny(PathSeparators) + 1);
        }

        /// <summary>
        /// The folder part of a path, e.g. "C:\In" of "C:\In\order.xml"; throws when the path has none.
        /// </summary>
        public static string GetPathFromFullPathFile(string path)
        {
            int separator = path.LastIndexOfAny(PathSeparators);
            if (separator < 0)
                throw new ArgumentException($"'{path}' holds no folder", nameof(path));

            return path.Substring(0, separator);
        }

        /// <summary>
        /// The first file name with its path that the context holds, or null.
        /// </summary>
        public static string GetPathFilenameFromContext(Dictionary<string, object> context)
        {
            return context
                .Where(pair => FileNameContextKeys.Contains(pair.Key.Substring(pair.Key.LastIndexOf('#') + 1), StringComparer.OrdinalIgnoreCase))
                .Select(pair => $"{pair.Value}")
                .FirstOrDefault(value => !string.IsNullOrWhiteSpace(value));
        }

        /// <summary>
        /// The body (bodyId: 0 the first) of the event's message, or of the message, as a file named
        /// as in its context; logDatabaseId "null" looks in every available log database, newest first.
        /// With messageEncodingId the body is decoded with that encoding and sent as UTF-8.
        /// </summary>
        [Route("Body")]
        [HttpGet]
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(Stream))]
        [SwaggerResponse(HttpStatusCode.NotFound, Type = typeof(Error))]
        public HttpResponseMessage Body(int logViewId, string logDatabaseId, Guid? eventId = null, Guid? messageId = null, int bodyId = 0, int? messageEncodingId = null)
        {
            return BodyResponse(logViewId, logDatabaseId, eventId, messageId, bodyId, messageEncodingId, null);
        }

        /// <summary>
        /// As Body, encrypted (StreamCryptography) with the message id in N format as key, for the Web
        /// Client to show with the stylesheet.
        /// </summary>
        [Route("BodySafe")]
        [HttpGet]
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(Stream))]
        [SwaggerResponse(HttpStatusCode.NotFound, Type = typeof(Error))]
        public HttpResponseMessage BodySafe(int logViewId, string logDatabaseId, int stylesheetId, Guid? eventId = null, Guid? messageId = null, int bodyId = 0, int? messageEncodingId = null)
        {
            return BodyResponse(logViewId, logDatabaseId, eventId, messageId, bodyId, messageEncodingId, stylesheetId);
        }

        private HttpResponseMessage BodyResponse(int logViewId, string logDatabaseId, Guid? eventId, Guid? messageId, int bodyId, int? messageEncodingId, int? stylesheetId)
        {
            try
            {
                var refused = GetLogViewIfUserHaveAccess(logViewId, out LogView _);
                if (refused != null)
                    return refused;

                if (eventId.HasValue == messageId.HasValue)
                    return Response_BadRequest("400", "Bad Request", "Give either eventId or messageId");

                if (stylesheetId.HasValue && StylesheetManager.GetById(stylesheetId.Value) == null)
                    return Response_NotFound("404", "Not Found", $"No stylesheet with id {stylesheetId}");

                List<LogDatabase> logDatabases;
                if (string.IsNullOrEmpty(logDatabaseId) || logDatabaseId == "null")
                    logDatabases = LogDatabasesManager.GetAll().Where(LogDatabasesManager.IsAvailable).OrderByDescending(d => d.StartDate).ToList();
                else if (int.TryParse(logDatabaseId, out int id))
                    logDatabases = new[] { LogDatabasesManager.GetById(id) }.Where(d => d != null && !d.IsDeleted && LogDatabasesManager.IsAvailable(d)).ToList();
                else
                    return Response_BadRequest("400", "Bad Request", "logDatabaseId must be a log database id or null");

                foreach (var logDatabase in logDatabases)
                {
                    Guid? messageGuid = messageId ?? MessageManager.GetMessageGuid(eventId.Value, logDatabase);
                    var body = messageGuid.HasValue ? MessageManager.GetMessageBody(messageGuid.Value, logDatabase, bodyId) : null;
                    if (body == null)
                        continue;

                    string fileName = GetPhysicalIdFromPath(GetPathFilenameFromContext(MessageManager.GetMessageContext(messageGuid.Value, logDatabase)));
                    string contentType = string.IsNullOrEmpty(body.Item2) ? "application/octet-stream" : body.Item2;
                    byte[] content = body.Item1;

                    if (messageEncodingId.HasValue)
                    {
                        var decoded = Decode(content, messageEncodingId.Value);
                        if (decoded == null)
                            return Response_NotFound("404", "Not Found", $"No message encoding with id {messageEncodingId}");

                        content = decoded;
                        contentType = contentType.Split(';')[0] + "; charset=utf-8";
                    }

                    Stream stream = new MemoryStream(content);
                    if (stylesheetId.HasValue)
                        stream = stream.Encrypt(messageGuid.Value.ToString("N"));

                    var response = Response_File(stream, null, string.IsNullOrEmpty(fileName) ? messageGuid.Value.ToString() : fileName);
                    if (System.Net.Http.Headers.MediaTypeHeaderValue.TryParse(contentType, out var mediaType))
                        response.Content.Headers.ContentType = mediaType;
                    response.Headers.Add(LogDatabaseIdHeader, logDatabase.LogDatabaseId.ToString());
                    return response;
                }

                return Response_NotFound("404", "Not Found", $"No body {bodyId} of the {(eventId.HasValue ? $"event {eventId}" : $"message {messageId}")} in the log databases");
            }
            catch (Exception e)
            {
                return Response_Exception(e, "Could not get the body");
            }
        }

        /// <summary>
        /// The text of the body in the message encoding (a predefined one, or a plugin's), as UTF-8;
        /// null when there is no such encoding.
        /// </summary>
        private byte[] Decode(byte[] body, int messageEncodingId)
        {
            var messageEncoding = MessageEncodingManager.GetById(messageEncodingId);
            if (messageEncoding == null || messageEncoding.IsDeleted)
                return null;

            if (!messageEncoding.PluginGUID.HasValue)
                return Encoding.UTF8.GetBytes(Encoding.GetEncoding(messageEncoding.Name).GetString(body));

            var plugin = Plugins.GetPluginsSafe<IMessageEncodingPluginBase>(GetAssemblyPluginDirectory, out _, "*.dll").FirstOrDefault(p => p.PluginGUID == messageEncoding.PluginGUID);
            return plugin == null ? null : Encoding.UTF8.GetBytes(plugin.Decode(body));
        }
    }
}
