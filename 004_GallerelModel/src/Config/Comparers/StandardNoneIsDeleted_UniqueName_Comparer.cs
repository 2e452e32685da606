using Gallerel.Model.Config.Interfaces;

namespace Gallerel.Model.Config.Comparers;

/// <summary>
/// Matches items by name alone, ignoring case, so it suits duplicate-name checks.
/// </summary>
public class StandardNoneIsDeleted_UniqueName_Comparer : IEqualityComparer<IStandardNoneIsDeletedItem>
{
    public virtual bool Equals(IStandardNoneIsDeletedItem? x, IStandardNoneIsDeletedItem? y)
    {
        //Check whether the compared objects reference the same data.
        if (ReferenceEquals(x, y)) return true;

        //Check whether any of the compared objects is null.
        if (ReferenceEquals(x, null) || ReferenceEquals(y, null))
            return false;

        //Check whether the Names' properties are equal or empty/null.
        if (string.Compare(x.Name, y.Name, StringComparison.CurrentCultureIgnoreCase) != 0) return false;

        //Identical records.
        return true;
    }


    public virtual int GetHashCode(IStandardNoneIsDeletedItem obj)
    {
        if (ReferenceEquals(obj, null))
            return 0;

        // A null name gets a fixed hash of -1, so every nameless item shares one bucket.
        if (ReferenceEquals(obj.Name, null))
            return -1;

        return obj.Name.ToLower().GetHashCode();
    }
}
