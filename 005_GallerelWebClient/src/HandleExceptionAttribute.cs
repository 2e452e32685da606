using log4net;
using System;
using System.Web.Mvc;

namespace Gallerel.WebClient
{
    public class HandleExceptionAttribute : HandleErrorAttribute
    {
        internal static readonly ILog log = LogManager.GetLogger("WebClient - unhandled exceptions logger");

        public HandleExceptionAttribute()
        {

        }

        public override void OnException(ExceptionContext filterContext)
        {
            // if it's an ajax request, and there is an exception
            if (filterContext.HttpContext.Request.IsAjaxRequest() && filterContext.Exception != null)
            {
                // this will tell javascript all was not well...
                filterContext.HttpContext.Response.StatusCode = 500;
                filterContext.HttpContext.Response.StatusDescription = filterContext.Exception.Message;

                // stop error from flowing up
                filterContext.ExceptionHandled = true;

                // circumvent _custom errors on
                filterContext.HttpContext.Response.TrySkipIisCustomErrors = true;

                log.Error("", filterContext.Exception);
            }
            else
            {
                base.OnException(filterContext);
            }
        }
    }
}
