using IBSS.Libraries.Common.Generic;
using Gallerel.Model.Api.v1_0;
using Gallerel.Model.Config;
using Gallerel.Model.Config.Interfaces;
using Gallerel.Model.Config.Permissions;
using IBSS.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.WebApi.Attributes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using Swagger.Net.Annotations;
namespace Gallerel.WebApi.ApiControllers
{

    /// <summary>
    /// WebAPI for Custom Fields
    /// </summary>
    [RoutePrefix("api/CustomFields")]
    [GallerelAuthorization(ProtectionLevels.Administrator | ProtectionLevels.Access | ProtectionLevels.Repository, (PermissionObjectTypes.Repository_CustomFields | PermissionObjectTypes.Repository_CustomFields), "id")]
    public class CustomFieldsController : BaseApiController
    {
        internal static string RoutePrefix = "CustomFields";

        /// <summary>
        /// List Custom Fields
        /// </summary>
        /// <param name="includeDeleted" example="true">Specifies if deleted items shall be included in the response.</param>
        /// <param name="page" example="1">Specifies the current 1 - based page number.</param>
        /// <param name="numberOfItems" example="25">Specifies the maximum size of the collection.</param>
        /// <param name="filter">Specifies an optional filter on the collection.</param>
        /// <param name="customFieldTypeId" example="1">Specifies the Custom Field type the Custom Field needs to be of.</param>
        /// <param name="basicModel" example="false">Shall a basic model be used in the result</param>
        /// <param name="orderBy">Specifies the columns in which the result shall be ordered by, like 'Name ASC, LogDate DESC'</param>
        /// <returns>HttpResponseMessage</returns>
        [Route("")]
        [HttpGet]
        [SwaggerResponse(System.Net.HttpStatusCode.OK, Type = typeof(IEnumerable<CustomField>))]
        [SwaggerResponse(System.Net.HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof(Error))]
        [SwaggerResponse(System.Net.HttpStatusCode.InternalServerError, Type = typeof(Error))]
        public HttpResponseMessage List(bool? includeDeleted = null, int numberOfItems = 25, int page = 1, string filter = "", int? customFieldTypeId = null, bool basicModel = false, string orderBy = null)
        {
            // This starts empty so that an out-of-range page returns an empty collection rather
            // than null.
            IEnumerable<CustomField> result = new List<CustomField>();

            int totalResultCount = 0;

            // Check if we shall include deleted items
            if (includeDeleted.HasValue && includeDeleted.Value)
            {
                // With includeDeleted the count and the page both cover deleted fields. Count and
                // page must use the same filter and type, or the paging links will not match the
                // items.
                totalResultCount = CustomFieldManager.CountAll(filter, customFieldTypeId);

                // Validate Max number of pages available
                if (this.ValidPaginationGetAll(totalResultCount, numberOfItems, page))
                {
                    // The page is only fetched when it lies within the count. For a page past the
                    // end, the empty list goes out with the real total, so the caller still sees
                    // how many items exist.
                    result = CustomFieldManager.GetAll(numberOfItems, page, filter, customFieldTypeId, basicModel, orderBy).AsEnumerable();
                }
            }
            else
            {
                // The default path, and includeDeleted=false, counts and lists only active fields.
                totalResultCount = CustomFieldManager.CountAllActive(filter, customFieldTypeId);

                // Validate Max number of pages available
                if (this.ValidPaginationGetAll(totalResultCount, numberOfItems, page))
                {
                    // This uses the same filter and type as the count above, so the total and the
                    // page agree.
                    result = CustomFieldManager.GetAllActive(numberOfItems, page, filter, customFieldTypeId, basicModel, orderBy).AsEnumerable();
                }
            }

            // Return valid response
            return this.Response_Ok_WithEtag(this.CreateCollection_MultiOk_WithLinks(result, totalResultCount, page, numberOfItems));
        }

        /// <summary>
        /// Get a specific Custom Field
        /// </summary>
        /// <param name="id" example="1">Custom Field Id for the Custom Field to fetch.</param>
        /// <param name="basicModel" example="false">Basic model is used when set to true. Skeleton of the Custom Field.</param>
        /// <param name="includeDeleted" example="true"> Parameter to indicate if this function shall be able to find deleted Custom Fields</param>
        /// <returns>HttpResponseMessage</returns>
        [Route("{id:int}")]
        [HttpGet]
        [SwaggerResponse(System.Net.HttpStatusCode.OK, Type = typeof(CustomField))]
        [SwaggerResponse(System.Net.HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof(Error))]
        [SwaggerResponse(System.Net.HttpStatusCode.NotFound, Type = typeof(Error))]
        [SwaggerResponse(System.Net.HttpStatusCode.InternalServerError, Type = typeof(Error))]
        public HttpResponseMessage Get(int id, bool basicModel = false, bool includeDeleted = false)

