/*
 * Extends WidgetGraphIdViewModel with a status code, an integration id, an OptionTrueFalse string
 * and a BarChart flag; it holds values only.
 */
namespace Gallerel.WebClient.Models.Widget
{
    public class WidgetGrapIdStatusCodeViewModel : WidgetGraphIdViewModel
    {
        /// <summary>
        /// StatusCode to display in LatestEvents
        /// </summary>
        public string StatusCode { get; set; }
        public string IntegrationId { get; set; }
        public string OptionTrueFalse { get; set; }

        public bool BarChart { get; set; }
    }
}
