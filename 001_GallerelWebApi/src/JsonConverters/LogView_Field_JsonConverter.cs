/*
 * Serializes one display field of a log view. It unwraps the Api_DisplayField wrapper, writes the
 * shared fields, then writes one type-specific section chosen by DisplayFieldType. The
 * SearchField, EventDetail, EventComment and Repository sections close the outer object and return
 * early, while ResourceDetail falls through to the closing call at the end. A type matching none
 * of them gets only the shared fields. Three private helpers each write a named property into
 * whichever object is open, so they must be called between a WriteStartObject and its
 * WriteEndObject. ReadJson is not supported.
 */
namespace Gallerel.WebApi.JsonConverters
{
    using System;
    using System.Collections.Generic;
    using Gallerel.Model.Config;
    using Gallerel.Model.Config.Interfaces;
    using Newtonsoft.Json;

    /// <summary>
    /// JSON serialization
    /// https://www.newtonsoft.com/json/help/html/CustomJsonConverter.htm
    /// 
    /// Used when serializing a view to JSON.
    /// </summary>
    public class LogView_Field_JsonConverter : JsonConverter
    {
        /// <summary>
        /// Writes the json.
        /// </summary>
        /// <param name="writer">The writer.</param>
        /// <param name="value">The value.</param>
        /// <param name="serializer">The serializer.</param>
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // Get object to serialize
            var displayField = ((Models.JsonConverterOutput.Api_DisplayField)value).DisplayField;
            // The wrapper must hold a non-null DisplayField; otherwise the first property read
            // below throws NullReferenceException.
            writer.WriteStartObject();

            // DisplayField
            writer.WritePropertyName("DisplayFieldId");
            writer.WriteValue(displayField.DisplayFieldId);

            writer.WritePropertyName("Name");
            writer.WriteValue(displayField.Name);

            writer.WritePropertyName("ArtifactRenaming");
            writer.WriteValue(displayField.ArtifactRenaming);

            writer.WritePropertyName("Order");
            writer.WriteValue(displayField.Order);

            writer.WritePropertyName("DisplayFieldType");
            // DisplayFieldType is written before any branch, so a client can read it to learn
            // which section key follows.
            writer.WriteValue(displayField.DisplayFieldType);

            // ===== SearchField
            if (displayField.DisplayFieldType == DisplayFieldType.SearchField)
            {
                // Only the SearchField section includes SearchFieldLinks. The detail and comment
                // sections stop at data type and operators, and Repository has neither.
                writer.WritePropertyName("SearchField");
                if (displayField.SearchField != null)
                {
                    writer.WriteStartObject();

                    writer.WritePropertyName("SearchFieldId");
                    writer.WriteValue(displayField.SearchField.SearchFieldId);

                    writer.WritePropertyName("Name");
                    writer.WriteValue(displayField.SearchField.Name);

                    writer.WritePropertyName("ArtifactRenaming");
                    writer.WriteValue(displayField.SearchField.ArtifactRenaming);

                    writer.WritePropertyName("Description");
                    writer.WriteValue(displayField.SearchField.Description);

                    writer.WritePropertyName("WebSite");
                    writer.WriteValue(displayField.SearchField.WebSite);

                    writer.WritePropertyName("IsDeleted");
                    writer.WriteValue(displayField.SearchField.IsDeleted);

                    // These helpers add properties to the SearchField object opened above, so they
                    // must run before its WriteEndObject.
                    this.WriteSearchFieldDataType(writer, displayField.SearchField.SearchFieldDataType);
                    this.WriteMathematicalOperators(writer, displayField.SearchField.MathematicalOperators, serializer);
                    this.WriteSearchFieldLinks(writer, displayField.SearchField.SearchFieldLinks, serializer);

                    writer.WriteEndObject();
                }
                else
                {
                    writer.WriteNull();
                }

                // Each early-return branch closes the outer display field object itself; keeping
                // the return without this call would leave the JSON unterminated.
                writer.WriteEndObject();
                return;
            }

