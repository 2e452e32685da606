/*
 * Starts a headless Chromium process with its own profile folder and a remote debugging port, then
 * attaches a WebSocket to the browser's first page target. Save drives that page: it navigates,
 * polls until the page has loaded, and then runs one async script inside the page that fills the
 * form, clicks Save and hands back the message text. Every DevTools command goes through Send,
 * which numbers each request and returns only the reply carrying that number. Dispose closes the
 * socket, stops the process and removes the profile folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using static GallerelWebApi.Tests.WebApiHost;

namespace GallerelWebClient.Tests;

/// <summary>
/// Debian's headless Chromium, driven over its DevTools protocol: a page of the Web Client is opened,
/// its form filled and saved by the page's own script, as a user does it.
/// </summary>
public sealed class Browser : IDisposable
{
    /// <summary>
    /// A fresh folder per instance, so browsers started at the same time never share a profile;
    /// Dispose deletes it again.
    /// </summary>
    private readonly string _profile = Path.Combine(Path.GetTempPath(), "gallerel-chromium-" + Guid.NewGuid().ToString("N"));
    private readonly Process _chromium;
    private readonly ClientWebSocket _socket = new();
    /// <summary>
    /// Last DevTools request id. Send pre-increments it, so the first command carries 1 and each
    /// reply can be matched to its request.
    /// </summary>
    private int _id;

    public Browser()
    {
        // Both the /json/list poll and the debugger WebSocket URL use this port.
        int port = FreePort();
        _chromium = Process.Start(new ProcessStartInfo("chromium", $"--headless --no-sandbox --disable-gpu --disable-background-networking --disable-component-update --disable-sync " +
            $"--no-first-run --remote-debugging-port={port} --user-data-dir={_profile} about:blank") { UseShellExecute = false, RedirectStandardError = true });
        // Redirected stderr is read and discarded, so the pipe keeps draining while Chromium
        // writes to it.
        _chromium.ErrorDataReceived += (_, _) => { };
        _chromium.BeginErrorReadLine();

        using var http = new HttpClient();
        // The DevTools endpoint is not up at once. Each failed attempt sleeps 200 ms, and the
        // filter retries only while i < 100, so the exception of the 101st attempt (about 20 s)
        // escapes the constructor.
        for (int i = 0; ; i++)
        {
            try
            {
                // Takes the first target of type page, which is the about:blank tab opened at
                // start-up.
                var page = JArray.Parse(http.GetStringAsync($"http://127.0.0.1:{port}/json/list").Result).First(t => (string)t["type"] == "page");
                _socket.ConnectAsync(new Uri((string)page["webSocketDebuggerUrl"]), CancellationToken.None).Wait();
                return;
            }
            catch (Exception) when (i < 100)
            {
                Thread.Sleep(200);
            }
        }
    }

    /// <summary>
    /// Opens the page, waits for the named fields (a choice with the value among its options), gives
    /// them their values, presses Save and gives the message the page shows then.
    /// </summary>
    public async Task<string> Save(string url, params (string Field, string Value)[] fields)
    {
        await Send("Page.navigate", new { url });
        // Polls up to 300 times at 100 ms (30 s). Checking href as well stops the blank start
        // page, which is already complete, from passing before the navigation takes effect.
        for (int i = 0; i < 300 && !(await Send("Runtime.evaluate", new { expression = "location.href !== 'about:blank' && document.readyState === 'complete'" }) is JValue { Value: true }); i++)
            await Task.Delay(100);
        // A map from field name to value, written as a JSON object literal straight into the
        // script below. A repeated field name makes ToDictionary throw.
        string values = JsonConvert.SerializeObject(fields.ToDictionary(f => f.Field, f => f.Value));
        // awaitPromise makes Chromium wait for the async script, and returnByValue sends back the
        // returned string itself, which Send unwraps from result.result.value.
        return (string)await Send("Runtime.evaluate", new
        {
            awaitPromise = true, returnByValue = true,
            expression = $@"(async () => {{
                const values = {values}, field = n => document.querySelector('[name=""' + n + '""]'), wait = async ready => {{ for (let i = 0; i < 300 && !ready(); i++) await new Promise(r => setTimeout(r, 100)); }};
                await wait(() => Object.keys(values).every(n => field(n) && (field(n).tagName !== 'SELECT' || [...field(n).options].some(o => o.value === values[n]))));
                Object.keys(values).forEach(n => field(n).value = values[n]);
                document.querySelector('.save').click();
                await wait(() => document.querySelector('.message').textContent);
                return document.querySelector('.message').textContent;
            }})()"
        });
    }

    private async Task<JToken> Send(string method, object parameters)
    {
        int id = ++_id;
        await _socket.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new { id, method, @params = parameters }))), WebSocketMessageType.Text, true, CancellationToken.None);
        // Replies and unsolicited protocol events share the socket. Every message whose id differs
        // from this request's is read and dropped; events carry no id, so the cast gives null.
        while (true)
        {
            var message = new MemoryStream();
            var buffer = new byte[65536];
            WebSocketReceiveResult received;
            // One message may arrive in several frames. They are appended until EndOfMessage, so a
            // body larger than the 64 KB buffer still parses as a whole.
            do
            {
                received = await _socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
                message.Write(buffer, 0, received.Count);
            } while (!received.EndOfMessage);

            var reply = JObject.Parse(Encoding.UTF8.GetString(message.ToArray()));
            if ((int?)reply["id"] == id)
                return reply["result"]?["result"]?["value"] ?? reply["result"];
        }
    }

    public void Dispose()
    {
        _socket.Dispose();
        if (!_chromium.HasExited)
            _chromium.Kill();
        // Waits up to 5 s for the process to end, so the profile files are less likely to be held
        // when the folder is deleted.
        _chromium.WaitForExit(5000);
        // Files that are still locked make Delete throw an IOException; it is swallowed so
        // disposal still completes.
        try
        {
            Directory.Delete(_profile, true);
        }
        catch (IOException)
        {
        }
    }
}
