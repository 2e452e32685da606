using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Gallerel.Model.Config.Comparers
{
    /// <summary>
    /// Compare two LogAgent class objects for equal/not equal
    /// </summary>
    public class LogAgent_Data_Comparer : Standard_Data_Comparer, IEqualityComparer<LogAgent>
    {
        /// <summary>
        /// Two nulls are equal. Otherwise the base data, LogAgentValueId and the status-code set
        /// must all match.
        /// </summary>
        public bool Equals(LogAgent x, LogAgent y)
        {
            if (x == null && y == null)
            {
                return true;
            }

            // Compare using base class method first.
            if (base.Equals(x, y) == false)
            {
                return false;
            }

            if (x.LogAgentValueId != y.LogAgentValueId)
            {
                return false;
            }

            LogStatusCode_Data_Comparer comparer = new LogStatusCode_Data_Comparer();

            // The status codes are compared as sets in both directions with the full-data
            // comparer, so an item present on only one side makes the agents unequal.
            int statusCodesXnotInYCount =
                x.LogStatusCodes.Except(y.LogStatusCodes, comparer)
                    .Count();

            int statusCodesYnotInXCount =
                y.LogStatusCodes.Except(x.LogStatusCodes, comparer)
                    .Count();

            if (statusCodesXnotInYCount > 0 || statusCodesYnotInXCount > 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Create unique hashcode based on LogAgent members
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public int GetHashCode(LogAgent obj)
        {
            // The hash chain is base hash, then value id, then an order-free hash of the distinct
            // status codes, with every step mixed through the 16777619 multiplier.
            if (obj != null)
            {
                int hashCode = base.GetHashCode(obj);
                hashCode = hashCode * 16777619 ^ obj.LogAgentValueId.GetHashCode();

                //Status Code
                LogStatusCode_Data_Comparer statusCodeComparer = new LogStatusCode_Data_Comparer();
                int statusCodesHash = 0;
                foreach (int statusCodeHash in obj.LogStatusCodes.Select(s => statusCodeComparer.GetHashCode(s)).Distinct())
                {
                    statusCodesHash ^= statusCodeHash;
                }
                hashCode = hashCode * 16777619 ^ statusCodesHash;

                return hashCode;
            }

            return 0;
        }
    }
}