            // ===== EventDetail
            if (displayField.DisplayFieldType == DisplayFieldType.EventDetail)
            {
                // EventDetail, EventComment and ResourceDetail share one layout: id, Name,
                // Description, DisplayName, IsDeleted, then the data type and the operator list.
                writer.WritePropertyName("EventDetail");
                if (displayField.EventDetail != null)
                {
                    writer.WriteStartObject();

                    writer.WritePropertyName("EventDetailId");
                    writer.WriteValue(displayField.EventDetail.EventDetailId);

                    writer.WritePropertyName("Name");
                    writer.WriteValue(displayField.EventDetail.Name);

                    writer.WritePropertyName("Description");
                    writer.WriteValue(displayField.EventDetail.Description);

                    writer.WritePropertyName("DisplayName");
                    writer.WriteValue(displayField.EventDetail.DisplayName);

                    writer.WritePropertyName("IsDeleted");
                    writer.WriteValue(displayField.EventDetail.IsDeleted);

                    this.WriteSearchFieldDataType(writer, displayField.EventDetail.SearchFieldDataType);
                    this.WriteMathematicalOperators(writer, displayField.EventDetail.MathematicalOperators, serializer);

                    writer.WriteEndObject();
                }
                else
                {
                    writer.WriteNull();
                }

                writer.WriteEndObject();
                return;
            }

            // ===== EventComment
            if (displayField.DisplayFieldType == DisplayFieldType.EventComment)
            {
                // Same layout as EventDetail, under the EventComment key.
                writer.WritePropertyName("EventComment");
                if (displayField.EventComment != null)
                {
                    writer.WriteStartObject();

                    writer.WritePropertyName("EventCommentId");
                    writer.WriteValue(displayField.EventComment.EventCommentId);

                    writer.WritePropertyName("Name");
                    writer.WriteValue(displayField.EventComment.Name);

                    writer.WritePropertyName("Description");
                    writer.WriteValue(displayField.EventComment.Description);

                    writer.WritePropertyName("DisplayName");
                    writer.WriteValue(displayField.EventComment.DisplayName);

                    writer.WritePropertyName("IsDeleted");
                    writer.WriteValue(displayField.EventComment.IsDeleted);

                    this.WriteSearchFieldDataType(writer, displayField.EventComment.SearchFieldDataType);
                    this.WriteMathematicalOperators(writer, displayField.EventComment.MathematicalOperators, serializer);

                    writer.WriteEndObject();
                }
                else
                {
                    writer.WriteNull();
                }

                writer.WriteEndObject();
                return;
            }

            // =====  Repository
            if (displayField.DisplayFieldType == DisplayFieldType.Repository)
            {
                // Repository writes only its five scalar fields, with no data type or operator
                // list.
                writer.WritePropertyName("Repository");
                if (displayField.Repository != null)
                {
                    writer.WriteStartObject();

                    writer.WritePropertyName("RepositoryId");
                    writer.WriteValue(displayField.Repository.RepositoryId);

                    writer.WritePropertyName("Name");
                    writer.WriteValue(displayField.Repository.Name);

                    writer.WritePropertyName("Description");
                    writer.WriteValue(displayField.Repository.Description);

                    writer.WritePropertyName("DisplayName");
                    writer.WriteValue(displayField.Repository.DisplayName);

                    writer.WritePropertyName("IsDeleted");
                    writer.WriteValue(displayField.Repository.IsDeleted);

                    writer.WriteEndObject();
                }
                else
                {
                    writer.WriteNull();
                }

                writer.WriteEndObject();
                return;
            }

            // ===== ResourceDetail
            if (displayField.DisplayFieldType == DisplayFieldType.ResourceDetail)
            {
                // Unlike the branches above, this one has no return. It relies on the
                // WriteEndObject after the if statement to close the outer object, so adding a
                // return here would need its own close first.
                writer.WritePropertyName("ResourceDetail");
                if (displayField.ResourceDetail != null)
                {
                    writer.WriteStartObject();

                    writer.WritePropertyName("ResourceDetailId");
                    writer.WriteValue(displayField.ResourceDetail.ResourceDetailId);

                    writer.WritePropertyName("Name");
                    writer.WriteValue(displayField.ResourceDetail.Name);

                    writer.WritePropertyName("Description");
                    writer.WriteValue(displayField.ResourceDetail.Description);

                    writer.WritePropertyName("DisplayName");
                    writer.WriteValue(displayField.ResourceDetail.DisplayName);

                    writer.WritePropertyName("IsDeleted");
                    writer.WriteValue(displayField.ResourceDetail.IsDeleted);

                    this.WriteSearchFieldDataType(writer, displayField.ResourceDetail.SearchFieldDataType);
                    this.WriteMathematicalOperators(writer, displayField.ResourceDetail.MathematicalOperators, serializer);

                    writer.WriteEndObject();
                }
                else
                {
                    writer.WriteNull();
                }
            }

