// Stand-in for the product's other programs (see Program.cs): the routes and what each answers.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml.Linq;
using System.Xml.XPath;
using Gallerel.Model.Api.v4.SearchFieldExpressions;
using IBSS.Libraries.Models.Generic.Api.Collection_Json;
using IBSS.Libraries.Models.Generic.Artifacts;
using IBSS.Libraries.Models.Generic.AutoFields;
using IBSS.Libraries.Models.Generic.File;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Gallerel.Stubs.ProductServices
{
    public sealed class ProductServicesHost : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly ConcurrentDictionary<string, RemoteConfiguration> _agentConfigurations = new ConcurrentDictionary<string, RemoteConfiguration>();
        private readonly ConcurrentQueue<string> _received = new ConcurrentQueue<string>();
        private readonly ConcurrentDictionary<string, string> _issuedTokens = new ConcurrentDictionary<string, string>();

        private ProductServicesHost(int port)
        {
            _listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        }

        /// <summary>
        /// What was sent to the programs, one line per call ("POST /MonitoringService/SyncMonitorAgent {...}");
        /// webhook calls also carry their Authorization header
        /// ("POST /Webhook/orders Authorization: Bearer 3f2a... (issued to client x) {...}").
        /// </summary>
        public IEnumerable<string> Received => _received;

        public static ProductServicesHost Start(int port)
        {
            var host = new ProductServicesHost(port);
            host._listener.Start();
            Task.Run(host.Listen);
            return host;
        }

        public void Dispose()
        {
            _listener.Close();
        }

        private async Task Listen()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception) when (!_listener.IsListening)
                {
                    return;
                }
                catch (HttpListenerException)
                {
                    return;
                }
                catch (ObjectDisposedException)
                {
                    return;
                }

                _ = Task.Run(() => Serve(context));
            }
        }

        private void Serve(HttpListenerContext context)
        {
            try
            {
                string body;
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                    body = reader.ReadToEnd();

                var segments = context.Request.Url.AbsolutePath.Trim('/').Split('/');
                string authorization = segments[0] == "Webhook" ? $"Authorization: {Authorization(context.Request)} " : "";
                _received.Enqueue($"{context.Request.HttpMethod} {context.Request.Url.AbsolutePath} {authorization}{body}");

                var (status, reply) = Answer(context.Request, segments, body);
                Write(context.Response, status, reply is string text ? text : JsonConvert.SerializeObject(reply));
            }
            catch (Exception e)
            {
                Write(context.Response, HttpStatusCode.InternalServerError, JsonConvert.SerializeObject(Failure("500", "Internal Server Error", e.Message)));
            }
        }

        private (HttpStatusCode, object) Answer(HttpListenerRequest request, string[] segments, string body)
        {
            string program = segments[0];
            string action = segments.Last();

            if (action == "IsAlive")
                return (HttpStatusCode.OK, "true");

            if (action == "Information")
                return (HttpStatusCode.OK, Items(new Information
                {
                    Version = "1.0.0.0",
                    Properties = new Dictionary<string, string> { { "Program", program }, { "MachineName", Environment.MachineName } },
                    Errors = new Dictionary<string, string>()
                }));

            switch (program)
            {
                case "MonitoringService" when action == "ExecuteTest":
                    var test = JObject.Parse(body);
                    return (HttpStatusCode.OK, Items($"Alarm '{test["alarm"]?["Name"]}' tested for status {test["status"]}"));
                case "MonitoringService" when action == "SyncMonitorAgent":
                    return (HttpStatusCode.OK, Items($"Monitoring Agent {JObject.Parse(body)["id"]} synchronized"));
                case "LoggingService" when action == "SearchFieldExpressionTest":
                    var expressionTest = JsonConvert.DeserializeObject<ExpressionTest>(body);
                    var values = Resolve(expressionTest.SearchFieldExpressionTypeId, expressionTest.Expression, expressionTest.Message);
                    return values == null
                        ? (HttpStatusCode.NotImplemented, Failure("501", "Not Implemented", $"Search field expression type {expressionTest.SearchFieldExpressionTypeId} can't be tested"))
                        : (HttpStatusCode.OK, Items(new ExpressionTestResult { Expression = expressionTest.Expression, Values = values }));
                case "LoggingService" when action == "ReindexEvents":
                    return (HttpStatusCode.OK, Items(JArray.Parse(body).Select(e => $"Event {e["EventId"]} of log database {e["LogDatabaseId"]} queued for re-indexing").ToArray()));
                case "LoggingService" when action == "SearchFieldResolveExpressions":
                    var resolve = JsonConvert.DeserializeObject<ResolveExpressions>(body);
                    var results = (resolve.Expressions ?? new List<string>()).Select(expression =>
                    {
                        var found = new HashSet<string>(Resolve(resolve.SearchFieldExpressionTypeId, expression, resolve.Message) ?? new List<string>());
                        return new ResolveExpressionsResult { Expression = expression, NumberOfValues = found.Count, Values = found };
                    }).ToArray();
                    return (HttpStatusCode.OK, Items(results));
                case "MonitorAgent":
                    return Agent(request, segments.Length > 1 ? segments[1] : "", action, body);
                case ".well-known" when action == "openid-configuration" && request.HttpMethod == "GET":
                    string issuer = request.Url.GetLeftPart(UriPartial.Authority);
                    return (HttpStatusCode.OK, new { issuer, token_endpoint = issuer + "/connect/token" });
                case "connect" when action == "token" && request.HttpMethod == "POST":
                    return Token(body);
                case "Webhook" when segments.Length > 1 && request.HttpMethod == "POST":
                    return (HttpStatusCode.OK, new { received = true, authorization = Authorization(request) });
                case "Widget":
                    return (HttpStatusCode.OK, new { method = request.HttpMethod, path = request.Url.AbsolutePath, query = request.Url.Query, body });
            }

            return (HttpStatusCode.NotFound, Failure("404", "Not Found", $"{request.HttpMethod} {request.Url.AbsolutePath} is not served"));
        }

        /// <summary>
        /// A monitor agent: it keeps the configuration it is given (the key in X-ApiKey is required),
        /// sends its diagnostics (its configuration) compressed, and runs a download action on a
        /// resource by sending, compressed, a text of what it was asked to run.
        /// </summary>
        private (HttpStatusCode, object) Agent(HttpListenerRequest request, string name, string action, string body)
        {
            if (string.IsNullOrEmpty(request.Headers["X-ApiKey"]))
                return (HttpStatusCode.Unauthorized, Failure("401", "Unauthorized", "The X-ApiKey header is missing"));

            var configuration = _agentConfigurations.GetOrAdd(name, _ => new RemoteConfiguration
            {
                Schema = "{\"type\":\"object\",\"properties\":{\"Version\":{\"type\":\"string\"},\"PollingInterval\":{\"type\":\"integer\"}}}",
                Settings = "{\"Version\":\"1\",\"PollingInterval\":60}"
            });

            switch (action)
            {
                case "Configuration" when request.HttpMethod == "GET":
                    return (HttpStatusCode.OK, Items(configuration));
                case "Configuration" when request.HttpMethod == "PUT":
                    string settings = JsonConvert.DeserializeObject<string>(body);
                    try
                    {
                        JObject.Parse(settings);
                    }
                    catch (JsonReaderException e)
                    {
                        return (HttpStatusCode.BadRequest, Failure("400", "Bad Request", "The settings are not JSON: " + e.Message));
                    }
                    configuration = new RemoteConfiguration { Schema = configuration.Schema, Settings = settings };
                    _agentConfigurations[name] = configuration;
                    return (HttpStatusCode.OK, Items(configuration));
                case "DiagnosticsDownload":
                    return (HttpStatusCode.OK, Items(new Transfer { Name = $"{name}-diagnostics.txt", ContentType = "text/plain",
                        Content = Compress($"Monitoring Agent {name}{Environment.NewLine}Configuration: {configuration.Settings}") }));
                case "ExecuteDownloadAction" when request.HttpMethod == "POST":
                    var run = JObject.Parse(body);
                    string identifier = (string)run["Identifier"];
                    return (HttpStatusCode.OK, Items(new Transfer { Name = $"{run["ResourceName"]}-{run["ActionName"]}.txt", ContentType = "text/plain",
                        Content = Compress($"Monitoring Agent {name} ran {run["ActionName"]} on resource {run["ResourceName"]} ({run["ResourceId"]})" +
                            (string.IsNullOrEmpty(identifier) ? "" : $" for {identifier}")) }));
            }

            return (HttpStatusCode.NotFound, Failure("404", "Not Found", $"Monitoring agents have no {action}"));
        }

        /// <summary>
        /// An OAuth2 token endpoint for the client-credentials grant: any non-empty client id and secret
        /// get a fresh Bearer token, remembered with the client it was issued to.
        /// </summary>
        private (HttpStatusCode, object) Token(string body)
        {
            var form = body.Split('&').Select(p => p.Split(new[] { '=' }, 2))
                .ToLookup(p => WebUtility.UrlDecode(p[0]), p => WebUtility.UrlDecode(p.Length > 1 ? p[1] : ""));
            string grantType = form["grant_type"].FirstOrDefault(), clientId = form["client_id"].FirstOrDefault();
            if (string.IsNullOrEmpty(grantType) || string.IsNullOrEmpty(clientId) || string.IsNullOrEmpty(form["client_secret"].FirstOrDefault()))
                return (HttpStatusCode.BadRequest, new { error = "invalid_request" });
            if (grantType != "client_credentials")
                return (HttpStatusCode.BadRequest, new { error = "unsupported_grant_type" });

            string token = Guid.NewGuid().ToString("N");
            _issuedTokens[token] = clientId;
            return (HttpStatusCode.OK, new { access_token = token, token_type = "Bearer", expires_in = 3600 });
        }

        /// <summary>
        /// The Authorization header a webhook got ("(none)" without one); a Bearer token says whether
        /// /connect/token issued it, and to which client.
        /// </summary>
        private string Authorization(HttpListenerRequest request)
        {
            string header = request.Headers["Authorization"];
            if (string.IsNullOrEmpty(header))
                return "(none)";
            if (!header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
                return header;
            return _issuedTokens.TryGetValue(header.Substring(7).Trim(), out string client)
                ? $"{header} (issued to client {client})"
                : $"{header} (not issued here)";
        }

        /// <summary>
        /// The values an expression finds in a message: a regular expression (type 2, the first group
        /// when there is one) or an XPath (type 3); null for other types.
        /// </summary>
        private static List<string> Resolve(int expressionTypeId, string expression, string message)
        {
            switch (expressionTypeId)
            {
                case 2:
                    return Regex.Matches(message ?? string.Empty, expression).Cast<Match>()
                        .Select(m => m.Groups.Count > 1 ? m.Groups[1].Value : m.Value).ToList();
                case 3:
                    var result = XDocument.Parse(message).XPathEvaluate(expression);
                    return result is IEnumerable<object> nodes
                        ? nodes.Select(n => n is XElement e ? e.Value : n is XAttribute a ? a.Value : n.ToString()).ToList()
                        : new List<string> { Convert.ToString(result) };
                default:
                    return null;
            }
        }

        private static byte[] Compress(string text)
        {
            var bytes = Encoding.UTF8.GetBytes(text);
            var compressed = new MemoryStream();
            using (var gzip = new GZipStream(compressed, CompressionMode.Compress, true))
                gzip.Write(bytes, 0, bytes.Length);
            return compressed.ToArray();
        }

        private static ApiCollection Items(object data) =>
            new ApiCollection { Collection = new Collection { Items = (data is Array array ? array.Cast<object>() : new[] { data }).Select(d => new Item { Data = d }).ToList() } };

        private static ApiCollection Failure(string code, string title, string message) =>
            new ApiCollection { Collection = new Collection { Error = new Error { Code = code, Title = title, Message = message } } };

        private static void Write(HttpListenerResponse response, HttpStatusCode status, string body)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(body);
            response.StatusCode = (int)status;
            response.ContentType = "application/json; charset=utf-8";
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.Close();
        }
    }
}
