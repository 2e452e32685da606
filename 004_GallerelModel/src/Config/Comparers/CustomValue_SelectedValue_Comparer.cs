/*
 * Matches custom values on their Value string alone, compared case-sensitively, and a null Value
 * hashes to -1. The InItem comparers use it to compare selected values as sets.
 */
using System.Collections.Generic;

namespace Gallerel.Model.Config.Comparers;

public class CustomValue_SelectedValue_Comparer : IEqualityComparer<Model.Config.CustomValue>
{
    public bool Equals(Model.Config.CustomValue x, Model.Config.CustomValue y)
    {
        if (ReferenceEquals(x, y))
            return true;

        if (x == null || y == null)
            return false;

        return string.Compare(x.Value, y.Value, false) == 0;
    }

    public int GetHashCode(Model.Config.CustomValue obj)
    {
        if (obj == null)
            return 0;

        if (obj.Value == null)
            return -1;

        return obj.Value.GetHashCode();
    }
}