            // Reached by ResourceDetail and by any DisplayFieldType not handled above. In that
            // second case the output holds only DisplayFieldId, Name, ArtifactRenaming, Order and
            // DisplayFieldType.
            writer.WriteEndObject();
        }

        /// <summary>
        /// Write-only: deserializing through this converter throws NotSupportedException.
        /// </summary>
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Accepts every type, although WriteJson casts the value to Api_DisplayField and throws
        /// InvalidCastException for anything else.
        /// </summary>
        public override bool CanConvert(Type objectType)
        {
            return true;
        }
      
        /// <summary>
        /// Writes the data type as an object holding only its id, or null when none is set; its
        /// other members are not emitted.
        /// </summary>
        private void WriteSearchFieldDataType(JsonWriter writer, SearchFieldDataType searchFieldDataType)
        {
            writer.WritePropertyName("SearchFieldDataType");
            if (searchFieldDataType != null)
            {
                writer.WriteStartObject();

                writer.WritePropertyName("SearchFieldDataTypeId");
                writer.WriteValue(searchFieldDataType.SearchFieldDataTypeId);

                writer.WriteEndObject();
            }
            else
            {
                writer.WriteNull();
            }
        }

        /// <summary>
        /// Writes the links as an array with one object per link. An empty list gives [] and a null
        /// list gives null, so clients can tell the two apart.
        /// </summary>
        private void WriteSearchFieldLinks(JsonWriter writer, List<SearchFieldLink> searchFieldLinks, JsonSerializer serializer)
        {
            writer.WritePropertyName("SearchFieldLinks");
            if (searchFieldLinks != null)
            {
                writer.WriteStartArray();
                foreach (var searchFieldLink in searchFieldLinks)
                {
                    writer.WriteStartObject();

                    writer.WritePropertyName("SearchFieldLinkId");
                    writer.WriteValue(searchFieldLink.SearchFieldLinkId);

                    writer.WritePropertyName("Name");
                    writer.WriteValue(searchFieldLink.Name);

                    writer.WritePropertyName("Description");
                    writer.WriteValue(searchFieldLink.Description);

                    writer.WritePropertyName("WebSite");
                    writer.WriteValue(searchFieldLink.WebSite);

                    writer.WriteEndObject();
                }

                writer.WriteEndArray();
            }
            else
            {
                writer.WriteNull();
            }
        }

        /// <summary>
        /// Same array handling as the links: an empty list gives [] and null gives null. Each
        /// operator is written with its own SearchFieldDataTypeId and IsPostGroup as stored, with
        /// no filtering against the field's data type.
        /// </summary>
        private void WriteMathematicalOperators(JsonWriter writer, IList<MathematicalOperator> mathematicalOperators, JsonSerializer serializer)
        {
            writer.WritePropertyName("MathematicalOperators");
            if (mathematicalOperators != null)
            {
                writer.WriteStartArray();
                foreach (var mathematicalOperator in mathematicalOperators)
                {
                    writer.WriteStartObject();

                    writer.WritePropertyName("MathematicalOperatorId");
                    writer.WriteValue(mathematicalOperator.MathematicalOperatorId);

                    writer.WritePropertyName("DisplayName");
                    writer.WriteValue(mathematicalOperator.DisplayName);

                    writer.WritePropertyName("Description");
                    writer.WriteValue(mathematicalOperator.Description);

                    writer.WritePropertyName("DisplayOrder");
                    writer.WriteValue(mathematicalOperator.DisplayOrder);

                    writer.WritePropertyName("SearchFieldDataTypeId");
                    writer.WriteValue(mathematicalOperator.SearchFieldDataTypeId);

                    writer.WritePropertyName("IsPostGroup");
                    writer.WriteValue(mathematicalOperator.IsPostGroup);

                    writer.WriteEndObject();
                }

                writer.WriteEndArray();
            }
            else
            {
                writer.WriteNull();
            }
        }
    }
}
