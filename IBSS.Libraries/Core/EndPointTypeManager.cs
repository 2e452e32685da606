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
    }
}
