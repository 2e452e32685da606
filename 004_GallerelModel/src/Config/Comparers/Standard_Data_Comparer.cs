using Gallerel.Model.Config.Interfaces;

namespace Gallerel.Model.Config.Comparers;

/// <summary>
/// Full content match, including the deleted and active flags, with case-sensitive strings.
/// </summary>
public class Standard_Data_Comparer : IEqualityComparer<IStandardItem>
{
    public virtual bool Equals(IStandardItem? x, IStandardItem? y)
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

        if (x.IsDeleted != y.IsDeleted) return false;

        if (x.IsActive != y.IsActive) return false;

        //Identical records.
        return true;
    }


    public virtual int GetHashCode(IStandardItem obj)
    {
        if (obj == null)
            return 0;

        unchecked
        {
            var hashcode = -2128831035;

            hashcode = (hashcode * 16777619) ^ (obj.Name != null ? obj.Name.GetHashCode() : -1);

            hashcode = (hashcode * 16777619) ^ (obj.Description != null ? obj.Description.GetHashCode() : -2);

            hashcode = (hashcode * 16777619) ^ (obj.WebSite != null ? obj.WebSite.GetHashCode() : -3);

            // The flags are hashed too, so items that differ only in IsDeleted or IsActive usually
            // fall into different buckets.
            hashcode = (hashcode * 16777619) ^ obj.IsDeleted.GetHashCode();

            hashcode = (hashcode * 16777619) ^ obj.IsActive.GetHashCode();

            return hashcode;
        }
    }
}

/// <summary>
/// The data comparison typed for one item type, so that LINQ set operations keep that type.
/// </summary>
public class Standard_Data_Comparer<T> : Standard_Data_Comparer, IEqualityComparer<T> where T : IStandardItem
{
    public virtual bool Equals(T x, T y) => base.Equals(x, y);

    public virtual int GetHashCode(T obj) => base.GetHashCode(obj);
}
