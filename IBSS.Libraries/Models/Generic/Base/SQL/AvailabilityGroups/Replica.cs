namespace IBSS.Libraries.Models.Generic.Base.SQL.AvailabilityGroups
{
    /// <summary>
    /// One server of an availability group.
    /// </summary>
    public class Replica
    {
        public string ServerName { get; set; }
    }
}
