/*
 * A time span made of a non-negative Quantity of some TimeUnit, plus a description, a deletion
 * flag and audit fields. It comes with a comparer that treats two intervals as equal when Quantity
 * and Unit match, whatever their ids. The Range and Required rules apply only when a
 * DataAnnotations validator runs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Gallerel.Model.Config
{
    [Serializable]
    public class TimeInterval
    {
        /// <summary>
        /// Nullable, and the comparer below does not use it.
        /// </summary>
        public int? TimeIntervalId { get; set; }


        /// <example>
        ///     30
        /// </example>
        [Required]
        [Range(0, int.MaxValue)]
        public int Quantity { get; set; }


        /// <example>
        ///     Minute
        /// </example>
        [Required]
        public TimeUnit Unit { get; set; }


        /// <example>
        ///     Use this if not detailed time search is NOT selected and messages that is older than 30 minutes should be resubmitted
        /// </example>
        public string Description { get; set; }

        public bool IsDeleted { get; set; }
        public string CreatedBy { get; set; }
        public DateTime Created { get; set; }
        public string ChangedBy { get; set; }
        public DateTime Changed { get; set; }
    }

    public class TimeIntervalValueComparer : IEqualityComparer<TimeInterval>
    {
        /// <summary>
        /// Id, Description, IsDeleted and the audit fields are ignored, so 30 Minute stored twice
        /// under different ids counts as one interval.
        /// </summary>
        public bool Equals(TimeInterval x, TimeInterval y)
        {
            //Check whether the compared objects reference the same data.
            if (ReferenceEquals(x, y))
            {
                return true;
            }

            //Check whether any of the compared objects is null.
            if (x is null || y is null)
            {
                return false;
            }

            //Check whether the TimeIntervals' properties are equal.
            return x.Quantity == y.Quantity && x.Unit == y.Unit;
        }

        /// <summary>
        /// Hashes Quantity's text joined to Unit's text, for example 30 and Minute give 30Minute,
        /// so equal intervals always build the same string. A null obj throws.
        /// </summary>
        public int GetHashCode(TimeInterval obj)
        {
            return (obj.Quantity.ToString() + obj.Unit).GetHashCode();
        }
    }
}
