/*
 * Pairs an optional monitor status code with an integer count value.
 */
namespace Gallerel.Model.Config
{
    public class MonitorStatusCount
    {
        public MonitorStatusCount()
        {
        }

        public MonitorStatusCode? StatusCode { get; set; }
        public int Count { get; set; }
    }
}
