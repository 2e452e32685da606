/*
 * Manages EndPoint rows through RepositoryItemManager. It supplies the table, id, filter and order
 * columns, plus the repository and item types that tie end points to custom metadata. A condition
 * on EndPointInService serves both RelatedTo and the service lookups. Counts and pages add the
 * direction, type, log agent and custom metadata conditions built by Where. Fill attaches each end
 * point's type, log agent and default message type.
 */
using System.Collections.Generic;
using System.Data;
using Dapper;
using Gallerel.Model.Config;
using Gallerel.Model.Config.Types;

namespace IBSS.Libraries.Core
{
    /// <summary>
    /// The end points of the repository: where services send or receive messages, of an end point
    /// type and logged by a log agent. An end point is unique by name, URI, direction, type and agent.
    /// </summary>
    public class EndPointManager : RepositoryItemManager<EndPoint>
    {
        private const string OfService = "EndPointId IN (SELECT EndPointId FROM EndPointInService WHERE ServiceId = @relatedId)";

        public EndPointManager(string connectionString, string userName) : base(connectionString, userName)
        {
        }

        protected override string Table => "EndPoint";

        protected override string IdColumn => "EndPointId";

        protected override string[] FilterColumns => new[] { "Name", "Description", "URI" };

        protected override string[] OrderColumns => new[] { "Name", "Description", "URI", "DirectionId" };

        protected override CustomMetaDataRepositoryTypes RepositoryType => CustomMetaDataRepositoryTypes.EndPoints;

        protected override ConfigItemTypes ItemType => ConfigItemTypes.EndPoint;

        /// <summary>
        /// Only services relate to end points here; every other type gets null.
        /// </summary>
        protected override string RelatedTo(ConfigItemTypes type) => type == ConfigItemTypes.Service ? OfService : null;

        /// <summary>
        /// Passing true includes deleted end points; the Active variant passes false.
        /// </summary>
        public List<EndPoint> GetAllByServiceId(int serviceId) => GetItems(true, -1, -1, null, null, new List<string> { OfService }, new DynamicParameters(new { relatedId = serviceId }));

        public List<EndPoint> GetAllActiveByServiceId(int serviceId) => GetItems(false, -1, -1, null, null, new List<string> { OfService }, new DynamicParameters(new { relatedId = serviceId }));

        /// <summary>
        /// Every end point, the deleted ones included.
        /// </summary>
        public List<EndPoint> GetAll() => GetItems(true, -1, -1, null, null);

        public int CountAll(string filter, Direction? direction, EndPointType endPointType, LogAgent logAgent, List<CustomMetaDataFilter> customMetaDataFilters) =>
            CountItems(true, filter, Where(direction, endPointType, logAgent, customMetaDataFilters, out var parameters), parameters);

        public int CountAllActive(string filter, Direction? direction, EndPointType endPointType, LogAgent logAgent, List<CustomMetaDataFilter> customMetaDataFilters) =>
            CountItems(false, filter, Where(direction, endPointType, logAgent, customMetaDataFilters, out var parameters), parameters);

        public IEnumerable<EndPoint> GetAll(int numberOfItems, int page, string filter, Direction? direction, EndPointType endPointType, LogAgent logAgent,
            List<CustomMetaDataFilter> customMetaDataFilters, string orderBy) =>
            GetItems(true, numberOfItems, page, filter, orderBy, Where(direction, endPointType, logAgent, customMetaDataFilters, out var parameters), parameters);

        public IEnumerable<EndPoint> GetAllActive(int numberOfItems, int page, string filter, Direction? direction, EndPointType endPointType, LogAgent logAgent,
            List<CustomMetaDataFilter> customMetaDataFilters, string orderBy) =>
            GetItems(false, numberOfItems, page, filter, orderBy, Where(direction, endPointType, logAgent, customMetaDataFilters, out var parameters), parameters);

        /// <summary>
        /// The end point with the name, URI (any case), direction, type and log agent, or null.
        /// </summary>
        public EndPoint GetByNameUriDirectionTypeAgent(string name, string uri, Direction direction, int endPointTypeId, int? logAgentId) =>
            Get("Name = @name COLLATE NOCASE AND URI IS @uri COLLATE NOCASE AND DirectionId = @direction AND EndPointTypeId = @endPointTypeId AND LogAgentId IS @logAgentId",
                new { name, uri, direction, endPointTypeId, logAgentId });

        private List<string> Where(Direction? direction, EndPointType endPointType, LogAgent logAgent, List<CustomMetaDataFilter> customMetaDataFilters, out DynamicParameters parameters)
        {
            // All three parameters are always bound, but a condition is added only for the filters
            // that are set.
            parameters = new DynamicParameters(new { direction, endPointTypeId = endPointType?.EndPointTypeId, logAgentId = logAgent?.LogAgentId });
            // Passes the parameters so the custom metadata conditions can add their own to them.
            var where = Conditions(null, customMetaDataFilters, false, parameters);
            if (direction.HasValue) where.Add("DirectionId = @direction");
            if (endPointType != null) where.Add("EndPointTypeId = @endPointTypeId");
            if (logAgent != null) where.Add("LogAgentId = @logAgentId");
            return where;
        }

        /// <summary>
        /// Each end point with its type, log agent and default message type.
        /// </summary>
        protected override void Fill(IDbConnection connection, List<EndPoint> items)
        {
            foreach (var item in items)
            {
                // Reads the foreign key ids from the row, since the model holds objects;
                // QueryFirst throws if the row is gone.
                var ids = connection.QueryFirst<(int? EndPointTypeId, int? LogAgentId, int? DefaultMessageTypeId)>(
                    "SELECT EndPointTypeId, LogAgentId, DefaultMessageTypeId FROM EndPoint WHERE EndPointId = @id", new { id = item.EndPointId });
                // A null id binds as NULL, and = NULL matches no row, so the reference stays null.
                item.EndPointType = connection.QueryFirstOrDefault<EndPointType>("SELECT * FROM EndPointType WHERE EndPointTypeId = @EndPointTypeId", new { ids.EndPointTypeId });
                item.LogAgent = connection.QueryFirstOrDefault<LogAgent>("SELECT * FROM LogAgent WHERE LogAgentId = @LogAgentId", new { ids.LogAgentId });
                // Only MessageTypeId and Name are loaded; the default message type's other
                // properties stay at their defaults.
                item.DefaultMessageType = connection.QueryFirstOrDefault<MessageType>("SELECT MessageTypeId, Name FROM MessageType WHERE MessageTypeId = @DefaultMessageTypeId", new { ids.DefaultMessageTypeId });
            }
        }
    }
}
