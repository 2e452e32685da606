/*
 * Extension methods that turn log events, flow-event details, search field values and custom
 * values into display strings and MvcHtmlString fragments for Razor views. They cover timestamps
 * in several layouts and time zones, status and direction icons emitted as AngularJS ng-bind-html
 * placeholders, artifact names with links, size and processing-time labels, and "find related"
 * objects carrying base64 values. GetAdditionalFieldValues builds the grouped rows shown for one
 * flow event, taking labels, find-related flags and hide or mask rules from the view model's
 * DisplayFields, LogView and HiddenAdditionalFieldValues. Private helpers such as
 * LogDateTimeLocal, LinkedNameList, MsToSec, SizeToTGMK and Base64Encode hold formatting that
 * several public methods share. No state is kept between calls; ShowCustomField reads
 * HttpContext.Current, so it needs a live request.
 */
using IBSS.Libraries.Api;
using IBSS.Libraries.Common.Generic;
using Gallerel.Model;
using Gallerel.Model.Api;
using Gallerel.Model.Api.v4.FlowEventDetails;
using Gallerel.Model.Config;
using Gallerel.Model.Config.Interfaces;
using Gallerel.Model.Log;
using Gallerel.WebClient.Helpers;
using Gallerel.WebClient.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Http.Results;
using System.Web.Mvc;

namespace Gallerel.WebClient.Extensions
{
    /// <summary>
    /// Static extension class; its methods are meant to be called on model objects from views, and
    /// most return MvcHtmlString so Razor writes the result without encoding it again.
    /// </summary>
    public static class SearchResultExtension
    {
        /// <summary>
        /// One row of the additional-fields list built by GetAdditionalFieldValues. Divider rows
        /// set only IsDivider and DisplayName (the group heading) and leave Name null, which the
        /// hide/mask pass uses to skip them.
        /// </summary>
        public class AdditionalFieldValueViewModel
        {
            /// <summary>
            /// Is this item a divider?
            /// </summary>
            public bool IsDivider { get; set; }

            /// <summary>
            /// Can this value be used in FindRelated?
            /// </summary>
            public bool HasFindRelated { get; set; }

            /// <summary>
            /// Should ReadMore be displayed.
            /// </summary>
            public bool UseReadMore { get; set; }

            /// <summary>
            /// Event detail key for the row; it is matched against EventDetail names in the log
            /// view and used as the key into HiddenAdditionalFieldValues. Null on divider rows.
            /// </summary>
            public String Name { get; set; }
            /// <summary>
            /// Fixed label for the row, or the group heading text when IsDivider is set.
            /// </summary>
            public String DisplayName { get; set; }
            /// <summary>
            /// Label taken from a matching EventDetail display field when that field carries a
            /// non-blank renaming; null otherwise.
            /// </summary>
            public String ArtifactRenaming { get; set; }
            /// <summary>
            /// Markup written as-is by the view, so free text must already be HTML-encoded before
            /// it is stored here. Set to null when the row is masked.
            /// </summary>
            public MvcHtmlString Value { get; set; }
            /// <summary>
            /// Raw, unencoded value handed to find-related searches; may be null when the event has
            /// no value for the field.
            /// </summary>
            public String FindRelatedValue { get; set; }

            /// <summary>
            /// Tooltip text; in the builder only the Sequence Number, Event Id and Message Id rows
            /// set it.
            /// </summary>
            public String Title { get; set; }

            /// <summary>
            /// Set to true by the mask rule, at the same moment Value is cleared, so the view can
            /// show a placeholder instead of the value.
            /// </summary>
            public bool Hidden { get; set; }
        }

        /// <summary>
        /// Parses the stored string with DateTimeOffset.Parse, converts it to the server's local
        /// time zone and prints it with its offset, giving the "yyyy-MM-dd HH:mm:ss.fffzzz" layout
        /// when milliseconds are requested. Parse throws on a null or unparsable Value.
        /// </summary>
        public static string LogDateTimeWithUtcOffset(this FlowEventDetailsSearchFieldValue value, Boolean showMilliseconds)
        {
            // The only difference between the two branches is the ".fff" fraction; the local-time
            // conversion is identical in both.
            if (showMilliseconds)
            {
                return LogDateTimeLocal(value.Value).ToString("yyyy-MM-dd HH:mm:ss.fffzzz");   
            }

            return LogDateTimeLocal(value.Value).ToString("yyyy-MM-dd HH:mm:sszzz");
        }

        /// <summary>
        /// Same parse and local-time conversion as the offset variant, but without milliseconds or
        /// offset, so readers cannot tell which zone the time is in.
        /// </summary>
        public static string LogDateTime(this FlowEventDetailsSearchFieldValue result)
        {
            return LogDateTimeLocal(result.Value).ToString("yyyy-MM-dd HH:mm:ss");
        }

        /// <summary>
        /// SearchFieldValue counterpart of the FlowEventDetailsSearchFieldValue overload above; it
        /// follows the same parse, convert and format steps.
        /// </summary>
        public static string LogDateTimeWithUtcOffset(this SearchFieldValue value, Boolean showMilliseconds)
        {
            if (showMilliseconds)
            {
                return LogDateTimeLocal(value.Value).ToString("yyyy-MM-dd HH:mm:ss.fffzzz");
            }

            return LogDateTimeLocal(value.Value).ToString("yyyy-MM-dd HH:mm:sszzz");
        }

        /// <summary>
        /// SearchFieldValue counterpart of LogDateTime above, printing local time with no offset.
        /// </summary>
        public static string LogDateTime(this SearchFieldValue result)
        {
            return LogDateTimeLocal(result.Value).ToString("yyyy-MM-dd HH:mm:ss");
        }

        /// <summary>
        /// Formats the DateTime exactly as given; no time zone conversion is applied before the
        /// offset is printed.
        /// </summary>
        public static string LogDateTimeWithUtcOffset(this DateTime dateTime, Boolean showMilliseconds)
        {
            if (showMilliseconds)
            {
                return dateTime.ToString("yyyy-MM-dd HH:mm:ss.fffzzz");
            }

            return dateTime.ToString("yyyy-MM-dd HH:mm:sszzz");
        }

        /// <summary>
        /// Formats with the DateTimeOffset's own offset and clock time; unlike LogDateTime for
        /// DateTimeOffset, nothing is converted to local time.
        /// </summary>
        public static string LogDateTimeWithUtcOffset(this DateTimeOffset dateTime, Boolean showMilliseconds)
        {
            if (showMilliseconds)
            {
                return dateTime.ToString("yyyy-MM-dd HH:mm:ss.fffzzz");
            }

            return dateTime.ToString("yyyy-MM-dd HH:mm:sszzz");
        }
        /// <summary>
        /// Converts to the server's local zone and drops the offset from the output.
        /// </summary>
        public static string LogDateTime(this DateTimeOffset dateTime)
        {
            return dateTime.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss");
        }

