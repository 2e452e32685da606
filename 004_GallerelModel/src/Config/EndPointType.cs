/*
 * Defines the endpoint type configuration item, a required name of up to 255 characters with an
 * optional description, whose EndPointTypeId serves as the item id.
 */
using Gallerel.Model.Config.Interfaces;
using Gallerel.Model.Config.Types;
using System.ComponentModel.DataAnnotations;

namespace Gallerel.Model.Config
{
    [Serializable]
    public class EndPointType : ConfigCreatedChangedItem
    {
        public int EndPointTypeId
        {
            get;
            set;
        }

        [Required]
        [StringLength(255)]
        public string Name { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Widens the non-nullable id to int?, so an unsaved type reports 0 rather than null.
        /// </summary>
        public override int? GetItemId()
        {
            return EndPointTypeId;
        }
        public override ConfigItemTypes GetConfigItemType()
        {
            return ConfigItemTypes.EndPointType;
        }
    }
}
