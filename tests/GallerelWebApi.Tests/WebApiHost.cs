using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using IBSS.Libraries.Models.Generic.Api.Collection_Json;
using Newtonsoft.Json;
using System.Net.Http;
using System.Security.Principal;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Controllers;
using Dapper;
using Gallerel.WebApi;
using Gallerel.WebApi.Filters;
using Mono.Data.Sqlite;

namespace GallerelWebApi.Tests;

/// <summary>
/// The Web API in process, registered as Application_Start does, on a configuration database of its
/// own; `behindLicence` removes the ProductKeyFilter (tests only), the way a valid licence would let
/// requests through.
/// </summary>
public sealed class WebApiHost : IDisposable
{
    public const string Administrator = @"GALLEREL\Administrator";

    private readonly HttpServer _server;

    public WebApiHost(bool behindLicence)
    {
        var dataDirectory = Path.Combine(Path.GetTempPath(), "gallerel-tests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dataDirectory);
        AppDomain.CurrentDomain.SetData("DataDirectory", dataDirectory);
        DatabaseFile = Path.Combine(dataDirectory, "GallerelConfig.db");

        var config = new HttpConfiguration();
        WebApiConfig.Register(config);
        // the JSON settings and formatters Application_Start sets after the registration
        config.Formatters.JsonFormatter.SerializerSettings = new JsonSerializerSettings { DateTimeZoneHandling = DateTimeZoneHandling.Utc, ReferenceLoopHandling = ReferenceLoopHandling.Ignore };
        config.Formatters.Remove(config.Formatters.XmlFormatter);
        if (behindLicence)
        {
            foreach (var filter in config.Filters.Where(f => f.Instance is ProductKeyFilter).ToList())
                config.Filters.Remove(filter.Instance);
        }
        config.EnsureInitialized();

        _server = new HttpServer(config);
    }

    public string DatabaseFile { get; }

    /// <summary>
    /// SQL on the configuration database, e.g. to add a user (the schema is there after the first request).
    /// </summary>
    public void Sql(string sql, object parameters = null)
    {
        using var connection = new SqliteConnection("Data Source=" + DatabaseFile);
        connection.Open();
        connection.Execute(sql, parameters);
    }

    public Task<HttpResponseMessage> SendAsync(HttpMethod method, string path, string userName = Administrator, HttpContent content = null) =>
        SendAsync(new HttpRequestMessage(method, "http://localhost/" + path) { Content = content }, userName);

    /// <summary>
    /// The request, signed in as the user (none when null).
    /// </summary>
    public Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, string userName)
    {
        request.SetRequestContext(new HttpRequestContext
        {
            Principal = userName == null ? null : new GenericPrincipal(new GenericIdentity(userName, "Negotiate"), new string[0])
        });

        return new HttpMessageInvoker(new WebRequestContext { InnerHandler = _server }).SendAsync(request, default);
    }

    public Task<HttpResponseMessage> GetAsync(string path, string userName = Administrator) => SendAsync(HttpMethod.Get, path, userName);

    public Task<HttpResponseMessage> SendJsonAsync(HttpMethod method, string path, object body, string userName = Administrator) =>
        SendAsync(method, path, userName, new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json"));

    /// <summary>
    /// The reply's envelope, with its status code.
    /// </summary>
    public static async Task<(HttpStatusCode Status, ApiCollection Reply)> Read(Task<HttpResponseMessage> request)
    {
        var response = await request;
        return (response.StatusCode, JsonConvert.DeserializeObject<ApiCollection>(await response.Content.ReadAsStringAsync()));
    }

    public void Dispose() => _server.Dispose();

    /// <summary>
    /// A free port on the loopback address.
    /// </summary>
    public static int FreePort()
    {
        var listener = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    /// <summary>
    /// The System.Web context of the request, as IIS or fastcgi-mono-server gives it, for the
    /// actions that read the caller's address from it.
    /// </summary>
    private sealed class WebRequestContext : DelegatingHandler
    {
        private static readonly System.Reflection.FieldInfo ConfigSystem =
            typeof(System.Configuration.ConfigurationManager).GetField("configSystem", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, System.Threading.CancellationToken cancellationToken)
        {
            // Mono swaps in its web configuration system with the first System.Web context; out of a
            // web host that finds no Web.config, so the test process keeps its own (App.config).
            var configSystem = ConfigSystem.GetValue(null);
            System.Web.HttpContext.Current = new System.Web.HttpContext(
                new System.Web.HttpRequest("", request.RequestUri.GetLeftPart(UriPartial.Path), request.RequestUri.Query.TrimStart('?')), new System.Web.HttpResponse(TextWriter.Null));
            ConfigSystem.SetValue(null, configSystem);
            try
            {
                return await base.SendAsync(request, cancellationToken);
            }
            finally
            {
                System.Web.HttpContext.Current = null;
            }
        }
    }
}
