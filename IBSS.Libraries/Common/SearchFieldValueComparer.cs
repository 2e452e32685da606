using System.Collections.Generic;
using Gallerel.Model.Log;

namespace IBSS.Libraries.Common
{
    /// <summary>
    /// Search field values are the same when they have the same search field and value.
    /// </summary>
    public class SearchFieldValueComparer : IEqualityComparer<SearchFieldValue>
    {
        public bool Equals(SearchFieldValue x, SearchFieldValue y)
        {
            if (ReferenceEquals(x, y))
                return true;

            return x != null && y != null && x.SearchFieldId == y.SearchFieldId && x.Value == y.Value;
        }

        public int GetHashCode(SearchFieldValue obj) => obj == null ? 0 : obj.SearchFieldId ^ (obj.Value?.GetHashCode() ?? 0);
    }
}
