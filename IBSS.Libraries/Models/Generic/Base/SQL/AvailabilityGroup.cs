using System.Collections.Generic;
using IBSS.Libraries.Models.Generic.Base.SQL.AvailabilityGroups;

namespace IBSS.Libraries.Models.Generic.Base.SQL
{
    /// <summary>
    /// A group of database servers that each hold a copy of the same databases.
    /// </summary>
    public class AvailabilityGroup
    {
        public string Name { get; set; }

        public List<Replica> Replicas { get; set; } = new List<Replica>();
    }
}
