/*
 * Serves the CRUD routes for integrations. IntegrationManager handles the integrations themselves,
 * and UpdateItemValues attaches what CustomFieldManager and CustomMetaDataManager return to each
 * integration before it is sent. Writes first validate the body and check that the name is free,
 * then hand the item to IntegrationManager.Save with a newly made sequential GUID; delete and
 * restore pass such a GUID too. Listing counts before it pages, so the response can carry both the
 * filtered total and the unfiltered count. Failures in list, get, add and edit become the
 * exception response with a message naming the action.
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
    /// Manage Integrations: the services and contracts that make up one flow of messages.
    /// </summary>
    [RoutePrefix("api/Integrations")]
    [GallerelAuthorization(ProtectionLevels.Administrator | ProtectionLevels.Access | ProtectionLevels.Repository, PermissionObjectTypes.Repository_Integrations, "id")]
    public class IntegrationsController : BaseRepositoryApiController<Integration>
    {
        /// <summary>
        /// The route prefix without 'api/', the same text as in the RoutePrefix attribute.
        /// </summary>
        internal static string RoutePrefix = "Integrations";

        /// <summary>
        /// A page of the integrations (with the deleted ones when includeDeleted) matching the filter
        /// (the name alone when matchNameOnly) and the custom metadata filters (a JSON list); with their
        /// custom fields and metadata when includeCustomFields.
        /// </summary>
        [Route("")]
        [HttpGet]
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(IEnumerable<Integration>))]
        public HttpResponseMessage List(bool? includeDeleted = null, int numberOfItems = 25, int page = 1, string filter = "",
            bool includeCustomFields = false, string orderBy = null, string customMetaDataFiltersJson = null, bool matchNameOnly = false)
        {
            try
            {
                var customMetaDataFilters = GetCustomMetaDataFiltersFromString(customMetaDataFiltersJson);
                // A null includeDeleted counts as false, so only active integrations are listed
                // unless true is sent.
                bool deleted = includeDeleted == true;

                int total = deleted ? IntegrationManager.CountAll(filter, customMetaDataFilters, matchNameOnly) : IntegrationManager.CountAllActive(filter, customMetaDataFilters, matchNameOnly);
                // Without filter text or metadata filters, the filtered total already is the
                // unfiltered count, which saves a second query; otherwise the counts are redone
                // with no filters. Example: with 40 active integrations of which 3 match the
                // filter, total is 3 and the header reports 40 unfiltered.
                int unfiltered = string.IsNullOrEmpty(filter) && (customMetaDataFilters == null || customMetaDataFilters.Count == 0) ? total : deleted ? IntegrationManager.CountAll(null, null, false) : IntegrationManager.CountAllActive(null, null, false);

                IList<Integration> items = new List<Integration>();
                // When ValidPaginationGetAll rejects the page and size for this total, the list
                // stays empty while the response still reports the total.
                if (ValidPaginationGetAll(total, numberOfItems, page))
                    items = deleted
                        ? IntegrationManager.GetAll(numberOfItems, page, filter, orderBy, customMetaDataFilters, matchNameOnly)
                        : IntegrationManager.GetAllActive(numberOfItems, page, filter, orderBy, customMetaDataFilters, matchNameOnly);

                // Custom fields and metadata cost two lookups per integration, so List adds them
                // only on request, whereas Get, Add and Edit always add them.
                if (includeCustomFields)
                {
                    foreach (var integration in items)
                        UpdateItemValues(integration);
                }

                return Response_Ok_WithEtag(CreateCollection_MultiOk_WithLinks(items, total, page, numberOfItems), CreateHeaderUnfilteredNumberOfItems(unfiltered));
            }
            catch (Exception ex)
            {
                return Response_Exception(ex, "There is a problem to List the Integrations.");
            }
        }

        [Route("{id:int}")]
        [HttpGet]
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(Integration))]
        [SwaggerResponse(HttpStatusCode.NotFound, Type = typeof(Error))]
        public HttpResponseMessage Get(int id)
        {
            try
            {
                var integration = IntegrationManager.GetById(id);

                if (integration == null)
                    return Response_NotFound("404", "Not Found", $"The provided Integration id '{id}' does not match with any of the existing Integrations.");

                UpdateItemValues(integration);
                return Response_Ok_WithEtag(CreateCollection_SingleOk(integration));
            }
            catch (Exception ex)
            {
                return Response_Exception(ex, $"Could not get Integration by id: {id}");
            }
        }

        /// <summary>
        /// Adds an integration with its services, contracts, custom field values and custom metadata.
        /// </summary>
        [Route("")]
        [HttpPost]
        [SwaggerResponse(HttpStatusCode.Created, Type = typeof(Integration))]
        [SwaggerResponse(HttpStatusCode.BadRequest, Type = typeof(Error))]
        public HttpResponseMessage Add(Integration data)
        {
            try
            {
                var errors = ValidateItem(data);

                // The availability check runs only for a non-empty name, and its error is reported
                // together with those from ValidateItem.
                if (data != null && !string.IsNullOrEmpty(data.Name) && !IntegrationManager.IsNameAvailable(data.Name))
                    errors.Add(new Error { Title = "Integration name", Message = "Integration name already in use on another Integration" });

                if (errors.Count > 0)
                    return Response_BadRequest("400", "Bad Request", "Input error(s)", errors);

                // The id sent in the body is dropped before saving.
                data.IntegrationId = null;
                var integration = IntegrationManager.Save(data, SequentialGuid.NewSequentialGuid());
                UpdateItemValues(integration);

                return Response_Created(CreateCollection_SingleOk(integration));
            }
            catch (Exception ex)
            {
                return Response_Exception(ex, "Could not add the Integration");
            }
        }

        [Route("{id:int}")]
        [HttpPut]
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(Integration))]
        [SwaggerResponse(HttpStatusCode.BadRequest, Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.NotFound, Type = typeof(Error))]
        public HttpResponseMessage Edit(int id, Integration data)
        {
            try
            {
                // The integration must exist before the body is validated, so an unknown id gives
                // 404 even when the body is invalid.
                var stored = IntegrationManager.GetById(id);

                if (stored == null)
                    return Response_NotFound("404", "Not Found", $"The provided Integration id '{id}' does not match with any of the existing Integrations.");

                var errors = ValidateItem(data);

                // The name is checked only when it changed, ignoring case in the current culture.
                // Renaming 'Orders' to 'ORDERS' skips the check, so an integration can keep its
                // own name without a clash.
                if (data != null && !string.IsNullOrEmpty(data.Name) && string.Compare(stored.Name, data.Name, StringComparison.CurrentCultureIgnoreCase) != 0 && !IntegrationManager.IsNameAvailable(data.Name))
                    errors.Add(new Error { Title = "Integration name", Message = "Integration name already in use on another Integration" });

                if (errors.Count > 0)
                    return Response_BadRequest("400", "Bad Request", "Input error(s)", errors);

                // The route id takes precedence over any id in the body.
                data.IntegrationId = id;
                var integration = IntegrationManager.Save(data, SequentialGuid.NewSequentialGuid());
                UpdateItemValues(integration);

                return Response_Ok(CreateCollection_SingleOk(integration));
            }
            catch (Exception ex)
            {
                return Response_Exception(ex, "Could not save the Integration");
            }
        }

        [Route("{id:int}")]
        [HttpDelete]
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(string))]
        public HttpResponseMessage Delete(int id)
        {
            // Delete and Restore do no lookup and have no try block. The manager's result is not
            // examined, and once the call returns the response carries ActionStatus.OK as text.
            IntegrationManager.Delete(id, SequentialGuid.NewSequentialGuid());
            return Response_Ok(CreateCollection_SingleOk(ActionStatus.OK.ToString()));
        }

        [Route("{id:int}/Restore")]
        [HttpPut]
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(string))]
        public HttpResponseMessage Restore(int id)
        {
            IntegrationManager.Restore(id, SequentialGuid.NewSequentialGuid());
            return Response_Ok(CreateCollection_SingleOk(ActionStatus.OK.ToString()));
        }

        private void UpdateItemValues(Integration integration)
        {
            // IntegrationId.Value throws InvalidOperationException for an integration without an
            // id, so this is only called with integrations read or saved through the manager.
            integration.CustomFields = CustomFieldManager.GetCustomFieldsByIntegrationId(integration.IntegrationId.Value);
            integration.CustomMetaDatas = CustomMetaDataManager.GetCustomMetaDatasByIntegrationId(integration.IntegrationId.Value);
        }
    }
}
