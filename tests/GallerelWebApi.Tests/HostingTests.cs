using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Xunit;
using static GallerelWebApi.Tests.WebApiHost;

namespace GallerelWebApi.Tests;

/// <summary>
/// The Web API as scripts/site hosts it (fastcgi-mono-server4 behind nginx), licence in force; the
/// script runs from a folder of its own, so its state and PIDs don't meet a site started by hand.
/// </summary>
public sealed class HostedSite : IDisposable
{
    private readonly string _root = Path.Combine(Path.GetTempPath(), "gallerel-site-" + Guid.NewGuid().ToString("N"));
    private readonly int _fcgiPort = FreePort();

    public HostedSite()
    {
        string project = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../.."));
        Directory.CreateDirectory(Path.Combine(_root, "scripts"));
        File.Copy(Path.Combine(project, "scripts/site"), Path.Combine(_root, "scripts/site"));
        Run("ln", $"-s {project}/001_GallerelWebApi {_root}/001_GallerelWebApi");
        Assert.Equal(0, Run("bash", $"{_root}/scripts/site start webapi"));
    }

    public int Port { get; } = FreePort();

    public void Dispose()
    {
        Run("bash", $"{_root}/scripts/site stop webapi");
        Directory.Delete(_root, true);
    }

    private int Run(string command, string arguments)
    {
        var start = new ProcessStartInfo(command, arguments) { UseShellExecute = false };
        start.EnvironmentVariables["WEBAPI_PORT"] = Port.ToString();
        start.EnvironmentVariables["WEBAPI_FCGI_PORT"] = _fcgiPort.ToString();
        using var process = Process.Start(start);
        process.WaitForExit();
        return process.ExitCode;
    }
}

public sealed class HostingTests : IDisposable
{
    private readonly HostedSite _site = new HostedSite();
    private int _port => _site.Port;

    public void Dispose() => _site.Dispose();

    [Fact]
    public async Task Output_cached_actions_are_not_kept_in_the_servers_cache()
    {
        using var client = new HttpClient();
        var first = await client.GetAsync($"http://127.0.0.1:{_port}/Information");
        await Task.Delay(1100);
        var second = await client.GetAsync($"http://127.0.0.1:{_port}/Information");

        // Mono's output cache would replay the first answer (and crash the process from its cache timer)
        Assert.True(second.Content.Headers.LastModified > first.Content.Headers.LastModified);
        Assert.Equal("public, max-age=10", second.Headers.CacheControl.ToString());
    }

    [Fact]
    public async Task A_request_without_a_body_arrives_as_an_empty_one()
    {
        using var client = new HttpClient();

        // MaintenanceMode binds [FromBody] on GET: with an empty body the action runs and the licence answers
        var response = await client.GetAsync($"http://127.0.0.1:{_port}/api/SystemParameters/MaintenanceMode");

        Assert.Equal((HttpStatusCode)426, response.StatusCode);
    }
}
