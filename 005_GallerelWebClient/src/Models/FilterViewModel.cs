/*
 * Holds a filter text; HasFilter is false when the text is null, empty or only whitespace.
 */
namespace Gallerel.WebClient.Models
{
    public class FilterViewModel
    {
        public string Filter { get; set; }

        public bool HasFilter
        {
            get
            {
                return !string.IsNullOrWhiteSpace(this.Filter);
            }
        }
    }
}
