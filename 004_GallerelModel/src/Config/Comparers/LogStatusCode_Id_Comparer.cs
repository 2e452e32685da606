using System.Collections.Generic;

namespace Gallerel.Model.Config.Comparers
{
    /// <summary>
    /// Compare two LogStatusCode class objects for equal/not equal
    /// </summary>
    public class LogStatusCode_Id_Comparer : IEqualityComparer<LogStatusCode>
    {
        /// <summary>
        /// Two status codes match by LogStatusCodeId alone. The same instance is always equal, and
        /// null equals only null.
        /// </summary>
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

            return x.LogStatusCodeId == y.LogStatusCodeId;
        }

        /// <summary>
        /// Create unique hashcode based on Id
        /// </summary>
        /// <param name="obj">The object</param>
        /// <returns>Hashcode</returns>
        public int GetHashCode(LogStatusCode obj)
        {
            // This hash uses the same id that Equals compares.
            return obj.LogStatusCodeId.GetHashCode();
        }
    }
}
