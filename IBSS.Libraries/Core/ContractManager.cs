/*
 * Reads and writes contracts, each tied to a system and a service, on top of the shared item
 * manager. The public counts and pages build extra conditions in Where and pass them, with one
 * shared parameter set, to CountItems or GetItems. Every contract read goes through Fill, which
 * attaches the system, the service and the transport contract with further queries per contract.
 * On save, the contract row is written first and the transport contract afterwards in
 * SaveRelations, keyed by the new or existing contract id.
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
    /// The contracts of the repository: a contract joins a system and a service.
    /// </summary>
    public class ContractManager : RepositoryItemManager<Contract>
    {
        public ContractManager(string connectionString, string userName) : base(connectionString, userName)
        {
        }

        protected override string Table => "Contract";

        protected override string IdColumn => "ContractId";

        protected override CustomMetaDataRepositoryTypes RepositoryType => CustomMetaDataRepositoryTypes.Contracts;

        protected override ConfigItemTypes ItemType => ConfigItemTypes.Contract;

        protected override string RelatedTo(ConfigItemTypes type)
        {
            switch (type)
            {
                case ConfigItemTypes.System: return "SystemId = @relatedId";
                case ConfigItemTypes.Service: return "ServiceId = @relatedId";
                case ConfigItemTypes.Integration: return "ContractId IN (SELECT ContractId FROM ContractInIntegration WHERE IntegrationId = @relatedId)";
                default: return null;
            }
        }

        /// <summary>
        /// The CountAll variants pass true and so count deleted contracts too; the CountAllActive
        /// ones pass false and leave out rows with IsDeleted set.
        /// </summary>
        public int CountAll() => CountAll(null, null, null, null);

        public int CountAll(string filter, int? systemId, int? serviceId, List<CustomMetaDataFilter> customMetaDataFilters) => Count(true, filter, systemId, serviceId, customMetaDataFilters);

        public int CountAllActive() => CountAllActive(null, null, null, null);

        public int CountAllActive(string filter, int? systemId, int? serviceId, List<CustomMetaDataFilter> customMetaDataFilters) => Count(false, filter, systemId, serviceId, customMetaDataFilters);

        public IEnumerable<Contract> GetAll() => GetAll(-1, -1, null, null, null, null, null);

        public IEnumerable<Contract> GetAll(int numberOfItems, int page, string filter, string orderBy, int? systemId, int? serviceId, List<CustomMetaDataFilter> customMetaDataFilters) =>
            Get(true, numberOfItems, page, filter, orderBy, systemId, serviceId, customMetaDataFilters);

        public IEnumerable<Contract> GetAllActive(int numberOfItems, int page, string filter, string orderBy, int? systemId, int? serviceId, List<CustomMetaDataFilter> customMetaDataFilters) =>
            Get(false, numberOfItems, page, filter, orderBy, systemId, serviceId, customMetaDataFilters);

        /// <summary>
        /// The contracts (not deleted) of the service, with their system and service.
        /// </summary>
        public List<Contract> GetLightByService(int serviceId) => Get(false, -1, -1, null, null, null, serviceId, null);

        /// <summary>
        /// Runs four queries per contract, so a page of N contracts costs 4N extra queries. The
        /// system and service ids are read again from the Contract row and used to load each with
        /// only a few columns. A missing system or service, or no transport contract, leaves that
        /// property null.
        /// </summary>
        protected override void Fill(IDbConnection connection, List<Contract> items)
        {
            foreach (var item in items)
            {
                // QueryFirst throws when no Contract row has the id; the items were just read from
                // that table, so the row is expected to exist.
                var ids = connection.QueryFirst<(int? SystemId, int? ServiceId)>("SELECT SystemId, ServiceId FROM Contract WHERE ContractId = @id", new { id = item.ContractId });
                item.System = connection.QueryFirstOrDefault<Gallerel.Model.Config.System>("SELECT SystemId, Name, IsDeleted FROM System WHERE SystemId = @SystemId", new { ids.SystemId });
                item.Service = connection.QueryFirstOrDefault<Service>("SELECT ServiceId, Name, Direction, IsDeleted FROM Service WHERE ServiceId = @ServiceId", new { ids.ServiceId });
                item.TransportContract = connection.QueryFirstOrDefault<TransportContract>("SELECT * FROM TransportContract WHERE ContractId = @id", new { id = item.ContractId });
            }
        }

        /// <summary>
        /// The contract's transport contract, with the contract's service.
        /// </summary>
        protected override void SaveRelations(IDbConnection connection, Contract item, int id)
        {
            var transportContract = item.TransportContract;
            // Without a transport contract on the item nothing is written, and an existing
            // TransportContract row is left unchanged.
            if (transportContract == null)
                return;

            // The transport contract takes the contract's service, or null when the contract has
            // none. The member names supply the @Name, @Description, @serviceId, @id, @user and
            // @now parameters for both statements below.
            var row = new { transportContract.Name, transportContract.Description, serviceId = item.Service?.ServiceId, id, user = UserName, now = System.DateTime.UtcNow };

            // Update or insert keyed on ContractId: an existing row gets Changed stamps and keeps
            // its Created ones, while a new row gets Created stamps.
            if (connection.ExecuteScalar<int>("SELECT COUNT(*) FROM TransportContract WHERE ContractId = @id", new { id }) > 0)
                connection.Execute("UPDATE TransportContract SET Name = @Name, Description = @Description, ServiceId = @serviceId, ChangedBy = @user, Changed = @now WHERE ContractId = @id", row);
            else
                connection.Execute("INSERT INTO TransportContract (Name, Description, ServiceId, ContractId, CreatedBy, Created) VALUES (@Name, @Description, @serviceId, @id, @user, @now)", row);
        }

        private int Count(bool includeDeleted, string filter, int? systemId, int? serviceId, List<CustomMetaDataFilter> customMetaDataFilters)
        {
            var parameters = new DynamicParameters();
            return CountItems(includeDeleted, filter, Where(systemId, serviceId, customMetaDataFilters, parameters), parameters);
        }

        /// <summary>
        /// Same parameter sharing as Count, so the values Where adds reach the page query and Fill
        /// runs on the result.
        /// </summary>
        private List<Contract> Get(bool includeDeleted, int numberOfItems, int page, string filter, string orderBy, int? systemId, int? serviceId, List<CustomMetaDataFilter> customMetaDataFilters)
        {
            var parameters = new DynamicParameters();
            return GetItems(includeDeleted, numberOfItems, page, filter, orderBy, Where(systemId, serviceId, customMetaDataFilters, parameters), parameters);
        }

        private List<string> Where(int? systemId, int? serviceId, List<CustomMetaDataFilter> customMetaDataFilters, DynamicParameters parameters)
        {
            var where = Conditions(null, customMetaDataFilters, false, parameters);
            parameters.Add("systemId", systemId);
            parameters.Add("serviceId", serviceId);
            if (systemId.HasValue) where.Add("SystemId = @systemId");
            if (serviceId.HasValue) where.Add("ServiceId = @serviceId");
            return where;
        }
    }
}
