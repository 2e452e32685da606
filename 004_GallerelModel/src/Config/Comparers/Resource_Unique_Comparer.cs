using Gallerel.Model.Config.Interfaces;

namespace Gallerel.Model.Config.Comparers;

/// <summary>
/// Two resources count as the same when they share a name, ignoring case, the same monitor agent
/// id, and the same category and application ids, with a missing category or application matching
/// only another missing one.
/// </summary>
public class Resource_Unique_Comparer : IEqualityComparer<IResource>
{
    public bool Equals(IResource x, IResource y)
    {
        //Check whether the compared objects reference the same data.
        if (ReferenceEquals(x, y)) return true;

        //Check whether any of the compared objects is null.
        if (ReferenceEquals(x, null) || ReferenceEquals(y, null))
            return false;

        //Check whether the Names' properties are equal or empty/null.
        if (string.Compare(x.Name, y.Name, StringComparison.CurrentCultureIgnoreCase) != 0) return false;

        //Check whether the MonitorAgent's properties are equal.
        if (!ReferenceEquals(x.MonitorAgent, y.MonitorAgent))
            if (x.MonitorAgent.MonitorAgentId != y.MonitorAgent.MonitorAgentId)
                return false;

        //Check whether the CategoryId's properties are equal.
        if (x.Category == null && y.Category != null)
            return false;

        if (x.Category != null && y.Category == null)
            return false;

        // Both null falls through here by reference equality, so the id comparison below runs only
        // when both are set.
        if (!ReferenceEquals(x.Category, y.Category))
            if (x.Category.CategoryId != y.Category.CategoryId)
                return false;

        //Check whether the ApplicationId's properties are equal.
        if (x.Application == null && y.Application != null)
            return false;

        if (x.Application != null && y.Application == null)
            return false;

        if (!ReferenceEquals(x.Application, y.Application))
            if (x.Application.ApplicationId != y.Application.ApplicationId)
                return false;


        //Identical records.
        return true;
    }


    /// <summary>
    /// Lower-cases the name so that names differing only in case land in the same bucket, matching
    /// the case-insensitive Equals.
    /// </summary>
    public int GetHashCode(IResource obj)
    {
        if (obj == null)
            return 0;

        unchecked
        {
            // FNV-style mix: start from a fixed offset, then multiply by the prime and XOR in each
            // field, wrapping silently inside unchecked.
            var hashcode = -2128831035;

            hashcode = (hashcode * 16777619) ^ (obj.Name != null ? obj.Name.ToLower().GetHashCode() : -1);

            hashcode = (hashcode * 16777619) ^ obj.MonitorAgent.MonitorAgentId.GetHashCode();

            // The constants -2 and -3 stand in for a missing category or application, so an absent
            // value still adds a fixed term.
            hashcode = (hashcode * 16777619) ^ (obj.Category != null ? obj.Category.CategoryId.GetHashCode() : -2);

            hashcode = (hashcode * 16777619) ^ (obj.Application != null ? obj.Application.ApplicationId.GetHashCode() : -3);

            return hashcode;
        }
    }
}
