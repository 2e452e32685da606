/*
 * Lists and counts BPM rows through the shared config item base, which builds the queries from the
 * table and id names given here; both methods pass the caller's includeDeleted and filter straight
 * on.
 */
using System.Collections.Generic;
using Gallerel.Model.Config;

namespace IBSS.Libraries.Core
{
    /// <summary>
    /// The BPMs of the repository.
    /// </summary>
    public class BPMManager : ConfigItemManager<BPM>
    {
        public BPMManager(string connectionString, string userName) : base(connectionString, userName)
        {
        }

        protected override string Table => "BPM";

        protected override string IdColumn => "BPMId";

        public int CountAll(bool includeDeleted, string filter) => CountItems(includeDeleted, filter);

        /// <summary>
        /// Returns the base's list typed as IEnumerable.
        /// </summary>
        public IEnumerable<BPM> GetAll(bool includeDeleted, int numberOfItems, int page, string filter, string orderBy) =>
            GetItems(includeDeleted, numberOfItems, page, filter, orderBy);
    }
}
