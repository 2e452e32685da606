/*
 * Compares filter groups on their placement and logic: parent group, logical operator, message
 * view, display order and restriction type. Two nulls are equal and a single null is not.
 * GetHashCode seeds from LogicalOperatorId rather than a constant and mixes in the other four
 * fields.
 */
using System.Collections.Generic;

namespace Gallerel.Model.Config.Comparers;

public class FilterGroup_Data_Comparer : IEqualityComparer<Model.Config.FilterGroup>
{
    public bool Equals(Model.Config.FilterGroup x, Model.Config.FilterGroup y)
    {
        if (x == null && y == null)
            return true;

        if (x == null || y == null)
            return false;

        if (x.ParentFilterGroupId != y.ParentFilterGroupId)
            return false;

        if (x.LogicalOperatorId != y.LogicalOperatorId)
            return false;

        if (x.MessageViewId != y.MessageViewId)
            return false;

        if (x.DisplayOrder != y.DisplayOrder)
            return false;

        if (x.RestrictionType != y.RestrictionType)
            return false;

        return true;
    }

    public int GetHashCode(FilterGroup obj)
    {
        if (obj == null)
            return 0;

        const int prime = 16777619;
        unchecked
        {
            var hash = obj.LogicalOperatorId.GetHashCode();

            // ParentFilterGroupId is nullable. A missing parent contributes -1, which agrees with
            // Equals, where two null parents compare equal.
            hash = (hash * prime) ^ (obj.ParentFilterGroupId.HasValue ? obj.ParentFilterGroupId.GetHashCode() : -1);
            hash = (hash * prime) ^ obj.MessageViewId.GetHashCode();
            hash = (hash * prime) ^ obj.DisplayOrder.GetHashCode();
            hash = (hash * prime) ^ obj.RestrictionType.GetHashCode();

            return hash;
        }
    }
}
