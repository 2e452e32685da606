/*
 * Holds an optional MonitorViewId, which is null when no id is set.
 */
namespace Gallerel.WebClient.Models.Widget
{
    public class WidgetMonitorViewNotifications
    {
        public int? MonitorViewId { get; set; }
    }
}
