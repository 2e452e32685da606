/*
 * Compares two LogStatusCode values field by field, returning false at the first of six fields
 * that differs, and hashes those same six fields in a fixed order.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Gallerel.Model.Config.Comparers
{
    /// <summary>
    /// Compare two LogStatusCode class objects for equal/not equal
    /// </summary>
    public class LogStatusCode_Data_Comparer : IEqualityComparer<LogStatusCode>
    {
        public bool Equals(LogStatusCode x, LogStatusCode y)
        {
            if (ReferenceEquals(x, y))
            {
                return true;
            }

            if (x == null || y == null)
            {
                return false;
            }

            if (x.LogStatus != y.LogStatus)
            {
                return false;
            }

            // string.Compare with ignoreCase false is case-sensitive, and it treats two null
            // strings as equal while a null and any string differ.
            if (string.Compare(x.Description, y.Description, false) != 0)
            {
                return false;
            }

            if (string.Compare(x.URL, y.URL, false) != 0)
            {
                return false;
            }

            if (x.LogStatusCodeType != y.LogStatusCodeType)
            {
                return false;
            }

            if (x.IsDeleted != y.IsDeleted)
            {
                return false;
            }

            if (x.IsActive != y.IsActive)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Create unique hashcode based on LogStatusCode members
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public int GetHashCode(LogStatusCode obj)
        {
            if (obj != null)
            {
                const int p = 16777619;
                // The hash starts from a fixed nonzero seed. Each later step multiplies the
                // running value by p and XORs in the next field, so field order matters: swapping
                // the Description and URL values gives a different hash.
                int hash = unchecked((int)2166136261);

                hash = unchecked(hash * p) ^ obj.LogStatus.GetHashCode();
                // A null string mixes in -2 here, and -3 for URL, so a null field still moves the
                // hash instead of contributing nothing.
                hash = (hash * p) ^ (obj.Description != null ? obj.Description.GetHashCode() : -2);
                hash = (hash * p) ^ (obj.URL != null ? obj.URL.GetHashCode() : -3);
                hash = (hash * p) ^ obj.LogStatusCodeType.GetHashCode();
                hash = (hash * p) ^ obj.IsDeleted.GetHashCode();
                
                return (hash * p) ^ obj.IsActive.GetHashCode();
            }

            return 0;
        }
    }
}
