/*
 * Treats two IStandardNoneIsDeletedItem objects as equal when Name, Description and WebSite all
 * match case-sensitively under the current culture. The same reference counts as equal, and a null
 * on only one side counts as unequal. string.Compare treats two null strings as equal.
 */
using Gallerel.Model.Config.Interfaces;

namespace Gallerel.Model.Config.Comparers;

public class StandardNoneIsDeleted_Data_Comparer : IEqualityComparer<IStandardNoneIsDeletedItem>
{
    public virtual bool Equals(IStandardNoneIsDeletedItem? x, IStandardNoneIsDeletedItem? y)
    {
        //Check whether the compared objects reference the same data.
        if (ReferenceEquals(x, y)) return true;

        //Check whether any of the compared objects is null.
        if (ReferenceEquals(x, null) || ReferenceEquals(y, null))
            return false;

        //Check whether the properties are equal.
        if (string.Compare(x.Name, y.Name, StringComparison.CurrentCulture) != 0) return false;

        if (string.Compare(x.Description, y.Description, StringComparison.CurrentCulture) != 0) return false;

        if (string.Compare(x.WebSite, y.WebSite, StringComparison.CurrentCulture) != 0) return false;

        //Identical records.
        return true;
    }


    public virtual int GetHashCode(IStandardNoneIsDeletedItem? obj)
    {
        if (obj == null)
            return 0;

        // FNV-style mix: each step multiplies by 16777619 and XORs in a field's hash, and
        // unchecked lets the product wrap. Null fields add -1, -2 or -3, so a null Name and a null
        // WebSite affect the hash differently.
        unchecked
        {
            var hashcode = -2128831035;

            hashcode = (hashcode * 16777619) ^ (obj.Name != null ? obj.Name.GetHashCode() : -1);

            hashcode = (hashcode * 16777619) ^ (obj.Description != null ? obj.Description.GetHashCode() : -2);

            hashcode = (hashcode * 16777619) ^ (obj.WebSite != null ? obj.WebSite.GetHashCode() : -3);

            return hashcode;
        }
    }
}
