/*
 * Defines an event comment configuration item, a named field with display name, description,
 * stored data type and allowed operators. GetKnownSearchFieldDataType maps its Name to a
 * KnownSearchFieldDataTypes value, and the integer EventCommentId serves as the item id.
 */
using Gallerel.Model.Config.Interfaces;
using Gallerel.Model.Config.Types;
using System.ComponentModel.DataAnnotations;

namespace Gallerel.Model.Config
{
    [Serializable]
    public class EventComment : ConfigActiveDeletedItem
    {

        public EventComment()
        {
        }

        public int EventCommentId { get; set; }

        [Required]
        public string Name { get; set; }

        [Required]
        public string DisplayName { get; set; }
        public string Description { get; set; }

        public SearchFieldDataType SearchFieldDataType { get; set; }

        public List<MathematicalOperator> MathematicalOperators { get; set; }

        public KnownSearchFieldDataTypes GetKnownSearchFieldDataType()
        {
            // Only the exact, case-sensitive name "Created" yields DateTimeWithOffset; every other
            // name, whether listed or not, and a null Name give Text.
            switch (this.Name)
            {
                case "CreatedBy":
                case "Text":
                case "TextLatest":

                    return KnownSearchFieldDataTypes.Text;

                case "Created":

                    return KnownSearchFieldDataTypes.DateTimeWithOffset;

                default:

                    return KnownSearchFieldDataTypes.Text;
            }
        }

        public override int? GetItemId()
        {
            return this.EventCommentId;
        }

        public override ConfigItemTypes GetConfigItemType()
        {
            return ConfigItemTypes.EventComment;
        }
    }
}
