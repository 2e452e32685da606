/*
 * Settings for the resources table filter bar: a suffix for select-director names and a visibility
 * flag for each filter, all shown by default.
 */
using System.Web;

namespace Gallerel.WebClient.Models.Parts.Filters
{
    public class ResourcesTableFilterPart : Base.BaseFilterPart
    {
        public string SelectDirectorSuffix { get; set; } = string.Empty;

        public bool ShowTextFilter { get; set; } = true;

        public bool ShowMonitorAgentFilter { get; set; } = true;

        public bool ShowCategoryFilter { get; set; } = true;

        public bool ShowApplicationFilter { get; set; } = true;

        public bool ShowStatusCodeFilter { get; set; } = true;

        public bool ShowAutoHealingStateFilter { get; set; } = true;

        public bool ShowIncludeDeletedFilter { get; set; } = true;

        public bool ShowCustomMetaDataFilter { get; set; } = true;

        public int numFilters = 0;

        /// <summary>
        /// Each call counts one more filter and picks its top-margin class: the first call gets
        /// mt-sm-0, the second and third get mt-lg-0, and later calls get an empty string. The
        /// count is never reset, so reusing the instance continues the sequence.
        /// </summary>
        public string MarginTop()
        {
            this.numFilters++;

            if (numFilters <= 1)
            {
                return "mt-sm-0";
            }
            else if (numFilters <= 3)
            {
                return "mt-lg-0";
            }
            else
            {
                return "";
            }
        }
    }
}
