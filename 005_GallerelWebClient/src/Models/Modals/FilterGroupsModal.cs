/*
 * Edit modal for filter groups. The Mode enum selects search fields, restrictions or post groups,
 * numbered from 1, so the default value 0 matches none of them. NameIdPrefix starts empty and
 * LogViewId is optional.
 */
using Gallerel.Model.Config;
using Gallerel.WebClient.Models.Modals.Contracts;

namespace Gallerel.WebClient.Models.Modals
{
    public class FilterGroupsModal : EditModal
    {
        public FilterGroupsModal()
        {
            this.NameIdPrefix = string.Empty;
        }

        public enum FilterGroupsModalMode
        {
            SearchFields = 1,
            Restrictions = 2,
            PostGroups = 3
        }

        public bool ShowAvialable { get; set; }

        public string NameIdPrefix { get; set; }

        public FilterGroupsModalMode Mode { get; set; }

        public int? LogViewId { get; set; }

    }
}
