/*
 * Keeps search fields in the SearchField table through the ConfigItemManager base, while the data
 * types and expression types they point to are not read from tables. Data types come from the
 * KnownSearchFieldDataTypes enum, and expression types come from a fixed in-memory list. The Fill
 * override resolves each stored type id against those lists. The SaveLinks override writes the
 * data type id and replaces the expression rows and their message type links. The static
 * expression-type methods filter and page that list in memory without opening a connection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Dapper;
using Gallerel.Model.Config;

namespace IBSS.Libraries.Core
{
    /// <summary>
    /// The search fields, each with its data type and the expressions that extract its values (with
    /// the message types each applies to), and the fixed lists of search fields: the data types a
    /// search field value can have (KnownSearchFieldDataTypes) and the kinds of expressions that
    /// extract values.
    /// </summary>
    public class SearchFieldManager : ConfigItemManager<SearchField>
    {
        /// <summary>
        /// A fixed set of three expression types, all active and none deleted, so the active filter
        /// in Matching drops none of them; the ids stored on SearchFieldExpression rows are
        /// resolved against this list by GetSearchFieldExpressionTypeByKey.
        /// </summary>
        private static readonly List<SearchFieldExpressionType> ExpressionTypes = new List<SearchFieldExpressionType>
        {
            new SearchFieldExpressionType { SearchFieldExpressionTypeId = (int)StaticSearchFieldExpressionTypeId.ContextKey, Name = "Context", Description = "The value of a context key of the event", IsActive = true },
            new SearchFieldExpressionType { SearchFieldExpressionTypeId = 2, Name = "Regular expression", Description = "The values a regular expression matches in the message", IsActive = true },
            new SearchFieldExpressionType { SearchFieldExpressionTypeId = 3, Name = "XPath", Description = "The values an XPath selects in an XML message", IsActive = true }
        };

        public SearchFieldManager(string connectionString, string userName) : base(connectionString, userName)
        {
        }

        protected override string Table => "SearchField";

        protected override string IdColumn => "SearchFieldId";

        /// <summary>
        /// The columns handed to the base class for text filtering.
        /// </summary>
        protected override string[] FilterColumns => new[] { "Name", "DisplayName", "Description" };

        public int CountAll(string filter) => CountItems(true, filter);

        public int CountAllActive(string filter) => CountItems(false, filter);

        public List<SearchField> GetAll(int numberOfItems, int page, string filter, string orderBy) => GetItems(true, numberOfItems, page, filter, orderBy);

        public List<SearchField> GetAllActive(int numberOfItems, int page, string filter, string orderBy) => GetItems(false, numberOfItems, page, filter, orderBy);

        protected override void Fill(IDbConnection connection, List<SearchField> items)
        {
            foreach (var item in items)
            {
                // The data type id is read with a query of its own by item id and then matched
                // against the enum list; an id with no enum member leaves SearchFieldDataType
                // null.
                int type = connection.ExecuteScalar<int>("SELECT SearchFieldDataTypeId FROM SearchField WHERE SearchFieldId = @id", new { id = item.SearchFieldId });
                item.SearchFieldDataType = GetAllSearchFieldDataTypes().FirstOrDefault(t => t.SearchFieldDataTypeId == type);
                item.SearchFieldExpressions = connection.Query<SearchFieldExpression>("SELECT * FROM SearchFieldExpression WHERE SearchFieldId = @id ORDER BY SearchFieldExpressionId", new { id = item.SearchFieldId }).ToList();

                foreach (var expression in item.SearchFieldExpressions)
                {
                    var id = expression.SearchFieldExpressionId;
                    // The expression type follows the same pattern: its stored id is read again
                    // and looked up in ExpressionTypes, and an id not in that list gives null.
                    expression.SearchFieldExpressionType = GetSearchFieldExpressionTypeByKey(connection.ExecuteScalar<int>("SELECT SearchFieldExpressionTypeId FROM SearchFieldExpression WHERE SearchFieldExpressionId = @id", new { id }));
                    // Only MessageTypeId and Name are loaded for each linked message type, sorted
                    // by name.
                    expression.MessageTypes = connection.Query<MessageType>("SELECT m.MessageTypeId, m.Name FROM MessageType m JOIN SearchFieldExpressionInMessageType x ON x.MessageTypeId = m.MessageTypeId " +
                        "WHERE x.SearchFieldExpressionId = @id ORDER BY m.Name", new { id }).ToList();
                }
            }
        }

        /// <summary>
        /// Writes the data type, and the expressions (with their message types) when given.
        /// </summary>
        protected override void SaveLinks(IDbConnection connection, SearchField item, int id)
        {
            // The data type is written on every save; when none is given the id falls back to 1.
            connection.Execute("UPDATE SearchField SET SearchFieldDataTypeId = @type WHERE SearchFieldId = @id", new { type = item.SearchFieldDataType?.SearchFieldDataTypeId ?? 1, id });

            // A null expression list leaves the stored expressions as they are, while an empty
            // list deletes them all.
            if (item.SearchFieldExpressions == null)
                return;

            // Link rows go first because this subquery finds them through the
            // SearchFieldExpression rows that the next statement deletes.
            connection.Execute("DELETE FROM SearchFieldExpressionInMessageType WHERE SearchFieldExpressionId IN (SELECT SearchFieldExpressionId FROM SearchFieldExpression WHERE SearchFieldId = @id)", new { id });
            connection.Execute("DELETE FROM SearchFieldExpression WHERE SearchFieldId = @id", new { id });

            // Each expression is inserted anew, so it gets a fresh SearchFieldExpressionId on
            // every save; last_insert_rowid returns the id of the row just inserted on this
            // connection, and that id keys the message type links.
            foreach (var expression in item.SearchFieldExpressions)
            {
                // A missing expression type falls back to id 1; CreatedBy gets the manager's user
                // name and Created the current UTC time.
                long expressionId = connection.ExecuteScalar<long>("INSERT INTO SearchFieldExpression (SearchFieldId, SearchFieldExpressionTypeId, Expression, Description, IsGlobal, SuppressWarnings, CreatedBy, Created) " +
                    "VALUES (@id, @type, @Expression, @Description, @IsGlobal, @SuppressWarnings, @user, @now); SELECT last_insert_rowid()",
                    new { id, type = expression.SearchFieldExpressionType?.SearchFieldExpressionTypeId ?? 1, expression.Expression, expression.Description, expression.IsGlobal, expression.SuppressWarnings, user = UserName, now = DateTime.UtcNow });
                // Dapper runs the insert once per element of the sequence, so a null or empty
                // message type list, or entries without an id, add no links.
                connection.Execute("INSERT INTO SearchFieldExpressionInMessageType (SearchFieldExpressionId, MessageTypeId) VALUES (@expressionId, @messageTypeId)",
                    (expression.MessageTypes ?? new List<MessageType>()).Where(m => m.MessageTypeId.HasValue).Select(m => new { expressionId, messageTypeId = m.MessageTypeId.Value }));
            }
        }

        /// <summary>
        /// Builds a new list on each call from the enum members in the order Enum.GetValues returns
        /// them, which is by value; DisplayOrder is the 1-based position, so the third member gets
        /// 3, and Name is the member name.
        /// </summary>
        public static List<SearchFieldDataType> GetAllSearchFieldDataTypes() =>
            System.Enum.GetValues(typeof(KnownSearchFieldDataTypes)).Cast<KnownSearchFieldDataTypes>()
                .Select((type, i) => new SearchFieldDataType { SearchFieldDataTypeId = (int)type, Name = type.ToString(), DisplayOrder = i + 1 })
                .ToList();

        /// <summary>
        /// With onlyActive false, Matching counts every type that fits the filter; the Active
        /// variant also drops inactive and deleted types.
        /// </summary>
        public static int CountAllSearchFieldExpressionTypes(string filter) => Matching(false, filter).Count();

        public static int CountAllActiveSearchFieldExpressionTypes(string filter) => Matching(true, filter).Count();

        /// <summary>
        /// A page of the expression types (the deleted and inactive ones too when asked) whose name or
        /// description holds the filter; a page size or page of -1 gives all.
        /// </summary>
        public static List<SearchFieldExpressionType> GetAllSearchFieldExpressionTypes(bool includeDeleted, int numberOfItems, int page, string filter)
        {
            // includeDeleted is inverted into onlyActive, so leaving deleted types out also leaves
            // inactive ones out.
            var types = Matching(!includeDeleted, filter);
            // Paging applies only when both values are positive: with 10 items per page, page 3
            // skips 20 and takes the next 10; a zero or negative value returns every match.
            return (numberOfItems > 0 && page > 0 ? types.Skip(numberOfItems * (page - 1)).Take(numberOfItems) : types).ToList();
        }

        /// <summary>
        /// The filter is a case-insensitive substring test on Name or Description, and a null or
        /// empty filter matches every type.
        /// </summary>
        private static IEnumerable<SearchFieldExpressionType> Matching(bool onlyActive, string filter) =>
            ExpressionTypes.Where(t => (!onlyActive || (t.IsActive && !t.IsDeleted)) &&
                (string.IsNullOrEmpty(filter) || t.Name.IndexOf(filter, System.StringComparison.OrdinalIgnoreCase) >= 0 || t.Description.IndexOf(filter, System.StringComparison.OrdinalIgnoreCase) >= 0));

        /// <summary>
        /// Returns null when no type has the id.
        /// </summary>
        public static SearchFieldExpressionType GetSearchFieldExpressionTypeByKey(int searchFieldExpressionTypeId) =>
            ExpressionTypes.FirstOrDefault(t => t.SearchFieldExpressionTypeId == searchFieldExpressionTypeId);
    }
}
