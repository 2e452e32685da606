using System.Collections.Generic;
using Newtonsoft.Json;

namespace Gallerel.Model.Config.Comparers
{
    /// <summary>
    /// Compare two LogStatusCode class objects for equal/not equal
    /// </summary>
    public class LogStatusCode_LogStatus_Comparer : IEqualityComparer<LogStatusCode>
    {
        /// <summary>
        /// Two status codes match by LogStatus alone, whatever their other fields hold, so codes
        /// that differ only in description count as the same.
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

            return x.LogStatus == y.LogStatus;
        }

        /// <summary>
        /// Create unique hashcode based on LogStatus
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public int GetHashCode(LogStatusCode obj)
        {
            // This hash uses the same LogStatus field that Equals compares.
            return obj.LogStatus.GetHashCode();
        }
    }
}
