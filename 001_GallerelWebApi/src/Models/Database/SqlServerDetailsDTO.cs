/*
 * Describes a SQL Server connection target for serialization. Four properties carry explicit names
 * for both Newtonsoft.Json and System.Text.Json, while Port and Protocol use each serializer's
 * default naming.
 */
using Newtonsoft.Json;
using System.Text.Json.Serialization;

namespace Gallerel.WebApi.Models.Database
{
    public class SqlServerDetailsDTO
    {
        [JsonProperty("IsCloudServer")]
        [JsonPropertyName("IsCloudServer")]
        public bool IsCloudServer { get; set; }

        [JsonProperty("Server")]
        [JsonPropertyName("Server")]
        public string Server { get; set; }

        [JsonProperty("Host")]
        [JsonPropertyName("Host")]
        public string Host { get; set; }

        [JsonProperty("LinkedServerName")]
        [JsonPropertyName("LinkedServerName")]
        public string LinkedServerName { get; set; }

        public string Port { get; set; }

        public string Protocol { get; set; }
    }
}