        {
            try
            {
                // Fetch Custom Field
                CustomField item = CustomFieldManager.GetById(id, basicModel, includeDeleted);

                // Check inparameters
                if (item == null)
                {
                    return this.Response_NotFound("404", "Not Found", string.Format("The provided Custom Field id '{0}' does not match with any of the existing Custom Fields.", id));
                }

                // The ETag is set on the single-item collection for both basic and full models.
                return this.Response_Ok_WithEtag(this.CreateCollection_SingleOk(item));
            }
            catch (Exception ex)
            {
                return this.Response_Exception(ex, "GetItem");
            }
        }

        /// <summary>
        /// Get a specific Custom Field by name
        /// </summary>
        /// <param name="name" example="Name">The name of the Custom Field to find</param>
        /// <returns></returns>
        [Route("GetByName")]
        [HttpGet]
        [SwaggerResponse(System.Net.HttpStatusCode.OK, Type = typeof(CustomField))]
        [SwaggerResponse(System.Net.HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof(Error))]
        [SwaggerResponse(System.Net.HttpStatusCode.NotFound, Type = typeof(Error))]
        [SwaggerResponse(System.Net.HttpStatusCode.InternalServerError, Type = typeof(Error))]
        [ActionName("GetByName")]
        public HttpResponseMessage GetByName(string name)
        {
            // This action has no try/catch, so an exception from the lookup is not turned into an
            // error response here.
            CustomField item = CustomFieldManager.GetByName(name);

            // Check inparameters
            if (item == null)
            {
                return this.Response_NotFound("404", "Not Found", string.Format("The provided Custom Field name '{0}' does not match with any of the existing Custom Fields.", name));
            }

            // Return valid response
            return this.Response_Ok_WithEtag(this.CreateCollection_SingleOk(item));
        }


        /// <summary>
        /// List Custom Values for a Custom Field
        /// </summary>
        /// <param name="id" example="1">Custom Field Id for the Custom Field to fetch CustomValues for.</param>
        /// <param name="numberOfItems" example="25">Specifies the maximum size of the collection.</param>
        /// <param name="page" example="1">Specifies the current 1 - based page number.</param>
        /// <param name="includeDeleted" example="true">Include deleted rows</param>
        /// <param name="filter">To filter result when for example using type-ahead</param>
        /// <param name="basicModel">Set to true to use basic model (skeleton) in the result</param>
        /// <returns></returns>
        [Route("{id:int}/CustomValues")]
        [HttpGet]
        [SwaggerResponse(System.Net.HttpStatusCode.OK, Type = typeof(IEnumerable<CustomValue>))]
        [SwaggerResponse(System.Net.HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof(Error))]
        [SwaggerResponse(System.Net.HttpStatusCode.NotFound, Type = typeof(Error))]
        [SwaggerResponse(System.Net.HttpStatusCode.InternalServerError, Type = typeof(Error))]
        [ActionName("CustomValues")]
        public HttpResponseMessage GetCustomValuesForCustomField(int id, int numberOfItems = 25, int page = 1, bool includeDeleted = false, string filter = "", bool basicModel = false)
        {
            // Must do to get an valid Etag and also if we do not find any Custom Field with Id
            if (CustomFieldManager.GetById(id, true, false) == null)
            {
                // The field is looked up as a basic model and without deleted ones, so values of a
                // deleted field give 404 even when includeDeleted is set. includeDeleted applies
                // only to the values.
                return this.Response_NotFound("404", "Not Found", string.Format("The provided Custom Field id '{0}' does not match with any of the existing Custom Fields.", id));
            }

            // The count and the page share includeDeleted and filter, so the total in the paging
            // links matches what the pages return.
            int totalResultCount = CustomValueManager.CountByCustomFieldId(id, includeDeleted, filter);
            List<CustomValue> result = new List<CustomValue>();

            // Validate Max number of pages available
            if (this.ValidPaginationGetAll(totalResultCount, numberOfItems, page))
            {
                // This is reached only for a page within the count. Otherwise the empty list is
                // returned with the real total.
                result = CustomValueManager.GetByCustomFieldId(id, numberOfItems, page, includeDeleted, filter, basicModel);
            }

            // Return valid response
            return this.Response_Ok_WithEtag(this.CreateCollection_MultiOk_WithLinks(result, totalResultCount, page, numberOfItems));
        }

