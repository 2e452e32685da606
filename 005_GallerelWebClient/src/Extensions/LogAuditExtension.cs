/*
 * Formats LogAudit timestamps and the search summary for the log audit views. Timestamps are
 * written with or without their UTC offset. LogDateTimeCorrelation turns an entry's local time
 * into the two bounds of a twelve-hour window around it.
 */
using System;
using System.Web;
using System.Web.Mvc;

using Gallerel.Model.Log;

using Gallerel.WebClient.Models;

namespace Gallerel.WebClient.Extensions
{
    public static class LogAuditExtension
    {
        public static MvcHtmlString LogDateTimeWithUtcOffset(this LogAudit result, bool showMilliseconds)
        {
            // The "zzz" specifier appends the offset, such as +02:00, and showMilliseconds only
            // adds the ".fff" part before it.
            if (showMilliseconds)
                return new MvcHtmlString(result.LogDateTime.ToString("yyyy-MM-dd HH:mm:ss.fffzzz"));

            return new MvcHtmlString(result.LogDateTime.ToString("yyyy-MM-dd HH:mm:sszzz"));
        }

        private static DateTimeOffset LogDateTimeLocal(this LogAudit result)
        {
            return result.LogDateTime.ToLocalTime();
        }

        /// <summary>
        /// The Web API logs in its local time; formatted as it is, so no offset is shown.
        /// </summary>
        public static MvcHtmlString LocalLogDateTime(this LogAudit result)
        {
            return new MvcHtmlString(result.LogDateTime.ToString("yyyy-MM-dd HH:mm:ss"));
        }

        /// <summary>
        /// The from bound is the local time minus six hours and the to bound is that time plus six
        /// hours. An entry at 12:00 local gives 06:00 and 18:00, both written without an offset.
        /// </summary>
        public static string LogDateTimeCorrelation(this LogAudit result, bool isFrom)
        {
            if (isFrom)
                return result.LogDateTimeLocal().Add(new TimeSpan(-6, 0, 0)).ToString("yyyy-MM-dd HH:mm:ss");

            return result.LogDateTimeLocal().Add(new TimeSpan(6, 0, 0)).ToString("yyyy-MM-dd HH:mm:ss");
        }

        public static MvcHtmlString SearchResultsCount(this LogAuditSerachReslutViewModel viewModel)
        {
            // The word is plural unless the total is exactly 1, so a total of 0 also reads "Log
            // Audits".
            var searchString = $"Log Audit{(viewModel.TotalNumberOfItemsAvailable == 1 ? "" : "s")}";

            string result;

            // With 45 items in total, 20 per page and page 2, this renders "45 Log Audits found.
            // Showing 20 of 45 Log Audits, on page 2 of 3", since ceil(45 / 20) = 3.
            if (viewModel.TotalNumberOfItemsAvailable > 0)
                result = $"<p class=\"description\">{viewModel.TotalNumberOfItemsAvailable} {searchString} found. Showing {viewModel.NumberOfItemsFound} of {viewModel.TotalNumberOfItemsAvailable} {searchString}, on page {viewModel.Page} of {(int)Math.Ceiling((float)viewModel.TotalNumberOfItemsAvailable / (float)viewModel.NumberOfItems)}</p>";
            else
                result = $"<p class=\"description\">0 {searchString} found</p>";

            return new MvcHtmlString(result);
        }
    }
}
