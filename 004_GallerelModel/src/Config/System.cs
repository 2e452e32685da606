/*
 * A System groups Services and Contracts as a repository item that starts active. Two comparers
 * are provided: SystemComparer matches on SystemId, and SystemNameComparer hands both operations
 * to Standard_UniqueName_Comparer.
 */
using System;
using System.Collections.Generic;
using Gallerel.Model.Config.Comparers;
using Gallerel.Model.Config.Interfaces;
using Gallerel.Model.Config.Types;

namespace Gallerel.Model.Config;

[Serializable]
public class System : RepositoryItem
{
    #region SetDefaultValues

    public System()
    {
        IsActive = true;
    }

    #endregion

    public int? SystemId { get; set; }

    public ICollection<Service> Services { get; set; }

    public List<Contract> Contracts { get; set; }

    public override ConfigItemTypes GetConfigItemType()
    {
        return ConfigItemTypes.System;
    }
}

/// <summary>
///     Compares Systems on Id
/// </summary>
public class SystemComparer : IEqualityComparer<System>
{
    /// <summary>
    /// The same reference, including two nulls, is equal, and a single null is not. Otherwise
    /// SystemId decides, so two Systems that both have a null SystemId compare equal.
    /// </summary>
    public bool Equals(System x, System y)
    {
        //Check whether the compared objects reference the same data.
        if (ReferenceEquals(x, y))
        {
            return true;
        }

        //Check whether any of the compared objects is null.
        if (x is null || y is null)
        {
            return false;
        }

        //Check whether the Systems's properties are equal.
        return x.SystemId == y.SystemId;
    }

    /// <summary>
    /// A null SystemId hashes to 0, as Nullable&lt;int&gt; does, so it stays consistent with
    /// Equals; a null obj throws.
    /// </summary>
    public int GetHashCode(System obj)
    {
        return obj.SystemId.GetHashCode();
    }
}

/// <summary>
///     Compares Systems on Name
/// </summary>
public class SystemNameComparer : IEqualityComparer<System>
{
    /// <summary>
    /// Creates a new Standard_UniqueName_Comparer on each call, so Equals and GetHashCode follow
    /// the same rules.
    /// </summary>
    public bool Equals(System x, System y)
    {
        return new Standard_UniqueName_Comparer().Equals(x, y);
    }

    public int GetHashCode(System obj)
    {
        return new Standard_UniqueName_Comparer().GetHashCode(obj);
    }
}
