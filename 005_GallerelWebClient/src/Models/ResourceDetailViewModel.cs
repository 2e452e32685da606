/*
 * Pairs a resource with a monitor view.
 */
using Gallerel.Model.Config;

namespace Gallerel.WebClient.Models
{
    public class ResourceDetailViewModel
    {
        public Resource Resource { get; set; }
        public MonitorView MonitorView { get; set; }
    }
}
