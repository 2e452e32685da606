/*
 * Action filter that, for every request method other than GET, checks the anti-forgery cookie
 * token against the X-XSRF-Token header with AntiForgery.Validate, which throws on failure and
 * stops the action.
 */
using System.Linq;
using System.Net.Http;
using System.Web.Helpers;
using System.Web.Http.Controllers;
using System.Web.Http.Filters;

namespace Gallerel.WebApi.Filters
{
    public sealed class WebApiValidateAntiForgeryTokenAttribute : ActionFilterAttribute
    {
        public override void OnActionExecuting(
            HttpActionContext actionContext)
        {
            if (actionContext == null)
            {
                throw new System.ArgumentNullException("actionContext");
            }

            // Only GET is exempt, so HEAD and OPTIONS requests are also validated.
            if (actionContext.Request.Method.Method != "GET")
            {
                var headers = actionContext.Request.Headers;
                // Takes the named cookie from the first Cookie header; when it is absent, null is
                // passed to validation.
                var cookie = headers.GetCookies()
                    .Select(c => c["__RequestVerificationToken_L05vZGluaXRlL0Rldi9XZWJDbGllbnQ1"])
                    .FirstOrDefault();
                // With no X-XSRF-Token header, an empty value is passed, leaving no header token
                // to match the cookie.
                var value = string.Empty;
                if (headers.Contains("X-XSRF-Token"))
                {
                    value = headers.GetValues("X-XSRF-Token").FirstOrDefault();
                }
                AntiForgery.Validate(cookie != null ? cookie.Value : null, value); // "X-XSRF-Token"
            }
            base.OnActionExecuting(actionContext);
        }
    }
}
