using System.Collections.Generic;
using System.Data;
using System.Linq;
using Dapper;
using Gallerel.Model.Config;

namespace IBSS.Libraries.Core
{
    /// <summary>
    /// The log points: where events of a message type pass an end point, with their metrics.
    /// </summary>
    public class LogPointManager : ConfigDatabaseManager
    {
        public LogPointManager(string connectionString, string userName) : base(connectionString, userName)
        {
        }

        /// <summary>
        /// The log points of the end point or of the message type (an id of -1 or none is not used).
        /// </summary>
        public List<LogPoint> GetByEndPointIdOrMessageTypeId(int endPointId = -1, int messageTypeId = -1)
        {
            using (var connection = Open())
                return Filled(connection, connection.Query<LogPoint>("SELECT * FROM LogPoint WHERE EndPointId = @endPointId OR MessageTypeId = @messageTypeId ORDER BY LogPointId",
                    new { endPointId, messageTypeId }).ToList());
        }

        /// <summary>
        /// The log points that own the metrics.
        /// </summary>
        public List<LogPoint> GetByMetrics(List<Metric> metrics)
        {
            using (var connection = Open())
                return Filled(connection, connection.Query<LogPoint>("SELECT * FROM LogPoint WHERE LogPointId IN (SELECT LogPointId FROM Metric WHERE MetricId IN @ids) ORDER BY LogPointId",
                    new { ids = metrics.Select(m => m.MetricId) }).ToList());
        }

        /// <summary>
        /// Each log point with its end point, message type and metrics (without values).
        /// </summary>
        private static List<LogPoint> Filled(IDbConnection connection, List<LogPoint> logPoints)
        {
            foreach (var logPoint in logPoints)
            {
                var ids = connection.QueryFirst<(int? EndPointId, int? MessageTypeId)>("SELECT EndPointId, MessageTypeId FROM LogPoint WHERE LogPointId = @id", new { id = logPoint.LogPointId });
                logPoint.EndPoint = connection.QueryFirstOrDefault<EndPoint>("SELECT EndPointId, Name, URI, DirectionId FROM EndPoint WHERE EndPointId = @EndPointId", new { ids.EndPointId });
                logPoint.MessageType = connection.QueryFirstOrDefault<MessageType>("SELECT MessageTypeId, Name FROM MessageType WHERE MessageTypeId = @MessageTypeId", new { ids.MessageTypeId });
                logPoint.Metrics = connection.Query<Metric>("SELECT * FROM Metric WHERE LogPointId = @id", new { id = logPoint.LogPointId }).ToList();
            }

            return logPoints;
        }
    }
}