        /// <summary>
        /// Adding new Custom Value for Custom Field
        /// </summary>
        /// <param name="id" example="1">Custom Field Id for the Custom Field to add Custom Value for.</param>
        /// <param name="customValue" example="">Needed CustomValue Data</param>
        /// <returns></returns>
        [Route("{id:int}/AddCustomValue")]
        [ActionName("AddCustomValue")]
        [HttpPost]
        [SwaggerResponse(System.Net.HttpStatusCode.OK, Type = typeof(IEnumerable<CustomValue>))]
        [SwaggerResponse(System.Net.HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof(Error))]
        [SwaggerResponse(System.Net.HttpStatusCode.NotFound, Type = typeof(Error))]
        [SwaggerResponse(System.Net.HttpStatusCode.InternalServerError, Type = typeof(Error))]
        public HttpResponseMessage AddCustomValueForCustomField(int id, CustomValue customValue)
        {
            try
            {
                CustomField theCustomField = CustomFieldManager.GetById(id);
                if (theCustomField == null)
                {
                    return this.Response_NotFound("404", "Not Found", string.Format("The provided Custom Field id '{0}' does not match with any of the existing Custom Fields.", id));
                }

                // The posted value is appended to the field's own value collection and saved
                // through the field, so a value for this field is only ever stored as part of
                // saving the whole Custom Field.
                theCustomField.CustomValues.Add(customValue);

                theCustomField = CustomFieldManager.Save(theCustomField, SequentialGuid.NewSequentialGuid());

                // The values are read back after the save because the posted object is not used
                // for the response; the saved rows are what the caller gets.
                List<CustomValue> customValueFields = CustomValueManager.GetByCustomFieldId(id);

                List<Item> items = new List<Item>();

                foreach (CustomValue customValues in customValueFields)
                {
                    if (!customValues.IsDeleted)
                    {
                        // Only values that are not deleted and whose Value equals the posted value
                        // are returned, so the response holds the newly added value and any
                        // earlier live value with the same text. Value is dereferenced on each
                        // stored row, so a row with a null Value throws and ends in the exception
                        // response.
                        if (customValues.Value.Equals(customValue.Value))
                        {
                            items.Add(new Item
                            {
                                Data = customValues
                            });
                        }
                    }
                }

                Collection success = new Collection()
                {
                    Items = items,
                    Href = Request.RequestUri,
                };


                return this.Response_Ok_WithEtag(success);
            }
            catch (Exception ex)
            {
                return this.Response_Exception(ex, "Add Custom Value for Custom field failed");
            }
        }

        /// <summary>
        /// Deletes a Custom Field 
        /// </summary>
        /// <param name="id" example="1">Custom Field Id for the Custom Field to delete.</param>
        /// <returns></returns>
        [Route("{id:int}")]
        [HttpDelete]
        [SwaggerResponse(System.Net.HttpStatusCode.OK, Type = typeof(bool))]
        [SwaggerResponse(System.Net.HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof(Error))]
        [SwaggerResponse(System.Net.HttpStatusCode.InternalServerError, Type = typeof(Error))]
        public HttpResponseMessage Delete(int id)
        {
            // Each write gets a new sequential GUID, which is passed to the manager together with
            // the change.
            var guid = SequentialGuid.NewSequentialGuid();

            // The field is looked up by id, deleted or not. An unknown id gives 404 before the
            // manager is called.
            CustomField theCustomField = CustomFieldManager.GetById(id);
            if (theCustomField == null)
            {
                return this.Response_NotFound("404", "Not Found", string.Format("The provided Custom Field id '{0}' does not match with any of the existing Custom Fields.", id));
            }

            CustomFieldManager.Delete(theCustomField, guid);

            Collection success = new Collection()
            {
                Href = Request.RequestUri,
                Items = new List<Item>()
                {
                    new Item
                    {
                        // The response reports the status name rather than the field, since the
                        // field is no longer active.
                        Data = ActionStatus.Deleted.ToString()
                    }
                }
            };

            return this.Response_Ok_WithEtag(success);
        }

