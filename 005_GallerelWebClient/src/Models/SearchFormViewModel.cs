/*
 * Backs the log search form: filter groups, group-by fields, operators, databases and the log
 * view, plus nullable group display settings. Each Get method takes the nullable property when set
 * and otherwise the matching LogView default, then writes it as lowercase "true" or "false".
 * LogView must be set whenever one of these settings is left null.
 */
using System.Collections.Generic;
using System.Web.Mvc;
using Gallerel.Model.Config;

namespace Gallerel.WebClient.Models
{
    public class SearchFormViewModel
    {
        public LogView LogView { get; set; }
        public List<FilterGroup> Restrictions { get; set; }
        public List<FilterGroup> SearchFields { get; set; }
        public List<SearchField> GroupBySearchFields { get; set; }
        public List<MathematicalOperator> MathematicalOperators { get; set; }
        public List<LogicalOperator> LogicalOperators { get; set; }
        public bool CurrentUserIsAdministrator { get; set; }
        public List<LogDatabase> LogDatabases { get; set; }
        public bool? DisplayGroupSummary { get; set; }
        public bool? DisplayCollapsed { get; set; }
        public bool? LazyLoading { get; set; }
        public GroupCountFilter GroupCountFilter { get; set; }
        public List<FilterGroup> PostGroupFilterGroups { get; set; }
        public bool? GroupSortByDescending { get; set; }
        public bool? GroupHeaderLastEvent { get; set; }

        public MvcHtmlString GetGroupByLazyLoading()
        {
            // Unset lazy loading is on when the log view is a system property or has group-by lazy
            // loading; null with IsSystemProperty true gives "true", while an explicit false gives
            // "false" whatever the log view says.
            var useLazyLoading = LazyLoading == null ? LogView.IsSystemProperty || LogView.GroupByLazyLoading : (bool)LazyLoading;
            // bool.ToString gives "True" or "False", lowered here so it reads as a JavaScript
            // literal.
            return new MvcHtmlString(useLazyLoading.ToString().ToLower());
        }

        public MvcHtmlString GetDisplayCollapsed()
        {
            var displayCollapsed = DisplayCollapsed == null ? LogView.GroupDisplayCollapsed : (bool)DisplayCollapsed;
            return new MvcHtmlString(displayCollapsed.ToString().ToLower());
        }

        public MvcHtmlString GetGroupSortByDescending()
        {
            var groupSortByDescending = GroupSortByDescending == null ? LogView.GroupSortByDescending : (bool)GroupSortByDescending;
            return new MvcHtmlString(groupSortByDescending.ToString().ToLower());
        }

        public MvcHtmlString GetGroupHeaderLastEvent()
        {
            var groupHeaderLastEvent = GroupHeaderLastEvent == null ? LogView.GroupHeaderLastEvent : (bool)GroupHeaderLastEvent;
            return new MvcHtmlString(groupHeaderLastEvent.ToString().ToLower());
        }

        public MvcHtmlString GetDisplayGroupSummary()
        {
            var displayGroupSummary = DisplayGroupSummary == null ? LogView.GroupDisplaySummary : (bool)DisplayGroupSummary;
            return new MvcHtmlString(displayGroupSummary.ToString().ToLower());
        }
    }
}
