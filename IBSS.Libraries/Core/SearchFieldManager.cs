using System.Collections.Generic;
using System.Linq;
using Gallerel.Model.Config;

namespace IBSS.Libraries.Core
{
    /// <summary>
    /// The fixed lists of search fields: the data types a search field value can have
    /// (KnownSearchFieldDataTypes) and the kinds of expressions that extract values.
    /// </summary>
    public static class SearchFieldManager
    {
        private static readonly List<SearchFieldExpressionType> ExpressionTypes = new List<SearchFieldExpressionType>
        {
            new SearchFieldExpressionType { SearchFieldExpressionTypeId = (int)StaticSearchFieldExpressionTypeId.ContextKey, Name = "Context", Description = "The value of a context key of the event", IsActive = true },
            new SearchFieldExpressionType { SearchFieldExpressionTypeId = 2, Name = "Regular expression", Description = "The values a regular expression matches in the message", IsActive = true },
            new SearchFieldExpressionType { SearchFieldExpressionTypeId = 3, Name = "XPath", Description = "The values an XPath selects in an XML message", IsActive = true }
        };

        public static List<SearchFieldDataType> GetAllSearchFieldDataTypes() =>
            System.Enum.GetValues(typeof(KnownSearchFieldDataTypes)).Cast<KnownSearchFieldDataTypes>()
                .Select((type, i) => new SearchFieldDataType { SearchFieldDataTypeId = (int)type, Name = type.ToString(), DisplayOrder = i + 1 })
                .ToList();

        public static int CountAllSearchFieldExpressionTypes(string filter) => Matching(false, filter).Count();

        public static int CountAllActiveSearchFieldExpressionTypes(string filter) => Matching(true, filter).Count();

        /// <summary>
        /// A page of the expression types (only the active ones when asked) whose name or description
        /// holds the filter; a page size or page of -1 gives all.
        /// </summary>
        public static List<SearchFieldExpressionType> GetAllSearchFieldExpressionTypes(bool onlyActive, int numberOfItems, int page, string filter)
        {
            var types = Matching(onlyActive, filter);
            return (numberOfItems > 0 && page > 0 ? types.Skip(numberOfItems * (page - 1)).Take(numberOfItems) : types).ToList();
        }

        private static IEnumerable<SearchFieldExpressionType> Matching(bool onlyActive, string filter) =>
            ExpressionTypes.Where(t => (!onlyActive || (t.IsActive && !t.IsDeleted)) &&
                (string.IsNullOrEmpty(filter) || t.Name.IndexOf(filter, System.StringComparison.OrdinalIgnoreCase) >= 0 || t.Description.IndexOf(filter, System.StringComparison.OrdinalIgnoreCase) >= 0));

        public static SearchFieldExpressionType GetSearchFieldExpressionTypeByKey(int searchFieldExpressionTypeId) =>
            ExpressionTypes.FirstOrDefault(t => t.SearchFieldExpressionTypeId == searchFieldExpressionTypeId);
    }
}
