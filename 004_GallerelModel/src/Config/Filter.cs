using Newtonsoft.Json;
using Gallerel.Model.Config.Interfaces;
using Gallerel.Model.Config.Types;

namespace Gallerel.Model.Config
{
    /// <summary>
    /// One comparison in a filter: search field, operator, value and the logical operator that
    /// joins it to the previous expression.
    /// </summary>
    [Serializable]
    public class FieldExpression
    {
        public int FilterId { get; set; }
        public SearchFieldConfiguration SearchField { get; set; }
        public LogicalOperator LogicOperator { get; set; }
        public MathematicalOperator MathOperator { get; set; }
        public string Value { get; set; }
    }

    /// <summary>
    /// Matches by FilterId alone, so expressions in the same filter are all considered equal.
    /// </summary>
    public class FieldExpressionComparer : IEqualityComparer<FieldExpression>
    {
        /// <summary>
        /// Determines whether the specified objects are equal.
        /// </summary>
        /// <param name="x">The first object of type <paramref name="T" /> to compare.</param>
        /// <param name="y">The second object of type <paramref name="T" /> to compare.</param>
        /// <returns>
        /// true if the specified objects are equal; otherwise, false.
        /// </returns>
        public bool Equals(FieldExpression x, FieldExpression y)
        {
            if (ReferenceEquals(x, y))
                return true;

            if (x is null || y is null)
                return false;

            return x.FilterId == y.FilterId;
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <param name="obj">The obj.</param>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table. 
        /// </returns>
        public int GetHashCode(FieldExpression obj)
        {
            return obj.FilterId.GetHashCode();
        }
    }

    /// <summary>
    /// A single condition inside a FilterGroup. Exactly which of the nullable field ids is used
    /// follows FilterType.
    /// </summary>
    public class Filter : ConfigCreatedChangedItem
    {
        public int? FilterId { get; set; }

        public int? SearchFieldId { get; set; }
        public int? EventDetailId { get; set; }
        public int? EventCommentId { get; set; }
        public int? ResourceDetailId { get; set; }

        public FilterType FilterType { get; set; }
        /// <summary>
        /// Operators are kept as raw ids here, unlike FieldExpression, which holds the operator
        /// objects.
        /// </summary>
        public int LogicalOperatorId { get; set; }
        public int MathematicalOperatorId { get; set; }
        public int PostGroupOperatorId { get; set; }

        /// <summary>
        /// Excluded from JSON. The owning group is implied by nesting in FilterGroup.Filters and
        /// restored by the loader.
        /// </summary>
        [JsonIgnoreAttribute]
        public int FilterGroupId { get; set; }
        public int DisplayOrder { get; set; }
        public string Value { get; set; }
        public string Placeholder { get; set; }

        #region Methods

        /// <summary>
        /// Gets the item identifier.
        /// </summary>
        /// <returns></returns>
        public override int? GetItemId()
        {
            return this.FilterId;
        }

        public override ConfigItemTypes GetConfigItemType()
        {
            return ConfigItemTypes.Filter;
        }
        #endregion
    }

    /// <summary>
    /// Identity by FilterId only. Unsaved filters with null ids compare equal and hash to 0.
    /// </summary>
    public class FilterComparer : IEqualityComparer<Filter>
    {
        /// <summary>
        /// Determines whether the specified objects are equal.
        /// </summary>
        /// <param name="x">The first object of type <paramref name="T" /> to compare.</param>
        /// <param name="y">The second object of type <paramref name="T" /> to compare.</param>
        /// <returns>
        /// true if the specified objects are equal; otherwise, false.
        /// </returns>
        public bool Equals(Filter x, Filter y)
        {
            if (ReferenceEquals(x, y))
                return true;

            if (x is null || y is null)
                return false;

            return x.FilterId == y.FilterId;
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <param name="obj">The obj.</param>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table. 
        /// </returns>
        public int GetHashCode(Filter obj)
        {
            return obj.FilterId.GetHashCode();
        }
    }
}
