/*
 * Serves the status-board notifications over HTTP: listing, reading, adding, editing and deleting,
 * each turning UserNotificationManager calls into Collection+JSON replies through
 * BaseApiController helpers. Each action wraps its work in try/catch, so a thrown exception
 * becomes Response_Exception with an action-specific message. Writes pass a correlation id to the
 * manager: the caller's, or a new sequential GUID when none is given. Add and Edit both run
 * ValidateItem and answer 400 with every error found before anything is saved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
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
    /// The notifications users see on the status board: administrators manage them; a user reads one
    /// that is global or meant for one of its roles.
    /// </summary>
    [RoutePrefix("api/UserNotifications")]
    [GallerelAuthorization(ProtectionLevels.Administrator)]
    public class UserNotificationsController : BaseApiController
    {
        /// <summary>
        /// A page of the notifications (filter on title and content), latest start first.
        /// </summary>
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(IEnumerable<UserNotification>))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof(Error))]
        [Route("")]
        [HttpGet]
        public HttpResponseMessage List(int numberOfItems = 25, int page = 1, string filter = "", string orderBy = null)
        {
            try
            {
                // total is the count after the filter and drives paging and the links, while
                // unfiltered goes into a header; for example, a filter matching 3 of 40
                // notifications gives total 3 and unfiltered 40.
                int total = UserNotificationManager.CountAll(filter);
                // With no filter both counts are the same, so the second query is skipped;
                // otherwise CountAll(null) counts every notification.
                int unfiltered = string.IsNullOrEmpty(filter) ? total : UserNotificationManager.CountAll(null);
                var items = new List<UserNotification>();

                // When ValidPaginationGetAll rejects this page and size for the total, items stays
                // empty and the reply still carries the total and links instead of an error.
                if (ValidPaginationGetAll(total, numberOfItems, page))
                    items = UserNotificationManager.GetAll(numberOfItems, page, filter, orderBy);

                return Response_Ok_WithEtag(CreateCollection_MultiOk_WithLinks(items, total, page, numberOfItems), CreateHeaderUnfilteredNumberOfItems(unfiltered));
            }
            catch (Exception ex)
            {
                return Response_Exception(ex, "Could not get User Notifications");
            }
        }

        /// <summary>
        /// The notification; a user who is not an administrator gets it only when it is global or
        /// meant for one of the user's roles (else 403).
        /// </summary>
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(UserNotification))]
        [SwaggerResponse(HttpStatusCode.Forbidden, Description = "The notification is not meant for the requesting User's roles.", Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.NotFound, Type = typeof(Error))]
        [Route("{id:int}")]
        [HttpGet]
        [GallerelAuthorization(ProtectionLevels.Authenticated)]
        public HttpResponseMessage Get(int id)
        {
            try
            {
                var item = UserNotificationManager.GetById(id);

                // The null test must come before the role test, which reads item.Roles.
                if (item == null)
                    return Response_NotFound("404", "Not Found", $"The provided User Notification id '{id}' does not match with any of the existing User Notifications.");

                // Administrators see every notification; anyone else needs IsGlobal or a shared
                // RoleId. For example, notification roles {3, 5} and user roles {5} pass, while
                // user roles {2} on a non-global notification get 403.
                if (!CurrentUserIsAdministrator && !item.IsGlobal && !item.Roles.Any(r => currentUser.Roles.Any(userRole => userRole.RoleId == r.RoleId)))
                    return Response_Forbidden("403", "Forbidden", $"The User Notification with id '{id}' is not meant for your roles.");

                return Response_Ok_WithEtag(CreateCollection_SingleOk(item));
            }
            catch (Exception ex)
            {
                return Response_Exception(ex, "Could not get User Notification");
            }
        }

        [SwaggerResponse(HttpStatusCode.Created, Type = typeof(UserNotification))]
        [SwaggerResponse(HttpStatusCode.BadRequest, Description = "The input data is invalid", Type = typeof(Error))]
        [Route("")]
        [HttpPost]
        public HttpResponseMessage Add([FromBody] UserNotification data, Guid? correlationId = null)
        {
            try
            {
                // Any id in the body is cleared before validation and saving, so the id of the new
                // notification is not taken from the request.
                data.UserNotificationId = null;
                var errors = ValidateItem(data);

                if (errors.Count > 0)
                    return Response_BadRequest("400", "Bad Request", "Input error(s)", errors);

                // The saved item returned by Save is what the 201 reply carries.
                return Response_Created(CreateCollection_SingleOk(UserNotificationManager.Save(data, correlationId ?? SequentialGuid.NewSequentialGuid())));
            }
            catch (Exception ex)
            {
                return Response_Exception(ex, "Could not add User Notification");
            }
        }

        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(UserNotification))]
        [SwaggerResponse(HttpStatusCode.BadRequest, Description = "The input data is invalid", Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.NotFound, Type = typeof(Error))]
        [Route("{id:int}")]
        [HttpPut]
        public HttpResponseMessage Edit(int id, [FromBody] UserNotification data, Guid? correlationId = null)
        {
            try
            {
                // Existence is checked before validation, so an unknown id gives 404 even when the
                // body is also invalid.
                if (UserNotificationManager.GetById(id) == null)
                    return Response_NotFound("404", "Not Found", $"The provided User Notification id '{id}' does not match with any of the existing User Notifications.");

                // The route id overwrites whatever id the body carries, so the body cannot point
                // the save at another notification.
                data.UserNotificationId = id;
                var errors = ValidateItem(data);

                if (errors.Count > 0)
                    return Response_BadRequest("400", "Bad Request", "Input error(s)", errors);

                return Response_Ok_WithEtag(CreateCollection_SingleOk(UserNotificationManager.Save(data, correlationId ?? SequentialGuid.NewSequentialGuid())));
            }
            catch (Exception ex)
            {
                return Response_Exception(ex, "Could not edit User Notification");
            }
        }

        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(string))]
        [Route("{id:int}")]
        [HttpDelete]
        public HttpResponseMessage Delete(int id, Guid? correlationId = null)
        {
            try
            {
                // No existence check is made here: only an exception from the manager changes the
                // reply, which otherwise reports Successful.
                UserNotificationManager.Delete(id, correlationId ?? SequentialGuid.NewSequentialGuid());
                return Response_Ok_WithEtag(new Collection { Href = Request.RequestUri, Items = new List<Item> { new Item { Data = ActionStatus.Successful.ToString() } } });
            }
            catch (Exception ex)
            {
                return Response_Exception(ex, $"Could not delete User Notification with Id: {id}");
            }
        }
    }
}
