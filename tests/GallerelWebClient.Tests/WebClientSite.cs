/*
 * Runs the Web Client end to end for tests. WebApiListener serves the in-process Web API host on a
 * loopback HTTP port: it copies each incoming request into an HttpRequestMessage, sends it through
 * the host as User, and writes the answer back. WebClientSite copies the client project into a
 * temporary folder, points its Web.config at the listener's Address and starts it with the site
 * script. A test builds the listener first and passes its Address to the site. Test
 * parallelization is turned off for the assembly, so only one site runs at a time.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Xunit;
using static GallerelWebApi.Tests.WebApiHost;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GallerelWebClient.Tests;

/// <summary>
/// The Web API of the tests (WebApiHost, in this process) over HTTP on the loopback address, as the
/// Web Client reaches it; every request is signed in as User.
/// </summary>
public sealed class WebApiListener : IDisposable
{
    private readonly HttpListener _listener = new();

    public WebApiListener(bool behindLicence)
    {
        BehindLicence = behindLicence;
        Host = new GallerelWebApi.Tests.WebApiHost(behindLicence);
        // HttpListener prefixes must end in "/", and this same string is what WebClientSite writes
        // into Web.config.
        Address = $"http://127.0.0.1:{FreePort()}/";
        _listener.Prefixes.Add(Address);
        _listener.Start();
        // Listen runs in the background, so the constructor returns once the listener has started
        // and requests are accepted from then on.
        Task.Run(Listen);
    }

    public GallerelWebApi.Tests.WebApiHost Host { get; }

    public bool BehindLicence { get; }

    public string Address { get; }

    /// <summary>
    /// Answer reads User on every request, so a value set in an object initializer applies before
    /// the site makes its first call.
    /// </summary>
    public string User { get; set; } = Administrator;

    public void Dispose()
    {
        _listener.Close();
        Host.Dispose();
    }

    private async Task Listen()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                // Once Dispose closes the listener, GetContextAsync throws, and the catch ends the
                // loop so the background task finishes.
                context = await _listener.GetContextAsync();
            }
            catch (Exception)
            {
                return;
            }

            // Each request is answered on its own task, so a slow answer does not hold up
            // accepting the next one.
            _ = Task.Run(() => Answer(context));
        }
    }

    private async Task Answer(HttpListenerContext context)
    {
        // behind the licence the product key is answered as valid, as the try harness does (test code only)
        if (BehindLicence && context.Request.Url.AbsolutePath.Equals("/api/status/product", StringComparison.OrdinalIgnoreCase))
        {
            byte[] valid = System.Text.Encoding.UTF8.GetBytes("True");
            context.Response.OutputStream.Write(valid, 0, valid.Length);
            context.Response.Close();
            return;
        }

        // Only the method, path and query, body and If-None-Match are carried over; the identity
        // comes from User, not from the incoming headers.
        var request = new HttpRequestMessage(new HttpMethod(context.Request.HttpMethod), "http://localhost" + context.Request.Url.PathAndQuery);
        if (context.Request.HasEntityBody)
        {
            var body = new MemoryStream();
            context.Request.InputStream.CopyTo(body);
            request.Content = new ByteArrayContent(body.ToArray());
            // When the client sent a body without a content type, it is passed on as
            // application/json.
            request.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(context.Request.ContentType ?? "application/json");
        }
        // Forwarding If-None-Match lets a conditional GET through the proxy get a 304 from the
        // host.
        if (context.Request.Headers["If-None-Match"] is string etag)
            request.Headers.TryAddWithoutValidation("If-None-Match", etag);

        using var response = await Host.SendAsync(request, User);
        context.Response.StatusCode = (int)response.StatusCode;
        // Headers with several values are joined with commas; Content-Length is skipped because
        // the length is set below from the actual byte count.
        foreach (var header in response.Headers.Concat(response.Content?.Headers.Where(h => h.Key != "Content-Length") ?? Enumerable.Empty<System.Collections.Generic.KeyValuePair<string, System.Collections.Generic.IEnumerable<string>>>()))
            context.Response.Headers[header.Key] = string.Join(",", header.Value);

        if (response.Content != null)
        {
            byte[] bytes = await response.Content.ReadAsByteArrayAsync();
            // Setting ContentLength64 before writing sends a fixed length instead of a chunked
            // body.
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
        }
        // For a response with no content, such as a 304, only the status and headers go out.
        context.Response.Close();
    }
}

/// <summary>
/// The Web Client's site as scripts/site starts it (fastcgi-mono-server4 behind nginx), from a copy
/// whose Web.config points WebApiBaseAddress at the given Web API; a fresh program, so nothing of
/// another test is in its cache.
/// </summary>
public sealed class WebClientSite : IDisposable
{
    /// <summary>
    /// Each site gets its own folder, and Dispose deletes the whole folder.
    /// </summary>
    private readonly string _root = Path.Combine(Path.GetTempPath(), "gallerel-webclient-" + Guid.NewGuid().ToString("N"));
    /// <summary>
    /// The same port goes to the script as WEBCLIENT_PORT on every Run, so start and stop address
    /// the same site.
    /// </summary>
    private readonly int _port = FreePort();

    public WebClientSite(string webApiAddress)
    {
        // Five levels above the test binaries' folder is taken as the folder that holds
        // scripts/site and 005_GallerelWebClient.
        string project = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../.."));
        Directory.CreateDirectory(Path.Combine(_root, "scripts"));
        File.Copy(Path.Combine(project, "scripts/site"), Path.Combine(_root, "scripts/site"));
        Run("cp", $"-r {project}/005_GallerelWebClient {_root}/");
        string webConfig = Path.Combine(_root, "005_GallerelWebClient/Web.config");
        // Every occurrence of the literal address is replaced; if Web.config lacks it, the file
        // stays unchanged.
        File.WriteAllText(webConfig, File.ReadAllText(webConfig).Replace("http://127.0.0.1:8091/", webApiAddress));
        // The copy's own script is run, so the site is served from _root rather than from the
        // project folder.
        Run("bash", $"{_root}/scripts/site start webclient");
        // Redirects are not followed automatically, so tests can read a 302 and its Location; Open
        // follows them itself.
        Client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }) { BaseAddress = new Uri($"http://127.0.0.1:{_port}/") };
    }

    public HttpClient Client { get; }

    /// <summary>
    /// The page, following the redirects it gives (to the error page, say), with its final status.
    /// </summary>
    public async Task<(HttpStatusCode Status, string Page)> Open(string path)
    {
        var response = await Client.GetAsync(path);
        // Only 301 and 302 are followed, and a relative Location resolves against BaseAddress; any
        // other status is returned as it is.
        while ((int)response.StatusCode is 301 or 302)
            response = await Client.GetAsync(response.Headers.Location);
        return (response.StatusCode, await response.Content.ReadAsStringAsync());
    }

    public void Dispose()
    {
        Run("bash", $"{_root}/scripts/site stop webclient");
        Directory.Delete(_root, true);
    }

    private int Run(string command, string arguments)
    {
        var start = new ProcessStartInfo(command, arguments) { UseShellExecute = false };
        start.EnvironmentVariables["WEBCLIENT_PORT"] = _port.ToString();
        // A new free port is chosen on each Run, so start and stop get different
        // WEBCLIENT_FCGI_PORT values.
        start.EnvironmentVariables["WEBCLIENT_FCGI_PORT"] = FreePort().ToString();
        using var process = Process.Start(start);
        // Blocks until the command exits, so the start script has returned before Client is used.
        process.WaitForExit();
        return process.ExitCode;
    }
}
