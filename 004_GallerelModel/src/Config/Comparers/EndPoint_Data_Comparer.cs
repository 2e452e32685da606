/*
 * Compares endpoints by layering checks on the inherited repository comparison, whose behaviour is
 * set by the includeArtifactRenaming flag. It then compares URI case-sensitively, DirectionId, the
 * endpoint type id and the LogAgent. Two missing agents match, one missing agent fails, and two
 * present agents go to LogAgent_Value_Comparer. GetHashCode mixes the base hash with URI,
 * DirectionId and the agent's LogAgentValueId, or -1 when there is no agent.
 */
using System.Collections.Generic;

namespace Gallerel.Model.Config.Comparers;

public class EndPoint_Data_Comparer : Repository_Data_Comparer<Model.Config.EndPoint>, IEqualityComparer<Model.Config.EndPoint>
{
    public EndPoint_Data_Comparer(bool includeArtifactRenaming) : base(includeArtifactRenaming)
    {
    }

    public bool Equals(Model.Config.EndPoint x, Model.Config.EndPoint y)
    {
        if (x == null && y == null)
            return true;

        if (!base.Equals(x, y))
            return false;

        if (string.Compare(x.URI, y.URI, false) != 0)
            return false;

        if (x.DirectionId != y.DirectionId)
            return false;

        if (x.EndPointType.EndPointTypeId != y.EndPointType.EndPointTypeId)
            return false;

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
            var hash = base.GetHashCode(obj);

            hash = (hash * prime) ^ obj.URI.GetHashCode();
            hash = (hash * prime) ^ obj.DirectionId.GetHashCode();
            hash = (hash * prime) ^ (obj.LogAgent != null ? obj.LogAgent.LogAgentValueId.GetHashCode() : -1);

            return hash;
        }
    }
}
