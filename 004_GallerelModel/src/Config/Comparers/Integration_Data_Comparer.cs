/*
 * Decides whether two Integration objects hold the same data, and gives a matching hash for hashed
 * collections and LINQ set operations. Equals first defers to the inherited repository comparison.
 * It then treats Services and Contracts as sets keyed by unique name and checks both directions
 * with Except. GetHashCode starts from the inherited hash and folds in one hash per distinct
 * service and contract.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Gallerel.Model.Config.Comparers;

/// <summary>
/// Compare two Integration class objects for equal/not equal
/// </summary>
public class Integration_Data_Comparer : Repository_Data_Comparer, IEqualityComparer<Integration>
{
    public Integration_Data_Comparer(bool includeArtifactRenaming) : base(includeArtifactRenaming)
    {
    }

    public bool Equals(Integration x, Integration y)
    {
        // Compare using base class method first.
        if (base.Equals(x, y) == false)
        {
            return false;
        }

        //Services
        Standard_UniqueName_Comparer serviceComparer = new Standard_UniqueName_Comparer();
        // Except drops duplicates and keeps only the services in x whose unique name has no match
        // in y; for x {A, A} and y {A} this count is 0.
        int servicesInXnotInYCount =
            x.Services.Except(y.Services, serviceComparer).Count();

        int servicesInYnotInXCount =
            y.Services.Except(x.Services, serviceComparer).Count();

        // Both directions are needed: x {A} against y {A, C} gives 0 one way but 1 the other, so
        // either count above 0 means the sets differ.
        if (servicesInXnotInYCount > 0 || servicesInYnotInXCount > 0)
        {
            return false;
        }

        //Contracts
        Standard_UniqueName_Comparer contractComparer = new Standard_UniqueName_Comparer();
        int contractsInXnotInYCount =
            x.Contracts.Except(y.Contracts, contractComparer).Count();

        int contractsInYnotInXCount =
            y.Contracts.Except(x.Contracts, contractComparer).Count();

        if (contractsInXnotInYCount > 0 || contractsInYnotInXCount > 0)
        {
            return false;
        }


        return true;
    }

    public int GetHashCode(Integration obj)
    {
        if (obj != null)
        {
            int hashCode = base.GetHashCode(obj);

            //Services
            Standard_UniqueName_Comparer serviceComparer = new Standard_UniqueName_Comparer();
            foreach (Service source in obj.Services.Distinct(serviceComparer))
            {
                // XOR-ing each distinct element hash into the running value keeps the result
                // independent of order and repeated entries, for example h = h ^ e.
                hashCode ^= serviceComparer.GetHashCode(source);
            }

            //Contracts
            Standard_UniqueName_Comparer contractComparer = new Standard_UniqueName_Comparer();
            foreach (Contract stylesheet in obj.Contracts.Distinct(contractComparer))
            {
                hashCode ^= contractComparer.GetHashCode(stylesheet);
            }

            return hashCode;
        }

        return 0;
    }
}
