/*
 * Decides whether two endpoints describe the same target, without any base class. Name and URI are
 * compared ignoring case, then DirectionId, the endpoint type id and the LogAgent. The LogAgent
 * must be absent on both or match under LogAgent_Value_Comparer. GetHashCode lower-cases Name and
 * URI before hashing so case variants land together, and it uses -3 for a missing agent.
 */
using System.Collections.Generic;

namespace Gallerel.Model.Config.Comparers;

public class EndPoint_Unique_Comparer : IEqualityComparer<Model.Config.EndPoint>
{
    public bool Equals(Model.Config.EndPoint x, Model.Config.EndPoint y)
    {

        if (ReferenceEquals(x, y))
            return true;

        if (x == null || y == null)
            return false;

        if (string.Compare(x.Name, y.Name, true) != 0)
            return false;

        if (string.Compare(x.URI, y.URI, true) != 0)
            return false;

        if (x.DirectionId != y.DirectionId)
            return false;

        if (x.EndPointType.EndPointTypeId != y.EndPointType.EndPointTypeId)
            return false;

        // Agents compare as a pair: both null passes, exactly one null fails, and only two present
        // agents reach the delegated comparer.
        if (x.LogAgent != null && y.LogAgent != null)
        {
            var logAgentComparer = new Model.Config.Comparers.LogAgent_Value_Comparer();
            if (!logAgentComparer.Equals(x.LogAgent, y.LogAgent))
                return false;
        }
        else if ((x.LogAgent != null || y.LogAgent != null))
            return false;


        return true;
    }

    public int GetHashCode(Model.Config.EndPoint obj)
    {
        if (obj == null)
            return 0;

        const int prime = 16777619;
        unchecked
        {
            var hash = (int)2166136261;

            hash = (hash * prime) ^ obj.Name.ToLower().GetHashCode();
            hash = (hash * prime) ^ obj.URI.ToLower().GetHashCode();
            hash = (hash * prime) ^ obj.DirectionId.GetHashCode();
            hash = (hash * prime) ^ obj.EndPointType.EndPointTypeId.GetHashCode();
            hash = (hash * prime) ^ (obj.LogAgent != null ? obj.LogAgent.LogAgentValueId.GetHashCode() : -3);

            return hash;
        }
    }
}
