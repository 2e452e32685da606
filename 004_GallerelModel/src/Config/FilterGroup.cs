using Newtonsoft.Json;
using Gallerel.Model.Config.Interfaces;
using Gallerel.Model.Config.Types;

namespace Gallerel.Model.Config
{
    /// <summary>
    /// Tree of filters. Each group joins its Filters and child FilterGroups with LogicalOperatorId.
    /// A root has a null ParentFilterGroupId.
    /// </summary>
    public class FilterGroup : ConfigCreatedChangedItem
    {
        public int? FilterGroupId { get; set; }
        public int LogicalOperatorId { get; set; }

        /// <summary>
        /// The view and parent links are left out of JSON, because the nesting already expresses
        /// them.
        /// </summary>
        [JsonIgnoreAttribute]
        public int MessageViewId { get; set; }

        [JsonIgnoreAttribute]
        public int? ParentFilterGroupId { get; set; }
        public int DisplayOrder { get; set; }
        public RestrictionType RestrictionType { get; set; }


        public List<Filter> Filters { get; set; }
        /// <summary>
        /// Recursive nesting. Serialization follows it to any depth, so the groups must not form a
        /// cycle.
        /// </summary>
        public List<FilterGroup> FilterGroups { get; set; }

        #region Methods

        /// <summary>
        /// Gets the item identifier.
        /// </summary>
        /// <returns></returns>
        public override int? GetItemId()
        {
            return this.FilterGroupId;
        }


        public override ConfigItemTypes GetConfigItemType()
        {
            return ConfigItemTypes.FilterGroup;
        }
        #endregion
    }

    /// <summary>
    /// Identity by FilterGroupId only. Null ids compare equal and hash to 0.
    /// </summary>
    public class FilterGroupComparer : IEqualityComparer<FilterGroup>
    {
        /// <summary>
        /// Determines whether the specified objects are equal.
        /// </summary>
        /// <param name="x">The first object of type <paramref name="T" /> to compare.</param>
        /// <param name="y">The second object of type <paramref name="T" /> to compare.</param>
        /// <returns>
        /// true if the specified objects are equal; otherwise, false.
        /// </returns>
        public bool Equals(FilterGroup x, FilterGroup y)
        {
            if (ReferenceEquals(x, y))
                return true;

            if (x is null || y is null)
                return false;

            return x.FilterGroupId == y.FilterGroupId;
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <param name="obj">The obj.</param>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table. 
        /// </returns>
        public int GetHashCode(FilterGroup obj)
        {
            return obj.FilterGroupId.GetHashCode();
        }
    }
}
