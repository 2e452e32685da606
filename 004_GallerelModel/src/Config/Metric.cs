/*
 * Defines a named metric as a configuration item with its interval type, its data type and a map
 * of stored values keyed by interval type and point in time; MetricValue reads MetricDataType to
 * check each conversion.
 */
using System;
using System.Collections.Generic;
using Gallerel.Model.Config.Interfaces;
using Gallerel.Model.Config.Types;

namespace Gallerel.Model.Config
{
    [global::System.Serializable()]
    public class Metric : ConfigCreatedChangedItem
    {
        public int? MetricId { get; set; }

        [global::System.ComponentModel.DataAnnotations.Required()]
        [global::System.ComponentModel.DataAnnotations.StringLength(256)]
        public string Name { get; set; }

        public MetricIntervalTypes MetricIntervalTypes { get; set; }
        public MetricDataTypes MetricDataType { get; set; }

        /// <summary>
        /// KeyValuePair keys compare on both members, so there is one entry for each pair of
        /// interval type and DateTime.
        /// </summary>
        public Dictionary<KeyValuePair<MetricIntervalTypes, DateTime>, MetricValue> MetricValues { get; set; }

        public override ConfigItemTypes GetConfigItemType()
        {
            return ConfigItemTypes.Metric;
        }

        public override int? GetItemId()
        {
            return this.MetricId;
        }
    }
}
