using Gallerel.Model.Config.Interfaces;

namespace Gallerel.Model.Config.Comparers;

/// <summary>
/// Items match when GetItemId returns the same value; two items that both have no id count as
/// equal.
/// </summary>
public class Standard_Id_Comparer : IEqualityComparer<IConfigItem>
{
    public virtual bool Equals(IConfigItem? x, IConfigItem? y)
    {
        //Check whether the compared objects reference the same data.
        if (ReferenceEquals(x, y)) return true;

        //Check whether any of the compared objects is null.
        if (ReferenceEquals(x, null) || ReferenceEquals(y, null))
            return false;

        //Check whether the Id's properties are equal.
        return x.GetItemId() == y.GetItemId();
    }


    public virtual int GetHashCode(IConfigItem obj)
    {
        if (ReferenceEquals(obj, null))
            return 0;

        // Every item without an id hashes to -1, so unsaved items all share one bucket.
        if (!obj.GetItemId().HasValue)
            return -1;

        return obj.GetItemId().GetHashCode();
    }
}

/// <summary>
/// The id comparison typed for one item type, so that LINQ set operations keep that type.
/// </summary>
public class Standard_Id_Comparer<T> : Standard_Id_Comparer, IEqualityComparer<T> where T : IConfigItem
{
    public virtual bool Equals(T x, T y) => base.Equals(x, y);

    public virtual int GetHashCode(T obj) => base.GetHashCode(obj);
}
