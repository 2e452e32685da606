using System.Web;

namespace Gallerel.WebClient.Helpers
{
    /// <summary>
    /// What the client knows of the browser's request.
    /// </summary>
    public static class RequestHelper
    {
        /// <summary>
        /// The browser's address: the first of X-Forwarded-For behind a proxy, else the
        /// connection's; null without a request.
        /// </summary>
        public static string GetClientIpAddress(HttpRequestBase request)
        {
            string forwarded = request?.Headers["X-Forwarded-For"];
            return string.IsNullOrWhiteSpace(forwarded) ? request?.UserHostAddress : forwarded.Split(',')[0].Trim();
        }
    }
}
