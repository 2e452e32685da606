/*
 * Extends the repository item comparison for MessageType with its three retention day counts,
 * checked in Equals and mixed into the hash in the same order.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Gallerel.Model.Config.Comparers;

/// <summary>
/// Compare two MessageType class objects for equal/not equal
/// </summary>
public class MessageType_Data_Comparer : Repository_Data_Comparer, IEqualityComparer<MessageType>
{
    public MessageType_Data_Comparer(bool includeArtifactRenaming) : base(includeArtifactRenaming)
    {
    }

    public bool Equals(MessageType x, MessageType y)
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

        // These are nullable, so != is false only when both are null or both hold the same number;
        // null and 0 count as different.
        if (x.DaysToKeepEvents != y.DaysToKeepEvents)
        {
            return false;
        }

        if (x.DaysToKeepBodies != y.DaysToKeepBodies)
        {
            return false;
        }

        if (x.DaysToKeepContext != y.DaysToKeepContext)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Create unique hashcode based on MessageType members
    /// </summary>
    /// <param name="obj"></param>
    /// <returns></returns>
    public int GetHashCode(MessageType obj)
    {
        if (obj != null)
        {
            int hashCode = base.GetHashCode(obj);

            // A missing value mixes in -1 here, then -2 and -3 for the next two fields, instead of
            // its own hash. This keeps null apart from 0, because an empty nullable and 0 would
            // both hash to 0.
            hashCode = (hashCode * 16777619) ^ (obj.DaysToKeepEvents.HasValue ? obj.DaysToKeepEvents.GetHashCode() : -1);
            hashCode = (hashCode * 16777619) ^ (obj.DaysToKeepBodies.HasValue ? obj.DaysToKeepBodies.GetHashCode() : -2);
            hashCode = (hashCode * 16777619) ^ (obj.DaysToKeepContext.HasValue ? obj.DaysToKeepContext.GetHashCode() : -3);
            return hashCode;
        }

        return 0;
    }
}
