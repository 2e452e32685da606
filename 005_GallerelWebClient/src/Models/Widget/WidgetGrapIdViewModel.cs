/*
 * Holds one settable chart identifier string, with no validation or behavior.
 */
using System.Web;

namespace Gallerel.WebClient.Models.Widget
{
    public class WidgetGrapIdViewModel
    {
        public string ChartId { get; set; }
    }
}
