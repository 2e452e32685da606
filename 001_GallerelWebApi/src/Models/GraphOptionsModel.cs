/*
 * Graph query options holding start, end and range as plain strings.
 */
namespace Gallerel.WebApi.Models
{
    public class GraphOptionsModel
    {
        public string StartDate { get; set; }
        public string EndDate { get; set; }
        public string TimeRange { get; set; }
    }
}
