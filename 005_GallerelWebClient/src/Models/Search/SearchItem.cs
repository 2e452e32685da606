namespace Gallerel.WebClient.Models.Search
{
    using Newtonsoft.Json;

    /// <summary>
    /// Model holding search syntax for search as user types.
    /// </summary>
    public class SearchItem
    {
        [JsonProperty("result")]
        public string Result { get; set; }

        [JsonProperty("uri")]
        public string Uri { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }
    }
}
