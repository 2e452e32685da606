/*
 * Decides whether two TransportContract objects hold the same data. The inherited comparison runs
 * first, then the message types are matched as sets by unique name, then the end points as sets
 * under EndPoint_Unique_Comparer. A Trace line names the first part that differs. GetHashCode
 * follows the same three parts, mixing the base hash with one XOR-combined hash per distinct set,
 * so list order and repeated entries do not change the result.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Newtonsoft.Json;

namespace Gallerel.Model.Config.Comparers;

/// <summary>
/// Compare two TransportContract class objects for equal/not equal
/// </summary>
public class TransportContract_Data_Comparer : StandardNoneIsDeleted_Data_Comparer, IEqualityComparer<TransportContract>
{
    public bool Equals(TransportContract x, TransportContract y)
    {
        // Compare using base class method first.
        if (base.Equals(x, y) == false)
        {
            Trace.WriteLine("TransportContract - mismatch on Base");
            return false;
        }

        Standard_UniqueName_Comparer comp = new Standard_UniqueName_Comparer();
        EndPoint_Unique_Comparer endPointComp = new EndPoint_Unique_Comparer();

        //MessageTypes
        int messageTypesXnotInYCount =
            x.MessageTypes.Except(y.MessageTypes, comp).Count();

        int messageTypesYnotInXCount =
            y.MessageTypes.Except(x.MessageTypes, comp)
                .Count();

        // Either count above 0 means one side has a message type the other lacks; for example, x
        // {Order, Invoice} against y {Order} gives 1, then 0.
        if (messageTypesXnotInYCount > 0 ||
            messageTypesYnotInXCount > 0)
        {
            Trace.WriteLine("TransportContract - mismatch on Message Types");
            return false;
        }

        //EndPoints
        int endPointsXnotInYCount = x.EndPoints.Except(y.EndPoints, endPointComp).Count();

        int endPointsYnotInXCount = y.EndPoints.Except(x.EndPoints, endPointComp).Count();
        if (endPointsXnotInYCount > 0 || endPointsYnotInXCount > 0)
        {
            Trace.WriteLine("TransportContract - mismatch on End Points");
            return false;
        }

        return true;
    }

    /// <summary>
    /// Create unique hashcode based on Contract members
    /// </summary>
    /// <param name="obj"></param>
    /// <returns></returns>
    public int GetHashCode(TransportContract obj)
    {
        if (obj != null)
        {
            int hashCode = base.GetHashCode(obj);

            Standard_UniqueName_Comparer comp = new Standard_UniqueName_Comparer();

            //Message Types
            int messageTypesHash = 0;
            // Distinct with the same comparer drops repeated names before the XOR, since a name
            // present twice would otherwise cancel itself out (h ^ h is 0).
            foreach (MessageType c in obj.MessageTypes.Distinct(comp))
            {
                messageTypesHash ^= comp.GetHashCode(c);
            }
            hashCode = hashCode * 16777619 ^ messageTypesHash;

            EndPoint_Unique_Comparer endPointComparer = new EndPoint_Unique_Comparer();

            //End Points
            int endPointsHash = 0;
            foreach (EndPoint endPoint in obj.EndPoints.Distinct(endPointComparer))
            {
                endPointsHash ^= endPointComparer.GetHashCode(endPoint);
            }
            hashCode = hashCode * 16777619 ^ endPointsHash;

            return hashCode;
        }

        return 0;
    }
}
