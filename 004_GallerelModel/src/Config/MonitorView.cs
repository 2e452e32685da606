/*
 * Configures a monitor view, a message view that groups alarms, monitor agents, applications,
 * categories, resources and excluded resources, with a current status code and tags. MonitorViewId
 * is another name for the inherited MessageViewId, and MonitorViewComparer matches views on that
 * id.
 */
using Gallerel.Model.Config.Interfaces;
using System;
using System.Collections.Generic;
using Gallerel.Model.Config.Types;

namespace Gallerel.Model.Config
{
    [Serializable()]
    public class MonitorView : MessageView
    {
        /// <summary>
        /// New monitor views start active.
        /// </summary>
        public MonitorView()
        {
            this.IsActive = true;
        }

        /// <summary>
        /// It has no storage of its own: it reads and writes MessageViewId, which GetItemId and the
        /// comparer also use.
        /// </summary>
        public int? MonitorViewId
        {
            get { return this.MessageViewId; }
            set { this.MessageViewId = value; }
        }

        public List<Alarm> Alarms { get; set; }
        public List<MonitorAgent> MonitorAgents { get; set; }

        public List<Application> Applications { get; set; }
        public List<Category> Categories { get; set; }
        public List<Resource> Resources { get; set; }

        public List<ResourceExcluded> ExcludedResources { get; set; }

        public MonitorStatusCode? StatusCode {get; set;}

        /// <summary>
        /// When the view's status code last changed.
        /// </summary>
        public DateTime? LastStatusCodeChange { get; set; }

        /// <summary>
        /// The tags the view is found by.
        /// </summary>
        public List<ArticleTag> Tags { get; set; }
        
        public override int? GetItemId()
        {
            return this.MonitorViewId;
        }

        public override ConfigItemTypes GetConfigItemType()
        {
            return ConfigItemTypes.MonitorView;
        }
    }

    public class MonitorViewComparer : IEqualityComparer<MonitorView>
    {
        /// <summary>
        /// Reference-equal views or two nulls give true, and one null gives false. Otherwise views
        /// are equal when their MessageViewId values match, including when both are null.
        /// </summary>
        public bool Equals(MonitorView x, MonitorView y)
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
        /// The nullable hash gives 0 for a null id, which agrees with Equals.
        /// </summary>
        public int GetHashCode(MonitorView obj)
        {
            return obj.MessageViewId.GetHashCode();
        }
    }
}
