using System;
using System.Net;

namespace IBSS.Libraries.Api
{
    /// <summary>
    /// What a call answered: its status and body, or the exception that ended it.
    /// </summary>
    public class ApiResponse
    {
        public HttpStatusCode StatusCode { get; set; }

        public string Body { get; set; }

        public Exception Exception { get; set; }
    }
}
