/*
 * Compares filter rows field by field. It checks the logical and mathematical operator ids, the
 * optional search field, event detail and event comment ids, the owning FilterGroupId,
 * DisplayOrder, and Value and Placeholder compared case-sensitively. The first difference returns
 * false. GetHashCode seeds from LogicalOperatorId and mixes in the same fields in order.
 */
using System.Collections.Generic;

namespace Gallerel.Model.Config.Comparers;

public class Filter_Data_Comparer : IEqualityComparer<Model.Config.Filter>
{
    public bool Equals(Model.Config.Filter x, Model.Config.Filter y)
    {
        if (ReferenceEquals(x, y))
            return true;

        if (x == null && y == null)
            return true;

        if (x == null || y == null)
            return false;

        if (x.LogicalOperatorId != y.LogicalOperatorId)
            return false;

        // SearchFieldId, EventDetailId and EventCommentId are nullable. The lifted != treats two
        // nulls as equal and a null against a number as different.
        if (x.SearchFieldId != y.SearchFieldId)
            return false;

        if (x.EventDetailId != y.EventDetailId)
            return false;

        if (x.EventCommentId != y.EventCommentId)
            return false;

        if (x.MathematicalOperatorId != y.MathematicalOperatorId)
            return false;

        if (x.FilterGroupId != y.FilterGroupId)
            return false;

        if (x.DisplayOrder != y.DisplayOrder)
            return false;

        if (string.Compare(x.Value, y.Value, false) != 0)
            return false;

        if (string.Compare(x.Placeholder, y.Placeholder, false) != 0)
            return false;

        return true;
    }

    public int GetHashCode(Filter obj)
    {
        if (obj == null)
            return 0;

        const int prime = 16777619;
        unchecked
        {
            var hash = obj.LogicalOperatorId.GetHashCode();

            // A missing optional id contributes -1. For example, a filter with only EventDetailId
            // 7 mixes in -1, then the hash of 7, then -1.
            hash = (hash * prime) ^ (obj.SearchFieldId.HasValue ? obj.SearchFieldId.GetHashCode() : -1);
            hash = (hash * prime) ^ (obj.EventDetailId.HasValue ? obj.EventDetailId.GetHashCode() : -1);
            hash = (hash * prime) ^ (obj.EventCommentId.HasValue ? obj.EventCommentId.GetHashCode() : -1);
            hash = (hash * prime) ^ obj.MathematicalOperatorId.GetHashCode();
            hash = (hash * prime) ^ obj.FilterGroupId.GetHashCode();
            hash = (hash * prime) ^ obj.DisplayOrder.GetHashCode();
            hash = (hash * prime) ^ (obj.Value != null ? obj.Value.GetHashCode() : -1);
            hash = (hash * prime) ^ (obj.Placeholder != null ? obj.Placeholder.GetHashCode() : -1);

            return hash;
        }
    }
}
