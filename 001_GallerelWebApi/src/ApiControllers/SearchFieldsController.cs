/*
 * Lets administrators list, read, add, edit, delete and restore search fields through
 * SearchFieldManager, each answer wrapped in a Collection+JSON response. Add and Edit share
 * InputErrors, which joins the model's own validation with a check that the name is free and that
 * no expression is blank. Either one answers 400 with every error found before anything is saved.
 * Each write passes a correlation id to the manager and makes a new sequential GUID when the
 * caller sends none. Deleted search fields stay listable with includeDeleted and can be restored.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using Swagger.Net.Annotations;
using IBSS.Libraries.Common.Generic;
using Gallerel.Model.Api.v1_0;
using Gallerel.Model.Config;
using IBSS.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.WebApi.Attributes;
using Error = IBSS.Libraries.Models.Generic.Api.Collection_Json.Error;

namespace Gallerel.WebApi.ApiControllers
{
    /// <summary>
    /// The search fields, each with its data type and the expressions that extract its values from
    /// messages (the Web Client's search field pages); administrators only.
    /// </summary>
    [RoutePrefix("api/SearchFields")]
    [GallerelAuthorization(ProtectionLevels.Administrator)]
    public class SearchFieldsController : BaseApiController
    {
        /// <summary>
        /// A page of the search fields (filter on name, display name and description), without the
        /// deleted ones unless includeDeleted; the unfiltered count in a header.
        /// </summary>
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(IEnumerable<SearchField>))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof(Error))]
        [Route("")]
        [HttpGet]
        public HttpResponseMessage List(bool includeDeleted = false, int numberOfItems = 25, int page = 1, string filter = "", string orderBy = null)
        {
            try
            {
                // The count that matches the filter, including deleted search fields only when
                // includeDeleted is set.
                int total = includeDeleted ? SearchFieldManager.CountAll(filter) : SearchFieldManager.CountAllActive(filter);
                // Without a filter the filtered count is reused. Otherwise a second count runs
                // with no filter, for example 3 matching out of 40 in all.
                int unfiltered = string.IsNullOrEmpty(filter) ? total : includeDeleted ? SearchFieldManager.CountAll(null) : SearchFieldManager.CountAllActive(null);
                var items = new List<SearchField>();

                // When the page is rejected, no page query runs and an empty list is returned
                // together with the counts.
                if (ValidPaginationGetAll(total, numberOfItems, page))
                    items = includeDeleted ? SearchFieldManager.GetAll(numberOfItems, page, filter, orderBy) : SearchFieldManager.GetAllActive(numberOfItems, page, filter, orderBy);

                return Response_Ok_WithEtag(CreateCollection_MultiOk_WithLinks(items, total, page, numberOfItems), CreateHeaderUnfilteredNumberOfItems(unfiltered));
            }
            catch (Exception ex)
            {
                return Response_Exception(ex, "Could not get Search Fields");
            }
        }

        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(SearchField))]
        [SwaggerResponse(HttpStatusCode.NotFound, Type = typeof(Error))]
        [Route("{id:int}")]
        [HttpGet]
        public HttpResponseMessage Get(int id)
        {
            try
            {
                // An unknown id gives a 404, not an empty collection.
                var item = SearchFieldManager.GetById(id);

                if (item == null)
                    return Response_NotFound("404", "Not Found", $"The provided Search Field id '{id}' does not match with any of the existing Search Fields.");

                return Response_Ok_WithEtag(CreateCollection_SingleOk(item));
            }
            catch (Exception ex)
            {
                return Response_Exception(ex, "Could not get Search Field");
            }
        }

        /// <summary>
        /// Adds a search field with its data type and expressions; the name must not be in use (in any case).
        /// </summary>
        [SwaggerResponse(HttpStatusCode.Created, Type = typeof(SearchField))]
        [SwaggerResponse(HttpStatusCode.BadRequest, Description = "The input data is invalid", Type = typeof(Error))]
        [Route("")]
        [HttpPost]
        public HttpResponseMessage Add([FromBody] SearchField data, Guid? correlationId = null)
        {
            try
            {
                // Any id in the body is discarded, so Save never receives a client-chosen id. A
                // null body still goes on to validation.
                if (data != null)
                    data.SearchFieldId = null;

                // Without a stored search field, the name is always checked for availability.
                var errors = InputErrors(data, null);

                if (errors.Count > 0)
                    return Response_BadRequest("400", "Bad Request", "Input error(s)", errors);

                // Answers 201 with the item that Save returns.
                return Response_Created(CreateCollection_SingleOk(SearchFieldManager.Save(data, correlationId ?? SequentialGuid.NewSequentialGuid())));
            }
            catch (Exception ex)
            {
                return Response_Exception(ex, "Could not add Search Field");
            }
        }

        /// <summary>
        /// Edits the search field, and its expressions when given; a new name must not be another search field's.
        /// </summary>
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(SearchField))]
        [SwaggerResponse(HttpStatusCode.BadRequest, Description = "The input data is invalid", Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.NotFound, Type = typeof(Error))]
        [Route("{id:int}")]
        [HttpPut]
        public HttpResponseMessage Edit(int id, [FromBody] SearchField data, Guid? correlationId = null)
        {
            try
            {
                // The search field must exist, so an unknown id gives 404 before any validation.
                var stored = SearchFieldManager.GetById(id);

                if (stored == null)
                    return Response_NotFound("404", "Not Found", $"The provided Search Field id '{id}' does not match with any of the existing Search Fields.");

                // The route's id replaces whatever id the body carries.
                if (data != null)
                    data.SearchFieldId = id;

                // The stored search field lets an unchanged name skip the availability check.
                var errors = InputErrors(data, stored);

                if (errors.Count > 0)
                    return Response_BadRequest("400", "Bad Request", "Input error(s)", errors);

                return Response_Ok_WithEtag(CreateCollection_SingleOk(SearchFieldManager.Save(data, correlationId ?? SequentialGuid.NewSequentialGuid())));
            }
            catch (Exception ex)
            {
                return Response_Exception(ex, "Could not edit Search Field");
            }
        }

        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(string))]
        [Route("{id:int}")]
        [HttpDelete]
        public HttpResponseMessage Delete(int id, Guid? correlationId = null)
        {
            try
            {
                // No existence check happens here; a failure inside Delete is answered by
                // Response_Exception.
                SearchFieldManager.Delete(id, correlationId ?? SequentialGuid.NewSequentialGuid());
                return Response_Ok_WithEtag(new Collection { Href = Request.RequestUri, Items = new List<Item> { new Item { Data = ActionStatus.Successful.ToString() } } });
            }
            catch (Exception ex)
            {
                return Response_Exception(ex, $"Could not delete Search Field with Id: {id}");
            }
        }

        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(string))]
        [Route("{id:int}/Restore")]
        [HttpPut]
        public HttpResponseMessage Restore(int id, Guid? correlationId = null)
        {
            try
            {
                // Like Delete, a failure is answered by Response_Exception.
                SearchFieldManager.Restore(id, correlationId ?? SequentialGuid.NewSequentialGuid());
                return Response_Ok_WithEtag(new Collection { Href = Request.RequestUri, Items = new List<Item> { new Item { Data = ActionStatus.Restore.ToString() } } });
            }
            catch (Exception ex)
            {
                return Response_Exception(ex, $"Could not restore Search Field with Id: {id}");
            }
        }

        /// <summary>
        /// The model's own checks, a name no other search field has, and expressions that each hold one.
        /// </summary>
        private List<Error> InputErrors(SearchField data, SearchField stored)
        {
            // The model's own validation runs first, also on a null body, whose errors are
            // returned as they are.
            var errors = ValidateItem(data);

            if (data == null)
                return errors;

            // The name is checked only for a new search field or a name that changes beyond letter
            // case under the current culture. Renaming "Orders" to "ORDERS" therefore skips the
            // check.
            if ((stored == null || !string.Equals(stored.Name, data.Name, StringComparison.CurrentCultureIgnoreCase)) && !SearchFieldManager.IsNameAvailable(data.Name))
                errors.Add(new Error { Title = "Search Field name", Message = $"The Search Field '{data.Name}' already exists" });

            // A null expression list checks nothing. Each blank or whitespace-only expression adds
            // its own error, so two blank expressions give two identical errors.
            foreach (var expression in data.SearchFieldExpressions ?? new List<SearchFieldExpression>())
            {
                if (string.IsNullOrWhiteSpace(expression.Expression))
                    errors.Add(new Error { Title = "Search Field Expression", Message = "Every expression must hold an expression" });
            }

            // An empty list means the input passed every check.
            return errors;
        }
    }
}
