using Gallerel.Model.Config.Interfaces;
using Gallerel.Model.Config.Types;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Gallerel.Model.Config
{
    [Serializable]
    public class ResourceDetail : ConfigActiveDeletedItem
    {
        public ResourceDetail()
        {

        }

        public int ResourceDetailId { get; set; }

        [Required]
        public string Name { get; set; }

        [Required]
        public string DisplayName { get; set; }

        public string Description { get; set; }

        public SearchFieldDataType SearchFieldDataType { get; set; }

        public List<MathematicalOperator> MathematicalOperators { get; set; }

        /// <summary>
        /// Gets the Search field type that Gallerel infers from the ResourceDetail Name
        /// </summary>
        /// <returns>The know search field data type.</returns>
        public KnownSearchFieldDataTypes GetKnownSearchFieldDataType()
        {

            // Only these names are known; any other name, including null, maps to Text.
            switch (Name)
            {
                case "StatusCode":
                case "ErrorCode":
                    // These Resource fields hold numbers, so they are searched as integers.
                    return KnownSearchFieldDataTypes.Integer;
                case "Name":
                case "LogText":
                case "Description":
                    return KnownSearchFieldDataTypes.Text;
                default:

                    //Fall back to Text, since most of the ResourceDetail are of type Text
                    return KnownSearchFieldDataTypes.Text;
            }
        }

        public override int? GetItemId()
        {
            return ResourceDetailId;
        }

        public override ConfigItemTypes GetConfigItemType() =>
            ConfigItemTypes.ResourceDetail;
    }
}
