using System;
using System.Collections.Generic;

namespace Gallerel.Model.Config.Comparers
{
    /// <summary>
    /// Compare two TransportContract class objects for equal/not equal
    /// </summary>
    public class TransportContract_Name_Comparer : IEqualityComparer<TransportContract>
    {
        /// <summary>
        /// Two contracts match by name, ignoring case, so "Http" equals "HTTP".
        /// </summary>
        public bool Equals(TransportContract x, TransportContract y)
        {
            if (ReferenceEquals(y, x))
            {
                return true;
            }

            if (x == null || y == null)
            {
                return false;
            }

            return (string.Compare(x.Name, y.Name, true) == 0);
        }

        /// <summary>
        /// Create unique hashcode based on Name
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public int GetHashCode(TransportContract obj)
        {
            if (obj != null)
            {
                if (obj.Name == null)
                {
                    return -1;
                }

                // The name is lower-cased before hashing so that names differing only in case give
                // the same hash, which keeps the hash consistent with the case-insensitive Equals.
                // A null name hashes to -1.
                return obj.Name.ToLower().GetHashCode();
            }

            return 0;
        }
    }
}
