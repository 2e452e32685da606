/*
 * Holds a chart id and a JSManager name for a widget.
 */
namespace Gallerel.WebClient.Models.Widget
{
    public class WidgetGraphIdViewModel
    {
        public string ChartId { get; set; }
        public string JSManager { get; set; }
    }
}
