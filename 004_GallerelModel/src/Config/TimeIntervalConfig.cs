/*
 * A named set of TimeIntervals with a flag that allows detailed time search. It does not derive
 * from the config base classes, so it declares its own IsDeleted and audit properties.
 */
using System;
using System.Collections.Generic;

namespace Gallerel.Model.Config
{
    [Serializable]
    public class TimeIntervalConfig
    {
        public int? TimeIntervalConfigId { get; set; }


        /// <example>
        ///     "Default Maintenance settings"
        /// </example>
        public string Name { get; set; }


        /// <example>
        ///     "The default maintenance settings.."
        /// </example>
        public string Description { get; set; }
        public bool AllowDetailedTimeSearch { get; set; }
        public bool IsDeleted { get; set; }
        public IList<TimeInterval> TimeIntervals { get; set; }
        public string CreatedBy { get; set; }
        public DateTime Created { get; set; }
        public string ChangedBy { get; set; }
        public DateTime Changed { get; set; }
    }
}
