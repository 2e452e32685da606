/*
 * Turns an HTTP status code and an optional exception into a collection-style JSON error body.
 * Index builds the message, sets the response status and wraps an Error in an ApiCollection. Each
 * GlobalError action calls Index with a fixed code and no exception.
 */
using IBSS.Libraries.Common.Generic;
using IBSS.Libraries.Models.Generic.Api;
using IBSS.Libraries.Models.Generic.Api.Collection_Json;
using log4net;
using System;
using System.Web.Http;
using System.Web.Mvc;

namespace Gallerel.WebApi.Controllers
{
    public class ErrorController : System.Web.Mvc.Controller
    {
        internal static readonly ILog log = LogManager.GetLogger("ErrorController");

        /// <summary>
        /// Index is the simple error handler.
        /// If an error has occurred, it will serve the context from this method.
        /// </summary>
        /// <param name="statusCode">Http code from web server</param>
        /// <param name="exception">Exception if there is one</param>
        public JsonResult Index(int statusCode = 500, Exception exception = null)
        {
            // This default is kept whenever exception is null, which includes every GlobalError
            // action.
            string exceptionMessage = "Unknown error, no exception message found";

            if (exception != null)
            {
                if (exception.InnerException != null)
                {
                    // Messages are joined with CRLF down to at most two inner levels, and any
                    // deeper inner exceptions are dropped. For example, outer "A" with inner "B"
                    // and nothing further gives "A\r\nB".
                    exceptionMessage = exception.InnerException.InnerException != null
                        ? exception.Message + "\r\n" + exception.InnerException.Message + "\r\n" +
                          exception.InnerException.InnerException.Message
                        : exception.Message + "\r\n" + exception.InnerException.Message;
                }
                else
                {
                    exceptionMessage = exception.Message;
                }
            }

            // Title stays "Internal Server Error" for every code, so a 404 gets that title with
            // Code "404".
            Response.StatusCode = statusCode;

            Collection collection = new Collection
            {
                Error = new Error
                {
                    Code = statusCode.ToString(),
                    Title = "Internal Server Error",
                    Message = exceptionMessage
                }
            };

            // AllowGet is needed because MVC's Json result rejects GET requests otherwise.
            return Json(new ApiCollection { Collection = collection }, JsonRequestBehavior.AllowGet);
        }

        public JsonResult GlobalError404()
        {
            return Index(404);
        }

        public JsonResult GlobalError401()
        {
            return Index(401);
        }

        public JsonResult GlobalError400()
        {
            return Index(400);
        }

        public JsonResult GlobalError500()
        {
            return Index(500);
        }

        public JsonResult GlobalError403()
        {
            return Index(403);
        }

    }
}
