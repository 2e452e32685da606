/*
 * Lists and counts linked external instances through the generic config item manager, either all
 * rows or only active ones, with text filtering on name, description and URI and a caller-given
 * order.
 */
using System.Collections.Generic;
using Gallerel.Model.Config;

namespace IBSS.Libraries.Core
{
    /// <summary>
    /// Other installations of the product that this one links to.
    /// </summary>
    public class ExternalInstanceManager : ConfigItemManager<ExternalInstance>
    {
        public ExternalInstanceManager(string connectionString, string userName) : base(connectionString, userName)
        {
        }

        protected override string Table => "ExternalInstance";

        protected override string IdColumn => "ExternalInstanceId";

        /// <summary>
        /// The free-text filter is applied to these three columns; managers that don't override
        /// this use the base class's default.
        /// </summary>
        protected override string[] FilterColumns => new[] { "Name", "Description", "URI" };

        public int CountAll(string filter) => CountItems(true, filter);

        public int CountAllActive(string filter) => CountItems(false, filter);

        public IList<ExternalInstance> GetAll(int numberOfItems, int page, string filter, string orderBy) => GetItems(true, numberOfItems, page, filter, orderBy);

        public IList<ExternalInstance> GetAllActive(int numberOfItems, int page, string filter, string orderBy) => GetItems(false, numberOfItems, page, filter, orderBy);
    }
}
