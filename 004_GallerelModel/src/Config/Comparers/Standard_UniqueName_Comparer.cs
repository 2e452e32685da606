using Gallerel.Model.Config.Interfaces;

namespace Gallerel.Model.Config.Comparers;

/// <summary>
/// Matches standard items by name alone, ignoring case, so items differing only in case are treated
/// as duplicates.
/// </summary>
public class Standard_UniqueName_Comparer : IEqualityComparer<IStandardItem>
{
    public virtual bool Equals(IStandardItem? x, IStandardItem? y)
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


    public virtual int GetHashCode(IStandardItem obj)
    {
        if (ReferenceEquals(obj, null))
            return 0;

        // A null name hashes to -1 and compares equal only to another null name.
        if (ReferenceEquals(obj.Name, null))
            return -1;

        return obj.Name.ToLower().GetHashCode();
    }
}

/// <summary>
/// The unique-name comparison typed for one item type, so that LINQ set operations keep that type.
/// </summary>
public class Standard_UniqueName_Comparer<T> : Standard_UniqueName_Comparer, IEqualityComparer<T> where T : IStandardItem
{
    public virtual bool Equals(T x, T y) => base.Equals(x, y);

    public virtual int GetHashCode(T obj) => base.GetHashCode(obj);
}
