namespace Gallerel.Model.Authentication;

/// <summary>
/// Names for HTTP clients; the value is a const, so it is compiled into each caller.
/// </summary>
public static class HttpClientNames
{
    public const string WebApiClient = "WebApiClient";
}
