/*
 * Turns an optional exception and a status code into an ApiCollection error body returned as JSON,
 * and sets the HTTP status to the same code.
 */
using IBSS.Libraries.Models.Generic.Api.Collection_Json;
using log4net;
using System;
using System.Web.Mvc;

namespace Gallerel.WebApi.Areas.HelpPage.Controllers
{
    public class ErrorController : Controller
    {
        internal static readonly ILog log = LogManager.GetLogger("ErrorControllerHelpArea");

        public JsonResult Index(int statusCode = 500, Exception exception = null)
        {
            // The fallback message stays when no exception is bound.
            var message = "Unknown error, no exception message found";

            if (exception != null)
            {
                // At most three messages are joined, outer to inner, with CRLF: a wrapper, its
                // cause and that cause's cause. Anything deeper is dropped.
                if (exception.InnerException != null)
                {
                    if (exception.InnerException.InnerException != null)
                    {
                        message = exception.Message + "\r\n" + exception.InnerException.Message + "\r\n" + exception.InnerException.InnerException.Message;
                    }
                    else
                    {
                        message = exception.Message + "\r\n" + exception.InnerException.Message;
                    }
                }
                else
                {
                    message = exception.Message;
                }
            }

            Response.StatusCode = statusCode;

            // The title is fixed whatever statusCode is, so a 404 still reads Internal Server
            // Error.
            var error = new IBSS.Libraries.Models.Generic.Api.Collection_Json.Collection()
            {
                Error = new Error
                {
                    Code = statusCode.ToString(),
                    Title = "Internal Server Error",
                    Message = message
                }
            };

            // AllowGet lets the JSON be returned to GET requests, which MVC otherwise refuses.
            return Json(new ApiCollection() { Collection = error }, JsonRequestBehavior.AllowGet);
        }
    }
}
