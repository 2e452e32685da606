/*
 * Manages DisplayField rows through ConfigItemManager, setting the table, id, order columns and
 * default order, and filtering counts and lists by a list of display field types. Fill attaches to
 * each field the rows it refers to. For search fields, event details and event comments it also
 * adds a data type and that type's mathematical operators. GetByLogViewId reads a log view's field
 * ids for one usage from DisplayFieldInLogView, loads them through GetItems and restores the link
 * order.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Dapper;
using Gallerel.Model.Config;

namespace IBSS.Libraries.Core
{
    /// <summary>
    /// The display fields: the columns that log and monitor views can show, each of one display field
    /// type and pointing at the event detail, repository item, search field, event comment, resource
    /// detail or dynamic value it shows.
    /// </summary>
    public class DisplayFieldManager : ConfigItemManager<DisplayField>
    {
        public DisplayFieldManager(string connectionString, string userName) : base(connectionString, userName)
        {
        }

        protected override string Table => "DisplayField";

        protected override string IdColumn => "DisplayFieldId";

        /// <summary>
        /// Order is bracketed because ORDER is an SQL keyword.
        /// </summary>
        protected override string[] OrderColumns => new[] { "Name", "Description", "DisplayFieldType", "[Order]" };

        /// <summary>
        /// Sorts by type, then [Order], then name regardless of case.
        /// </summary>
        protected override string DefaultOrder => "DisplayFieldType, [Order], Name COLLATE NOCASE";

        /// <summary>
        /// CountAll passes true so deleted fields are counted; CountAllActive passes false.
        /// </summary>
        public int CountAll(string filter, List<DisplayFieldType> displayFieldTypes) => CountItems(true, filter, TypeCondition(displayFieldTypes, out var parameters), parameters);

        public int CountAllActive(string filter, List<DisplayFieldType> displayFieldTypes) => CountItems(false, filter, TypeCondition(displayFieldTypes, out var parameters), parameters);

        public List<DisplayField> GetAll(int numberOfItems, int page, string filter, List<DisplayFieldType> displayFieldTypes, string orderBy) =>
            GetItems(true, numberOfItems, page, filter, orderBy, TypeCondition(displayFieldTypes, out var parameters), parameters);

        public List<DisplayField> GetAllActive(int numberOfItems, int page, string filter, List<DisplayFieldType> displayFieldTypes, string orderBy) =>
            GetItems(false, numberOfItems, page, filter, orderBy, TypeCondition(displayFieldTypes, out var parameters), parameters);

        private static List<string> TypeCondition(List<DisplayFieldType> displayFieldTypes, out DynamicParameters parameters)
        {
            // A null list becomes empty, and Dapper expands an empty list to a set with no
            // members, so no field matches.
            parameters = new DynamicParameters(new { displayFieldTypes = (displayFieldTypes ?? new List<DisplayFieldType>()).Select(t => (int)t).ToList() });
            return new List<string> { "DisplayFieldType IN @displayFieldTypes" };
        }

        /// <summary>
        /// The fields a log view has for one use (1 the fields it offers, 2 group by, 3 customized
        /// columns, 4 search fields), in their order.
        /// </summary>
        public List<DisplayField> GetByLogViewId(int logViewId, int usage)
        {
            List<int> ids;
            // The ids come back in the link table's [Order].
            using (var connection = Open())
                ids = connection.Query<int>("SELECT DisplayFieldId FROM DisplayFieldInLogView WHERE LogViewId = @logViewId AND Usage = @usage ORDER BY [Order]",
                    new { logViewId, usage }).ToList();

            // Passing false leaves deleted fields out. GetItems applies its own order, so the
            // result is re-sorted by position in ids; ids [9, 4] put field 9 first. A field linked
            // twice comes back only once.
            return GetItems(false, -1, -1, null, null, new List<string> { "DisplayFieldId IN @ids" }, new DynamicParameters(new { ids }))
                .OrderBy(f => ids.IndexOf(f.DisplayFieldId.Value)).ToList();
        }

        /// <summary>
        /// The customized columns of a log view.
        /// </summary>
        public List<DisplayField> GetByMessageViewId(int messageViewId) => GetByLogViewId(messageViewId, 3);

        /// <summary>
        /// The fields a log view groups by.
        /// </summary>
        public List<DisplayField> GetLogViewGroupBy(int logViewId) => GetByLogViewId(logViewId, 2);

        /// <summary>
        /// Each field with what it shows; an event detail, search field or event comment with its
        /// search field data type and the mathematical operators of that type.
        /// </summary>
        protected override void Fill(IDbConnection connection, List<DisplayField> items)
        {
            // The operators are read once per Fill call and matched to each data type in memory,
            // rather than queried per field.
            var operators = connection.Query<MathematicalOperator>("SELECT * FROM MathematicalOperator ORDER BY DisplayOrder").ToList();
            // The name comes from KnownSearchFieldDataTypes; an id outside that enum gets its
            // number as its name.
            SearchFieldDataType DataType(int id) => new SearchFieldDataType { SearchFieldDataTypeId = id, Name = ((KnownSearchFieldDataTypes)id).ToString() };
            List<MathematicalOperator> Operators(int id) => operators.Where(o => o.SearchFieldDataTypeId == id).ToList();

            foreach (var item in items)
            {
                // The model holds objects rather than ids, so the six reference ids are read from
                // the row itself. QueryFirst throws if the row is gone.
                var refs = connection.QueryFirst<(int? EventDetailId, int? RepositoryId, int? SearchFieldId, int? EventCommentId, int? ResourceDetailId, int? ResourceDynamicValueId)>("SELECT EventDetailId, RepositoryId, SearchFieldId, EventCommentId, ResourceDetailId, ResourceDynamicValueId FROM DisplayField WHERE DisplayFieldId = @id", new { id = item.DisplayFieldId });

                // Each reference is null when its id is null or no row has that id.
                item.EventDetail = Reference<EventDetail>(connection, "EventDetail", refs.EventDetailId);
                item.Repository = Reference<Repository>(connection, "Repository", refs.RepositoryId);
                item.SearchField = Reference<SearchField>(connection, "SearchField", refs.SearchFieldId);
                item.EventComment = Reference<EventComment>(connection, "EventComment", refs.EventCommentId);
                item.ResourceDetail = Reference<ResourceDetail>(connection, "ResourceDetail", refs.ResourceDetailId);
                item.ResourceDynamicValue = Reference<ResourceDynamicValue>(connection, "ResourceDynamicValue", refs.ResourceDynamicValueId);

                if (item.SearchField != null)
                {
                    // A search field's data type is read from its own row, while event details and
                    // comments derive theirs through GetKnownSearchFieldDataType.
                    int type = connection.ExecuteScalar<int>("SELECT SearchFieldDataTypeId FROM SearchField WHERE SearchFieldId = @id", new { id = refs.SearchFieldId });
                    item.SearchField.SearchFieldDataType = DataType(type);
                    item.SearchField.MathematicalOperators = Operators(type);
                }

                if (item.EventDetail != null)
                {
                    int type = (int)item.EventDetail.GetKnownSearchFieldDataType();
                    item.EventDetail.SearchFieldDataType = DataType(type);
                    item.EventDetail.MathematicalOperators = Operators(type);
                }

                if (item.EventComment != null)
                {
                    int type = (int)item.EventComment.GetKnownSearchFieldDataType();
                    item.EventComment.SearchFieldDataType = DataType(type);
                    item.EventComment.MathematicalOperators = Operators(type);
                }
            }
        }

        /// <summary>
        /// The table name also forms the id column, "{table}Id", and both are pasted into the SQL.
        /// </summary>
        private static T Reference<T>(IDbConnection connection, string table, int? id) =>
            id == null ? default : connection.QueryFirstOrDefault<T>($"SELECT * FROM {table} WHERE {table}Id = @id", new { id });
    }
}
