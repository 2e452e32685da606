using System.Collections.Generic;
using Newtonsoft.Json;

namespace Gallerel.Model.Config.Comparers
{
    /// <summary>
    /// Compare two SearchFieldLink class objects for equal/not equal
    /// </summary>
    public class SearchFieldLink_Data_Comparer : Standard_Data_Comparer, IEqualityComparer<SearchFieldLink>
    {
        /// <summary>
        /// The base data is compared first, and then the link order. Two links that differ only in
        /// Order are not equal.
        /// </summary>
        public bool Equals(SearchFieldLink x, SearchFieldLink y)
        {
            // Compare using base class method first.
            if (base.Equals(x, y) == false)
            {
                return false;
            }

            if (x == null || y == null)
            {
                return x == null && y == null;
            }

            if (x.Order != y.Order)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Create unique hashcode based on SearchFieldLink members
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public int GetHashCode(SearchFieldLink obj)
        {
            if (obj != null)
            {
                int hashCode = base.GetHashCode(obj);
                // Order is folded in last, on top of the base hash.
                return (hashCode * 16777619) ^ (obj.Order.GetHashCode());
            }

            return 0;
        }
    }
}
