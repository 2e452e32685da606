/*
 * Holds a version string, bound by System.Text.Json to the JSON property version.
 */
using System;
using System.Text.Json.Serialization;

namespace Gallerel.WebClient.Models
{
    class ConfigVersion
    {
        [JsonPropertyName("version")]
        public string Version { get; set; }

    }
    
}
