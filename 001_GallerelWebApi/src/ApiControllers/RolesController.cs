/*
 * Administrator-only HTTP endpoints over RoleManager: a paged list with filtered and unfiltered
 * counts, the default roles for new views, and get, add, edit, delete and restore of a single
 * role. Every action runs inside a try/catch that turns any exception into a Response_Exception
 * reply carrying an action-specific message. Writes pass RoleManager a correlation id, which is
 * the caller's or else a new sequential GUID. Add and Edit collect validation and name-conflict
 * errors into one list, so a single 400 reply reports them all.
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
    /// The roles, each with its permissions and users; administrators only.
    /// </summary>
    [RoutePrefix("api/Roles")]
    [GallerelAuthorization(ProtectionLevels.Administrator)]
    public class RolesController : BaseApiController
    {
        /// <summary>
        /// A page of the roles (filter on name and description), without the deleted
        /// ones unless includeDeleted; the unfiltered count in a header.
        /// </summary>
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(IEnumerable<Role>))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof(Error))]
        [Route("")]
        [HttpGet]
        public HttpResponseMessage List(bool includeDeleted = false, int numberOfItems = 25, int page = 1, string filter = "", string orderBy = null)
        {
            try
            {
                // With includeDeleted the count covers every role; otherwise only active ones. The
                // same choice is made for the unfiltered count and for the page query, so all
                // three describe the same set.
                int total = includeDeleted ? RoleManager.CountAll(filter) : RoleManager.CountAllActive(filter);
                // An empty filter makes the unfiltered count equal the total, so the second query
                // is skipped. With filter "adm", total counts only matches and this line counts
                // the whole set with a null filter.
                int unfiltered = string.IsNullOrEmpty(filter) ? total : includeDeleted ? RoleManager.CountAll(null) : RoleManager.CountAllActive(null);
                var items = new List<Role>();

                // When ValidPaginationGetAll rejects this page and size for the total, items stays
                // empty and the reply is still an OK collection that carries both counts.
                if (ValidPaginationGetAll(total, numberOfItems, page))
                    items = includeDeleted ? RoleManager.GetAll(numberOfItems, page, filter, orderBy) : RoleManager.GetAllActive(numberOfItems, page, filter, orderBy);

                // The unfiltered count goes in a header, beside the paged collection built from
                // total, page and numberOfItems.
                return Response_Ok_WithEtag(CreateCollection_MultiOk_WithLinks(items, total, page, numberOfItems), CreateHeaderUnfilteredNumberOfItems(unfiltered));
            }
            catch (Exception ex)
            {
                return Response_Exception(ex, "Could not get Roles");
            }
        }

        /// <summary>
        /// The roles a new log or monitor view gets.
        /// </summary>
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(IEnumerable<Role>))]
        [Route("DefaultRolesInViews")]
        [HttpGet]
        public HttpResponseMessage DefaultRolesInViews()
        {
            try
            {
                // The default roles come back as one unpaged collection.
                return Response_Ok_WithEtag(CreateCollection_MultiOk(RoleManager.GetDefaultRolesInViews()));
            }
            catch (Exception ex)
            {
                return Response_Exception(ex, "Could not get the default Roles in views");
            }
        }

        /// <summary>
        /// Returns the role with this id, or 404 when RoleManager finds none.
        /// </summary>
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(Role))]
        [SwaggerResponse(HttpStatusCode.NotFound, Type = typeof(Error))]
        [Route("{id:int}")]
        [HttpGet]
        public HttpResponseMessage Get(int id)
        {
            try
            {
                var item = RoleManager.GetById(id);

                if (item == null)
                    return Response_NotFound("404", "Not Found", $"The provided Role id '{id}' does not match with any of the existing Roles.");

                return Response_Ok_WithEtag(CreateCollection_SingleOk(item));
            }
            catch (Exception ex)
            {
                return Response_Exception(ex, "Could not get Role");
            }
        }

        /// <summary>
        /// Adds a role with its permissions and users; the name must not be in use (in any case).
        /// </summary>
        [SwaggerResponse(HttpStatusCode.Created, Type = typeof(Role))]
        [SwaggerResponse(HttpStatusCode.BadRequest, Description = "The input data is invalid", Type = typeof(Error))]
        [Route("")]
        [HttpPost]
        public HttpResponseMessage Add([FromBody] Role data, Guid? correlationId = null)
        {
            try
            {
                // Clearing RoleId before validation means any id sent in the body is ignored and
                // Save receives the role without one.
                data.RoleId = null;
                var errors = ValidateItem(data);

                // The name check runs even when validation already failed, so a duplicate name is
                // reported together with the other errors.
                if (!RoleManager.IsNameAvailable(data.Name))
                    errors.Add(new Error { Title = "Role name", Message = $"The Role '{data.Name}' already exists" });

                if (errors.Count > 0)
                    return Response_BadRequest("400", "Bad Request", "Input error(s)", errors);

                // The reply is 201 Created wrapping the role as returned by Save.
                return Response_Created(CreateCollection_SingleOk(RoleManager.Save(data, correlationId ?? SequentialGuid.NewSequentialGuid())));
            }
            catch (Exception ex)
            {
                return Response_Exception(ex, "Could not add Role");
            }
        }

        /// <summary>
        /// Edits the role, and its permissions and users when given; a new name must not be another role's.
        /// </summary>
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(Role))]
        [SwaggerResponse(HttpStatusCode.BadRequest, Description = "The input data is invalid", Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.NotFound, Type = typeof(Error))]
        [Route("{id:int}")]
        [HttpPut]
        public HttpResponseMessage Edit(int id, [FromBody] Role data, Guid? correlationId = null)
        {
            try
            {
                var stored = RoleManager.GetById(id);

                if (stored == null)
                    return Response_NotFound("404", "Not Found", $"The provided Role id '{id}' does not match with any of the existing Roles.");

                // The route id overrides any id in the body before validation and saving.
                data.RoleId = id;
                var errors = ValidateItem(data);

                // Keeping the role's own name, even with a different case, skips the availability
                // check. For example, renaming "Admins" to "admins" compares equal here, while
                // "Operators" must pass IsNameAvailable.
                if (!string.Equals(stored.Name, data.Name, StringComparison.CurrentCultureIgnoreCase) && !RoleManager.IsNameAvailable(data.Name))
                    errors.Add(new Error { Title = "Role name", Message = $"The Role '{data.Name}' already exists" });

                if (errors.Count > 0)
                    return Response_BadRequest("400", "Bad Request", "Input error(s)", errors);

                // The saved role returned by RoleManager.Save is the body of the 200 reply.
                return Response_Ok_WithEtag(CreateCollection_SingleOk(RoleManager.Save(data, correlationId ?? SequentialGuid.NewSequentialGuid())));
            }
            catch (Exception ex)
            {
                return Response_Exception(ex, "Could not edit Role");
            }
        }

        /// <summary>
        /// Deletes the role by id and replies with the Successful status as text; any failure
        /// inside RoleManager.Delete reaches the catch.
        /// </summary>
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(string))]
        [Route("{id:int}")]
        [HttpDelete]
        public HttpResponseMessage Delete(int id, Guid? correlationId = null)
        {
            try
            {
                RoleManager.Delete(id, correlationId ?? SequentialGuid.NewSequentialGuid());
                // The collection is built by hand, with the request URI as Href and one item whose
                // data is the status name.
                return Response_Ok_WithEtag(new Collection { Href = Request.RequestUri, Items = new List<Item> { new Item { Data = ActionStatus.Successful.ToString() } } });
            }
            catch (Exception ex)
            {
                return Response_Exception(ex, $"Could not delete Role with Id: {id}");
            }
        }

        /// <summary>
        /// Restores the role by id and replies with the Restore status as text, built the same way
        /// as the delete reply.
        /// </summary>
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(string))]
        [Route("{id:int}/Restore")]
        [HttpPut]
        public HttpResponseMessage Restore(int id, Guid? correlationId = null)
        {
            try
            {
                // A missing correlation id gets a fresh sequential GUID, as in the other writes.
                RoleManager.Restore(id, correlationId ?? SequentialGuid.NewSequentialGuid());
                return Response_Ok_WithEtag(new Collection { Href = Request.RequestUri, Items = new List<Item> { new Item { Data = ActionStatus.Restore.ToString() } } });
            }
            catch (Exception ex)
            {
                return Response_Exception(ex, $"Could not restore Role with Id: {id}");
            }
        }
    }
}
