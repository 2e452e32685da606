/*
 * Renders a log view's time intervals as a script array of object literals, sorted by unit and
 * then by quantity. A missing config or an empty list yields "[]".
 */
using System.Linq;
using System.Web.Mvc;

using Gallerel.Model.Config;

namespace Gallerel.WebClient.Extensions
{
    public static class MessageViewExtension
    {
        public static MvcHtmlString TimeIntervalsToJsonFriendlyArray(this LogView logView)
        {
            var timeIntervals = string.Empty;

            // The count check is needed because Aggregate without a seed throws on an empty
            // sequence.
            if (logView.TimeIntervalConfig != null && logView.TimeIntervalConfig.TimeIntervals.Count > 0)
            {
                timeIntervals = logView.TimeIntervalConfig.TimeIntervals.OrderBy(u => u.Unit).ThenBy(q => q.Quantity).Select(ti => $"{{TimeIntervalId:{ti.TimeIntervalId}, Quantity:{ti.Quantity}, Unit:'{ti.Unit}'}}").Aggregate((a, b) => a + "," + b);
            }

            return new MvcHtmlString($"[{timeIntervals}]");
        }
    }
}
