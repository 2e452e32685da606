using System.Collections.Generic;
using Newtonsoft.Json;


namespace Gallerel.Model.Config.Comparers
{
    /// <summary>
    /// Compare two LogAgentValue class objects for equal/not equal
    /// </summary>
    public class LogAgent_Value_Comparer : IEqualityComparer<LogAgent>
    {
        /// <summary>
        /// Two agents match only by LogAgentValueId. Two nulls, or the same instance, count as
        /// equal.
        /// </summary>
        public bool Equals(LogAgent x, LogAgent y)
        {
            if (ReferenceEquals(x, y))
            {
                return true;
            }

            if (x == null || y == null)
            {
                return false;
            }

            return x.LogAgentValueId == y.LogAgentValueId;
        }


        /// <summary>
        /// Create unique hashcode based on LogAgentValue
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public int GetHashCode(LogAgent obj)
        {
            // This hash comes from the same single field that Equals compares, so equal agents
            // always hash alike.
            return obj.LogAgentValueId.GetHashCode();
        }
    }
}
