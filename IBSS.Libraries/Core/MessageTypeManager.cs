/*
 * Reads the repository's message types, either all of them or only those linked to a service
 * through the MessageTypeInService table. It also builds the search fields that can be extracted
 * from a message type's messages. The shared OfService condition has two uses. It is the
 * related-item filter that RelatedTo gives for services, and it is the extra where clause of both
 * by-service queries. In both cases it is bound to a parameter named relatedId.
 */
using System.Collections.Generic;
using System.Linq;
using Dapper;
using Gallerel.Model.Config;
using Gallerel.Model.Config.Types;

namespace IBSS.Libraries.Core
{
    /// <summary>
    /// The message types of the repository, used by services.
    /// </summary>
    public class MessageTypeManager : RepositoryItemManager<MessageType>
    {
        private const string OfService = "MessageTypeId IN (SELECT MessageTypeId FROM MessageTypeInService WHERE ServiceId = @relatedId)";

        public MessageTypeManager(string connectionString, string userName) : base(connectionString, userName)
        {
        }

        protected override string Table => "MessageType";

        protected override string IdColumn => "MessageTypeId";

        protected override CustomMetaDataRepositoryTypes RepositoryType => CustomMetaDataRepositoryTypes.MessageTypes;

        protected override ConfigItemTypes ItemType => ConfigItemTypes.MessageType;

        protected override string RelatedTo(ConfigItemTypes type) => type == ConfigItemTypes.Service ? OfService : null;

        /// <summary>
        /// Includes deleted message types; the Active variant below passes false for that first
        /// flag and otherwise does the same.
        /// </summary>
        public List<MessageType> GetAllByServiceId(int serviceId) => GetItems(true, -1, -1, null, null, new List<string> { OfService }, new DynamicParameters(new { relatedId = serviceId }));

        public List<MessageType> GetAllActiveByServiceId(int serviceId) => GetItems(false, -1, -1, null, null, new List<string> { OfService }, new DynamicParameters(new { relatedId = serviceId }));

        /// <summary>
        /// The search fields extracted from the message type's messages: those with an expression for
        /// the message type or a global one, each with those expressions and its data type.
        /// </summary>
        public List<SearchField> GetSearchFields(int messageTypeId)
        {
            using (var connection = Open())
            {
                // Global expressions apply to every message type, so they are read together with
                // the ones linked to this type.
                var expressions = connection.Query<SearchFieldExpression>(
                    "SELECT x.* FROM SearchFieldExpression x WHERE x.IsGlobal = 1 OR x.SearchFieldExpressionId IN " +
                    "(SELECT SearchFieldExpressionId FROM SearchFieldExpressionInMessageType WHERE MessageTypeId = @messageTypeId)", new { messageTypeId }).ToList();

                // Search fields marked as deleted are dropped even when an expression still points
                // at them; Distinct keeps the id list short when several expressions share a
                // field.
                var searchFields = connection.Query<SearchField>("SELECT * FROM SearchField WHERE IsDeleted = 0 AND SearchFieldId IN @ids ORDER BY Name",
                    new { ids = expressions.Select(x => x.SearchFieldId).Distinct() }).ToList();

                foreach (var searchField in searchFields)
                {
                    // Each field keeps only its own expressions from the list read above; e.g.
                    // fields 3 and 5, with expressions for 3, 3 and 5, get two expressions and
                    // one.
                    searchField.SearchFieldExpressions = expressions.Where(x => x.SearchFieldId == searchField.SearchFieldId).ToList();
                    // Reads the data type id again with one query per field and matches it against
                    // the full list of data types; when no type matches, the field's data type
                    // stays null.
                    int type = connection.ExecuteScalar<int>("SELECT SearchFieldDataTypeId FROM SearchField WHERE SearchFieldId = @id", new { id = searchField.SearchFieldId });
                    searchField.SearchFieldDataType = SearchFieldManager.GetAllSearchFieldDataTypes().FirstOrDefault(t => t.SearchFieldDataTypeId == type);
                }

                return searchFields;
            }
        }
    }
}