        /// <summary>
        /// Restores (undeletes) Custom Field by id
        /// </summary>
        /// <param name="id" example="1">Custom Field Id for the Custom Field to restore.</param>
        /// <returns></returns>
        [Route("{id:int}/Restore")]
        [HttpPut]
        [SwaggerResponse(System.Net.HttpStatusCode.OK, Type = typeof(bool))]
        [SwaggerResponse(System.Net.HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof(Error))]
        [SwaggerResponse(System.Net.HttpStatusCode.InternalServerError, Type = typeof(Error))]
        public HttpResponseMessage Restore(int id)
        {
            try
            {
                var g = SequentialGuid.NewSequentialGuid();

                // The field is looked up with the default arguments before being restored, and the
                // found object is what the manager acts on.
                CustomFieldManager.Restore(CustomFieldManager.GetById(id), g);

                // Build Sucessfull OK response
                Collection success = new Collection()
                {
                    Href = Request.RequestUri,
                    Items = new List<Item>()
                    {
                        new Item
                        {
                            // As with delete, the response carries only the status name.
                            Data = ActionStatus.Restored.ToString()
                        }
                    }
                };

                return this.Response_Ok_WithEtag(success);
            }
            catch (Exception ex)
            {
                return this.Response_Exception(ex, string.Format("Could not restore Contract {0}", id));
            }
        }

        /// <summary>
        /// Edit a CustomField
        /// </summary>
        /// <param name="id" example="1">CustomField Id.</param>
        /// <param name="data"></param>
        /// <returns></returns>
        [Route("{id:int}")]
        [HttpPut]
        [SwaggerResponse(System.Net.HttpStatusCode.OK, Type = typeof(CustomField))]
        [SwaggerResponse(System.Net.HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof(Error))]
        [SwaggerResponse(System.Net.HttpStatusCode.BadRequest, Description = "The input data is invalid", Type = typeof(Error))]
        [SwaggerResponse(System.Net.HttpStatusCode.NotFound, Type = typeof(Error))]
        [SwaggerResponse(System.Net.HttpStatusCode.InternalServerError, Type = typeof(Error))]
        public HttpResponseMessage Edit(int id, CustomField data)
        {
            // Validate posted Custom Field
            try
            {
                CustomField theCustomField = CustomFieldManager.GetById(id);

                if (theCustomField == null)
                {
                    return this.Response_NotFound("404", "Not Found", string.Format("The provided Custom Field id '{0}' does not match with any of the existing Custom Fields.", id));
                }

                // The id from the route overrides any id in the body, so the save always targets
                // the field the URL names.
                data.CustomFieldId = id;

                // VALIDATE
                List<Error> errors = this.ValidateItem(data);

                // Convert uploaded files of the Custom Values
                foreach (CustomValue customValue in data.CustomValues)
                {
                    // The file is only decoded when it is flagged as changed and a Base64 payload
                    // is present. A value with no new upload keeps its File as posted. An invalid
                    // Base64 string throws a FormatException, which ends in the exception response
                    // instead of a 400.
                    if (customValue.FileChanged && customValue.FileBase64 != null)
                    {
                        customValue.File = Convert.FromBase64String(customValue.FileBase64);
                    }
                }

                // Validate title of Custom Field
                bool nameIsAvailable;
                // Keeping the field's current name, even with different letter case, counts as
                // available. Otherwise the lookup would find this field itself and report its own
                // name as taken.
                if (string.Compare(theCustomField.Name, data.Name, StringComparison.CurrentCultureIgnoreCase) == 0)
                {
                    nameIsAvailable = true;
                }
                else
                {
                    nameIsAvailable = CustomFieldManager.IsNameAvailable(data.Name);
                }

                // A taken name is added to the validation errors, so the caller gets every input
                // error in one 400 response.
                if (!nameIsAvailable)
                {
                    errors.Add(new Error
                    {
                        Title = "Custom Field name",
                        Message = "Custom Field name already in use on another Custom Field"
                    });
                }

                // Do we have errors?
                if (errors.Count > 0)
                {
                    return this.Response_BadRequest("400", "Bad Request", "Input error(s)", errors);
                }

                // The response is built from what the save returns, not from the posted data, so
                // it reflects stored values such as generated ids.
                theCustomField = CustomFieldManager.Save(data, SequentialGuid.NewSequentialGuid());

                // Return OK
                return this.Response_Ok(this.CreateCollection_SingleOk(theCustomField));
            }
            catch (Exception ex)
            {
                return this.Response_Exception(ex, "Edit");
            }
        }

