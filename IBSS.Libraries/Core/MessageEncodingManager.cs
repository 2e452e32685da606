/*
 * Gives counted, filtered, paged and ordered access to the MessageEncoding table by supplying the
 * table, the id column and the sortable columns that the base class's CountItems and GetItems use.
 */
using System.Collections.Generic;
using Gallerel.Model.Config;

namespace IBSS.Libraries.Core
{
    /// <summary>
    /// The message encodings: one per message encoding plugin, known by the plugin's GUID.
    /// </summary>
    public class MessageEncodingManager : ConfigItemManager<MessageEncoding>
    {
        public MessageEncodingManager(string connectionString, string userName) : base(connectionString, userName)
        {
        }

        protected override string Table => "MessageEncoding";

        protected override string IdColumn => "MessageEncodingId";

        protected override string[] OrderColumns => new[] { "Name", "Description", "Version" };

        public int CountAll(bool includeDeleted, string filter) => CountItems(includeDeleted, filter);

        /// <summary>
        /// Shorthand for the overload below, with deleted rows excluded, -1 as the item count and
        /// page, and an empty filter and order.
        /// </summary>
        public List<MessageEncoding> GetAll() => GetAll(false, -1, -1, "", "");

        public List<MessageEncoding> GetAll(bool includeDeleted, int numberOfItems, int page, string filter, string orderBy) => GetItems(includeDeleted, numberOfItems, page, filter, orderBy);
    }
}
