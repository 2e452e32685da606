using System;
using System.Net;

namespace IBSS.Libraries.Api.Extensions
{
    /// <summary>
    /// A WebClient whose requests wait Timeout seconds for an answer.
    /// </summary>
    public class WebClientExtension : WebClient
    {
        public int Timeout { get; set; } = 120;

        protected override WebRequest GetWebRequest(Uri address)
        {
            var request = base.GetWebRequest(address);
            request.Timeout = Timeout * 1000;
            return request;
        }
    }
}
