/*
 * Names a statistic and holds its minimum, maximum and average, already formatted as strings.
 */
namespace Gallerel.WebClient.Models
{
    public class FlowSearchStatisticViewModel
    {
        public string Name { get; set; }
        public string Min { get; set; }
        public string Max { get; set; }
        public string Avg { get; set; }
    }
}
