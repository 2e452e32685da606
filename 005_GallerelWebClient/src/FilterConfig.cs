/*
 * Adds the Ajax-aware exception handler and an HttpContextCurrentFilter as global filters, so both
 * run for every MVC action.
 */
using System.Web.Mvc;

namespace Gallerel.WebClient
{
    internal class FilterConfig
    {
        internal static void RegisterGlobalFilters(GlobalFilterCollection filters)
        {
            filters.Add(new HandleExceptionAttribute());
            filters.Add(new Attributes.HttpContextCurrentFilter());
        }
    }
}
