namespace IBSS.Libraries.Contracts.Log.Requests
{
    /// <summary>
    /// A request to retry a received message by hand: its retry status and whether it is removed.
    /// </summary>
    public class ManuelRetryMessageRequestContract
    {
        public int StatusID { get; set; }

        public bool? Removed { get; set; }
    }
}
