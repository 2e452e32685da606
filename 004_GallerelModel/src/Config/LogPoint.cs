/*
 * Records one log point, which ties an end point to a message type with its metrics. It also holds
 * how many events were seen, when they were first and last seen, and optional per-point retention
 * days beside an OverrideDaysToKeep flag, and it reports LogPointId and the LogPoint item type.
 */
using System;
using System.Collections.Generic;
using Gallerel.Model.Config.Interfaces;
using Gallerel.Model.Config.Types;

namespace Gallerel.Model.Config
{
    [global::System.Serializable()]
    public class LogPoint : ConfigCreatedChangedItem
    {
        public int? LogPointId { get; set; }

        public EndPoint EndPoint { get; set; }
        public MessageType MessageType { get; set; }
        public List<Metric> Metrics { get; set; }

        /// <summary>
        /// Held as a long, so it can hold counts beyond the int range.
        /// </summary>
        public long Count { get; set; }

        public DateTime? FirstSeen { get; set; }
        public DateTime? LastSeen { get; set; }

        public bool OverrideDaysToKeep { get; set; }
        public int? DaysToKeepEvents { get; set; }
        public int? DaysToKeepBodies { get; set; }
        public int? DaysToKeepContext { get; set; }

        public override ConfigItemTypes GetConfigItemType()
        {
            return ConfigItemTypes.LogPoint;
        }

        public override int? GetItemId()
        {
            return this.LogPointId;
        }
    }
}
