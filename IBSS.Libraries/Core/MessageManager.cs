using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Dapper;
using Gallerel.Model.Config;

namespace IBSS.Libraries.Core
{
    /// <summary>
    /// The messages of the events in the log databases: their context values and bodies, known by
    /// the events' MessageGuid.
    /// </summary>
    public class MessageManager : ConfigDatabaseManager
    {
        public MessageManager(string connectionString, string userName) : base(connectionString, userName)
        {
        }

        public Dictionary<string, object> GetMessageContext(Guid messageGuid, LogDatabase logDatabase)
        {
            using (var connection = LogDatabasesManager.OpenLog(logDatabase))
            {
                var context = new Dictionary<string, object>();
                foreach (var (key, value) in connection.Query<(string, string)>("SELECT ContextKey, Value FROM ContextValue WHERE MessageGuid = @messageGuid", new { messageGuid }))
                {
                    context[key] = value;
                }

                return context;
            }
        }

        /// <summary>
        /// The message's body number bodyId (0 the first) with its content type, or null when the
        /// log database holds no such body.
        /// </summary>
        public Tuple<byte[], string> GetMessageBody(Guid messageGuid, LogDatabase logDatabase, int bodyId)
        {
            using (var connection = LogDatabasesManager.OpenLog(logDatabase))
            {
                var body = connection.Query<(byte[] Body, string ContentType)>("SELECT Body, ContentType FROM MessageBody WHERE MessageGuid = @messageGuid ORDER BY rowid LIMIT 1 OFFSET @bodyId",
                    new { messageGuid, bodyId }).FirstOrDefault();
                return body.Body == null ? null : Tuple.Create(body.Body, body.ContentType);
            }
        }

        /// <summary>
        /// The message of the event (not deleted), or null.
        /// </summary>
        public Guid? GetMessageGuid(Guid eventId, LogDatabase logDatabase)
        {
            using (var connection = LogDatabasesManager.OpenLog(logDatabase))
                return connection.ExecuteScalar<Guid?>("SELECT MessageGuid FROM Event WHERE EventId = @eventId AND IsDeleted = 0", new { eventId });
        }

        /// <summary>
        /// A reader of the message body, or null when the message has none.
        /// </summary>
        public StreamReader GetMessageBodyStream(Guid messageGuid, LogDatabase logDatabase)
        {
            using (var connection = LogDatabasesManager.OpenLog(logDatabase))
            {
                byte[] body = connection.Query<byte[]>("SELECT Body FROM MessageBody WHERE MessageGuid = @messageGuid", new { messageGuid }).FirstOrDefault();
                return body == null ? null : new StreamReader(new MemoryStream(body));
            }
        }
    }
}
