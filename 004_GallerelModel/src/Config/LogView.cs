/*
 * Configures a log view, a kind of message view that sets which display fields, group-by settings,
 * filter groups and linked message types, end points, services, systems and log agents it shows or
 * allows. LogViewId is another name for the inherited MessageViewId, so both read and write one
 * value, and MessageViewComparer matches views by that id.
 */
using System.Collections.Generic;
using Gallerel.Model.Config.Interfaces;
using Newtonsoft.Json;
using Gallerel.Model.Config.Types;

namespace Gallerel.Model.Config
{
    [global::System.Serializable()]
    public class LogView : MessageView
    {
        /// <summary>
        /// New views start active; GroupHeaderLastEvent and GroupSortByDescending also default to
        /// true through their initializers.
        /// </summary>
        public LogView()
        {
            this.IsActive = true;
        }

        /// <summary>
        /// An alias over MessageViewId with no storage of its own: setting either one changes both,
        /// and GetItemId returns it.
        /// </summary>
        public int? LogViewId
        {
            get { return this.MessageViewId; }
            set { this.MessageViewId = value; }
        }

        public bool ShowLogText { get; set; }
        public bool ShowSeqNo { get; set; }
        public bool SearchByProcessingStateAllowed { get; set; }
        public bool SearchByLogStatusAllowed { get; set; }
        public bool SearchByLocalInterchangeIdAllowed { get; set; }
        
        public List<DisplayField> AvailableDisplayFields { get; set; }

        public bool ShowIntegrations { get; set; }
        public bool ShowSystems { get; set; }
        public bool ShowServices { get; set; }
        public bool ShowContracts { get; set; }
        public bool ShowTransportContracts { get; set; }

        /// <summary>
        /// The tags the log view is marked with.
        /// </summary>
        public List<ArticleTag> Tags { get; set; }
        public bool ShowMessageTypes { get; set; }
        public bool ShowEndPoints { get; set; }

        public bool ShowLogAgents { get; set; }

        public bool ShowRestrictedSearchFields { get; set; }
        public bool ShowSearchFields { get; set; }
        public bool DisplaySearchFieldsCollapsed { get; set; }

        public bool AutoStartSearch { get; set; }

        public List<DisplayField> GroupByFields { get; set; }
        public bool LockGroupByFields { get; set; }
        public bool GroupByLazyLoading { get; set; }
        public bool GroupDisplayCollapsed { get; set; }
        public bool GroupDisplaySummary { get; set; }
        public bool GroupHeaderLastEvent { get; set; } = true;
        public bool GroupSortByDescending { get; set; } = true;
        public GroupCountFilter GroupCountFilter { get; set; }

        public List<MessageType> MessageTypes { get; set; }
        public List<EndPoint> EndPoints { get; set; }
        public List<Service> Services { get; set; }
        public List<System> Systems { get; set; }
        public List<LogAgent> LogAgents { get; set; }
        
        public TimeIntervalConfig TimeIntervalConfig { get; set; }

        public List<FilterGroup> Restrictions { get; set; }
        public List<FilterGroup> SearchFields { get; set; }
        public List<FilterGroup> PostGroupFilterGroups { get; set; }
        public List<DisplayField> AvailableSearchFields { get; set; }

        public List<ArtifactRenaming> ArtifactRenamings { get; set; }

        /// <summary>
        /// True only when MessageViewId is exactly 0; a null id compares false under lifted
        /// nullable comparison. JsonIgnore keeps Newtonsoft.Json from writing this computed value.
        /// </summary>
        [JsonIgnore()]
        public bool IsSystemProperty
        {
            get
            {
                return this.MessageViewId == 0;
            }
        }

        public override int? GetItemId()
        {
            return this.LogViewId;
        }

        public override ConfigItemTypes GetConfigItemType()
        {
            return ConfigItemTypes.LogView;
        }
    }

    public class MessageViewComparer : IEqualityComparer<LogView>
    {
        /// <summary>
        /// Reference-equal views or two nulls give true, and one null gives false. Otherwise views
        /// match on MessageViewId alone, so the same view loaded twice is reduced to one entry in
        /// Distinct or a HashSet.
        /// </summary>
        public bool Equals(LogView x, LogView y)
        {
            if (ReferenceEquals(x, y))
            {
                return true;
            }

            if ((x is null) || (y is null))
            {
                return false;
            }

            return (x.MessageViewId == y.MessageViewId);
        }

        /// <summary>
        /// Hashes the nullable id, giving 0 when it is null, which agrees with Equals so that equal
        /// views share a bucket.
        /// </summary>
        public int GetHashCode(LogView obj)
        {
            return obj.MessageViewId.GetHashCode();
        }
    }
}
