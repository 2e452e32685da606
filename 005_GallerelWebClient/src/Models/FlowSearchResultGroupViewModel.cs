namespace Gallerel.WebClient.Models
{
    using System.Linq;
    using Gallerel.Model.Api.v4.FlowSearchResult;

    /// <summary>
    /// One group of a grouped flow search result with its events: the lazy group's header (size,
    /// first and last log time, values) worked out from the events.
    /// </summary>
    public class FlowSearchResultGroupViewModel : FlowSearchResultLazyGroupViewModel
    {
        private FlowSearchResultGroupBy group;

        public new FlowSearchResultGroupBy Group
        {
            get { return group; }
            set
            {
                group = value;
                base.Group = new FlowSearchResultLazyGroupBy
                {
                    Values = value.Values,
                    NumberOfEvents = value.Events.Count,
                    FirstLogDateTime = value.Events.Count > 0 ? value.Events.Min(e => e.LogDateTime) : default,
                    LastLogDateTime = value.Events.Count > 0 ? value.Events.Max(e => e.LogDateTime) : default
                };
            }
        }

        /// <summary>
        /// The group's log time (of its first event, or its last with GroupHeaderLastEvent); as
        /// universal time in the form of the CSV rows when universalTime.
        /// </summary>
        public string LogDateTimeOfFirstEvent(bool universalTime)
        {
            if (!universalTime)
                return LogDateTimeOfFirstEvent();

            var lazyGroup = base.Group;
            var logDateTime = GroupHeaderLastEvent == true ? lazyGroup.LastLogDateTime : lazyGroup.FirstLogDateTime;

            return logDateTime.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss.fffZ");
        }
    }
}
