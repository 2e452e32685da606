using System.Web;
using System.Web.Mvc;

namespace Gallerel.WebClient.Attributes
{
    /// <summary>
    /// Mono has no ASP.NET synchronization context, so after an await in an async action
    /// HttpContext.Current is null, and a view can't be found or rendered: the request's context is
    /// put back before the result runs.
    /// </summary>
    public class HttpContextCurrentFilter : IResultFilter
    {
        public void OnResultExecuting(ResultExecutingContext filterContext)
        {
            if (HttpContext.Current == null && filterContext.HttpContext?.ApplicationInstance?.Context != null)
                HttpContext.Current = filterContext.HttpContext.ApplicationInstance.Context;
        }

        public void OnResultExecuted(ResultExecutedContext filterContext)
        {
        }
    }
}
