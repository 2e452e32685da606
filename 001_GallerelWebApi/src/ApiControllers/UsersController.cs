/*
 * Serves administrators' management of users: paged listing with or without deleted users,
 * reading, adding, editing, deleting and restoring, each delegating to UserManager and wrapping
 * the result in Collection+JSON replies built by BaseApiController. Each action catches any
 * exception and answers with Response_Exception and an action-specific message. Add and Edit
 * gather ValidateItem's errors together with a DOMAIN\name availability check, so a client
 * receives every problem in one 400 reply. Writes pass the caller's correlation id to the manager,
 * or a new sequential GUID when none is given.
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
    /// The users known to Gallerel (DOMAIN\name) and their roles; administrators only.
    /// </summary>
    [RoutePrefix("api/Users")]
    [GallerelAuthorization(ProtectionLevels.Administrator)]
    public class UsersController : BaseApiController
    {
        /// <summary>
        /// A page of the users (filter on name, description and mail address), without the deleted
        /// ones unless includeDeleted; the unfiltered count in a header.
        /// </summary>
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(IEnumerable<User>))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof(Error))]
        [Route("")]
        [HttpGet]
        public HttpResponseMessage List(bool includeDeleted = false, int numberOfItems = 25, int page = 1, string filter = "", string orderBy = null)
        {
            try
            {
                // includeDeleted picks between the count over all users and the count over active
                // ones; the same choice is repeated for the unfiltered count and the page query,
                // so total, header and items always describe the same set.
                int total = includeDeleted ? UserManager.CountAll(filter) : UserManager.CountAllActive(filter);
                // With no filter the filtered total is reused; otherwise the matching unfiltered
                // count is taken, e.g. active users only when includeDeleted is false.
                int unfiltered = string.IsNullOrEmpty(filter) ? total : includeDeleted ? UserManager.CountAll(null) : UserManager.CountAllActive(null);
                var items = new List<User>();

                // When ValidPaginationGetAll rejects the page for this total, the reply carries an
                // empty item list with the total and links.
                if (ValidPaginationGetAll(total, numberOfItems, page))
                    items = includeDeleted ? UserManager.GetAll(numberOfItems, page, filter, orderBy) : UserManager.GetAllActive(numberOfItems, page, filter, orderBy);

                return Response_Ok_WithEtag(CreateCollection_MultiOk_WithLinks(items, total, page, numberOfItems), CreateHeaderUnfilteredNumberOfItems(unfiltered));
            }
            catch (Exception ex)
            {
                return Response_Exception(ex, "Could not get Users");
            }
        }

        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(User))]
        [SwaggerResponse(HttpStatusCode.NotFound, Type = typeof(Error))]
        [Route("{id:int}")]
        [HttpGet]
        public HttpResponseMessage Get(int id)
        {
            try
            {
                var item = UserManager.GetById(id);

                if (item == null)
                    return Response_NotFound("404", "Not Found", $"The provided User id '{id}' does not match with any of the existing Users.");

                return Response_Ok_WithEtag(CreateCollection_SingleOk(item));
            }
            catch (Exception ex)
            {
                return Response_Exception(ex, "Could not get User");
            }
        }

        /// <summary>
        /// Adds a user with its roles; DOMAIN\name must not be in use (in any case).
        /// </summary>
        [SwaggerResponse(HttpStatusCode.Created, Type = typeof(User))]
        [SwaggerResponse(HttpStatusCode.BadRequest, Description = "The input data is invalid", Type = typeof(Error))]
        [Route("")]
        [HttpPost]
        public HttpResponseMessage Add([FromBody] User data, Guid? correlationId = null)
        {
            try
            {
                // Any id in the body is cleared so the new user's id does not come from the
                // request.
                data.UserId = null;
                var errors = ValidateItem(data);

                // The name check adds to ValidateItem's errors rather than returning early, so
                // invalid fields and a taken name are reported together.
                if (!UserManager.IsNameAvailable(data.DomainUserName))
                    errors.Add(new Error { Title = "User name", Message = $"The User '{data.DomainUserName}' already exists" });

                if (errors.Count > 0)
                    return Response_BadRequest("400", "Bad Request", "Input error(s)", errors);

                return Response_Created(CreateCollection_SingleOk(UserManager.Save(data, correlationId ?? SequentialGuid.NewSequentialGuid())));
            }
            catch (Exception ex)
            {
                return Response_Exception(ex, "Could not add User");
            }
        }

        /// <summary>
        /// Edits the user and its roles; a new DOMAIN\name must not be another user's.
        /// </summary>
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(User))]
        [SwaggerResponse(HttpStatusCode.BadRequest, Description = "The input data is invalid", Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.NotFound, Type = typeof(Error))]
        [Route("{id:int}")]
        [HttpPut]
        public HttpResponseMessage Edit(int id, [FromBody] User data, Guid? correlationId = null)
        {
            try
            {
                // The stored user is kept so its current DOMAIN\name can be compared with the new
                // one below.
                var stored = UserManager.GetById(id);

                if (stored == null)
                    return Response_NotFound("404", "Not Found", $"The provided User id '{id}' does not match with any of the existing Users.");

                // The route id overwrites the body's id, so the save always targets the user named
                // in the URL.
                data.UserId = id;
                var errors = ValidateItem(data);

                // Availability is checked only when the name really changes, ignoring case under
                // the current culture; renaming DOMAIN\bob to domain\Bob skips the check, which
                // would otherwise find the user's own name taken.
                if (!string.Equals(stored.DomainUserName, data.DomainUserName, StringComparison.CurrentCultureIgnoreCase) && !UserManager.IsNameAvailable(data.DomainUserName))
                    errors.Add(new Error { Title = "User name", Message = $"The User '{data.DomainUserName}' already exists" });

                if (errors.Count > 0)
                    return Response_BadRequest("400", "Bad Request", "Input error(s)", errors);

                return Response_Ok_WithEtag(CreateCollection_SingleOk(UserManager.Save(data, correlationId ?? SequentialGuid.NewSequentialGuid())));
            }
            catch (Exception ex)
            {
                return Response_Exception(ex, "Could not edit User");
            }
        }

        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(string))]
        [Route("{id:int}")]
        [HttpDelete]
        public HttpResponseMessage Delete(int id, Guid? correlationId = null)
        {
            try
            {
                // Whatever the manager does for an unknown id, only an exception changes this
                // reply; otherwise it reports Successful.
                UserManager.Delete(id, correlationId ?? SequentialGuid.NewSequentialGuid());
                return Response_Ok_WithEtag(new Collection { Href = Request.RequestUri, Items = new List<Item> { new Item { Data = ActionStatus.Successful.ToString() } } });
            }
            catch (Exception ex)
            {
                return Response_Exception(ex, $"Could not delete User with Id: {id}");
            }
        }

        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(string))]
        [Route("{id:int}/Restore")]
        [HttpPut]
        public HttpResponseMessage Restore(int id, Guid? correlationId = null)
        {
            try
            {
                // Restore reports ActionStatus.Restore in the single item's Data when the manager
                // does not throw.
                UserManager.Restore(id, correlationId ?? SequentialGuid.NewSequentialGuid());
                return Response_Ok_WithEtag(new Collection { Href = Request.RequestUri, Items = new List<Item> { new Item { Data = ActionStatus.Restore.ToString() } } });
            }
            catch (Exception ex)
            {
                return Response_Exception(ex, $"Could not restore User with Id: {id}");
            }
        }
    }
}
