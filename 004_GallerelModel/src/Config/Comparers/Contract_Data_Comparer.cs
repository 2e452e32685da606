/*
 * Compares contracts by layering checks. The inherited repository comparison runs first,
 * configured by the includeArtifactRenaming flag passed through the constructor. System and
 * Service are then matched with Standard_UniqueName_Comparer, and TransportContract is handed to
 * TransportContract_Data_Comparer. Mismatches on the base or the transport contract are written to
 * Trace. GetHashCode starts from the base hash and mixes in only System and Service;
 * TransportContract is compared in Equals but is not folded into the hash.
 */
using System.Collections.Generic;
using System.Diagnostics;

namespace Gallerel.Model.Config.Comparers;

public class Contract_Data_Comparer : Repository_Data_Comparer<Model.Config.Contract>, IEqualityComparer<Model.Config.Contract>
{
    public Contract_Data_Comparer(bool includeArtifactRenaming) : base(includeArtifactRenaming)
    {
    }

    public bool Equals(Model.Config.Contract x, Model.Config.Contract y)
    {
        if (!base.Equals(x, y))
        {
            Trace.WriteLine("Contract - mismatch on Base");
            return false;
        }

        // This line is reached only after the base comparison has passed. When both are null there
        // is nothing further to compare, and the later member accesses are not reached.
        if (x == null && y == null)
            return true;

        var uniqueComparer = new Standard_UniqueName_Comparer();

        if (!uniqueComparer.Equals(x.System, y.System))
            return false;

        if (!uniqueComparer.Equals(x.Service, y.Service))
            return false;

        var contractComparer = new Model.Config.Comparers.TransportContract_Data_Comparer();

        if (!contractComparer.Equals(x.TransportContract, y.TransportContract))
        {
            Trace.WriteLine("Contract - mismatch on Transport Contract");
            return false;
        }

        return true;
    }

    public int GetHashCode(Model.Config.Contract obj)
    {
        if (obj == null)
            return 0;

        const int prime = 16777619;
        unchecked
        {
            var hash = base.GetHashCode(obj);

            var uniqueComparer = new Standard_UniqueName_Comparer();

            hash = (hash * prime) ^ uniqueComparer.GetHashCode(obj.System);
            hash = (hash * prime) ^ uniqueComparer.GetHashCode(obj.Service);

            return hash;
        }
    }
}
