/*
 * Serves HTTP endpoints under api/CustomMetaDatas for custom metadata definitions and their custom
 * values: listing, listing where they are used, reading by id or name, creating, editing,
 * deleting, restoring, adding values and checking whether a name is free. Each action hands the
 * data work to CustomMetaDataManager, and Edit also uses CustomValueManager for a count. The
 * result is wrapped in a collection response by helpers inherited from BaseApiController. Most
 * read and write results pass through RemoveCustomValues, which trims the CustomValues list to
 * what the client needs for the field's data type. Each write action creates a fresh
 * SequentialGuid and passes it to the manager along with the object, and the modifying actions
 * carry their own GallerelAuthorization attribute with Repository_M or Repository_C.
 */
using IBSS.Libraries.Common.Generic;
using Gallerel.Model.Api.v1_0;
using Gallerel.Model.Config;
using Gallerel.Model.Config.Extensions;
using Gallerel.Model.Config.Interfaces;
using Gallerel.Model.Config.Managers;
using Gallerel.Model.Config.Permissions;
using IBSS.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.WebApi.Attributes;
using Swagger.Net.Annotations;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;

namespace Gallerel.WebApi.ApiControllers
{
    /// <summary>
    /// This API controller returns CustomMetaData instances.
    /// </summary>
    [RoutePrefix("api/CustomMetaDatas")]
    [GallerelAuthorization((ProtectionLevels.Administrator | ProtectionLevels.Access | ProtectionLevels.Repository), PermissionObjectTypes.Repository_CustomMetaDatas, "id")]
    public class CustomMetaDatasController : BaseApiController
    {
        /// <summary>
        /// Holds the route segment for this controller, matching the last part of the RoutePrefix
        /// attribute above without the "api/" part.
        /// </summary>
        internal static string RoutePrefix = "CustomMetaDatas";

