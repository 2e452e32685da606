/*
 * Manages message types through MessageTypeManager, on top of
 * BaseRepositoryApiController<MessageType>. Access is set once at class level: the attribute
 * combines the Administrator, Access and Repository protection levels with the
 * Repository_MessageTypes permission object and the "id" route value. Get, Add and Edit (and List
 * when asked) fill each item's custom fields and custom metadata through UpdateItemValues before
 * answering. List, Get, Add and Edit turn exceptions into Response_Exception answers.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using Gallerel.Model.Api.v1_0;
using Gallerel.Model.Config;
using Gallerel.Model.Config.Permissions;
using Gallerel.WebApi.Attributes;
using IBSS.Libraries.Common.Generic;
using IBSS.Libraries.Models.Generic.Api.Collection_Json;
using Swagger.Net.Annotations;

namespace Gallerel.WebApi.ApiControllers
{
    /// <summary>
    /// Manage Message Types: the kinds of messages services send and receive.
    /// </summary>
    [RoutePrefix("api/MessageTypes")]
    [GallerelAuthorization(ProtectionLevels.Administrator | ProtectionLevels.Access | ProtectionLevels.Repository, PermissionObjectTypes.Repository_MessageTypes, "id")]
    public class MessageTypesController : BaseRepositoryApiController<MessageType>
    {
        /// <summary>
        /// Resource name without the "api/" part that the RoutePrefix attribute carries.
        /// </summary>
        internal static string RoutePrefix = "MessageTypes";

        /// <summary>
        /// A page of the message types (with the deleted ones when includeDeleted) matching the filter
        /// (the name alone when matchNameOnly) and the custom metadata filters (a JSON list); with their
        /// custom fields and metadata when includeCustomFields.
        /// </summary>
        [Route("")]
        [HttpGet]
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(IEnumerable<MessageType>))]
        public HttpResponseMessage List(bool? includeDeleted = null, int numberOfItems = 25, int page = 1, string filter = "",
            bool includeCustomFields = false, string orderBy = null, string customMetaDataFiltersJson = null, bool matchNameOnly = false)
        {
            try
            {
                // Any exception from parsing the JSON list lands in the catch below as an error
                // answer.
                var customMetaDataFilters = GetCustomMetaDataFiltersFromString(customMetaDataFiltersJson);
                // A null includeDeleted counts as false.
                bool deleted = includeDeleted == true;

                // Deleted items are counted (and fetched below) only when includeDeleted is true:
                // CountAll versus CountAllActive.
                int total = deleted ? MessageTypeManager.CountAll(filter, customMetaDataFilters, matchNameOnly) : MessageTypeManager.CountAllActive(filter, customMetaDataFilters, matchNameOnly);
                // The count without text and metadata filters goes out in a header. When neither
                // filter is set, total is reused; otherwise a second count runs. For example, 40
                // active types of which 3 match filter "ord" give total 3 and a header of 40.
                int unfiltered = string.IsNullOrEmpty(filter) && (customMetaDataFilters == null || customMetaDataFilters.Count == 0) ? total : deleted ? MessageTypeManager.CountAll(null, null, false) : MessageTypeManager.CountAllActive(null, null, false);

                IList<MessageType> items = new List<MessageType>();
                // When ValidPaginationGetAll rejects the paging values, an empty page goes out
                // without querying.
                if (ValidPaginationGetAll(total, numberOfItems, page))
                    items = deleted
                        ? MessageTypeManager.GetAll(numberOfItems, page, filter, orderBy, customMetaDataFilters, matchNameOnly)
                        : MessageTypeManager.GetAllActive(numberOfItems, page, filter, orderBy, customMetaDataFilters, matchNameOnly);

                // Costs two lookups per item, so custom data is attached only on request.
                if (includeCustomFields)
                {
                    foreach (var messageType in items)
                        UpdateItemValues(messageType);
                }

                return Response_Ok_WithEtag(CreateCollection_MultiOk_WithLinks(items, total, page, numberOfItems), CreateHeaderUnfilteredNumberOfItems(unfiltered));
            }
            catch (Exception ex)
            {
                return Response_Exception(ex, "There is a problem to List the MessageTypes.");
            }
        }

        /// <summary>
        /// Gets one message type with its custom fields and metadata always attached. An unknown id
        /// gives 404.
        /// </summary>
        [Route("{id:int}")]
        [HttpGet]
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(MessageType))]
        [SwaggerResponse(HttpStatusCode.NotFound, Type = typeof(Error))]
        public HttpResponseMessage Get(int id)
        {
            try
            {
                var messageType = MessageTypeManager.GetById(id);

                if (messageType == null)
                    return Response_NotFound("404", "Not Found", $"The provided MessageType id '{id}' does not match with any of the existing MessageTypes.");

                UpdateItemValues(messageType);
                return Response_Ok_WithEtag(CreateCollection_SingleOk(messageType));
            }
            catch (Exception ex)
            {
                return Response_Exception(ex, $"Could not get MessageType by id: {id}");
            }
        }

        /// <summary>
        /// Adds a message type with its custom field values and custom metadata.
        /// </summary>
        [Route("")]
        [HttpPost]
        [SwaggerResponse(HttpStatusCode.Created, Type = typeof(MessageType))]
        [SwaggerResponse(HttpStatusCode.BadRequest, Type = typeof(Error))]
        public HttpResponseMessage Add(MessageType data)
        {
            try
            {
                var errors = ValidateItem(data);

                // A taken name joins the validation errors, so all problems come back in one 400.
                // A null or empty name skips the lookup.
                if (data != null && !string.IsNullOrEmpty(data.Name) && !MessageTypeManager.IsNameAvailable(data.Name))
                    errors.Add(new Error { Title = "MessageType name", Message = "MessageType name already in use on another MessageType" });

                if (errors.Count > 0)
                    return Response_BadRequest("400", "Bad Request", "Input error(s)", errors);

                // The body's id is cleared so Save gets null, while Edit sets the route id
                // instead.
                data.MessageTypeId = null;
                // Each save gets a fresh sequential GUID as its correlation id; this controller
                // takes none from the caller.
                var messageType = MessageTypeManager.Save(data, SequentialGuid.NewSequentialGuid());
                // The item Save returns gets its custom data attached before it is answered with
                // 201.
                UpdateItemValues(messageType);

                return Response_Created(CreateCollection_SingleOk(messageType));
            }
            catch (Exception ex)
            {
                return Response_Exception(ex, "Could not add the MessageType");
            }
        }

        /// <summary>
        /// Replaces a message type by id. An unknown id gives 404, and the name rule allows keeping
        /// the stored name.
        /// </summary>
        [Route("{id:int}")]
        [HttpPut]
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(MessageType))]
        [SwaggerResponse(HttpStatusCode.BadRequest, Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.NotFound, Type = typeof(Error))]
        public HttpResponseMessage Edit(int id, MessageType data)
        {
            try
            {
                var stored = MessageTypeManager.GetById(id);

                if (stored == null)
                    return Response_NotFound("404", "Not Found", $"The provided MessageType id '{id}' does not match with any of the existing MessageTypes.");

                var errors = ValidateItem(data);

                // The comparison ignores case under the current culture, so renaming "Order" to
                // "order" counts as the same name and skips the availability lookup.
                if (data != null && !string.IsNullOrEmpty(data.Name) && string.Compare(stored.Name, data.Name, StringComparison.CurrentCultureIgnoreCase) != 0 && !MessageTypeManager.IsNameAvailable(data.Name))
                    errors.Add(new Error { Title = "MessageType name", Message = "MessageType name already in use on another MessageType" });

                if (errors.Count > 0)
                    return Response_BadRequest("400", "Bad Request", "Input error(s)", errors);

                data.MessageTypeId = id;
                var messageType = MessageTypeManager.Save(data, SequentialGuid.NewSequentialGuid());
                UpdateItemValues(messageType);

                return Response_Ok(CreateCollection_SingleOk(messageType));
            }
            catch (Exception ex)
            {
                return Response_Exception(ex, "Could not save the MessageType");
            }
        }

        /// <summary>
        /// Hands the id to MessageTypeManager.Delete with a new sequential GUID and answers with
        /// the text of ActionStatus.OK once the call returns.
        /// </summary>
        [Route("{id:int}")]
        [HttpDelete]
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(string))]
        public HttpResponseMessage Delete(int id)
        {
            MessageTypeManager.Delete(id, SequentialGuid.NewSequentialGuid());
            return Response_Ok(CreateCollection_SingleOk(ActionStatus.OK.ToString()));
        }

        /// <summary>
        /// Same as Delete, but through MessageTypeManager.Restore.
        /// </summary>
        [Route("{id:int}/Restore")]
        [HttpPut]
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(string))]
        public HttpResponseMessage Restore(int id)
        {
            MessageTypeManager.Restore(id, SequentialGuid.NewSequentialGuid());
            return Response_Ok(CreateCollection_SingleOk(ActionStatus.OK.ToString()));
        }

        /// <summary>
        /// Overwrites CustomFields and CustomMetaDatas with what the two managers hold for the
        /// type's id. MessageTypeId.Value is read, so the item passed in must carry an id.
        /// </summary>
        private void UpdateItemValues(MessageType messageType)
        {
            messageType.CustomFields = CustomFieldManager.GetCustomFieldsByMessageTypeId(messageType.MessageTypeId.Value);
            messageType.CustomMetaDatas = CustomMetaDataManager.GetCustomMetaDatasByMessageTypeId(messageType.MessageTypeId.Value);
        }
    }
}
