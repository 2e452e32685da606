namespace Gallerel.WebClient.Models
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using IBSS.Libraries.Common.Generic;
    using Gallerel.Model.Api.v4.FlowSearchResult;
    using Gallerel.Model.Config;

    /// <summary>
    /// One group of a grouped flow search result with its events (FlowSearchResultLazyGroupViewModel
    /// is the group without them). The group's values run in the order of GroupByField.
    /// </summary>
    public class FlowSearchResultGroupViewModel
    {
        public int IndexStart { get; set; }

        public LogView LogView { get; set; }

        public List<DisplayField> Columns { get; set; }

        public FlowSearchResultGroupBy Group { get; set; }

        public List<DisplayField> GroupByField { get; set; }

        public bool? DisplayCollapsed { get; set; }

        public bool? GroupHeaderLastEvent { get; set; }

        public bool IsPrintMode { get; set; }

        /// <summary>
        /// When the group's first event was logged (its last when GroupHeaderLastEvent), in the
        /// round-trip format; in UTC when universal.
        /// </summary>
        public string LogDateTimeOfFirstEvent(bool universal)
        {
            var times = Group.Events.Select(e => e.LogDateTime).OrderBy(t => t).ToList();
            if (times.Count == 0)
                return string.Empty;

            var time = GroupHeaderLastEvent == true ? times.Last() : times.First();
            return (universal ? time.ToUniversalTime() : time).ToString("o");
        }

        /// <summary>
        /// The time from the group's first to its last event ("N/A" for one event; the title keeps
        /// all units, the text only the largest).
        /// </summary>
        public string GetGroupDurationTimeString(bool isTitle)
        {
            if (Group.Events.Count > 1)
            {
                TimeSpan span = Group.Events.Max(e => e.LogDateTime) - Group.Events.Min(e => e.LogDateTime);
                return (isTitle ? span : TimeSpans.Floor(span, 1)).ToReadableString();
            }

            return isTitle ? "Not applicable since only one event exists in the group" : "N/A";
        }

        /// <summary>
        /// The group-by fields with the group's values, e.g. "Message Type: Order | Direction: 1".
        /// </summary>
        public string GetGroupNameValuesString()
        {
            if (GroupByField == null || GroupByField.Count == 0)
                return "N/A";

            return string.Join(" | ", GroupByField.Select((field, i) =>
                FieldName(field) + ": " + (Group.Values != null && i < Group.Values.Count ? Group.Values[i] : string.Empty)));
        }

        private static string FieldName(DisplayField field)
        {
            if (!string.IsNullOrWhiteSpace(field.ArtifactRenaming))
                return field.ArtifactRenaming;

            switch (field.DisplayFieldType)
            {
                case DisplayFieldType.EventDetail: return field.EventDetail?.DisplayName;
                case DisplayFieldType.SearchField: return field.SearchField?.Name;
                case DisplayFieldType.EventComment: return field.EventComment?.DisplayName;
                case DisplayFieldType.Repository: return field.Repository?.DisplayName;
                default: return string.Empty;
            }
        }
    }
}
