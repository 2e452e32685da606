/*
 * Carries a single integer Id to its view.
 */
namespace Gallerel.WebClient.Models
{
    public class FlowSearchResultVisualizationViewModel
    {
        public int Id { get; set; }
    }
}
