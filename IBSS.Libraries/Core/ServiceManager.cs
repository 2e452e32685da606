/*
 * Reads and writes services through the RepositoryItemManager base, adding service-specific
 * filters, lookups and relation handling. The public count and list methods go through Count and
 * Get. Those build extra WHERE conditions in Where and pass them, together with one shared
 * DynamicParameters object, to the base CountItems or GetItems. The light lookups query Service
 * rows directly on their own connection and skip Fill, while GetAllServiceRelations runs Fill to
 * attach each service's system and transport contracts. SaveRelations rewrites the ServiceRelation
 * pairs of a saved service.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Dapper;
using Gallerel.Model.Config;
using Gallerel.Model.Config.Types;

namespace IBSS.Libraries.Core
{
    /// <summary>
    /// The services of the repository: each belongs to a system, sends or receives, and is related to
    /// the services it exchanges messages with.
    /// </summary>
    public class ServiceManager : RepositoryItemManager<Service>
    {
        public ServiceManager(string connectionString, string userName) : base(connectionString, userName)
        {
        }

        protected override string Table => "Service";

        protected override string IdColumn => "ServiceId";

        protected override string[] OrderColumns => new[] { "Name", "Description", "Direction" };

        protected override CustomMetaDataRepositoryTypes RepositoryType => CustomMetaDataRepositoryTypes.Services;

        protected override ConfigItemTypes ItemType => ConfigItemTypes.Service;

        protected override string RelatedTo(ConfigItemTypes type)
        {
            switch (type)
            {
                case ConfigItemTypes.System: return "SystemId = @relatedId";
                case ConfigItemTypes.Contract: return "ServiceId IN (SELECT ServiceId FROM Contract WHERE ContractId = @relatedId)";
                case ConfigItemTypes.Integration: return "ServiceId IN (SELECT ServiceId FROM ServiceInIntegration WHERE IntegrationId = @relatedId)";
                default: return null;
            }
        }

        /// <summary>
        /// The All methods pass true to include deleted services, and the Active ones pass false.
        /// </summary>
        public int CountAll(string filter, Direction? direction, int? systemId, List<CustomMetaDataFilter> customMetaDataFilters, bool matchNameOnly = false) =>
            Count(true, filter, direction, systemId, customMetaDataFilters, matchNameOnly);

        public int CountAllActive(string filter, Direction? direction, int? systemId, List<CustomMetaDataFilter> customMetaDataFilters, bool matchNameOnly = false) =>
            Count(false, filter, direction, systemId, customMetaDataFilters, matchNameOnly);

        public IEnumerable<Service> GetAll(int numberOfItems, int page, string filter, string orderBy, Direction? direction = null, int? systemId = null,
            List<CustomMetaDataFilter> customMetaDataFilters = null, bool matchNameOnly = false) =>
            Get(true, numberOfItems, page, filter, orderBy, direction, systemId, customMetaDataFilters, matchNameOnly);

        public IEnumerable<Service> GetAllActive(int numberOfItems, int page, string filter, string orderBy, Direction? direction, int? systemId,
            List<CustomMetaDataFilter> customMetaDataFilters, bool matchNameOnly) =>
            Get(false, numberOfItems, page, filter, orderBy, direction, systemId, customMetaDataFilters, matchNameOnly);

        /// <summary>
        /// The services with the ids, with or without the deleted ones, without their relations.
        /// </summary>
        public List<Service> GetLightByServiceIds(List<int> serviceIds, bool includeDeleted)
        {
            // Dapper expands IN @serviceIds into one parameter per id; with includeDeleted true,
            // the OR lets every row pass the IsDeleted test.
            using (var connection = Open())
                return connection.Query<Service>("SELECT * FROM Service WHERE ServiceId IN @serviceIds AND (IsDeleted = 0 OR @includeDeleted) ORDER BY Name", new { serviceIds, includeDeleted }).ToList();
        }

        /// <summary>
        /// The services (not deleted) that use the end point, without their relations.
        /// </summary>
        public List<Service> GetAllLightByEndPointId(int endPointId)
        {
            // Returns only services that are not deleted and are linked through EndPointInService,
            // sorted by name.
            using (var connection = Open())
                return connection.Query<Service>("SELECT s.* FROM Service s JOIN EndPointInService l ON l.ServiceId = s.ServiceId WHERE l.EndPointId = @endPointId AND s.IsDeleted = 0 ORDER BY s.Name", new { endPointId }).ToList();
        }

        /// <summary>
        /// The services (not deleted) related to the service: those of its own system when
        /// withinSystem, those of other systems when not, all of them when it is null.
        /// </summary>
        public List<Service> GetAllServiceRelations(Service service, bool? withinSystem)
        {
            using (var connection = Open())
            {
                // A relation is a single ServiceRelation row, so the join matches the service on
                // either side and returns the other one. The IS comparison treats two nulls as
                // equal and yields 1 or 0, which is then compared with withinSystem. For a service
                // in system 5, a related service in system 5 gives 1 and passes only for true or
                // null, and two services without a system count as the same system.
                var related = connection.Query<Service>(
                    "SELECT s.* FROM Service s JOIN ServiceRelation r ON (r.ServiceId = @id AND r.RelatedServiceId = s.ServiceId) OR (r.RelatedServiceId = @id AND r.ServiceId = s.ServiceId) " +
                    "WHERE s.IsDeleted = 0 AND (@withinSystem IS NULL OR (s.SystemId IS (SELECT SystemId FROM Service WHERE ServiceId = @id)) = @withinSystem) ORDER BY s.Name",
                    new { id = service.ServiceId, withinSystem }).ToList();
                // Fill runs on the same connection before it is disposed.
                Fill(connection, related);
                return related;
            }
        }

        protected override void Fill(IDbConnection connection, List<Service> items)
        {
            foreach (var item in items)
            {
                // QueryFirstOrDefault leaves System null for a service that has no system; only
                // the system's id, name and deleted flag are loaded.
                item.System = connection.QueryFirstOrDefault<Gallerel.Model.Config.System>(
                    "SELECT y.SystemId, y.Name, y.IsDeleted FROM System y JOIN Service s ON s.SystemId = y.SystemId WHERE s.ServiceId = @id", new { id = item.ServiceId });
                item.TransportContracts = connection.Query<TransportContract>("SELECT * FROM TransportContract WHERE ServiceId = @id", new { id = item.ServiceId }).ToList();
            }
        }

        /// <summary>
        /// The relations are the services of ServiceRelationsInbound and ServiceRelationsOutbound.
        /// </summary>
        protected override void SaveRelations(IDbConnection connection, Service item, int id)
        {
            // When both lists are null the stored relations stay as they are; an empty list on one
            // side with the other null clears them all.
            if (item.ServiceRelationsInbound == null && item.ServiceRelationsOutbound == null)
                return;

            // Rows in both directions are deleted, so this also removes relations that other
            // services stored with this one as RelatedServiceId.
            connection.Execute("DELETE FROM ServiceRelation WHERE ServiceId = @id OR RelatedServiceId = @id", new { id });
            // Inbound and outbound services are merged and all written with this service as
            // ServiceId, so the row does not record the direction; entries without an id, the
            // service itself and duplicate ids are dropped.
            var related = (item.ServiceRelationsInbound ?? new List<Service>()).Concat(item.ServiceRelationsOutbound ?? new List<Service>())
                .Where(s => s.ServiceId.HasValue && s.ServiceId != id).Select(s => s.ServiceId.Value).Distinct();
            connection.Execute("INSERT INTO ServiceRelation (ServiceId, RelatedServiceId) VALUES (@id, @relatedId)", related.Select(relatedId => new { id, relatedId }));
        }

        /// <summary>
        /// The base Conditions gets the filter only in name-only mode, and the callers pass the
        /// filter to the base query only in the other mode, so the filter is applied exactly once
        /// either way.
        /// </summary>
        private List<string> Where(string filter, Direction? direction, int? systemId, List<CustomMetaDataFilter> customMetaDataFilters, bool matchNameOnly, DynamicParameters parameters)
        {
            var where = Conditions(matchNameOnly ? filter : null, customMetaDataFilters, matchNameOnly, parameters);
            // Both parameters are added even when null so the statement can always bind them; the
            // conditions that use them are added only when a value is given.
            parameters.Add("direction", direction);
            parameters.Add("systemId", systemId);
            if (direction.HasValue) where.Add("Direction = @direction");
            if (systemId.HasValue) where.Add("SystemId = @systemId");
            return where;
        }

        private int Count(bool includeDeleted, string filter, Direction? direction, int? systemId, List<CustomMetaDataFilter> customMetaDataFilters, bool matchNameOnly)
        {
            var parameters = new DynamicParameters();
            // Where fills the same DynamicParameters object that CountItems receives, so the
            // conditions and their values travel together.
            return CountItems(includeDeleted, matchNameOnly ? null : filter, Where(filter, direction, systemId, customMetaDataFilters, matchNameOnly, parameters), parameters);
        }

        private List<Service> Get(bool includeDeleted, int numberOfItems, int page, string filter, string orderBy, Direction? direction, int? systemId,
            List<CustomMetaDataFilter> customMetaDataFilters, bool matchNameOnly)
        {
            var parameters = new DynamicParameters();
            // Works like Count but returns one page of services, with orderBy passed on to the
            // base.
            return GetItems(includeDeleted, numberOfItems, page, matchNameOnly ? null : filter, orderBy, Where(filter, direction, systemId, customMetaDataFilters, matchNameOnly, parameters), parameters);
        }
    }
}
