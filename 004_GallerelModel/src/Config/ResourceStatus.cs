/*
 * Pairs a resource id with its current monitor status code.
 */
namespace Gallerel.Model.Config
{
    public class ResourceStatus
    {
        public ResourceStatus()
        {
        }

        public int ResourceId { get; set; }

        public MonitorStatusCode StatusCode { get; set; }
    }
}
