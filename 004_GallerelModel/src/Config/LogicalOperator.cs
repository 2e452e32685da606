/*
 * Defines a logical operator as a configuration item with a display name, operator text, a
 * description and a DisplayOrder. GetItemId converts the non-nullable LogicalOperatorId to int?,
 * so it never returns null.
 */
using System;
using Gallerel.Model.Config.Interfaces;
using Gallerel.Model.Config.Types;

namespace Gallerel.Model.Config
{
    [global::System.Serializable()]
    public class LogicalOperator : ConfigCreatedChangedItem
    {
        public int LogicalOperatorId { get; set; }

        public string DisplayName { get; set; }
        public string Operator { get; set; }
        public string Description { get; set; }

        public int DisplayOrder { get; set; }

        public override ConfigItemTypes GetConfigItemType()
        {
            return ConfigItemTypes.LogicalOperator;
        }

        public override int? GetItemId()
        {
            return this.LogicalOperatorId;
        }
    }
}
