/*
 * Holds what a flow search result view renders and derives display values from SearchResult: a CSS
 * class for the group's overall status, and two single-quoted JSON strings for a timeline.
 * GenerateTimeline folds the events into one bar per message type, adds a gap bar between
 * consecutive bars, and stores the results in _TimelineGroups, _TimelineItems and items.
 * TimelineGroups, TimelineItems and TimelineItemId call it on first use, so SearchResult must be
 * filled before any of them is read, and later changes to SearchResult are not picked up unless
 * GenerateTimeline runs again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using IBSS.Libraries.Common.Generic;
using Gallerel.Model.Api.v4.FlowSearchResult;
using Gallerel.Model.Config;
using IBSS.Libraries.Models.Generic.Api.Collection_Json;
using Newtonsoft.Json;
using Gallerel.WebClient.Extensions;
using Gallerel.WebClient.Models.FlowSearch;

namespace Gallerel.WebClient.Models
{
    public class FlowSearchResultViewModel
    {
        public LogView LogView { get; set; }
        public List<DisplayField> Columns { get; set; }
        public bool IsSearchResultGroupBy { get; set; }
        public bool IsSearchResultLazyGroupBy { get; set; }
        public List<FlowSearchResultEvent> SearchResult { get; set; }
        public List<FlowSearchResultGroupBy> SearchResultGroupBy { get; set; }
        public List<FlowSearchResultLazyGroupBy> SearchResultLazyGroupBy { get; set; }
        public long GroupNumber { get; set; }
        public long Count { get; set; }
        public Pagination NumberOfSearchResults { get; set; }
        public List<SearchFieldConfiguration> ActiveSearchFields { get; set; }
        public List<DisplayField> GroupByField { get; set; }
        public List<FlowSearchGroupByWithValue> GroupByValues { get; set; }
        public string CopyApiUrl { get; set; }
        public string CopyUrl { get; set; }
        public GroupCountFilter GroupCountFilter { get; set; } = new GroupCountFilter
        {
            From = 0,
            To = 0
        };

        public long TotalEventsCount { get; set; }
        public long EventsCount { get; set; }
        public List<FlowSearchStatisticViewModel> Statistics { get; set; }
        public bool? DisplayCollapsed { get; set; }
        public bool? DisplayGroupSummary { get; set; }
        public List<string> SearchResultLazyGroupBySearchJson { get; internal set; }
        public bool? GroupHeaderLastEvent { get; set; }
        /// <summary>
        /// Keeps the most severe status found in SearchResult and maps it to a background CSS
        /// class; an empty SearchResult leaves None, which gives "bg-white".
        /// </summary>
        public MvcHtmlString GroupStatusClass()
        {
            var status = LogStatusCodeType.None;

            foreach (var searchResult in SearchResult)
            {
                if (searchResult.LogStatusCode != null)
                {
                    // A status code only ever raises the running status, compared by the enum's
                    // underlying values, so one Warning among Success events yields Warning.
                    if (status < searchResult.LogStatusCode.LogStatusCodeType)
                    {
                        status = searchResult.LogStatusCode.LogStatusCodeType;
                    }
                }
                else if (searchResult.LogStatusId < 0)
                {
                    // With no status code, a negative LogStatusId counts as Error, and a
                    // LogStatusId of 0 leaves the status unchanged.
                    status = LogStatusCodeType.Error;
                }
                else if (searchResult.LogStatusId > 0 && status < LogStatusCodeType.Success)
                {
                    // A positive LogStatusId lifts the status to Success only while it is still
                    // below Success, so a higher status already found is kept.
                    status = LogStatusCodeType.Success;
                }
            }

            var cssClass = "";
            // Success maps to bg-info and Information to bg-success; a value with no case returns
            // an empty class string.
            switch (status)
            {
                case LogStatusCodeType.None:
                    cssClass = "bg-white";
                    break;
                case LogStatusCodeType.Success:
                    cssClass = "bg-info";
                    break;
                case LogStatusCodeType.Information:
                    cssClass = "bg-success";
                    break;
                case LogStatusCodeType.Warning:
                    cssClass = "bg-warning";
                    break;
                case LogStatusCodeType.Error:
                    cssClass = "bg-danger";
                    break;
                default:
                    break;
            }

            return new MvcHtmlString(cssClass);
        }

        /// <summary>
        /// One group per distinct message type, with Id numbered 1, 2, 3 in the order the types
        /// first appear by LogDateTime.
        /// </summary>
        public class TimelineGroup
        {
            [JsonProperty("id")]
            public int Id { get; set; }
            [JsonProperty("content")]
            public string Content { get; set; }
        }

        /// <summary>
        /// A bar is either the span of all events of one message type or a gap bar between two
        /// spans, and ClassName tells the two apart.
        /// </summary>
        public class TimelineItem
        {
            [JsonProperty("id")]
            public int Id { get; set; }
            [JsonProperty("group")]
            public int Group { get; set; }
            [JsonProperty("content")]
            public string Content { get; set; }
            [JsonProperty("start")]
            public DateTime Start { get; set; }
            [JsonProperty("end")]
            public DateTime? End { get; set; }
            [JsonProperty("className")]
            public string ClassName { get; set; }
            [JsonIgnore]
            public int Count { get; set; }
            [JsonProperty("title")]
            public string Title { get; set; }
        }

        private MvcHtmlString _TimelineGroups;
        /// <summary>
        /// The first read of either property runs GenerateTimeline, which fills both backing fields
        /// at once.
        /// </summary>
        public MvcHtmlString TimelineGroups
        {
            get
            {
                if (_TimelineGroups == null)
                {
                    GenerateTimeline();
                }

                return _TimelineGroups;
            }
        }

        private MvcHtmlString _TimelineItems;
        public MvcHtmlString TimelineItems
        {
            get
            {
                if (_TimelineItems == null)
                {
                    GenerateTimeline();
                }
                return _TimelineItems;
            }
        }

        /// <summary>
        /// Aggregated bars keyed by message type id, with -1 for events that have no message type;
        /// this is null until the timeline is generated, and TimelineItemId reads it.
        /// </summary>
        private Dictionary<int, TimelineItem> items;

        /// <summary>
        /// Works in two passes. The first walks SearchResult oldest first and folds each event into
        /// its type's group and bar; the second places a gap bar before every bar except the first.
        /// Every call starts from new dictionaries.
        /// </summary>
        public void GenerateTimeline()
        {
            var groups = new Dictionary<int, TimelineGroup>();

            items = new Dictionary<int, TimelineItem>();

            // i numbers bars and j numbers groups; i steps by 2, so bars get odd ids 1, 3, 5 and
            // each gap bar can take the even id just below its bar.
            var i = 1;
            var j = 1;
            foreach (var item in SearchResult.OrderBy(sr => sr.LogDateTime))
            {
                int messageTypeId;
                if (item.MessageType != null)
                {
                    messageTypeId = item.MessageType.MessageTypeId.Value;
                    _ = item.MessageType.ArtifactRenamingOrNameAsString();
                }
                else
                {
                    // All events without a message type share key -1, the same key TimelineItemId
                    // uses, so they fall into a single group and bar.
                    messageTypeId = -1;
                }

                // If MessageType is null, the group has no name.
                if (!groups.ContainsKey(messageTypeId))
                {
                    groups.Add(messageTypeId, new TimelineGroup
                    {
                        Id = j++,
                        Content = item.MessageType?.ArtifactRenamingOrNameAsString()
                    });
                }

                if (!items.ContainsKey(messageTypeId))
                {
                    // The first event of a type sets Start, and End stays null until a second
                    // event of that type arrives.
                    items.Add(messageTypeId, new TimelineItem
                    {
                        Id = i,
                        Group = groups[messageTypeId].Id,
                        Count = 1,
                        Content = "1 Event",
                        Start = item.LogDateTime.LocalDateTime,
                        Title = string.Format("1 Event<br /><span class=\"text-nowrap\"><i class=\"far fa-clock text-success\"></i> {0:yyyy-MM-dd HH:mm:ss.fff}</span>", item.LogDateTime.LocalDateTime)
                    });
                    i += 2;
                }
                else
                {
                    // Events arrive sorted by LogDateTime, so the second event always sets End and
                    // later ones move it only when they are later.
                    if (items[messageTypeId].Count == 1)
                    {
                        items[messageTypeId].End = item.LogDateTime.LocalDateTime;
                    }
                    else if (items[messageTypeId].End < item.LogDateTime.LocalDateTime)
                    {
                        items[messageTypeId].End = item.LogDateTime.LocalDateTime;
                    }

                    items[messageTypeId].Count++;
                    items[messageTypeId].Content = string.Format("{0} Events", items[messageTypeId].Count);
                    string endDateTime = string.Format("<span class=\"text-nowrap\"><i class=\"far fa-clock-eight text-success\"></i> {0:yyyy-MM-dd HH:mm:ss.fff}</span><br /><span class=\"text-nowrap\"><i class=\"far fa-clock-five text-danger\"></i> {1:yyyy-MM-dd HH:mm:ss.fff}</span><br />", items[messageTypeId].Start, items[messageTypeId].End.Value);
                    // Example: two events of one type at 10:00:00 and 10:00:30 give Count 2,
                    // Content "2 Events", and a Title that lists both times and the 30 second span
                    // as rendered by ToReadableString.
                    items[messageTypeId].Title = string.Format("{0} Events<br />{1}Elapsed time: {2}<br />", items[messageTypeId].Count, endDateTime, items[messageTypeId].End.Value.Subtract(items[messageTypeId].Start).ToReadableString());
                }
            }

            var finalItems = new List<TimelineItem>();
            var n = 0;
            var prevCount = 0;
            TimelineItem prevItem = null;
            foreach (var item in items)
            {
                if (n > 0)
                {
                    string title = item.Value.Start.Subtract(prevItem.Start).ToReadableString();
                    // The gap bar takes the even id below this bar's id, sits in this bar's group
                    // row, and runs from the previous bar's Start to this bar's Start. Example:
                    // bars with id 1 at 10:00 and id 3 at 10:05 give a gap bar with id 2 from
                    // 10:00 to 10:05.
                    finalItems.Add(new TimelineItem
                    {
                        Id = item.Value.Id - 1,
                        Group = item.Value.Group,
                        Content = TimeSpans.Floor(item.Value.Start.Subtract(prevItem.Start), 1).ToReadableString(),
                        Start = prevItem.Start,
                        End = item.Value.Start,
                        ClassName = "inactive-time small",
                        Title = "<table class=\"table-sm border-0 mb-0 table-borderless small\"><tr><td colspan=\"2\"><span class=\"text-nowrap\"><i class=\"far fa-stopwatch text-black-50\"></i> " + title + "</span> waiting</td></tr><tr><td>From start of:</td><td>" + groups[prevCount].Content + "</td></tr><tr><td class=\"text-right\">To start of:</td><td>" + groups[item.Key].Content + "</td></table>"
                    });
                }
                n++;
                prevItem = item.Value;
                // prevCount keeps the previous bar's message type key, so the next gap tooltip can
                // name its group.
                prevCount = item.Key;
                finalItems.Add(item.Value);
            }

            _TimelineGroups = new MvcHtmlString(CreateSigleQuoteJson(groups.Select(g => g.Value)));
            _TimelineItems = new MvcHtmlString(CreateSigleQuoteJson(finalItems));
        }

        /// <summary>
        /// Writes JSON with single quotes instead of double quotes, local time zone handling, and
        /// dates as year-month-day, a space, then the time with up to seven fractional digits and
        /// trailing zeros dropped.
        /// </summary>
        internal static string CreateSigleQuoteJson(object objectToSerialize)
        {
            var sb = new System.Text.StringBuilder();
            using (var sw = new System.IO.StringWriter(sb))
            {
                using (var jsonWriter = new Newtonsoft.Json.JsonTextWriter(sw))
                {
                    jsonWriter.QuoteChar = '\'';
                    jsonWriter.DateTimeZoneHandling = DateTimeZoneHandling.Local;
                    jsonWriter.DateFormatString = "yyyy'-'MM'-'dd' 'HH':'mm':'ss.FFFFFFF";

                    var serializer = new Newtonsoft.Json.JsonSerializer();
                    serializer.Serialize(jsonWriter, objectToSerialize);
                }
            }

            // Embedded double quotes, for example in Title HTML, become &#x22; so that they cannot
            // close the surrounding attribute.
            return sb.ToString().Replace("\"","&#x22;");
        }

        /// <summary>
        /// Returns the id of the bar for this event's message type, building the timeline first if
        /// it is not built yet. It uses the same key rule as GenerateTimeline and returns -1 when
        /// no bar exists for the key.
        /// </summary>
        public int TimelineItemId(FlowSearchResultEvent searchResult)
        {
            if (items == null)
            {
                GenerateTimeline();
            }

            int messageTypeId;
            if (searchResult.MessageType != null)
            {
                messageTypeId = searchResult.MessageType.MessageTypeId.Value;
                _ = searchResult.MessageType.Name;
            }
            else
            {
                messageTypeId = -1;
            }

            if (items.ContainsKey(messageTypeId))
            {
                return items[messageTypeId].Id;
            }

            return -1;
        }
    }
}
