/*
 * Turns a log view's time intervals into a JavaScript array literal, sorted by unit then quantity,
 * and wraps it in MvcHtmlString so a Razor view writes it without HTML encoding.
 */
using Gallerel.Model.Config;

using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace Gallerel.WebClient.Extensions
{
    /// <summary>
    /// Extention class for message view
    /// </summary>
    public static class MessageViewExtention
    {
        /// <summary>
        /// Convert Time Intervals to JSON Friendly Array
        /// </summary>
        /// <param name="logView"></param>
        /// <returns></returns>
        public static MvcHtmlString TimeIntervalsToJsonFriendlyArray(this LogView logView)
        {
            string res = string.Empty;
            // Aggregate throws on an empty sequence, so a null config or no intervals leaves res
            // empty and the result is "[]".
            if (logView.TimeIntervalConfig != null && logView.TimeIntervalConfig.TimeIntervals.Count > 0)
            {
                res = logView.TimeIntervalConfig.TimeIntervals.OrderBy(u => u.Unit).ThenBy(q => q.Quantity).Select(ti =>
                string.Format(@"{{TimeIntervalId:{0}, Quantity:{1}, Unit:'{2}'}}", ti.TimeIntervalId, ti.Quantity, ti.Unit.ToString())).Aggregate((a, b) => string.Format(@"{0},{1}", a, b));
            }

            return new MvcHtmlString(string.Format("[{0}]", res));
        }
    }
}
