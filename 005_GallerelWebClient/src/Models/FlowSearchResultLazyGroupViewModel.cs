/*
 * Builds the display strings and HTML fragments for one group of a grouped flow search result.
 * Group supplies the event count, the first and last log times and one value per grouping field,
 * and GroupByField lists those fields in the same order, so the label methods pair field i with
 * Values[i]. The duration methods subtract the first log time from the last and fall back to N/A
 * text when the group has fewer than two events. The label methods join "name = value" parts with
 * " | ", show ProcessingState and EndPointDirection values as icons or text when they parse as
 * enums, and HTML-encode everything else, because MvcHtmlString output is written into the page
 * without further encoding.
 */
namespace Gallerel.WebClient.Models
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Web;
    using System.Web.Mvc;
    using IBSS.Libraries.Common.Generic;
    using Gallerel.Model.Api.v4.FlowSearchResult;
    using Gallerel.Model.Config;
    using Gallerel.Model.Log;
    using Gallerel.WebClient.Extensions;
    using Gallerel.WebClient.Helpers;

    public class FlowSearchResultLazyGroupViewModel
    {
        public long IndexStart { get; set; }

        public LogView LogView { get; set; }

        public List<DisplayField> Columns { get; set; }

        /// <summary>
        /// Values must line up by position with GroupByField. Every member that reads Group expects
        /// it to be set, except GetGroupByValues, which checks it for null.
        /// </summary>
        public FlowSearchResultLazyGroupBy Group { get; set; }

        /// <summary>
        /// Config.
        /// </summary>
        public List<DisplayField> GroupByField { get; set; }

        public bool? DisplayCollapsed { get; set; }

        public bool? DisplayGroupSummary { get; set; }

        // <hack> till json-block med renderingsrutinen.
        public string SearchJson { get; set; }
        // </hack>

        public bool? GroupHeaderLastEvent { get; set; }

        /// <summary>
        /// This flag is not read by any method in this class.
        /// </summary>
        public bool IsPrintMode { get; set; }

        /// <summary>
        /// Gets the size of the group.
        /// </summary>
        /// <returns>MvcHtmlString.</returns>
        public MvcHtmlString GetGroupCount()
        {
            // Gives the event count as plain digits. It throws if Group is null.
            return new MvcHtmlString(Group.NumberOfEvents.ToString());
        }

        /// <summary>
        /// Gets the search json.
        /// </summary>
        /// <returns>MvcHtmlString.</returns>
        public MvcHtmlString GetSearchJson()
        {
            // The JSON is wrapped as-is and written into the page without encoding.
            return new MvcHtmlString(this.SearchJson);
        }

        /// <summary>
        /// This is the plain-string twin of GetGroupDurationTime. It differs only in the short
        /// fallback, which here carries no HTML span.
        /// </summary>
        public string GetGroupDurationTimeString(bool isTitle)
        {
            // A group with zero or one event has no span between its first and last event, so it
            // falls through to the N/A texts below.
            if (this.Group.NumberOfEvents > 1)
            {
                TimeSpan timeSpan = this.GetTimeDifference();

                // The short form is floored with TimeSpans.Floor(timeSpan, 1) before formatting,
                // while the title form keeps the full span.
                if (!isTitle)
                {
                    timeSpan = TimeSpans.Floor(timeSpan, 1);
                }

                return TimeSpans.ToReadableString(timeSpan);
            }

            if (!isTitle)
            {
                return "N/A";
            }
            else
            {
                return "Not applicable since only one event exists in the group";
            }
        }

        /// <summary>
        /// Gets the duration time in MVC html string.
        /// </summary>
        /// <param name="isTitle">If set to <c>true</c> is title.</param>
        /// <returns>MvcHtmlString.</returns>
        public MvcHtmlString GetGroupDurationTime(bool isTitle)
        {
            // The branching is the same as in GetGroupDurationTimeString. Only the returned type
            // and the short fallback markup differ.
            if (this.Group.NumberOfEvents > 1)
            {
                TimeSpan timeSpan = this.GetTimeDifference();

                if (!isTitle)
                {
                    timeSpan = TimeSpans.Floor(timeSpan, 1);
                }

                return new MvcHtmlString(TimeSpans.ToReadableString(timeSpan));
            }

            if (!isTitle)
            {
                // This is literal markup that greys out the N/A. It is not encoded, so it renders
                // as a styled span.
                return new MvcHtmlString("<span class=\"text-black-20\">N/A</span>");
            }
            else
            {
                return new MvcHtmlString("Not applicable since only one event exists in the group");
            }
        }

        /// <summary>
        /// Logs the date time of first event.
        /// </summary>
        /// <returns>System.String.</returns>
        public string LogDateTimeOfFirstEvent()
        {
            // The last event's time is shown only when GroupHeaderLastEvent is explicitly true.
            // Both null and false fall back to the first event's time.
            if (this.GroupHeaderLastEvent != null)
            {
                if (this.GroupHeaderLastEvent.Value)
                {
                    // The "o" format is the ISO 8601 round-trip pattern, which keeps fractional
                    // seconds and the DateTime kind marker.
                    return this.Group.LastLogDateTime.ToString("o");
                }
            }

            return this.Group.FirstLogDateTime.ToString("o");
        }

        /// <summary>
        /// Gets the first event.
        /// </summary>
        /// <returns>System.String.</returns>
        public string GetFirstEvent()
        {
            // Concatenating with "" turns the MvcHtmlString into its string. Because the labels
            // are built with asText and realNames, names and values are still HTML-encoded, and
            // they use the fields' own names rather than renamings.
            return "" + this.GetGroupNameValues(asText: true, realNames: true);
        }

        /// <summary>
        /// Gets the duration time.
        /// </summary>
        /// <returns>System.TimeSpan.</returns>
        public TimeSpan GetTimeDifference()
        {
            var firstlogdate = this.Group.FirstLogDateTime;
            // The result is last minus first, so it is negative if the last log time is earlier
            // than the first.
            TimeSpan timeSpan = this.Group.LastLogDateTime.Subtract(firstlogdate);

            return timeSpan;
        }

        public MvcHtmlString GetGroupByValues()
        {
            // A null group, null values or an empty value list all give N/A.
            if (this.Group != null && this.Group.Values != null && this.Group.Values.Count > 0)
            {
                // Fields are consulted only when there is exactly one field per value. On a count
                // mismatch each value is just encoded and joined, with no icons.
                if (this.GroupByField != null && this.GroupByField.Count == this.Group.Values.Count)
                {
                    string labels = "";
                    for (int i = 0; i < this.GroupByField.Count; i++)
                    {
                        if (i > 0)
                        {
                            labels += " | ";
                        }

                        bool isEnum = false;
                        // Only EventDetail fields named ProcessingState or EndPointDirection get
                        // icons, and only when the value parses. Any other value stays text.
                        if (this.GroupByField[i].DisplayFieldType == DisplayFieldType.EventDetail)
                        {
                            if (this.GroupByField[i].EventDetail.Name == "ProcessingState")
                            {
                                // Enum.TryParse also accepts numeric strings, so a value such as
                                // "7" counts as parsed even if no member has that number.
                                if (Enum.TryParse(this.Group.Values[i], out ProcessingState psEnum))
                                {
                                    isEnum = true;
                                    // The icon markup is appended without encoding.
                                    labels += psEnum.GetProcessingStateIcon();
                                }
                            }
                            else if (this.GroupByField[i].EventDetail.Name == "EndPointDirection")
                            {
                                if (Enum.TryParse(this.Group.Values[i], out Direction direction))
                                {
                                    isEnum = true;
                                    labels += direction.GetDirectionIcon();
                                }
                            }
                        }

                        if (!isEnum)
                        {
                            // Encoding plain values keeps characters such as < or & in data from
                            // becoming markup.
                            labels += HttpUtility.HtmlEncode(this.Group.Values[i]);
                        }
                    }

                    return new MvcHtmlString(labels);
                }
                else
                {
                    // Each value is encoded before the join. For example, values "a<b" and "c"
                    // give "a&lt;b | c".
                    return new MvcHtmlString(string.Join(" | ", this.Group.Values.Select(s => { return HttpUtility.HtmlEncode(s); })));
                }
            }
            else
            {
                return new MvcHtmlString("N/A");
            }
        }

        /// <summary>
        /// Gets the group name and value (like a label).
        /// </summary>
        /// <param name="asText">If set to <c>true</c> renders text as text, otherwise badges and icons are used.</param>
        /// <param name="realNames">If set to <c>true</c> renders real names instead of DisplayField naming.</param>
        /// <returns>MvcHtmlString.</returns>
        public MvcHtmlString GetGroupNameValues(bool asText = false, bool realNames = false)
        {
            // As a precondition, Group must be set and Values must have an entry for every
            // GroupByField index, because Values[idx] is read for each field without a count
            // check.
            if (this.GroupByField != null && this.GroupByField.Count > 0)
            {
                string labels = "";
                // idx follows the foreach position so that each field stays paired with its value.
                int idx = 0;
                foreach (DisplayField displayField in this.GroupByField)
                {
                    if (idx > 0)
                    {
                        labels += " | ";
                    }

                    bool isEnum = false;
                    if (displayField.DisplayFieldType == DisplayFieldType.EventDetail)
                    {
                        if (displayField.EventDetail.Name == "ProcessingState")
                        {
                            if (Enum.TryParse(this.Group.Values[idx], out ProcessingState psEnum))
                            {
                                isEnum = true;

                                // realNames forces the field's own DisplayName even when an
                                // ArtifactRenaming is set. The non-short-circuit | on two bools
                                // gives the same result as ||.
                                if (string.IsNullOrWhiteSpace(displayField.ArtifactRenaming) | realNames)
                                {
                                    // The DisplayName of an enum field is encoded, as in the
                                    // non-enum branch below.
                                    labels += HttpUtility.HtmlEncode(displayField.EventDetail.DisplayName);
                                }
                                else
                                {
                                    labels += HttpUtility.HtmlEncode(displayField.ArtifactRenaming);
                                }

                                // With a DisplayName of "State" and no renaming, text mode gives
                                // "State: " followed by the state text, while badge mode gives
                                // "State", an "=" badge, and then the icon markup.
                                if (asText)
                                {
                                    labels += ": ";

                                    labels += psEnum.GetProcessingStateText();
                                }
                                else
                                {
                                    labels += " <span class=\"badge badge-secondary\">=</span> ";
                                    labels += psEnum.GetProcessingStateIcon();
                                }
                            }
                        }
                        else if (displayField.EventDetail.Name == "EndPointDirection")
                        {
                            if (Enum.TryParse(this.Group.Values[idx], out Direction direction))
                            {
                                isEnum = true;

                                // This mirrors the ProcessingState branch, using the direction's
                                // text or icon.
                                if (string.IsNullOrWhiteSpace(displayField.ArtifactRenaming) | realNames)
                                {
                                    labels += HttpUtility.HtmlEncode(displayField.EventDetail.DisplayName);
                                }
                                else
                                {
                                    labels += HttpUtility.HtmlEncode(displayField.ArtifactRenaming);
                                }

                                if (asText)
                                {
                                    labels += ": ";

                                    labels += direction.GetDirectionText();
                                }
                                else
                                {
                                    labels += " <span class=\"badge badge-secondary\">=</span> ";
                                    labels += direction.GetDirectionIcon();
                                }
                            }
                        }
                    }

                    // This generic path covers non-enum fields and enum-named fields whose value
                    // did not parse. The name comes from EventDetail, SearchField or EventComment
                    // according to the field type. A field of any other type with no renaming adds
                    // no name, only the separator and the value.
                    if (!isEnum)
                    {
                        if (string.IsNullOrWhiteSpace(displayField.ArtifactRenaming) | realNames)
                        {
                            if (displayField.DisplayFieldType == DisplayFieldType.EventDetail)
                            {
                                labels += HttpUtility.HtmlEncode(displayField.EventDetail.DisplayName);
                            }
                            else if (displayField.DisplayFieldType == DisplayFieldType.SearchField)
                            {
                                labels += HttpUtility.HtmlEncode(displayField.SearchField.Name);
                            }
                            else if (displayField.DisplayFieldType == DisplayFieldType.EventComment)
                            {
                                labels += HttpUtility.HtmlEncode(displayField.EventComment.DisplayName);
                            }
                        }
                        else
                        {
                            labels += HttpUtility.HtmlEncode(displayField.ArtifactRenaming);
                        }

                        // The separator is the same as in the enum branches: ": " in text mode,
                        // and an "=" badge otherwise.
                        if (asText)
                        {
                            labels += ": ";
                        }
                        else
                        {
                            labels += " <span class=\"badge badge-secondary\">=</span> ";
                        }

                        // The raw group value is always encoded here, whichever mode is used.
                        labels += HttpUtility.HtmlEncode(this.Group.Values[idx]);
                    }


                    idx++;
                }

                return new MvcHtmlString(labels);
            }
            else
            {
                // An empty or null GroupByField gives N/A, even when the group has values.
                return new MvcHtmlString("N/A");
            }
        }

        /// <summary>
        /// Gets the group name values string.
        /// </summary>
        /// <returns>System.String.</returns>
        public string GetGroupNameValuesString()
        {
            // This is the plain-text form of GetGroupNameValues with asText set. There is no
            // realNames override and nothing is HTML-encoded, so encoding is left to whatever
            // writes the string out. For example, a SearchField "Order" with value "42" and an
            // EventDetail "Area" with value "north" give "Order: 42 | Area: north".
            if (this.GroupByField != null && this.GroupByField.Count > 0)
            {
                string labels = "";
                int idx = 0;
                foreach (DisplayField displayField in this.GroupByField)
                {
                    if (idx > 0)
                    {
                        labels += " | ";
                    }

                    bool isEnum = false;
                    if (displayField.DisplayFieldType == DisplayFieldType.EventDetail)
                    {
                        if (displayField.EventDetail.Name == "ProcessingState")
                        {
                            if (Enum.TryParse(this.Group.Values[idx], out ProcessingState psEnum))
                            {
                                isEnum = true;

                                // A renaming, when set, always replaces the DisplayName here,
                                // because there is no realNames switch.
                                if (string.IsNullOrWhiteSpace(displayField.ArtifactRenaming))
                                {
                                    labels += displayField.EventDetail.DisplayName;
                                }
                                else
                                {
                                    labels += displayField.ArtifactRenaming;
                                }

                                labels += ": ";

                                labels += psEnum.GetProcessingStateText();
                            }
                        }
                        else if (displayField.EventDetail.Name == "EndPointDirection")
                        {
                            if (Enum.TryParse(this.Group.Values[idx], out Direction direction))
                            {
                                isEnum = true;

                                if (string.IsNullOrWhiteSpace(displayField.ArtifactRenaming))
                                {
                                    labels += displayField.EventDetail.DisplayName;
                                }
                                else
                                {
                                    labels += displayField.ArtifactRenaming;
                                }

                                labels += ": ";

                                labels += direction.GetDirectionText();
                            }
                        }
                    }

                    // Unparsed enum-named values also land here and show their raw text.
                    if (!isEnum)
                    {
                        if (string.IsNullOrWhiteSpace(displayField.ArtifactRenaming))
                        {
                            if (displayField.DisplayFieldType == DisplayFieldType.EventDetail)
                            {
                                labels += displayField.EventDetail.DisplayName;
                            }
                            else if (displayField.DisplayFieldType == DisplayFieldType.SearchField)
                            {
                                labels += displayField.SearchField.Name;
                            }
                            else if (displayField.DisplayFieldType == DisplayFieldType.EventComment)
                            {
                                labels += displayField.EventComment.DisplayName;
                            }
                        }
                        else
                        {
                            labels += displayField.ArtifactRenaming;
                        }

                        labels += ": ";

                        // The value is appended unencoded, unlike in GetGroupNameValues.
                        labels += this.Group.Values[idx];
                    }


                    idx++;
                }

                return labels;
            }
            else
            {
                // The N/A result depends only on GroupByField. Group is not examined.
                return "N/A";
            }
        }
    }
}