        /// <summary>
        /// Unlike the DateTimeOffset overload, this converts to UTC and appends a literal Z.
        /// ToUniversalTime treats an Unspecified kind as local time.
        /// </summary>
        public static string LogDateTime(this DateTime dateTime)
        {
            return dateTime.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ssZ");
        }

        /// <summary>
        /// Round-trip "o" format with invariant culture, so the text can be parsed back without
        /// loss of precision or kind.
        /// </summary>
        public static string LogDateTimeISO(this DateTime dateTime)
        {
            return dateTime.ToString("o", System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Minute precision in the server's local zone; ToLocalTime treats an Unspecified kind as
        /// UTC, so such values are shifted.
        /// </summary>
        public static string MinuteDateTime(this DateTime dateTime)
        {
            return dateTime.ToLocalTime().ToString("yyyy-MM-dd HH:mm");
        }

        /// <summary>
        /// Uses the event's stored offset without converting, so two events logged in different
        /// zones show different offsets. Digits and separators need no HTML encoding, hence the
        /// direct MvcHtmlString.
        /// </summary>
        public static MvcHtmlString LogDateTimeWithUtcOffset(this Gallerel.Model.Log.Event result, bool showMilliseconds)
        {
            if (showMilliseconds)
            {
                return new MvcHtmlString(result.LogDateTime.ToString("yyyy-MM-dd HH:mm:ss.fffzzz"));
            }

            return new MvcHtmlString(result.LogDateTime.ToString("yyyy-MM-dd HH:mm:sszzz"));
        }

        public static MvcHtmlString LogDateTimeISO(this Gallerel.Model.Log.Event result)
        {
            return new MvcHtmlString(result.LogDateTime.ToString("o", System.Globalization.CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// LocalDateTime yields a DateTime in the server's zone; the result matches LogDateTime for
        /// the same event but is wrapped for HTML output.
        /// </summary>
        public static MvcHtmlString LocalLogDateTime(this Gallerel.Model.Log.Event result)
        {
            return new MvcHtmlString(result.LogDateTime.LocalDateTime.ToString("yyyy-MM-dd HH:mm:ss"));
        }

        /// <summary>
        /// Plain-string variant of LocalLogDateTime, reached through the LogDateTimeLocal helper
        /// below.
        /// </summary>
        public static string LogDateTime(this Gallerel.Model.Log.Event result)
        {
            return LogDateTimeLocal(result).ToString("yyyy-MM-dd HH:mm:ss");
        }

        /// <summary>
        /// Shared by LogDateTime above so the event's offset is normalised to server local time in
        /// one place.
        /// </summary>
        private static DateTimeOffset LogDateTimeLocal(Gallerel.Model.Log.Event result)
        {
            return result.LogDateTime.ToLocalTime();
        }

        /// <summary>
        /// Shared by the search field value overloads; parsing happens on every call, so a
        /// malformed value fails each time it is formatted.
        /// </summary>
        private static DateTimeOffset LogDateTimeLocal(String result)
        {
            return DateTimeOffset.Parse(result).ToLocalTime();
        }

        /// <summary>
        /// Chooses the status category in priority order: the attached status code's own type wins;
        /// without one, the sign of LogStatusId decides. For example a null LogStatusCode with
        /// LogStatusId -5 gives ExternalError, 3 gives Success and 0 gives Information.
        /// </summary>
        public static LogStatusCodeType GetLogStatusCodeType(this Gallerel.Model.Log.Event logEvent)
        {
            if (logEvent.LogStatusCode != null) { return logEvent.LogStatusCode.LogStatusCodeType; }

            if (logEvent.LogStatusId < 0) { return LogStatusCodeType.ExternalError; }

            if (logEvent.LogStatusId > 0) { return LogStatusCodeType.Success; }

            return LogStatusCodeType.Information;
        }

        /// <summary>
        /// In normal mode the icon markup comes from NameHelper and can be tinted by
        /// logStatusCodeType; print mode ignores that argument and writes the state's text inside a
        /// span instead of an icon.
        /// </summary>
        public static MvcHtmlString ProcessingStateIcon(this Gallerel.Model.Log.Event logEvent, LogStatusCodeType? logStatusCodeType = null, bool isPrintMode = false)
        {
            var returnValue = isPrintMode == false ?
                NameHelper.GetProcessingStateIcon(logEvent.ProcessingState, logStatusCodeType) :
                "<span>" + NameHelper.GetProcessingStateText(logEvent.ProcessingState) + "</span>";

            return new MvcHtmlString(returnValue);
        }

        /// <summary>
        /// Both modes use the same title text from NameHelper; print mode only adds the wrapping
        /// span.
        /// </summary>
        public static MvcHtmlString ProcessingStateTitle(this Gallerel.Model.Log.Event logEvent, bool isPrintMode = false)
        {
            var returnValue = isPrintMode == false ?
                NameHelper.GetProcessingStateTitle(logEvent.ProcessingState) :
                "<span>" + NameHelper.GetProcessingStateTitle(logEvent.ProcessingState) + "</span>";

            return new MvcHtmlString(returnValue);
        }

        /// <summary>
        /// Emits a placeholder div whose ng-bind-html calls processingStateHelper.getIcon with the
        /// enum's numeric value, so the real icon is chosen in the browser.
        /// </summary>
        internal static string GetProcessingStateIcon(ProcessingState processingState)
        {
            return string.Format("<div class=\"d-inline\" ng-bind-html=\"processingStateHelper.getIcon({0})\"></div>", (Int32)processingState);
        }

        /// <summary>
        /// Returns empty markup when the direction is missing or Undefined. Normal mode keeps only
        /// the low 11 bits (mask 2047) before building the icon placeholder; for example a value of
        /// 2048 + 4 becomes 4. Print mode writes the enum member name instead.
        /// </summary>
        public static MvcHtmlString EventDirectionIcon(this Gallerel.Model.Log.Event logEvent, LogStatusCodeType? logStatusCodeType = null, bool isPrintMode = false)
        {
            string returnData = "";

            if (logEvent.EventDirection != null && logEvent.EventDirection != EventDirection.Undefined)
            {
                if (isPrintMode == false)
                {
                    returnData = GetEventDirectionIcon(((int)logEvent.EventDirection) & 2047);
                }
                else
                {
                    try
                    {
                        // Enum.GetName yields null for a value that is not a single named member,
                        // such as a combination of flags; any exception from the lookup falls back
                        // to empty markup.
                        return new MvcHtmlString(Enum.GetName(typeof(EventDirection), logEvent.EventDirection));
                    }
                    catch
                    {
                        return MvcHtmlString.Empty;
                    }
                }
            }

            return new MvcHtmlString(returnData);
        }

        /// <summary>
        /// A direction of zero produces no markup at all; any other value, including the negative
        /// numbers passed by EventDirectionGroups, becomes a placeholder resolved by the
        /// client-side eventDirectionHelper.getIcon.
        /// </summary>
        internal static string GetEventDirectionIcon(int eventDirection)
        {
            if (eventDirection != 0)
            {
                return string.Format("<div class=\"d-inline\" ng-bind-html=\"eventDirectionHelper.getIcon({0})\"></div>", eventDirection);
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Returns the linked name alone when the comparison below holds; otherwise renders the
        /// renamed label next to a badge holding the original name.
        /// </summary>
        public static MvcHtmlString MessageTypeWithUrlAndArtifactRenaming(this FlowEventDetailsEvent result)
        {
            if (result.MessageType?.ArtifactRenamingOrNameWithUrl() == result.MessageTypeName())
            {
                // No need to show both!
                return result.MessageTypeWithUrl();
            }

            // The renamed label gets the message type description as its tooltip and the badge
            // shows the original Name after a rename icon; all three values are HTML-encoded, and
            // a null from the ?. chain ends up as empty text in the concatenation.
            return new MvcHtmlString(
                "<span class=\"align-middle\" title=\"" + HttpUtility.HtmlEncode(result.MessageType?.Description) + "\">"
                + HttpUtility.HtmlEncode(result.MessageType?.ArtifactRenaming) + "</span>"
                + "<span class=\"ml-2 text-wrap break-word font-weight-normal ng-binding badge badge-secondary text-left\"><span class='fa-layers n-icon-1-5'><i class='far fa-font' data-fa-transform='shrink-6 left-8'></i><i class='fas fa-arrow-alt-right' data-fa-transform='shrink-8'></i><i class='far fa-bold' data-fa-transform='shrink-6 right-8'></i></span>" + HttpUtility.HtmlEncode(result.MessageType?.Name) + "</span>");
        }

        /// <summary>
        /// When the message type could not be resolved to a repository item, the encoded name
        /// recorded on the event is shown instead.
        /// </summary>
        public static MvcHtmlString MessageTypeName(this FlowEventDetailsEvent result)
        {
            if (result.MessageType == null) { return new MvcHtmlString(HttpUtility.HtmlEncode(result.OriginalMessageTypeName)); }

            return result.MessageType.ArtifactRenamingOrName();
        }

        /// <summary>
        /// Same fallback as MessageTypeName, but a resolved type is rendered as a link through
        /// ArtifactRenamingOrNameWithUrl.
        /// </summary>
        public static MvcHtmlString MessageTypeWithUrl(this FlowEventDetailsEvent result)
        {
            if (result.MessageType == null) { return new MvcHtmlString(HttpUtility.HtmlEncode(result.OriginalMessageTypeName)); }

            return result.MessageType.ArtifactRenamingOrNameWithUrl();
        }

        /// <summary>
        /// Looks up the member name of Direction matching EndpointDirection; the result is plain
        /// text for callers to encode as needed.
        /// </summary>
        public static string DirectionName(this Gallerel.Model.Log.Event result)
        {
            return Enum.GetName(typeof(Direction), result.EndpointDirection);
        }

        /// <summary>
        /// Falls back to the encoded raw endpoint name when no repository endpoint is attached to
        /// the event.
        /// </summary>
        public static MvcHtmlString EndPointWithUrl(this FlowEventDetailsEvent result)
        {
            if (result.EndPoint == null) { return new MvcHtmlString(HttpUtility.HtmlEncode(result.EndpointName)); }

            return result.EndPoint.ArtifactRenamingOrNameWithUrl();
        }

        /// <summary>
        /// Falls back to the encoded AgentSourceId when the log agent could not be resolved.
        /// </summary>
        public static MvcHtmlString LogAgentWithUrl(this FlowEventDetailsEvent result)
        {
            if (result.LogAgent == null) { return new MvcHtmlString(HttpUtility.HtmlEncode(result.AgentSourceId)); }

            return result.LogAgent.ArtifactRenamingOrNameWithUrl();
        }

        /// <summary>
        /// The four list properties below share LinkedNameList, so they all render one linked name
        /// per line.
        /// </summary>
        public static MvcHtmlString ServicesWithUrl(this FlowEventDetailsEvent result)
        {
            return LinkedNameList(result.Services);
        }

        public static MvcHtmlString ContractsWithUrl(this FlowEventDetailsEvent result)
        {
            return LinkedNameList(result.Contracts);
        }

        public static MvcHtmlString IntegrationsWithUrl(this FlowEventDetailsEvent result)
        {
            return LinkedNameList(result.Integrations);
        }

        public static MvcHtmlString SystemsWithUrl(this FlowEventDetailsEvent result)
        {
            return LinkedNameList(result.Systems);
        }

        /// <summary>
        /// Joins each item's linked name with "&lt;br /&gt;" between entries, never before the
        /// first or after the last; three items A, B and C give "A&lt;br /&gt;B&lt;br /&gt;C", and
        /// an empty sequence gives empty markup. A null sequence throws in the foreach.
        /// </summary>
        private static MvcHtmlString LinkedNameList(IEnumerable<IRepositoryItem> items)
        {
            StringBuilder nameList = new StringBuilder();

            // Tracks whether a separator is needed, so the first item is written without a leading
            // line break.
            bool first = true;

            foreach (var item in items)
            {
                if (first == false)
                {
                    nameList.Append("<br />");
                }
                else
                {
                    first = false;
                }

                nameList.Append(item.ArtifactRenamingOrNameWithUrl());
            }

            return new MvcHtmlString(nameList.ToString());
        }

        /// <summary>
        /// Null-tolerant accessor: a missing event gives an empty string rather than an exception.
        /// </summary>
        public static string OriginalMessageTypeName(this Gallerel.Model.Log.Event result)
        {
            if (result == null) { return string.Empty; }

            return result.OriginalMessageTypeName;
        }

        /// <summary>
        /// Renders one wrapped icon per direction flag set on the event. EventDirection must have a
        /// value, since .Value throws otherwise, and addClass is written into the class attribute
        /// exactly as given.
        /// </summary>
        public static MvcHtmlString EventDirectionGroups(this Gallerel.Model.Log.Event result, string addClass)
        {
            List<EventDirection> eventDirection = new List<EventDirection>()
            {
                EventDirection.In,
                EventDirection.InSync,
                EventDirection.InAdm,
                EventDirection.InBinary,
                EventDirection.InTrace,
                EventDirection.InEvent,
                EventDirection.InUndefined,
                EventDirection.ReceivedOut,
                EventDirection.ReceivedOutSync,
                EventDirection.ReceivedInternal,
                EventDirection.ReceivedInternalSync,
                EventDirection.ReceivedInternalAdm,
                EventDirection.ReceivedInternalEvent
            };

            // Reversing makes the loop run from ReceivedInternalEvent back to In, which sets the
            // order the icons appear in.
            eventDirection.Reverse();

            string returnValue = "";

            foreach (EventDirection ed in eventDirection)
            {
                // HasFlag is true when every bit of ed is set, so one event can produce several
                // icons.
                if (result.EventDirection.Value.HasFlag(ed))
                {
                    // The flag is negated before being passed, so the client helper receives a
                    // negative number for group icons and can tell them apart from the positive
                    // values used by EventDirectionIcon.
                    returnValue += "<div class=\"" + addClass + "\">" + GetEventDirectionIcon(-(Int32)ed) + "</div>";
                }
            }

            return new MvcHtmlString(returnValue);
        }

        /// <summary>
        /// A null event or a missing size shows a greyed "N/A"; otherwise the size label comes with
        /// a tooltip giving the exact byte count.
        /// </summary>
        public static MvcHtmlString Size(this Gallerel.Model.Log.Event result)
        {
            string returnValue = result == null || !result.Size.HasValue ?
                "<span class=\"text-black-20\">N/A</span>" :
                SizeToTGMK(result.Size.Value, true);

            return new MvcHtmlString(returnValue);
        }

        /// <summary>
        /// Same N/A rule as Size, applied to the event nested in the search result.
        /// </summary>
        public static MvcHtmlString ProcessingTime(this SearchResult result)
        {
            string returnValue = result.Event == null || !result.Event.ProcessingTime.HasValue ?
                "<span class=\"text-black-20\">N/A</span>" :
                MsToSec(result.Event.ProcessingTime.Value, true);

            return new MvcHtmlString(returnValue);
        }

        /// <summary>
        /// Unlike the SearchResult overload, a missing time wraps null instead of the N/A span, so
        /// nothing is written for it.
        /// </summary>
        public static MvcHtmlString ProcessingTime(this Gallerel.Model.Log.Event logEvent)
        {
            return new MvcHtmlString(logEvent.ProcessingTime.HasValue ? MsToSec(logEvent.ProcessingTime.Value, true) : null);
        }

        /// <summary>
        /// Cuts text longer than numberOfMaxChars to numberOfMaxChars - 1 characters and appends
        /// the suffix; with a limit of 10, a 15-character text becomes 9 characters plus "...". A
        /// limit of 0 with non-empty text makes Substring throw. A null LogText is treated as
        /// empty.
        /// </summary>
        public static string LogText(this FlowEventDetailsEvent result, int numberOfMaxChars, string suffix = "...")
        {
            string logText = result.LogText ?? "";
            if (logText.Count() > numberOfMaxChars)
            {
                return logText.Substring(0, numberOfMaxChars - 1) + suffix;
            }
            return logText;
        }

        #region Get Additional Properties
        /// <summary>
        /// True when any configured display field is a search field with the given id.
        /// </summary>
        public static bool ShowFindRelatedSearchField(this FlowEventViewModel model, int searchFieldId)
        {
            if (model.DisplayFields.Any(df =>
                df.DisplayFieldType == DisplayFieldType.SearchField
                && df.SearchField.SearchFieldId == searchFieldId))
            {
                return true;
            }

            return false;
        }
        #endregion

        /// <summary>
        /// Only the four detail names below can yield true, and each needs the event to actually
        /// carry a value: a non-null local interchange id, non-blank application interchange id or
        /// log text, or a non-empty activity Guid. Any other name returns false.
        /// </summary>
        public static bool ShowFindRelatedEventDetails(this FlowEventViewModel model, string eventDetailName)
        {
            // Exception EventDetail!
            if (model.HasDisplayField("LocalInterchangeId", eventDetailName))
            {
                if (model.FlowEvent.LocalInterchangeId != null) { return true; }
            }
            else if (model.HasDisplayField("ApplicationInterchangeId", eventDetailName))
            {
                if (!String.IsNullOrWhiteSpace(model.FlowEvent.ApplicationInterchangeId)) { return true; }
            }
            else if (model.HasDisplayField("ServiceInstanceActivityId", eventDetailName))
            {
                if (!model.FlowEvent.ServiceInstanceActivityId.Equals(Guid.Empty)) { return true; }
            }
            else if (model.HasDisplayField("LogText", eventDetailName))
            {
                if (!String.IsNullOrWhiteSpace(model.FlowEvent.LogText)) { return true; }
            }

            return false;
        }

        /// <summary>
        /// Retreive AdditionalValues
        /// </summary>
        /// <param name="model">Model</param>
        /// <returns>AdditionalFieldViewModel</returns>
        public static List<AdditionalFieldValueViewModel> GetAdditionalFieldValues(this FlowEventViewModel model)
        {
            // Wraps text without encoding; used for numbers and for markup built by other helpers
            // in this class.
            MvcHtmlString Mvc(string s) => new MvcHtmlString(s);
            // HTML-encodes free text before wrapping it, for values that come straight from the
            // logged event.
            MvcHtmlString Esc(string s) => Mvc(HttpUtility.HtmlEncode(s));

            // Finds the first EventDetail display field whose name equals itemName exactly and
            // returns its renaming when it is non-blank; null otherwise, including when no such
            // field exists.
            string ArtifactRenaming(string itemName)
            {
                var artifact = model.DisplayFields.FirstOrDefault(@as => @as.DisplayFieldType == DisplayFieldType.EventDetail && @as.EventDetail.Name == itemName);
                if (artifact != null && !String.IsNullOrWhiteSpace(artifact.ArtifactRenaming))
                {
                    return artifact.ArtifactRenaming;
                }
                return null;
            }

            List<AdditionalFieldValueViewModel> model_additionalFieldValues = new List<AdditionalFieldValueViewModel>();

            // Used only in the tooltip text of the Event Id and Message Id rows, so those tooltips
            // name the source system of the event.
            string messageTypeRename = "Gallerel";
            if (model.FlowEvent.IsLogAgentBizTalkLogAgent())
            {
                messageTypeRename = "BizTalk";
            }

            // Ids group. On every row below, HasFindRelated is true for system-property views;
            // otherwise the detail name must appear among the log view's AvailableDisplayFields,
            // which is a different list from the DisplayFields searched by ArtifactRenaming.
            model_additionalFieldValues.AddRange(new List<AdditionalFieldValueViewModel>() {
                new AdditionalFieldValueViewModel(){IsDivider = true, DisplayName = "Ids" },
                new AdditionalFieldValueViewModel{ Title="Sequence Number for this event in the Gallerel Log Database", DisplayName = "Gallerel #", ArtifactRenaming = ArtifactRenaming ("SequenceNo"), Name = "SequenceNo", Value = Mvc(model.FlowEvent.SequenceNo.ToString()), FindRelatedValue = model.FlowEvent.SequenceNo.ToString(), HasFindRelated = model.LogView.IsSystemProperty || model.LogView.AvailableDisplayFields.Any(df => df.DisplayFieldType == DisplayFieldType.EventDetail && df.EventDetail.Name == "SequenceNo") },
                new AdditionalFieldValueViewModel{ Title="Event Id in " + messageTypeRename, DisplayName = "Event Id", ArtifactRenaming = ArtifactRenaming ("EventId"), Name = "EventId", Value = Mvc(model.FlowEvent.EventId.ToString()), FindRelatedValue = model.FlowEvent.EventId.ToString(), HasFindRelated = model.LogView.IsSystemProperty || model.LogView.AvailableDisplayFields.Any(df => df.DisplayFieldType == DisplayFieldType.EventDetail && df.EventDetail.Name == "EventId") },
                new AdditionalFieldValueViewModel{ Title="Message Id in " + messageTypeRename, DisplayName = "Message Id", ArtifactRenaming = ArtifactRenaming ("MessageGuid"), Name = "MessageGuid", Value = model.FlowEvent.MessageId(), FindRelatedValue = model.FlowEvent.MessageGuid?.ToString(), HasFindRelated = model.LogView.IsSystemProperty || model.LogView.AvailableDisplayFields.Any(df => df.DisplayFieldType == DisplayFieldType.EventDetail && df.EventDetail.Name == "MessageGuid") },
                new AdditionalFieldValueViewModel{ DisplayName = "Event Number", ArtifactRenaming = ArtifactRenaming ("EventNumber"), Name = "EventNumber", Value = Mvc(model.FlowEvent.EventNumber.ToString()), FindRelatedValue = model.FlowEvent.EventNumber.ToString(), HasFindRelated = model.LogView.IsSystemProperty || model.LogView.AvailableDisplayFields.Any(df => df.DisplayFieldType == DisplayFieldType.EventDetail && df.EventDetail.Name == "EventNumber") },
                new AdditionalFieldValueViewModel{ DisplayName = "Service Instance Sequence Number", ArtifactRenaming = ArtifactRenaming ("ServiceInstanceSequenceNo"), Name = "ServiceInstanceSequenceNo", Value = Mvc(model.FlowEvent.ServiceInstanceSequenceNo.ToString()), FindRelatedValue = model.FlowEvent.ServiceInstanceSequenceNo.ToString(), HasFindRelated = model.LogView.IsSystemProperty || model.LogView.AvailableDisplayFields.Any(df => df.DisplayFieldType == DisplayFieldType.EventDetail && df.EventDetail.Name == "ServiceInstanceSequenceNo") },
            });

            // Process / Server group. Processing time is displayed through ProcessingTime, while
            // its find-related value is the raw millisecond number.
            model_additionalFieldValues.AddRange(new List<AdditionalFieldValueViewModel>() {
                new AdditionalFieldValueViewModel(){IsDivider = true, DisplayName = "Process / Server" },
                new AdditionalFieldValueViewModel{ DisplayName = "Processing machine", ArtifactRenaming = ArtifactRenaming ("ProcessingMachineName"), Name = "ProcessingMachineName", Value = Esc(model.FlowEvent.ProcessingMachineName), FindRelatedValue = model.FlowEvent.ProcessingMachineName, HasFindRelated = model.LogView.IsSystemProperty || model.LogView.AvailableDisplayFields.Any(df => df.DisplayFieldType == DisplayFieldType.EventDetail && df.EventDetail.Name == "ProcessingMachineName") },
                new AdditionalFieldValueViewModel{ DisplayName = "Process", ArtifactRenaming = ArtifactRenaming ("ProcessName"), Name = "ProcessName", Value = Esc(model.FlowEvent.ProcessName), FindRelatedValue = model.FlowEvent.ProcessName, HasFindRelated = model.LogView.IsSystemProperty || model.LogView.AvailableDisplayFields.Any(df => df.DisplayFieldType == DisplayFieldType.EventDetail && df.EventDetail.Name == "ProcessName") },
                new AdditionalFieldValueViewModel{ DisplayName = "Processing module", ArtifactRenaming = ArtifactRenaming ("ProcessingModuleName"), Name = "ProcessingModuleName", Value = Esc(model.FlowEvent.ProcessingModuleName), FindRelatedValue = model.FlowEvent.ProcessingModuleName, HasFindRelated = model.LogView.IsSystemProperty || model.LogView.AvailableDisplayFields.Any(df => df.DisplayFieldType == DisplayFieldType.EventDetail && df.EventDetail.Name == "ProcessingModuleName") },
                new AdditionalFieldValueViewModel{ DisplayName = "Processing type", ArtifactRenaming = ArtifactRenaming ("ProcessingModuleType"), Name = "ProcessingModuleType", Value = Esc(model.FlowEvent.ProcessingModuleType), FindRelatedValue = model.FlowEvent.ProcessingModuleType, HasFindRelated = model.LogView.IsSystemProperty || model.LogView.AvailableDisplayFields.Any(df => df.DisplayFieldType == DisplayFieldType.EventDetail && df.EventDetail.Name == "ProcessingModuleType") },
                new AdditionalFieldValueViewModel{ DisplayName = "Processing time", ArtifactRenaming = ArtifactRenaming ("ProcessingTime"), Name = "ProcessingTime", Value = ProcessingTime(model.FlowEvent), FindRelatedValue = model.FlowEvent.ProcessingTime.HasValue ? model.FlowEvent.ProcessingTime.Value.ToString() : null, HasFindRelated = model.LogView.IsSystemProperty || model.LogView.AvailableDisplayFields.Any(df => df.DisplayFieldType == DisplayFieldType.EventDetail && df.EventDetail.Name == "ProcessingTime") },
                new AdditionalFieldValueViewModel{ DisplayName = "Processing user", ArtifactRenaming = ArtifactRenaming ("ProcessingUser"), Name = "ProcessingUser", Value = Esc(model.FlowEvent.ProcessingUser), FindRelatedValue = model.FlowEvent.ProcessingUser, HasFindRelated = model.LogView.IsSystemProperty || model.LogView.AvailableDisplayFields.Any(df => df.DisplayFieldType == DisplayFieldType.EventDetail && df.EventDetail.Name == "ProcessingUser") }
            });

            // Correlation group; the display values come from helpers that return empty markup
            // when the id is absent.
            model_additionalFieldValues.AddRange(new List<AdditionalFieldValueViewModel>() {
                new AdditionalFieldValueViewModel(){IsDivider = true, DisplayName = "Correlation" },
                new AdditionalFieldValueViewModel{ DisplayName = "Local interchange id", ArtifactRenaming = ArtifactRenaming ("LocalInterchangeId"), Name = "LocalInterchangeId", Value = LocalInterchangeId(model.FlowEvent), FindRelatedValue = model.FlowEvent.LocalInterchangeId?.ToString(), HasFindRelated = model.LogView.IsSystemProperty || model.LogView.AvailableDisplayFields.Any(df => df.DisplayFieldType == DisplayFieldType.EventDetail && df.EventDetail.Name == "LocalInterchangeId") },
                new AdditionalFieldValueViewModel{ DisplayName = "Application interchange id", ArtifactRenaming = ArtifactRenaming ("ApplicationInterchangeId"), Name = "ApplicationInterchangeId", Value = ApplicationInterchangeId(model.FlowEvent), FindRelatedValue = model.FlowEvent.ApplicationInterchangeId, HasFindRelated = model.LogView.IsSystemProperty || model.LogView.AvailableDisplayFields.Any(df => df.DisplayFieldType == DisplayFieldType.EventDetail && df.EventDetail.Name == "ApplicationInterchangeId") },
                new AdditionalFieldValueViewModel{ DisplayName = "Service instance activity id", ArtifactRenaming = ArtifactRenaming ("ServiceInstanceActivityId"), Name = "ServiceInstanceActivityId", Value = ServiceInstanceActivityId(model.FlowEvent), FindRelatedValue = model.FlowEvent.ServiceInstanceActivityId.ToString(), HasFindRelated = model.LogView.IsSystemProperty || model.LogView.AvailableDisplayFields.Any(df => df.DisplayFieldType == DisplayFieldType.EventDetail && df.EventDetail.Name == "ServiceInstanceActivityId") },
            });

            // Log Text group; UseReadMore marks the only row in this list that can hold long free
            // text.
            model_additionalFieldValues.AddRange(new List<AdditionalFieldValueViewModel>() {
                new AdditionalFieldValueViewModel(){IsDivider = true, DisplayName = "Log Text" },
                new AdditionalFieldValueViewModel{ DisplayName = "Log text", ArtifactRenaming = ArtifactRenaming ("LogText"), Name = "LogText", Value = Esc(model.FlowEvent.LogText), FindRelatedValue = model.FlowEvent.LogText, UseReadMore = true, HasFindRelated = model.LogView.IsSystemProperty || model.LogView.AvailableDisplayFields.Any(df => df.DisplayFieldType == DisplayFieldType.EventDetail && df.EventDetail.Name == "LogText") },
            });


            // Information group. The message type row shows the renamed or plain name of the
            // resolved type, which is null when it could not be resolved, and searches on the
            // type's raw Name.
            model_additionalFieldValues.AddRange(new List<AdditionalFieldValueViewModel>() {
                new AdditionalFieldValueViewModel(){IsDivider = true, DisplayName = "Information" },
                new AdditionalFieldValueViewModel{ DisplayName = "Message Type Name", ArtifactRenaming = ArtifactRenaming ("MessageTypeName"), Name = "MessageTypeName", Value = model.FlowEvent.MessageType?.ArtifactRenamingOrName(), FindRelatedValue = model.FlowEvent.MessageType?.Name, HasFindRelated = model.LogView.IsSystemProperty || model.LogView.AvailableDisplayFields.Any(df => df.DisplayFieldType == DisplayFieldType.EventDetail && df.EventDetail.Name == "MessageTypeName") },
                new AdditionalFieldValueViewModel{ DisplayName = "Original Message Type Name", ArtifactRenaming = ArtifactRenaming ("OriginalMessageTypeName"), Name = "OriginalMessageTypeName", Value = Esc(model.FlowEvent.OriginalMessageTypeName), FindRelatedValue = model.FlowEvent.OriginalMessageTypeName, HasFindRelated = model.LogView.IsSystemProperty || model.LogView.AvailableDisplayFields.Any(df => df.DisplayFieldType == DisplayFieldType.EventDetail && df.EventDetail.Name == "OriginalMessageTypeName") },
                new AdditionalFieldValueViewModel{ DisplayName = "End Point Name", ArtifactRenaming = ArtifactRenaming ("EndPointName"), Name = "EndPointName", Value = Esc(model.FlowEvent.EndpointName), FindRelatedValue = model.FlowEvent.EndpointName, HasFindRelated = model.LogView.IsSystemProperty || model.LogView.AvailableDisplayFields.Any(df => df.DisplayFieldType == DisplayFieldType.EventDetail && df.EventDetail.Name == "EndPointName") },
                new AdditionalFieldValueViewModel{ DisplayName = "End Point URI", ArtifactRenaming = ArtifactRenaming ("EndPointUri"), Name = "EndPointURI", Value = Esc(model.FlowEvent.EndpointUri), FindRelatedValue = model.FlowEvent.EndpointUri, HasFindRelated = model.LogView.IsSystemProperty || model.LogView.AvailableDisplayFields.Any(df => df.DisplayFieldType == DisplayFieldType.EventDetail && df.EventDetail.Name == "EndPointUri") }
            });

            // Hide and mask rules run only when a rule map exists and the view is not a
            // system-property view. The loop runs backwards so RemoveAt never shifts rows that
            // have not been visited yet.
            if (model.HiddenAdditionalFieldValues != null && !model.LogView.IsSystemProperty)
            {
                for (var i = model_additionalFieldValues.Count - 1; i >= 0; i--)
                {
                    var item = model_additionalFieldValues[i];

                    // Divider rows have no Name and are never removed, so a heading stays even if
                    // every row under it is hidden.
                    if (item.Name == null) { continue; }

                    // Rules apply only to rows whose detail name is missing from the view's
                    // available EventDetail fields; rows for available fields are kept untouched
                    // whatever the map says.
                    if (!model.LogView.AvailableDisplayFields.Any(df => df.DisplayFieldType == DisplayFieldType.EventDetail && Strings.Compare(df.EventDetail.Name, item.Name, true)))
                    {
                        // Hide if the field does not exists!
                        if (model.HiddenAdditionalFieldValues.ContainsKey(item.Name))
                        {
                            // "hide" drops the row, "mask" keeps it with its value cleared, and
                            // any other map value leaves the row as it is. For example
                            // {"ProcessName": "hide"} with no ProcessName field available removes
                            // that row while the Process / Server heading remains.
                            if (model.HiddenAdditionalFieldValues[item.Name] == "hide")
                            {
                                model_additionalFieldValues.RemoveAt(i); continue;
                            }
                            else if (model.HiddenAdditionalFieldValues[item.Name] == "mask")
                            {
                                item.Hidden = true;
                                item.Value = null;
                            }
                        }
                    }
                }
            }
            return model_additionalFieldValues;
        }

        /// <summary>
        /// True only when forField and eventDetailName match and the model has an EventDetail
        /// display field of that name; this lets ShowFindRelatedEventDetails test one fixed field
        /// name per branch.
        /// </summary>
        private static bool HasDisplayField(this FlowEventViewModel model, string forField, string eventDetailName)
        {
            return Strings.Compare(forField, eventDetailName) && model.DisplayFields.Any(df => df.DisplayFieldType == DisplayFieldType.EventDetail && Strings.Compare(df.EventDetail.Name, eventDetailName));
        }

        #region Find Related

        /// <summary>
        /// Emits a JavaScript object literal for the client, not strict JSON. The direction is cast
        /// to long, written as decimal text, then UTF-8 and base64 encoded; a direction of 2 gives
        /// {checked:false,value:'Mg=='}.
        /// </summary>
        public static MvcHtmlString EndPointDirection_FindRelated(this FlowEventDetailsEvent result)
        {
            // Base64 output uses only letters, digits, '+', '/' and '=', so it can sit inside
            // single quotes without escaping.
            string EndPointDirectionIdAsString = "'" + Base64Encode((long)result.EndpointDirection) + "'";

            return new MvcHtmlString("{checked:false,value:" + EndPointDirectionIdAsString + "}");
        }

        public static MvcHtmlString LocalInterchangeId_FindRelated(this FlowEventDetailsEvent result)
        {
            // A missing id or a null event produces the unquoted literal null, which the client
            // reads as no value.
            string LocalInterchangeIdAsString = result != null && result.LocalInterchangeId.HasValue ? "'" + Base64Encode(result.LocalInterchangeId.ToString()) + "'" : "null";

            return new MvcHtmlString("{checked:false,value:" + LocalInterchangeIdAsString + "}");
        }

        public static MvcHtmlString ApplicationInterchangeId_FindRelated(this FlowEventDetailsEvent result)
        {
            // Blank or whitespace-only ids count as missing and give null as well.
            string ApplicationInterchangeIdAsString = result != null && !String.IsNullOrWhiteSpace(result.ApplicationInterchangeId) ? "'" + Base64Encode(result.ApplicationInterchangeId) + "'" : "null";

            return new MvcHtmlString("{checked:false,value:" + ApplicationInterchangeIdAsString + "}");
        }

        public static MvcHtmlString ServiceInstanceActivityId_FindRelated(this FlowEventDetailsEvent result)
        {
            // An empty Guid counts as missing, as in ServiceInstanceActivityId below.
            string ServiceInstanceActivityIdAsString = result != null && result.ServiceInstanceActivityId != Guid.Empty ? "'" + Base64Encode(result.ServiceInstanceActivityId.ToString()) + "'" : "null";

            return new MvcHtmlString("{checked:false,value:" + ServiceInstanceActivityIdAsString + "}");
        }

        public static MvcHtmlString LogText_FindRelated(this FlowEventDetailsEvent result)
        {
            // The full log text is encoded with no truncation, so long texts give long base64
            // strings.
            string LogTextValue = result != null && !String.IsNullOrWhiteSpace(result.LogText) ? "'" + Base64Encode(result.LogText) + "'" : "null";

            return new MvcHtmlString("{checked:false,value:" + LogTextValue + "}");
        }

        /// <summary>
        /// Base64 encode Long value.
        /// </summary>
        /// <param name="value">long value.</param>
        /// <returns>base64 as string</returns>
        private static string Base64Encode(long value)
        {
            return Base64Encode(string.Format("{0}", value));
        }

        /// <summary>
        /// Base64 encode plain text.
        /// </summary>
        /// <param name="plainText">original text.</param>
        /// <returns>base64 as string</returns>
        private static string Base64Encode(string plainText)
        {
            // Null input returns null instead of letting GetBytes throw.
            if (plainText == null) { return null; }
            var plainTextBytes = System.Text.Encoding.UTF8.GetBytes(plainText);

            return System.Convert.ToBase64String(plainTextBytes);
        }
        #endregion

        /// <summary>
        /// Returns empty markup for a null event or an absent id; the value's ToString output is
        /// written without encoding.
        /// </summary>
        public static MvcHtmlString LocalInterchangeId(this FlowEventDetailsEvent result)
        {
            string returnValue = result == null || !result.LocalInterchangeId.HasValue ? "" : result.LocalInterchangeId.ToString();

            return new MvcHtmlString(returnValue);
        }

        /// <summary>
        /// The application id is free text, so unlike the other id helpers it is HTML-encoded.
        /// </summary>
        public static MvcHtmlString ApplicationInterchangeId(this FlowEventDetailsEvent result)
        {
            return new MvcHtmlString(result != null && !String.IsNullOrWhiteSpace(result.ApplicationInterchangeId) ? HttpUtility.HtmlEncode(result.ApplicationInterchangeId) : "");
        }

        public static MvcHtmlString ServiceInstanceActivityId(this FlowEventDetailsEvent result)
        {
            // Guid text holds only hex digits and hyphens, so it is written without encoding; an
            // empty Guid shows nothing.
            return new MvcHtmlString(result != null && result.ServiceInstanceActivityId != Guid.Empty ? result.ServiceInstanceActivityId.ToString() : "");
        }

        public static MvcHtmlString MessageId(this FlowEventDetailsEvent result)
        {
            // Treats a null event, a missing Guid and an empty Guid alike, returning empty markup
            // in all three cases.
            var returnValue = result == null || !result.MessageGuid.HasValue || result.MessageGuid.Value == Guid.Empty ? "" : result.MessageGuid.Value.ToString();

            return new MvcHtmlString(returnValue);
        }

        /// <summary>
        /// Determines whether the specified <see cref="FlowEventDetailsEvent"/> is from BizTalk.
        /// </summary>
        /// <param name="result">The result.</param>
        /// <returns>
        ///   <c>true</c> if the specified result is BizTalk event; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsLogAgentBizTalkLogAgent(this FlowEventDetailsEvent result)
        {
            // False when the log agent was not resolved; otherwise the decision is delegated to
            // CommonApiHelper using the agent's value id.
            return result.LogAgent != null && CommonApiHelper.IsLogAgentBizTalkLogAgent(result.LogAgent.LogAgentValueId);
        }

        /// <summary>
        /// Times above 1000 ms are shown in seconds rounded to one decimal, so 1500 gives "1.5 s"
        /// and exactly 1000 gives "1000 ms". The decimal separator follows the current culture.
        /// With addTitle the label is wrapped in a span whose tooltip keeps the exact milliseconds.
        /// </summary>
        internal static string MsToSec(this int miliseconds, bool addTitle = false)
        {
            string returnValue = string.Empty;
            if (addTitle)
            {
                returnValue = string.Format("<span title=\"Processing time : {0} ms\">", miliseconds);
            }

            // The comparison is strict, so the seconds form starts at 1001 ms.
            if (miliseconds > 1000)
            {
                returnValue = returnValue + Math.Round((float)miliseconds / 1000, 1).ToString() + " s";
            }
            else
            {
                returnValue = returnValue + miliseconds.ToString() + " ms";
            }

            if (addTitle)
            {
                returnValue = returnValue + "</span>";
            }

            return returnValue;
        }

        /// <summary>
        /// The visible label comes from Doubles.ConvertByteSizeToString; with addTitle the tooltip
        /// shows the exact byte count grouped in threes, such as "Size : 1 234 567 bytes".
        /// </summary>
        internal static string SizeToTGMK(long size, bool addTitle = false)
        {
            string returnValue = string.Empty;
            if (addTitle)
            {
                returnValue = "<span title=\"Size : " + InsertSpaceEvert3FromEnd(size.ToString()) + " bytes\">";
            }

            returnValue += Doubles.ConvertByteSizeToString(size);
            if (addTitle)
            {
                returnValue += "</span>";
            }

            return returnValue;
        }

        /// <summary>
        /// Recursively peels the last three characters off and joins the parts with spaces:
        /// "1234567" becomes "1 234" + " 567", giving "1 234 567". Strings of three characters or
        /// fewer come back unchanged.
        /// </summary>
        private static string InsertSpaceEvert3FromEnd(string s)
        {
            if (s.Length - 3 > 0)
            {
                return InsertSpaceEvert3FromEnd(s.Substring(0, s.Length - 3)) + " " + s.Substring(s.Length - 3);
            }
            else
            {
                return s;
            }
        }

        /// <summary>
        /// Builds a JavaScript array literal with unquoted keys, for example
        /// [{Value:"a"},{Value:"b"}]. The Count check matters because Aggregate without a seed
        /// throws on an empty sequence; null or empty lists give "[]".
        /// </summary>
        public static MvcHtmlString ToJson(this FlowEventDetailsSearchField sf)
        {
            string json = "[]";
            if (sf.SearchFieldValues != null && sf.SearchFieldValues.Count > 0)
            {
                string intJson = sf.SearchFieldValues.Select(sfv => "{Value:\"" + JsonSafe((sfv.Value ?? "")) + "\"}").Aggregate((current, next) => current + "," + next);
                json = "[" + intJson + "]";
            }

            return new MvcHtmlString(json);
        }

        /// <summary>
        /// Same array-literal pattern as ToJson, with name, description and link keys; null
        /// properties become empty strings before escaping.
        /// </summary>
        public static MvcHtmlString LinksToJson(this FlowEventDetailsSearchField sf)
        {
            string json = "[]";
            if (sf.SearchFieldLinks != null && sf.SearchFieldLinks.Count > 0)
            {
                string intJson = sf.SearchFieldLinks.Select(sfl => "{name:\"" + JsonSafe(sfl.Name ?? "") + "\",description:\"" + JsonSafe(sfl.Description ?? "") + "\",link:\"" + JsonSafe(sfl.WebSite ?? "") + "\"}").Aggregate((current, next) => current + "," + next);
                json = "[" + intJson + "]";
            }

            return new MvcHtmlString(json);
        }

        /// <summary>
        /// Escapes text for use inside double-quoted string literals in inline script. Backslashes
        /// are doubled first so the backslash added before a single quote is not doubled again.
        /// CRLF is replaced before lone CR or LF, so a Windows line break becomes one space rather
        /// than two. Double quotes and angle brackets become HTML entities, so a"b\c turns into
        /// a&amp;quot;b\\c. Null input throws, so callers pass a fallback such as "".
        /// </summary>
        public static string JsonSafe(string text)
        {
            //E.g. <script>alert("e");</script>
            return text.Replace("\\", "\\\\")
                .Replace("\r\n", " ")
                .Replace("\r", " ")
                .Replace("\n", " ")
                .Replace("'", "\\'")
                .Replace("\"", "&quot;")
                .Replace("<", "&lt;")
                .Replace(">", "&gt;");
        }

        /// <summary>
        /// Needs HttpContext.Current for the UrlHelper, so it works only during a request. Embedded
        /// files link to the File action of CustomValues; other values are shown encoded, with a
        /// link when a website is set.
        /// </summary>
        public static MvcHtmlString ShowCustomField(this CustomValue customvalue)
        {
            var urlHelper = new UrlHelper(HttpContext.Current.Request.RequestContext);

            //If its file type
            String httpString;
            string url = "";
            if (customvalue.ValueType.CustomFieldTypeId == CustomFieldType.EmbeddedFile)
            {
                // CustomValueId must have a value here; .Value throws when it is null.
                url = urlHelper.Action("File", "CustomValues", new { customValueId = customvalue.CustomValueId.Value });

                if (customvalue.IsContentTypeWebSafeImage())
                {
                    httpString = "<div class=\"custom-value-thumb\"><img class=\"customFieldImage\" src=\"" + url + "\"></div>";
                    // Wraps the thumbnail built on the previous line in a link that opens in a new
                    // tab, then adds a second link showing the encoded filename with an
                    // external-link icon.
                    httpString = "<a target=\"_blank\" href=\"" + url + "\">" + httpString + "</a><br />Filename: <a target=\"_blank\" href=\"" + url + "\">" + HttpUtility.HtmlEncode(customvalue.Value) + " <sup><i class=\"far fa-external-link\"></i></sup></a>";
                }
                else
                {
                    // Files that are not web-safe images get no preview, only a download link
                    // labelled with the encoded filename.
                    httpString = HttpUtility.HtmlEncode(customvalue.Value);
                    httpString = "Filename: <a target=\"_blank\" href=\"" + url + "\" title=\"Download file\">" + httpString + " <sup><i class=\"fa fa-download\"></i></sup></a>";
                }
            }
            else
            {
                httpString = HttpUtility.HtmlEncode(customvalue.Value);

                if (!String.IsNullOrEmpty(customvalue.WebSite))
                {
                    // The website address goes through RepositoryExtension.SafeWebSiteUrl and is
                    // then HTML-encoded, because it is placed inside an href attribute.
                    url = HttpUtility.HtmlEncode(RepositoryExtension.SafeWebSiteUrl(customvalue.WebSite));
                    httpString = "<a target=\"_blank\" href=\"" + url + "\">" + httpString + " <sup><i class=\"far fa-external-link\"></i></sup></a>";
                }
                else
                {
                    // HtmlEncode returns null for a null value, so this turns a missing value into
                    // empty markup.
                    httpString = httpString ?? "";
                }
            }

            return new MvcHtmlString(httpString);
        }
    }
}
