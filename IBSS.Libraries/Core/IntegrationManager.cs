/*
 * Manages integrations in the configuration repository, along with the link tables that tie them
 * to services and contracts. Lookups by system or service pass a SQL condition and its parameter
 * to the base count and page methods. RelatedTo hands the same conditions to the base with the
 * parameter renamed to @relatedId. Saving replaces the link rows from the item's lists, and
 * reading with parts fills each integration's services and contracts with one pair of queries per
 * integration.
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
    /// The integrations: the services and contracts that make up one flow of messages.
    /// </summary>
    public class IntegrationManager : RepositoryItemManager<Integration>
    {
        private const string OfSystem = "(IntegrationId IN (SELECT l.IntegrationId FROM ServiceInIntegration l JOIN Service s ON s.ServiceId = l.ServiceId WHERE s.SystemId = @systemId)" +
            " OR IntegrationId IN (SELECT l.IntegrationId FROM ContractInIntegration l JOIN Contract c ON c.ContractId = l.ContractId WHERE c.SystemId = @systemId))";

        private const string OfService = "IntegrationId IN (SELECT IntegrationId FROM ServiceInIntegration WHERE ServiceId = @serviceId)";

        public IntegrationManager(string connectionString, string userName) : base(connectionString, userName)
        {
        }

        protected override string Table => "Integration";

        protected override string IdColumn => "IntegrationId";

        protected override CustomMetaDataRepositoryTypes RepositoryType => CustomMetaDataRepositoryTypes.Integrations;

        protected override ConfigItemTypes ItemType => ConfigItemTypes.Integration;

        protected override string RelatedTo(ConfigItemTypes type)
        {
            switch (type)
            {
                case ConfigItemTypes.System: return OfSystem.Replace("@systemId", "@relatedId");
                case ConfigItemTypes.Service: return OfService.Replace("@serviceId", "@relatedId");
                default: return null;
            }
        }

        /// <summary>
        /// Every integration that is not deleted, with its services and contracts.
        /// </summary>
        public IEnumerable<Integration> GetAll() => WithParts(GetItems(false, -1, -1, null, null));

        /// <summary>
        /// The integration, with its services and contracts when withParts; null when there is none.
        /// </summary>
        public Integration GetById(int id, bool withParts)
        {
            var integration = GetById(id);
            // A missing integration or withParts false returns the base result unchanged;
            // otherwise the one-element list is filled and its single item, the same object, is
            // returned.
            return integration == null || !withParts ? integration : WithParts(new List<Integration> { integration }).Single();
        }

        public int CountAllBySystemId(int systemId, string filter) => CountItems(true, filter, new List<string> { OfSystem }, new DynamicParameters(new { systemId }));

        public int CountActiveBySystemId(int systemId, string filter) => CountItems(false, filter, new List<string> { OfSystem }, new DynamicParameters(new { systemId }));

        /// <summary>
        /// These come straight from the base paging without WithParts, so Services and Contracts
        /// are not loaded here.
        /// </summary>
        public List<Integration> GetLightBySystemId(int systemId, int numberOfItems, int page, string filter, string orderBy) =>
            GetItems(true, numberOfItems, page, filter, orderBy, new List<string> { OfSystem }, new DynamicParameters(new { systemId }));

        public List<Integration> GetActiveLightBySystemId(int systemId, int numberOfItems, int page, string filter, string orderBy) =>
            GetItems(false, numberOfItems, page, filter, orderBy, new List<string> { OfSystem }, new DynamicParameters(new { systemId }));

        public int CountAllByServiceId(int serviceId, string filter) => CountItems(true, filter, new List<string> { OfService }, new DynamicParameters(new { serviceId }));

        public int CountActiveByServiceId(int serviceId, string filter) => CountItems(false, filter, new List<string> { OfService }, new DynamicParameters(new { serviceId }));

        public IList<Integration> GetByServiceId(int serviceId, int numberOfItems, int page, string filter) =>
            GetItems(true, numberOfItems, page, filter, null, new List<string> { OfService }, new DynamicParameters(new { serviceId }));

        public IList<Integration> GetActiveByServiceId(int serviceId, int numberOfItems, int page, string filter) =>
            GetItems(false, numberOfItems, page, filter, null, new List<string> { OfService }, new DynamicParameters(new { serviceId }));

        /// <summary>
        /// Passing -1 for count and page, as GetAll does, asks the base for every matching row
        /// rather than one page.
        /// </summary>
        public List<Integration> GetAllByServiceId(int serviceId) => GetItems(false, -1, -1, null, null, new List<string> { OfService }, new DynamicParameters(new { serviceId }));

        protected override void SaveRelations(IDbConnection connection, Integration item, int id)
        {
            // A null list leaves the links as they are, while an empty list deletes them all.
            // Dapper runs the insert once per element of the sequence, after items without an id
            // are skipped and duplicates collapsed so each pair goes in once.
            if (item.Services != null)
            {
                connection.Execute("DELETE FROM ServiceInIntegration WHERE IntegrationId = @id", new { id });
                connection.Execute("INSERT INTO ServiceInIntegration (IntegrationId, ServiceId) VALUES (@id, @serviceId)",
                    item.Services.Where(s => s.ServiceId.HasValue).Select(s => s.ServiceId.Value).Distinct().Select(serviceId => new { id, serviceId }));
            }

            if (item.Contracts != null)
            {
                connection.Execute("DELETE FROM ContractInIntegration WHERE IntegrationId = @id", new { id });
                connection.Execute("INSERT INTO ContractInIntegration (IntegrationId, ContractId) VALUES (@id, @contractId)",
                    item.Contracts.Where(c => c.ContractId.HasValue).Select(c => c.ContractId.Value).Distinct().Select(contractId => new { id, contractId }));
            }
        }

        /// <summary>
        /// Overwrites Services and Contracts on each integration with only id and name, reusing one
        /// connection; for n integrations it runs 2n queries.
        /// </summary>
        private List<Integration> WithParts(List<Integration> integrations)
        {
            using (var connection = Open())
            {
                foreach (var integration in integrations)
                {
                    integration.Services = connection.Query<Service>("SELECT s.ServiceId, s.Name FROM Service s JOIN ServiceInIntegration l ON l.ServiceId = s.ServiceId WHERE l.IntegrationId = @id", new { id = integration.IntegrationId }).ToList();
                    integration.Contracts = connection.Query<Contract>("SELECT c.ContractId, c.Name FROM Contract c JOIN ContractInIntegration l ON l.ContractId = c.ContractId WHERE l.IntegrationId = @id", new { id = integration.IntegrationId }).ToList();
                }
            }

            return integrations;
        }
    }
}
