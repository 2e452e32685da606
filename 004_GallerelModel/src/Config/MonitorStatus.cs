/*
 * Pairs a message view id with its optional monitor status code.
 */
namespace Gallerel.Model.Config
{
    public class MonitorStatus
    {
        public MonitorStatus()
        {
        }

        public int MessageViewId { get; set; }
        public MonitorStatusCode? StatusCode { get; set; }
    }
}
