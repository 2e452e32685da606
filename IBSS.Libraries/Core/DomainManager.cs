/*
 * Counts and lists Domain rows through ConfigItemManager, which here needs only the table and id
 * column names, and passes the caller's includeDeleted flag straight to the base methods.
 */
using System.Collections.Generic;
using Gallerel.Model.Config;

namespace IBSS.Libraries.Core
{
    /// <summary>
    /// The Domains of the repository.
    /// </summary>
    public class DomainManager : ConfigItemManager<Domain>
    {
        public DomainManager(string connectionString, string userName) : base(connectionString, userName)
        {
        }

        protected override string Table => "Domain";

        protected override string IdColumn => "DomainId";

        public int CountAll(bool includeDeleted, string filter) => CountItems(includeDeleted, filter);

        public IEnumerable<Domain> GetAll(bool includeDeleted, int numberOfItems, int page, string filter, string orderBy) =>
            GetItems(includeDeleted, numberOfItems, page, filter, orderBy);
    }
}
