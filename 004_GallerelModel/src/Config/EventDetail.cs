/*
 * Defines an event detail configuration item, a named field with display name, description, stored
 * data type and allowed operators. GetKnownSearchFieldDataType maps its Name to a
 * KnownSearchFieldDataTypes value, and the integer EventDetailId serves as the item id.
 */
using Gallerel.Model.Config.Interfaces;
using Gallerel.Model.Config.Types;
using System.ComponentModel.DataAnnotations;

namespace Gallerel.Model.Config
{
    [Serializable]
    public class EventDetail : ConfigActiveDeletedItem
    {

        public EventDetail()
        {
        }

        public int EventDetailId { get; set; }

        [Required]
        public string Name { get; set; }

        [Required]
        public string DisplayName { get; set; }
        public string Description { get; set; }

        public SearchFieldDataType SearchFieldDataType { get; set; }

        public List<MathematicalOperator> MathematicalOperators { get; set; }


        /// <summary>
        /// Gets the known type of the search field data.
        /// </summary>
        /// <returns></returns>
        public KnownSearchFieldDataTypes GetKnownSearchFieldDataType()
        {
            // The type is chosen from the exact, case-sensitive Name, not from
            // SearchFieldDataType; for example "MessageGuid" gives GUID, while "messageguid" or an
            // unlisted name falls through to Text.
            switch (this.Name)
            {
                case "SequenceNo":
                case "EventNumber":

                case "LogStatusId":

                case "ServiceInstanceSequenceNo":

                    return KnownSearchFieldDataTypes.LongInteger;

                case "AgentSourceId":
                case "ReceiptStatusId":
                case "ProcessingTime":
                case "EndPointDirection":
                case "Size":
                case "ProcessingState":

                    return KnownSearchFieldDataTypes.Integer;

                case "LogText":
                case "ProcessingMachineName":
                case "ProcessName":
                case "ProcessingModuleName":
                case "ProcessingModuleType":
                case "ApplicationInterchangeId":
                case "EndPointURI":
                case "EndPointName":
                case "OriginalMessageTypeName":

                    return KnownSearchFieldDataTypes.Text;

                case "ServiceInstanceActivityId":
                case "LocalInterchangeId":
                case "MessageGuid":
                case "EventId":

                    return KnownSearchFieldDataTypes.GUID;

                case "LogDateTime":

                    return KnownSearchFieldDataTypes.DateTimeWithOffset;

                case "EventDirection":

                    // EventDirection is the only name mapped to BitwiseInteger.
                    return KnownSearchFieldDataTypes.BitwiseInteger;

                default:

                    // Null and unknown names end here as Text, which is also what every listed
                    // Text name returns, so a Text case can be removed without changing any
                    // result.
                    return KnownSearchFieldDataTypes.Text;
            }
        }

        /// <summary>
        /// The non-nullable id widens to int?, so an unsaved detail reports 0, never null.
        /// </summary>
        public override int? GetItemId()
        {
            return this.EventDetailId;
        }
        public override ConfigItemTypes GetConfigItemType()
        {
            return ConfigItemTypes.EventDetail;
        }
    }
}
