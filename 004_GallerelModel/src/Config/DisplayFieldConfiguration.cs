using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace Gallerel.Model.Config
{
    /// <summary>
    /// Named set of display fields for one view type. Two configurations are the same item when
    /// their identifiers match (see DisplayFieldConfigurationComparer).
    /// </summary>
    [Serializable]
    public class DisplayFieldConfiguration
    {
        public int? DisplayFieldConfigurationId { get; set; }

        [Required]
        public string Name { get; set; }
        public string Description { get; set; }

        public List<DisplayField> DisplayFields { get; set; }

        public DisplayFieldViewType ViewType { get; set; }

        /// <summary>
        /// DefaultValue only describes the default to serializers and designers. The property
        /// itself starts false unless it is set.
        /// </summary>
        [DefaultValue(true)]
        public bool IsActive { get; set; }

        [DefaultValue(false)]
        public bool IsDeleted { get; set; }

        public string CreatedBy { get; set; }
        public DateTime Created { get; set; }
        public string ChangedBy { get; set; }
        public DateTime Changed { get; set; }
    }

    /// <summary>
    /// Compares only by DisplayFieldConfigurationId. Two unsaved configurations, both with a null
    /// id, are therefore equal and hash alike.
    /// </summary>
    public class DisplayFieldConfigurationComparer : IEqualityComparer<DisplayFieldConfiguration>
    {
        /// <summary>
        /// Determines whether the specified objects are equal.
        /// </summary>
        /// <param name="x">The first object of type <paramref name="T" /> to compare.</param>
        /// <param name="y">The second object of type <paramref name="T" /> to compare.</param>
        /// <returns>
        /// true if the specified objects are equal; otherwise, false.
        /// </returns>
        public bool Equals(DisplayFieldConfiguration x, DisplayFieldConfiguration y)
        {
            if (ReferenceEquals(x, y))
                return true;

            // After the reference check, exactly one null argument means not equal. Two nulls were
            // already handled as equal.
            if (x is null || y is null)
                return false;

            return x.DisplayFieldConfigurationId == y.DisplayFieldConfigurationId;
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <param name="obj">The obj.</param>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table. 
        /// </returns>
        public int GetHashCode(DisplayFieldConfiguration obj)
        {
            // A null id hashes to 0 through Nullable<int>.GetHashCode. The obj argument itself
            // must not be null.
            return obj.DisplayFieldConfigurationId.GetHashCode();
        }
    }
}