        /// <summary>
        /// Add a New CustomField
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [Route("")]
        [ActionName("Add")]
        [HttpPost]
        [SwaggerResponse(System.Net.HttpStatusCode.Created, Type = typeof(CustomField))]
        [SwaggerResponse(System.Net.HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof(Error))]
        [SwaggerResponse(System.Net.HttpStatusCode.BadRequest, Description = "The input data is invalid", Type = typeof(Error))]
        [SwaggerResponse(System.Net.HttpStatusCode.InternalServerError, Type = typeof(Error))]
        public HttpResponseMessage Add(CustomField data)
        {
            try
            {
                // Validate posted Custom Field
                List<Error> errors = this.ValidateItem(data);

                // Validate title of Custom Field
                if (!CustomFieldManager.IsNameAvailable(data.Name))
                {
                    errors.Add(new Error
                    {
                        Title = "Custom Field name",
                        Message = "Custom Field name already in use on another Custom Field"
                    });
                }

                // Do we have errors?
                if (errors.Count > 0)
                {
                    return this.Response_BadRequest("400", "Bad Request", "Input error(s)", errors);
                }

                // The files are decoded only after validation passes, so a request rejected with
                // 400 never decodes its uploads.
                foreach (CustomValue customValue in data.CustomValues)
                {
                    if (customValue.FileChanged && customValue.FileBase64 != null)
                    {
                        customValue.File = Convert.FromBase64String(customValue.FileBase64);
                    }
                }

                var theCustomField = CustomFieldManager.Save(data, SequentialGuid.NewSequentialGuid());

                // Return OK                
                return this.Response_Created(this.CreateCollection_SingleOk(theCustomField));

            }
            catch (Exception ex)
            {
                return this.Response_Exception(ex, "Add Custom Field");
            }
        }

        /// <summary>
        /// Validate if name of Custom Field already exists
        /// 
        /// How to use: api/customfields/isnameavailable?name=kalle
        /// </summary>
        /// <param name="name" example="kalle">Name of the Custom Field </param>
        /// <param name="id" example="1">Id of Custom Field. Is used when we have done a name change.</param>
        /// <returns></returns>
        [HttpGet]
        [Route("IsNameAvailable")]
        [Route("{id:int}/IsNameAvailable")]
        [System.Web.Http.ActionName("IsNameAvailable")]
        [SwaggerResponse(System.Net.HttpStatusCode.OK, Type = typeof(bool))]
        [SwaggerResponse(System.Net.HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof(Error))]
        [SwaggerResponse(System.Net.HttpStatusCode.BadRequest, Description = "The input data is invalid", Type = typeof(Error))]
        [SwaggerResponse(System.Net.HttpStatusCode.InternalServerError, Type = typeof(Error))]
        public HttpResponseMessage IsNameAvailable(string name, int? id = null)
        {
            try
            {
                // A blank or whitespace-only name is rejected before any lookup.
                if (string.IsNullOrWhiteSpace(name))
                {
                    return this.Response_BadRequest("400", "Bad Request", "Name must be set");
                }

                var isNameAvailable = false;

                // Do we want to chech name and delta with current value of current Custom Field?
                if (id.HasValue)
                {
                    // An id that matches no field gives 404 rather than a plain availability
                    // answer.
                    var customField = CustomFieldManager.GetById((int)id);

                    if (customField == null)
                    {
                        return this.Response_NotFound("404", "Not Found", string.Format("The provided Custom Field id '{0}' does not match with any of the existing Custom Fields.", id));
                    }

                    // When an id is given and the name matches that field's current name, ignoring
                    // case, the name counts as available without a lookup. For any other name the
                    // general availability check below still decides.
                    if (string.Compare(customField.Name, name, StringComparison.CurrentCultureIgnoreCase) == 0)
                    {
                        isNameAvailable = true;
                    }
                }

                // Without an id, or when the name differs from the field's current name,
                // availability rests only on the manager's name lookup.
                if (!isNameAvailable)
                {
                    isNameAvailable = CustomFieldManager.IsNameAvailable(name);
                }

                return this.Response_Ok(this.CreateCollection_SingleOk(isNameAvailable));
            }
            catch (Exception ex)
            {
                return this.Response_Exception(ex, string.Format("Failed to check if name '{0}' for Custom Field is available", name));
            }
        }
    }
}
