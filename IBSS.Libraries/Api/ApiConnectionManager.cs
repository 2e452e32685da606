using System;
using System.IO;
using System.Net;
using System.Text;
using IBSS.Libraries.Api.Exceptions;
using IBSS.Libraries.Common.Generic;
using IBSS.Libraries.Models.Generic.Api.Collection_Json;
using IBSS.Libraries.Models.Generic.Artifacts;
using IBSS.Libraries.Models.Generic.AutoFields;
using IBSS.Libraries.Models.Generic.File;
using Newtonsoft.Json;

namespace IBSS.Libraries.Api
{
    /// <summary>
    /// Calls another of the product's programs over HTTP at its base address ({base}/IsAlive,
    /// {base}/Information, {base}/Configuration, {base}/&lt;action&gt;), with its API key in the X-ApiKey header.
    /// </summary>
    public class ApiConnectionManager
    {
        private readonly string _baseUri;
        private readonly string _apiKey;

        public ApiConnectionManager(Artifact artifact) : this(artifact.Uri, artifact.XApiKey)
        {
        }

        public ApiConnectionManager(ApiConnection connection) : this(connection.Uri, connection.ApiKey)
        {
        }

        public ApiConnectionManager(string uri) : this(uri, null)
        {
        }

        public ApiConnectionManager(string uri, string apiKey)
        {
            _baseUri = uri;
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
        /// True when IsAlive answers 200 with true; false when it answers otherwise or not at all.
        /// </summary>
        public bool IsAlive()
        {
            var response = GetAction("IsAlive");
            return response.Exception == null && bool.TryParse(response.Body?.Trim(), out bool alive) && alive;
        }

        /// <summary>
        /// What the program reports about itself.
        /// </summary>
        public Information Information() => Read<Information>("GET", "Information", null);

        public ApiResponse GetAction(string action) => Send("GET", action, null);

        public ApiResponse PostAction(string action, object data) => Send("POST", action, JsonConvert.SerializeObject(data));

        /// <summary>
        /// The response to a GET of the path (relative to the base address).
        /// </summary>
        public ApiResponse GetRequest(string path) => Send("GET", path, null);

        /// <summary>
        /// The object of the path's single-item reply: GET, or POST of the data when post.
        /// </summary>
        public T GetObject<T>(string path, object data, bool post) => Read<T>(post ? "POST" : "GET", path, data == null ? null : JsonConvert.SerializeObject(data));

        /// <summary>
        /// The response to a POST of the text to the path (relative to the base address).
        /// </summary>
        public ApiResponse PostRequest(string path, string body) => Send("POST", path, body ?? string.Empty);

        /// <summary>
        /// The response to a PUT of the text to the path (relative to the base address).
        /// </summary>
        public ApiResponse PutRequest(string path, string body) => Send("PUT", path, body ?? string.Empty);

        /// <summary>
        /// The program's settings and their schema; a failed call throws its WebException.
        /// </summary>
        public RemoteConfiguration Configuration()
        {
            var response = GetAction("Configuration");
            if (response.Exception != null)
                throw response.Exception;

            return JsonConvert.DeserializeObject<ApiCollection>(response.Body).ToObject<RemoteConfiguration>();
        }

        /// <summary>
        /// Gives the program new settings; a failed call throws an ApiResponseException with its answer.
        /// </summary>
        public RemoteConfiguration SaveConfiguration(string settings) => Read<RemoteConfiguration>("PUT", "Configuration", JsonConvert.SerializeObject(settings));

        /// <summary>
        /// The program's diagnostics file (compressed).
        /// </summary>
        public Transfer DiagnosticsDownload() => Read<Transfer>("GET", "DiagnosticsDownload", null);

        private T Read<T>(string method, string path, string body)
        {
            var response = Send(method, path, body);
            if (response.Exception != null)
                throw new ApiResponseException(response);

            return JsonConvert.DeserializeObject<ApiCollection>(response.Body).ToObject<T>();
        }

        private ApiResponse Send(string method, string path, string body)
        {
            var response = new ApiResponse();

            try
            {
                var target = string.IsNullOrEmpty(path) ? new Uri(_baseUri) : new Uri(new Uri(Strings.AddEndingSlashIfNotExistsUri(_baseUri)), path);
                var request = (HttpWebRequest)WebRequest.Create(target);
                request.Method = method;
                request.Timeout = Timeout * 1000;
                request.ReadWriteTimeout = Timeout * 1000;
                request.UseDefaultCredentials = UseDefaultCredentials;
                request.Accept = "application/json";
                if (!string.IsNullOrEmpty(_apiKey))
                    request.Headers.Add("X-ApiKey", _apiKey);

                if (body != null)
                {
                    byte[] bytes = Encoding.UTF8.GetBytes(body);
                    request.ContentType = "application/json; charset=utf-8";
                    request.ContentLength = bytes.Length;
                    using (var stream = request.GetRequestStream())
                        stream.Write(bytes, 0, bytes.Length);
                }

                using (var webResponse = (HttpWebResponse)request.GetResponse())
                {
                    response.StatusCode = webResponse.StatusCode;
                    response.Body = ReadBody(webResponse);
                }
            }
            catch (WebException e)
            {
                response.Exception = e;
                if (e.Response is HttpWebResponse errorResponse)
                {
                    response.StatusCode = errorResponse.StatusCode;
                    response.Body = ReadBody(errorResponse);
                }
                else
                {
                    response.StatusCode = HttpStatusCode.ServiceUnavailable;
                    response.Body = e.Message;
                }
            }

            return response;
        }

        private static string ReadBody(HttpWebResponse webResponse)
        {
            using (var reader = new StreamReader(webResponse.GetResponseStream(), Encoding.UTF8))
                return reader.ReadToEnd();
        }
    }
}
