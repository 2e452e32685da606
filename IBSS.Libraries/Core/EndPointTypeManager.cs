/*
 * Reads the end point types through the generic config item manager, counting or paging them with
 * deleted rows included, and can keep to the types that end point rows refer to.
 */
using System.Collections.Generic;
using Gallerel.Model.Config;

namespace IBSS.Libraries.Core
{
    /// <summary>
    /// The kinds of end points (fixed rows).
    /// </summary>
    public class EndPointTypeManager : ConfigItemManager<EndPointType>
    {
        public EndPointTypeManager(string connectionString, string userName) : base(connectionString, userName)
        {
        }

        protected override string Table => "EndPointType";

        protected override string IdColumn => "EndPointTypeId";

        public int CountAll(string filter) => CountItems(true, filter);

        public IList<EndPointType> GetAll(int numberOfItems, int page, string filter) => GetItems(true, numberOfItems, page, filter, null);

        /// <summary>
        /// The number of end point types that end points use (deleted end points included).
        /// </summary>
        public int CountAllWithEndPoints(string filter) => CountItems(true, filter, InUse(true));

        public int CountAllWithActiveEndPoints(string filter) => CountItems(true, filter, InUse(false));

        public IList<EndPointType> GetAllWithEndPoints(int numberOfItems, int page, string filter) => GetItems(true, numberOfItems, page, filter, null, InUse(true));

        public IList<EndPointType> GetAllWithActiveEndPoints(int numberOfItems, int page, string filter) => GetItems(true, numberOfItems, page, filter, null, InUse(false));

        /// <summary>
        /// Builds the one extra condition that the count and page methods pass on: with
        /// includeDeletedEndPoints any EndPoint row counts, otherwise only rows with IsDeleted = 0,
        /// so a type used only by deleted end points drops out of the Active lists.
        /// </summary>
        private static List<string> InUse(bool includeDeletedEndPoints) =>
            new List<string> { "EndPointTypeId IN (SELECT EndPointTypeId FROM EndPoint" + (includeDeletedEndPoints ? ")" : " WHERE IsDeleted = 0)") };
    }
}
