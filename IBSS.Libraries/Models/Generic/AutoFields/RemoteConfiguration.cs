namespace IBSS.Libraries.Models.Generic.AutoFields
{
    /// <summary>
    /// Settings and the JSON schema they follow.
    /// </summary>
    public class RemoteConfiguration
    {
        public string Schema { get; set; }

        public string Settings { get; set; }
    }
}
