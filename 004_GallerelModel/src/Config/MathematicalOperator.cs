/*
 * Defines a mathematical operator as a configuration item: display name, operator text,
 * description, the search field data type id it belongs to, a display order and an IsPostGroup
 * flag. GetItemId converts the non-nullable MathematicalOperatorId to int?, so it is never null.
 */
using System;
using Gallerel.Model.Config.Interfaces;
using Gallerel.Model.Config.Types;

namespace Gallerel.Model.Config
{
    [global::System.Serializable()]
    public class MathematicalOperator : ConfigCreatedChangedItem
    {
        public int MathematicalOperatorId { get; set; }

        public string DisplayName { get; set; }
        public string Operator { get; set; }
        public string Description { get; set; }

        public int SearchFieldDataTypeId { get; set; }

        public int DisplayOrder { get; set; }

        /// <summary>
        /// Compares a group (e.g. its number of events) rather than an event.
        /// </summary>
        public bool IsPostGroup { get; set; }

        public override ConfigItemTypes GetConfigItemType()
        {
            return ConfigItemTypes.MathematicalOperator;
        }

        public override int? GetItemId()
        {
            return this.MathematicalOperatorId;
        }
    }
}
