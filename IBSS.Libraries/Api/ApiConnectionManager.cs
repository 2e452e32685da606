using System;
using System.Net;
using System.Net.Http;
using IBSS.Libraries.Models.Generic.Api.Collection_Json;
using IBSS.Libraries.Models.Generic.Artifacts;
using Newtonsoft.Json;

namespace IBSS.Libraries.Api
{
    /// <summary>
    /// Calls another of the product's programs over HTTP at its base address, with its API key in
    /// the X-ApiKey header.
    /// </summary>
    public class ApiConnectionManager
    {
        private readonly string _baseUri;
        private readonly string _apiKey;

        public ApiConnectionManager(Artifact artifact) : this(artifact.Uri, artifact.XApiKey)
        {
        }

        public ApiConnectionManager(string uri, string apiKey)
        {
            _baseUri = uri.EndsWith("/") ? uri : uri + "/";
            _apiKey = apiKey;
        }

        /// <summary>
        /// Seconds to wait for an answer.
        /// </summary>
        public int Timeout { get; set; } = 100;

        /// <summary>
        /// Send the process's own credentials (Windows sign-in).
        /// </summary>
        public bool UseDefaultCredentials { get; set; }

        /// <summary>
        /// True when GET IsAlive answers 200 with true.
        /// </summary>
        public bool IsAlive()
        {
            using (var response = Send(HttpMethod.Get, "IsAlive"))
                return response.IsSuccessStatusCode && bool.TryParse(response.Content.ReadAsStringAsync().Result.Trim(), out bool alive) && alive;
        }

        /// <summary>
        /// What the program reports at GET Information.
        /// </summary>
        public Information Information()
        {
            using (var response = Send(HttpMethod.Get, "Information"))
            {
                response.EnsureSuccessStatusCode();
                return JsonConvert.DeserializeObject<ApiCollection>(response.Content.ReadAsStringAsync().Result).ToObject<Information>();
            }
        }

        private HttpResponseMessage Send(HttpMethod method, string path)
        {
            var handler = new HttpClientHandler { UseDefaultCredentials = UseDefaultCredentials };

            using (var client = new HttpClient(handler) { Timeout = TimeSpan.FromSeconds(Timeout) })
            {
                var request = new HttpRequestMessage(method, new Uri(new Uri(_baseUri), path));
                if (!string.IsNullOrEmpty(_apiKey))
                    request.Headers.Add("X-ApiKey", _apiKey);

                return client.SendAsync(request).Result;
            }
        }
    }
}
