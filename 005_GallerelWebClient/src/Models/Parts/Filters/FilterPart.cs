/*
 * Text filter part whose placeholder and description fall back to built-in English texts while
 * unset.
 */
using System.Web;

namespace Gallerel.WebClient.Models.Parts.Filters
{
    public class FilterPart : Base.BaseFilterPart
    {
        private string placeholder;
        public string Placeholder
        {
            get
            {
                // Only null triggers the default, so assigning an empty string yields empty text
                // rather than the default.
                if (this.placeholder == null)
                {
                    return "Filter the result";
                }
                return this.placeholder;
            }
            set
            {
                this.placeholder = value;
            }
        }

        private string description;
        public string Description
        {
            get
            {
                // Uses the same null-only fallback as Placeholder.
                if (this.description == null)
                {
                    return "Type characters to filter and narrow the result set";
                }
                return this.description;
            }
            set
            {
                this.description = value;
            }
        }
    }
}
