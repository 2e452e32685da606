namespace IBSS.Libraries.Api
{
    /// <summary>
    /// The base address of a program's API and the key it wants.
    /// </summary>
    public class ApiConnection
    {
        public ApiConnection(string uri, string apiKey)
        {
            Uri = uri;
            ApiKey = apiKey;
        }

        public string Uri { get; }

        public string ApiKey { get; }
    }
}
