namespace IBSS.Libraries.Contracts.Log.Requests
{
    /// <summary>
    /// A manual retry request with the API version it is written for and a message from the user.
    /// </summary>
    public class ManuelRetryMessageRequestContractModel
    {
        public ManuelRetryMessageRequestContract Object { get; set; }

        public string Version { get; set; }

        public string UserMessage { get; set; }
    }
}