        /// <summary>
        /// Gets a list of custom metadatas.
        /// </summary>
        /// <returns></returns>
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(IEnumerable<CustomMetaData>))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "The requesting User must be a member of the Gallerel Administrators role to use this function.", typeof(Error))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
        [Route("")]
        [HttpGet]
        public HttpResponseMessage List(bool? includeDeleted = default(bool?), int numberOfItems = 25, int page = 1, string filter = "", CustomMetaDataType? dataType = null, CustomMetaDataRepositoryTypes? repositoryTypes = null, bool onlySearchable = false, string orderBy = null)
        {
            try
            {
                // Starts as an empty list so that a page rejected by ValidPaginationGetAll still
                // yields an empty collection that carries the counted total.
                IEnumerable<CustomMetaData> customMetaDatas = new List<CustomMetaData>();
                int noItems = 0;

                // A null includeDeleted and an explicit false both take the active-only branch;
                // only an explicit true counts and fetches deleted definitions as well.
                if (includeDeleted.HasValue && (bool)includeDeleted)
                {
                    // The count runs first so that ValidPaginationGetAll can check the requested
                    // page against the total before any rows are fetched.
                    noItems = CustomMetaDataManager.CountAll(filter, dataType, repositoryTypes, onlySearchable);

                    // When the page is out of range, customMetaDatas stays empty while noItems
                    // still reports the full count, for example 30 items with numberOfItems 25 and
                    // page 5.
                    if (ValidPaginationGetAll(noItems, numberOfItems, page))
                    {
                        customMetaDatas = CustomMetaDataManager.GetAll(numberOfItems, page, filter, dataType, repositoryTypes, onlySearchable, orderBy);
                    }
                }
                else
                {
                    // Mirrors the branch above but counts only active definitions, with the same
                    // filter, type, repository and searchable arguments so that the count matches
                    // the fetch.
                    noItems = CustomMetaDataManager.CountAllActive(filter, dataType, repositoryTypes, onlySearchable);

                    if (ValidPaginationGetAll(noItems, numberOfItems, page))
                    {
                        customMetaDatas = CustomMetaDataManager.GetAllActive(numberOfItems, page, filter, dataType, repositoryTypes, onlySearchable, orderBy);
                    }
                }

                // Remove custom values due to not beeing for display in a list
                foreach (CustomMetaData customMetaData in customMetaDatas)
                {
                    // RemoveCustomValues replaces CustomValues on the same instance and returns
                    // it, so this assignment writes back the trimmed list. CheckBox, Select and
                    // MultiSelect definitions keep their full values even in a list, and DataTable
                    // keeps one layout entry.
                    customMetaData.CustomValues = RemoveCustomValues(customMetaData).CustomValues;
                }

                // The collection gets paging links built from noItems, page and numberOfItems, and
                // no extra header is added because the second argument is null.
                return Response_Ok_WithEtag(CreateCollection_MultiOk_WithLinks(customMetaDatas, noItems, page, numberOfItems), null);
            }
            catch (Exception e)
            {
                // Any exception from counting, fetching or trimming becomes an error response
                // labelled with this operation's name.
                return Response_Exception(e, "List Custom Metadata");
            }
        }

        /// <summary>
        /// Gets a list of custom metadata uses.
        /// </summary>
        /// <returns></returns>
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(IEnumerable<CustomMetaData>))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "The requesting User must be a member of the Gallerel Administrators role to use this function.", typeof(Error))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
        [Route("Uses")]
        [HttpGet]
        public HttpResponseMessage GetUses(string customMetaDataFiltersJson = null, CustomMetaDataRepositoryTypes repositoryTypes = CustomMetaDataRepositoryTypes.All, int numberOfItems = 25, int page = 1, bool includeDeleted = false, string filter = "", string orderBy = "", bool notUsed = false)
        {
            try
            {
                // Backwards compatibility
                if (repositoryTypes == CustomMetaDataRepositoryTypes.None)
                {
                    // A request that sends None is widened to All, so it returns every repository
                    // type instead of nothing.
                    repositoryTypes = CustomMetaDataRepositoryTypes.All;
                }

                // Check Permssion for Each Type
                if (!Permission.IsPermitted(CurrentUserPermissions, PermissionObjectTypes.MonitorViews))
                {
                    // Each check from here on clears one flag when the user lacks the matching
                    // permission. The checks are independent, so their order does not matter.
                    // Example: a request for All by a user without MonitorViews continues with All
                    // minus Monitor.
                    repositoryTypes = repositoryTypes & ~CustomMetaDataRepositoryTypes.Monitor;
                }

                if (!Permission.IsPermitted(CurrentUserPermissions, PermissionObjectTypes.Repository_Integrations))
                {
                    repositoryTypes = repositoryTypes & ~CustomMetaDataRepositoryTypes.Integrations;
                }

                if (!Permission.IsPermitted(CurrentUserPermissions, PermissionObjectTypes.LogViews))
                {
                    // LogViews permission controls the View flag, and LogAgent below controls a
                    // different flag, LogAgent.
                    repositoryTypes = repositoryTypes & ~CustomMetaDataRepositoryTypes.View;
                }

                if (!Permission.IsPermitted(CurrentUserPermissions, PermissionObjectTypes.Policy))
                {
                    repositoryTypes = repositoryTypes & ~CustomMetaDataRepositoryTypes.Policy;
                }

                if (!Permission.IsPermitted(CurrentUserPermissions, PermissionObjectTypes.EventHandler))
                {
                    repositoryTypes = repositoryTypes & ~CustomMetaDataRepositoryTypes.EventHandler;
                }

                if (!Permission.IsPermitted(CurrentUserPermissions, PermissionObjectTypes.LogAgent))
                {
                    repositoryTypes = repositoryTypes & ~CustomMetaDataRepositoryTypes.LogAgent;
                }

                if (!Permission.IsPermitted(CurrentUserPermissions, PermissionObjectTypes.Repository_EndPoints))
                {
                    repositoryTypes = repositoryTypes & ~CustomMetaDataRepositoryTypes.EndPoints;
                }

                // The parsed filter list may be null, which is why later code checks it before
                // use.
                var customMetaDataFilters = GetCustomMetaDataFiltersFromString(customMetaDataFiltersJson);
                int totalCountFiltered = 0;
                int totalCountUnfiltered = 0;

                var customMetaDataUsesItems = new List<CustomMetaDataUses>();

                // The item ids come from the current user's roles and are passed to every count
                // and fetch below, so all of them work on the same item set.
                var configItemIds = ConfigItemExtension.GetUniqueItemIds(currentUser.Roles);

                // When the permission checks have cleared every requested flag, no query runs, and
                // the response carries an empty list with both counts at zero.
                if (repositoryTypes != CustomMetaDataRepositoryTypes.None)
                {
                    // The filtered count uses the requested types, custom metadata filters, text
                    // filter and includeDeleted, which are the same inputs GetUses receives.
                    totalCountFiltered = CustomMetaDataManager.CountUses(customMetaDataFilters, repositoryTypes, includeDeleted, filter, configItemIds);

                    customMetaDataUsesItems = new List<CustomMetaDataUses>();

                    // Details about customMetaDataUsesItems
                    if (ValidPaginationGetAll(totalCountFiltered, numberOfItems, page))
                    {
                        // Rows are fetched only when the requested page fits within
                        // totalCountFiltered.
                        customMetaDataUsesItems = CustomMetaDataManager.GetUses(customMetaDataFilters, repositoryTypes, numberOfItems, page, includeDeleted, filter, orderBy, configItemIds);
                    }

                    // How many items that wasn't filtered
                    totalCountUnfiltered = totalCountFiltered;

                    // A second count is only needed when the request narrows by type or text;
                    // otherwise the filtered count already equals the unfiltered one. Custom
                    // metadata filters also trigger it.
                    if (repositoryTypes != CustomMetaDataRepositoryTypes.All || !String.IsNullOrEmpty(filter) || (customMetaDataFilters != null && customMetaDataFilters.Any()))
                    {
                        // When not all types are requested or filtering is applied.
                        if (customMetaDataFilters != null)
                        {
                            // Reset filters to get "all data" for number of items unfiltered and then remove filters
                            customMetaDataFilters.ForEach(f => { f.Value = String.Empty; if (f.Options == CustomMetaDataFilterOptions.None) { f.Options = CustomMetaDataFilterOptions.ContainsOr; } });
                        }

                        // Runs after GetUses, so blanking the filter values just above (and
                        // turning None options into ContainsOr) cannot change the page already
                        // fetched. This count uses All types and empty text. Example: a request
                        // for Policy with text "abc" reports Policy matches as the filtered total
                        // and every use, regardless of type and text, as the unfiltered total.
                        totalCountUnfiltered = CustomMetaDataManager.CountUses(customMetaDataFilters, CustomMetaDataRepositoryTypes.All, includeDeleted, String.Empty, configItemIds);
                    }
                }

                // Paging in the body is based on the filtered count, while the unfiltered count
                // travels in a separate response header.
                return Response_Ok_WithEtag(CreateCollection_MultiOk(customMetaDataUsesItems, totalCountFiltered, page, numberOfItems), CreateHeaderUnfilteredNumberOfItems(totalCountUnfiltered));
            }
            catch (Exception e)
            {
                // Exceptions from the permission checks, filter parsing or the manager calls all
                // end up here.
                return Response_Exception(e, "List Custom Metadata Uses");
            }
        }

        /// <summary>
        /// Gets a single custom metadata.
        /// </summary>
        /// <returns></returns>
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(CustomMetaData))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "The requesting User must be a member of the Gallerel Administrators role to use this function.", typeof(Error))]
        [SwaggerResponse(HttpStatusCode.NotFound)]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
        [Route("{id:int}")]
        [HttpGet]
        public HttpResponseMessage Get(int id, bool basicModel = false, bool includeDeletedCustomValues = false)
        {
            try
            {
                // basicModel and includeDeletedCustomValues are passed through unchanged, and a
                // null result is treated as an unknown id.
                CustomMetaData customMetaData = CustomMetaDataManager.GetById(id, basicModel, includeDeletedCustomValues);

                if (customMetaData == null)
                {
                    // The 404 message echoes the requested id so the caller can see which lookup
                    // failed.
                    return Response_NotFound("404", "Not Found", String.Format("The provided Custom Metadata id '{0}' does not match with any of the existing Custom Metadata.", id));
                }

                // Trims the values before returning, so the single read has the same payload shape
                // as each row in List.
                customMetaData = RemoveCustomValues(customMetaData);

                return Response_Ok_WithEtag(CreateCollection_SingleOk(customMetaData), null);
            }
            catch (Exception e)
            {
                return Response_Exception(e, "Get Custom Metadata");
            }
        }

        /// <summary>
        /// Removes the custom values.
        /// </summary>
        /// <param name="customMetaData">The custom meta data.</param>
        /// <returns></returns>
        private CustomMetaData RemoveCustomValues(CustomMetaData customMetaData)
        {
            // Choice types return untouched because their values are the options a client has to
            // display.
            if (customMetaData.DataType == CustomMetaDataType.CheckBox || customMetaData.DataType == CustomMetaDataType.Select || customMetaData.DataType == CustomMetaDataType.MultiSelect)
            {
                return customMetaData;
            }

            if (customMetaData.DataType == CustomMetaDataType.DataTable)
            {
                // Finds the first value whose Description matches "Default table layout" with case
                // ignored, so a value described as "default TABLE layout" also counts.
                CustomValue defaultValue = customMetaData.CustomValues.FirstOrDefault(cv => String.Compare(cv.Description, "Default table layout", true) == 0);

                // If default table layout is not found and set, we set the default value
                if (defaultValue == null)
                {
                    // When no layout value exists, a layout with one column named Column and no
                    // rows is built for the response only; it is not saved.
                    defaultValue = new CustomValue()
                    {
                        Description = "Default table layout",
                        Value = "{ Columns: [{ Name: \"Column\" }], Data: [] }"
                    };
                }

                // Remove unrelevant data to reduce payload
                customMetaData.CustomValues = new List<CustomValue>() { defaultValue };

                // DataTable definitions leave with exactly one value, the found or built layout.
                return customMetaData;
            }

            // Remove unrelevant data to reduce payload
            customMetaData.CustomValues = new List<CustomValue>();

            // All other data types leave with an empty CustomValues list.
            return customMetaData;
        }

        /// <summary>
        /// Gets the by name.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns></returns>
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(CustomMetaData))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "The requesting User must be a member of the Gallerel Administrators role to use this function.", typeof(Error))]
        [SwaggerResponse(HttpStatusCode.NotFound)]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
        [Route("GetByName")]
        [ActionName("GetByName")]
        public HttpResponseMessage GetCustomMetaDataByName(string name)
        {
            // The name is passed to the manager as received, and a null result becomes a 404 that
            // quotes the name.
            CustomMetaData customMetaData = CustomMetaDataManager.GetByName(name);

            if (customMetaData == null)
            {
                return Response_NotFound("404", "Not Found", "The provided Custom Metadata name '" + name + "' does not match with any of the existing Custom Metadata.");
            }

            // Applies the same payload trimming as Get, so both lookups return the same shape.
            customMetaData = RemoveCustomValues(customMetaData);

            return Response_Ok_WithEtag(CreateCollection_SingleOk(customMetaData), null);
        }

        /// <summary>
        /// Deletes the specified custom metadata.
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [GallerelAuthorization((ProtectionLevels.Repository_M), PermissionObjectTypes.Repository_CustomMetaDatas, "id")]
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(bool))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "The requesting User must be a member of the Gallerel Administrators role to use this function.", typeof(Error))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
        [Route("{id:int}")]
        [HttpDelete]
        public HttpResponseMessage Delete(int id)
        {
            // The sequential guid is created once per request and passed to Delete together with
            // the loaded object.
            SequentialGuid seqGuid = SequentialGuid.NewSequentialGuid();

            // The record is loaded first so that an unknown id gets a 404 instead of a delete
            // call.
            var customMetaData = CustomMetaDataManager.GetById(id, false, false);

            if (customMetaData == null)
            {
                return Response_NotFound("404", "Not Found", String.Format("The provided Custom Metadata id '{0}' does not match with any of the existing Custom Metadata.", id));
            }

            // Delete receives the loaded object rather than the id alone.
            CustomMetaDataManager.Delete(customMetaData, seqGuid);

            var returnCollection = new Collection()
            {
                Href = Request.RequestUri,
                Items = new List<Item>() { new Item() { Data = ActionStatus.Deleted.ToString() } }
            };

            // The body reports the action status text inside a one-item collection rather than the
            // deleted object.
            return Response_Ok_WithEtag(returnCollection, null);
        }

        /// <summary>
        /// Restores the specified identifier.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <returns></returns>
        [GallerelAuthorization((ProtectionLevels.Repository_M), PermissionObjectTypes.Repository_CustomMetaDatas, "id")]
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(bool))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "The requesting User must be a member of the Gallerel Administrators role to use this function.", typeof(Error))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
        [Route("{id:int}/Restore")]
        [HttpPut]
        public HttpResponseMessage Restore(int id)
        {
            try
            {
                SequentialGuid seqGuid = SequentialGuid.NewSequentialGuid();
                // Restore works on the object loaded here, with basicModel and
                // includeDeletedCustomValues both false.
                var customMetaData = CustomMetaDataManager.GetById(id, false, false);

                // Any failure in loading or restoring is caught below and reported with the id in
                // the message.
                CustomMetaDataManager.Restore(customMetaData, seqGuid);

                var returnCollection = new Collection()
                {
                    Href = Request.RequestUri,
                    Items = new List<Item>() { new Item() { Data = ActionStatus.Ok.ToString() } }
                };

                return Response_Ok_WithEtag(returnCollection, null);
            }
            catch (Exception e)
            {
                return Response_Exception(e, $"Failed to restore Custom Metadata {id}");
            }
        }

        /// <summary>
        /// Edits the specified identifier.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <param name="data">The data.</param>
        /// <returns></returns>
        [GallerelAuthorization((ProtectionLevels.Repository_M), PermissionObjectTypes.Repository_CustomMetaDatas, "id")]
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(CustomMetaData))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "The requesting User must be a member of the Gallerel Administrators role to use this function.", typeof(Error))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "The input data is invalid", typeof(Error))]
        [SwaggerResponse(HttpStatusCode.NotFound, Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
        [Route("{id:int}")]
        [HttpPut]
        public HttpResponseMessage Edit(int id, CustomMetaData data)
        {
            try
            {
                // The stored record is loaded only to compare its name and data type and to
                // confirm the id exists; the request body is what gets saved.
                var customMetaData = CustomMetaDataManager.GetById(id, false, false);

                if (customMetaData == null)
                {
                    return Response_NotFound("404", "Not Found", String.Format("The provided Custom Metadata id '{0}' does not match with any of the existing Custom Metadata.", id));
                }

                // The id from the route overwrites any id in the body, so the save always targets
                // the record named in the URL.
                data.CustomMetaDataId = id;

                SequentialGuid seqGuid = SequentialGuid.NewSequentialGuid();

                // Errors from ValidateItem are collected first, and the name and data type checks
                // below add to the same list so that every problem is returned in one 400.
                List<Error> validationResult = ValidateItem(data);

                // Convert base64 to byte
                foreach (CustomValue customValue in data.CustomValues)
                {
                    // Only values marked as changed that also carry base64 text are decoded.
                    // Malformed base64 makes Convert.FromBase64String throw a FormatException,
                    // which the catch turns into an error response.
                    if (customValue.FileChanged && customValue.FileBase64 != null)
                    {
                        customValue.File = Convert.FromBase64String(customValue.FileBase64);
                    }
                }

                var isNameValid = false;

                // When Strings.Compare reports the stored and new names as equal, the record keeps
                // its own name, which IsNameAvailable would otherwise report as taken.
                if (Strings.Compare(customMetaData.Name, data.Name))
                {
                    // Is same which is okey
                    isNameValid = true;
                }
                else
                {
                    // Any other name must be free according to the manager.
                    isNameValid = CustomMetaDataManager.IsNameAvailable(data.Name);
                }

                if (isNameValid == false)
                {
                    validationResult.Add(new Error() { Title = "Custom Metadata name", Message = "Custom Metadata name already in use on another Custom Metadata" });
                }

                if (customMetaData.DataType != data.DataType)
                {
                    // User has tried to change data type. Only allowed when 0 Custom Values have been added.
                    var countCustomValues = CustomValueManager.CountByCustomMetaDataId(customMetaData.CustomMetaDataId.Value, true, "", false);

                    if (countCustomValues > 0)
                    {
                        validationResult.Add(new Error() { Title = "Data type can not be changed", Message = String.Format("Data Type can not be changed when values are added for the field, found {0} values", countCustomValues) });
                    }
                }

                // Nothing is saved if any check failed, including the base64 decoding above, which
                // has already run on the body at this point.
                if (validationResult.Count > 0)
                {
                    return Response_BadRequest("400", "Bad Request", "Input error(s)", validationResult);
                }

                // The saved object returned by the manager replaces the loaded one, so the
                // response reflects what was stored.
                customMetaData = CustomMetaDataManager.Save(data, seqGuid);

                // Remove unrelevant data to reduce payload
                customMetaData = RemoveCustomValues(customMetaData);

                // Edit responds with Response_Ok, while the read actions use Response_Ok_WithEtag.
                return Response_Ok(CreateCollection_SingleOk(customMetaData));
            }
            catch (Exception e)
            {
                return Response_Exception(e, "Edit");
            }
        }

        /// <summary>
        /// Adds the specified data.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <returns></returns>
        [GallerelAuthorization((ProtectionLevels.Repository_C), PermissionObjectTypes.Repository_CustomMetaDatas, "id")]
        [SwaggerResponse(HttpStatusCode.Created, Type = typeof(CustomMetaData))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "The requesting User must be a member of the Gallerel Administrators role to use this function.", typeof(Error))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "The input data is invalid", typeof(Error))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
        [Route("")]
        [HttpPost]
        public HttpResponseMessage Add(CustomMetaData data)
        {
            try
            {
                // Unlike Edit, Add validates and checks the name before decoding any files, so a
                // rejected request never decodes base64.
                List<Error> validationResult = ValidateItem(data);

                // A new definition must use a name the manager reports as available; no own-name
                // exception applies here because the record does not exist yet.
                if (CustomMetaDataManager.IsNameAvailable(data.Name) == false)
                {
                    validationResult.Add(new Error() { Title = "Custom Metadata name", Message = "Custom Metadata name already in use on another Custom Metadata" });
                }

                if (validationResult.Count > 0)
                {
                    return Response_BadRequest("400", "Bad Request", "Input error(s)", validationResult);
                }

                // Convert base64 to byte
                foreach (CustomValue customValue in data.CustomValues)
                {
                    if (customValue.FileChanged && customValue.FileBase64 != null)
                    {
                        // Decoding follows the same rule as Edit, and a FormatException from bad
                        // base64 is caught below.
                        customValue.File = Convert.FromBase64String(customValue.FileBase64);
                    }
                }

                SequentialGuid seqGuid = SequentialGuid.NewSequentialGuid();

                // The object returned by Save replaces the request body, so the trimmed result
                // reflects stored values.
                data = CustomMetaDataManager.Save(data, seqGuid);

                var createdObject = RemoveCustomValues(data);

                // Answers with Created and the trimmed saved definition.
                return Response_Created(CreateCollection_SingleOk(createdObject));
            }
            catch (Exception e)
            {
                return Response_Exception(e, "Add");
            }
        }

        /// <summary>
        /// Adds the custom value.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <param name="data">The data.</param>
        /// <returns></returns>
        [GallerelAuthorization((ProtectionLevels.Repository_C), PermissionObjectTypes.Repository_CustomMetaDatas, "id")]
        [SwaggerResponse(HttpStatusCode.Created, Type = typeof(CustomValue))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "The requesting User must be a member of the Gallerel Administrators role to use this function.", typeof(Error))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "The input data is invalid", typeof(Error))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
        [Route("{id:int}/CustomValues")]
        [HttpPost]
        public HttpResponseMessage AddCustomValue(int id, CustomValue data)
        {
            try
            {
                int customMetaDataId = id;

                // The new value is validated on its own before its parent definition is loaded.
                List<Error> validationResult = ValidateItem(data);

                if (validationResult.Count > 0)
                {
                    return Response_BadRequest("400", "Bad Request", "Input errors", validationResult);
                }

                // The parent is loaded with its values so that the type check and the duplicate
                // check below can use them.
                var customMetaData = CustomMetaDataManager.GetById(customMetaDataId, false, false);

                // Only Select, MultiSelect and CheckBox accept new values; for example, a
                // DataTable or a text type gets a 400.
                if (customMetaData.DataType != CustomMetaDataType.Select && customMetaData.DataType != CustomMetaDataType.MultiSelect && customMetaData.DataType != CustomMetaDataType.CheckBox)
                {
                    return Response_BadRequest("400", "Bad Request", "You may only add Custom Values to Custom Metadatas with types Select, Multi Select, or CheckBox.");
                }

                // Duplicates are detected by exact string equality on Value, which is
                // case-sensitive, so "Red" and "red" are different values.
                var existingCustomValue = customMetaData.CustomValues.FirstOrDefault(cv => cv.Value == data.Value);

                if (existingCustomValue != null)
                {
                    // An existing value is returned with a Created status instead of adding a
                    // second copy, so repeating the same request adds nothing.
                    return Response_Created(CreateCollection_SingleOk(existingCustomValue));
                }

                // Convert base64 to byte
                if (data.FileChanged && data.FileBase64 != null)
                {
                    data.File = Convert.FromBase64String(data.FileBase64);
                }

                // The value is added to the parent's list, and the whole parent is saved in one
                // call.
                customMetaData.CustomValues.Add(data);

                SequentialGuid seqGuid = SequentialGuid.NewSequentialGuid();
                customMetaData = CustomMetaDataManager.Save(customMetaData, seqGuid);
                // Looks the value up again in the saved parent by its Value, so the response
                // carries whatever the save filled in.
                var createdObject = customMetaData.CustomValues.FirstOrDefault(cv => cv.Value == data.Value);

                return Response_Created(CreateCollection_SingleOk(createdObject));
            }
            catch (Exception e)
            {
                return Response_Exception(e, "Unable to add Custom Value");
            }
        }

        /// <summary>
        /// Determines whether the specified name is available.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="id">The identifier.</param>
        /// <returns>
        ///   <c>true</c> if the specified name is available; otherwise, <c>false</c>.
        /// </returns>
        [HttpGet]
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(bool))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "The requesting User must be a member of the Gallerel Administrators role to use this function.", typeof(Error))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "The input data is invalid", typeof(Error))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
        [Route("IsNameAvailable")]
        [Route("{id:int}/IsNameAvailable")]
        [ActionName("IsNameAvailable")]
        public HttpResponseMessage IsNameAvailable(string name, int? id = null)
        {
            try
            {
                // A null or empty name is rejected before any lookup.
                if (String.IsNullOrEmpty(name))
                {
                    return Response_BadRequest("400", "Bad Request", "No valid name specified.");
                }

                bool okey = false;

                // With an id, the record's own current name counts as available, which lets an
                // edit form keep the name unchanged.
                if (id.HasValue)
                {
                    var customMetaData = CustomMetaDataManager.GetById(id.Value, false, false);

                    if (customMetaData == null)
                    {
                        return Response_NotFound("404", "Not Found", String.Format("The provided Custom Metadata id '{0}' does not match with any of the existing Custom Metadata.", id));
                    }

                    // This comparison ignores case under the current culture, so "Size" matches a
                    // stored "size".
                    if (String.Compare(customMetaData.Name, name, StringComparison.CurrentCultureIgnoreCase) == 0)
                    {
                        okey = true;
                    }
                }

                if (okey == false)
                {
                    // Used when no id was given or the name differs from the record's own; the
                    // manager then decides.
                    okey = CustomMetaDataManager.IsNameAvailable(name);
                }

                // The answer is a single boolean in a collection, not a status code.
                return Response_Ok(CreateCollection_SingleOk(okey));
            }
            catch (Exception e)
            {
                // Errors from the lookup or the manager call are reported with a fixed message.
                return Response_Exception(e, "Could not check if name for Custom Metadata is available");
            }
        }
    }
}
