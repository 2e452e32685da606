/*
 * Exposes administrator-only HTTP endpoints that read and change directory group records, handing
 * each request to ActiveDirectoryGroupManager and wrapping the result in Collection+Json responses
 * built by the BaseApiController helpers. Reads call the manager directly and answer 404 when a
 * lookup returns null. List counts matches twice, so the client gets both a filtered total and an
 * unfiltered total. Writes take an optional correlation id and create a sequential GUID when none
 * is given, so every manager write receives one. Add and Edit collect all input problems into one
 * list before choosing between a 400 and a save.
 */
using IBSS.Libraries.Api;
using IBSS.Libraries.Common.Generic;
using IBSS.Libraries.Core;
using Gallerel.Model.Config;
using IBSS.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.WebApi.Attributes;
using Swagger.Net.Annotations;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using Error = IBSS.Libraries.Models.Generic.Api.Collection_Json.Error;

namespace Gallerel.WebApi.ApiControllers
{
    /// <summary>
    /// The prefix and the authorization attribute sit on the class, so they cover every action
    /// below. Each action's own Route template is appended to api/ActiveDirectoryGroups.
    /// </summary>
    [RoutePrefix("api/ActiveDirectoryGroups")]
    [GallerelAuthorization(Attributes.ProtectionLevels.Administrator)]
    public class ActiveDirectoryGroupsController : BaseApiController
    {
        /// <summary>
        /// Holds the same segment as the RoutePrefix attribute, but without the leading "api/". It
        /// is a plain static field, not a constant, so code that can reach it could reassign it.
        /// </summary>
        internal static string RoutePrefix = "ActiveDirectoryGroups";

        #region Callable methods

        /// <summary>
        /// This operation is used to get a list of defined Active Directory Groups.
        /// This operation will support Easy paging and sorting by using named OrderBy and will also default the sorting by Name if you do not order the collection differently.
        /// A valid, active JWT token for a user that is a member of the Gallerel Administrators role has to be specified using the HTTP Authorization: Authorization: &lt;JWTTokenValue> request header.
        /// </summary>
        /// <param name="includeDeleted">If the collection should include soft deleted Active Directory Groups. Default is false.</param>
        /// <param name="numberOfItems">How many items should be included in the list. Default is 25.</param>
        /// <param name="page">Which page should be returned. Default is 1.</param>
        /// <param name="filter">Filters the collection on all columns. Default is no value.</param>
        /// <param name="orderBy">Comma separated field names with optional sorting order (See Easy paging and sorting in the Usage Guide).</param>
        /// <returns><see cref="HttpResponseMessage">HttpResponseMessage</see> Collection+Json response.</returns>
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(IEnumerable<ActiveDirectoryGroup>))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
        [Route("")]
        [HttpGet]
        public HttpResponseMessage List(bool? includeDeleted = null, int numberOfItems = 25, int page = 1, string filter = "", string orderBy = null)
        {
            // Any exception from counting, paging or building the response is turned into an error
            // response through Response_Exception, so the client never gets a raw exception.
            try
            {
                // Starts as an empty list. If the pagination check below fails, this empty list is
                // what gets returned, together with the counts.
                var ret = new List<ActiveDirectoryGroup>();
                var totalNumberOfPackages = 0;
                var unfilteredCount = 0;

                // A missing includeDeleted is treated the same as false. Only an explicit true
                // switches to the counts and pages that include soft deleted groups.
                if (includeDeleted.HasValue && includeDeleted.Value)
                {
                    // The filtered total is counted before paging, because ValidPaginationGetAll
                    // needs it to decide whether the requested page can be fetched.
                    totalNumberOfPackages = ActiveDirectoryGroupManager.CountAll(filter);
                    unfilteredCount = UnfilteredCount(true, filter, totalNumberOfPackages);

                    // Example: filter "sales" matches 40 groups and the client asks for
                    // numberOfItems 25, page 2. ValidPaginationGetAll(40, 25, 2) decides whether
                    // GetAll runs. When it returns false, no items are fetched, but the response
                    // still reports 40.
                    if (ValidPaginationGetAll(totalNumberOfPackages, numberOfItems, page))
                        ret = ActiveDirectoryGroupManager.GetAll(numberOfItems, page, filter, orderBy);
                }
                else
                {
                    // This branch uses the same order as the one above: count with the filter,
                    // work out the unfiltered count, then fetch only if the pagination check
                    // passes. It uses the manager methods limited to active groups.
                    totalNumberOfPackages = ActiveDirectoryGroupManager.CountAllActive(filter);
                    unfilteredCount = UnfilteredCount(false, filter, totalNumberOfPackages);

                    if (ValidPaginationGetAll(totalNumberOfPackages, numberOfItems, page))
                        ret = ActiveDirectoryGroupManager.GetAllActive(numberOfItems,
                            page, filter, orderBy);
                }

                // The filtered total goes into the collection body, where it drives the paging
                // links. The unfiltered count travels separately in a header, so a client can show
                // something like "40 of 120".
                return Response_Ok_WithEtag(CreateCollection_MultiOk_WithLinks(ret, totalNumberOfPackages, page, numberOfItems),
                    CreateHeaderUnfilteredNumberOfItems(unfilteredCount));
            }
            catch (Exception ex)
            {
                // The message names the operation but not the parameters. The exception itself is
                // handed to Response_Exception as well.
                return Response_Exception(ex, "Failed to list Active Directory Groups with the specified parameters.");
            }
        }

        /// <summary>
        /// Calculates a count of Active Directory Groups without any filter active.
        /// </summary>
        /// <param name="includeDeleted">Should deleted Active Directory Groups be included or not.</param>
        /// <param name="filter">The filter that has been specified by the calling client.</param>
        /// <param name="totalNumberOfActiveDirectoryGroups">The number of Active Directory Groups counted with the filter applied.</param>
        /// <returns>An integer value containing the number Active Directory Groups if assuming no filtering.</returns>
        private int UnfilteredCount(bool includeDeleted, string filter, int totalNumberOfActiveDirectoryGroups)
        {
            // Works out the group count the client would see with no filter, matching the
            // includeDeleted choice made by the caller.
            int ret;

            // With no filter, the filtered count passed in already is the unfiltered count, so it
            // is reused and no second query runs. Example: filter "" and 120 active groups returns
            // 120 directly.
            if (string.IsNullOrEmpty(filter))
            {
                ret = totalNumberOfActiveDirectoryGroups;
            }
            else if (includeDeleted)
            {
                // The cast makes the null argument bind to the CountAll overload that takes a
                // string. A null filter here means counting without any filter.
                ret = ActiveDirectoryGroupManager.CountAll((string)null);
            }
            else
            {
                // This is the same as above, but counts only active groups, for calls where
                // deleted groups are excluded.
                ret = ActiveDirectoryGroupManager.CountAllActive((string)null);
            }

            return ret;
        }

        /// <summary>
        /// Returns a specific Active Directory Group
        /// </summary>
        /// <param name="id">The internal Gallerel database identifier for the Active Directory Group</param>
        /// <returns><see cref="HttpResponseMessage">HttpResponseMessage</see> Collection+Json response.</returns>
        /// <remarks>A valid, active JWT token for a user that is a member of the Gallerel Administrators role has to be specified using the HTTP Authorization: Authorization: &lt;JWTTokenValue> request header.</remarks>
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(ActiveDirectoryGroup))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.NotFound, Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
        [Route("{id:int}")]
        [HttpGet]
        public HttpResponseMessage Get(int id)
        {
            // The id has already been checked as an integer by the {id:int} route constraint. A
            // non-numeric segment does not reach this action.
            var ret = ActiveDirectoryGroupManager.GetById(id);

            // A null lookup result becomes a 404, and the message echoes the requested id.
            if (ret == null)
                return Response_NotFound("404", "Not Found", String.Format(
                    "The specified ActiveDirectoryGroupId '{0}' does not match with any of the existing Active Directory Groups.", id));

            // The null second argument means no extra header is added, unlike List, which adds the
            // unfiltered count header.
            return Response_Ok_WithEtag(CreateCollection_SingleOk(ret), null);
        }

        /// <summary>
        /// Check if the Active Directory Group exist using the name
        /// </summary>
        /// <param name="name">The name of the Active Directory Group</param>
        /// <returns><see cref="HttpResponseMessage">HttpResponseMessage</see> Collection+Json response.</returns>
        /// <remarks><para>A valid, active JWT token for a user that is a member of the Gallerel Administrators role has to be specified using the HTTP Authorization: Authorization: &lt;JWTTokenValue> request header.
        /// </para></remarks>
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(ActiveDirectoryGroup))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.NotFound, Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
        [Route("GetByFullName")]
        [HttpGet]
        [ActionName("GetByFullName")]
        public HttpResponseMessage GetByName(string name)
        {
            // The name comes from the query string of the GetByFullName route and is passed to the
            // manager exactly as received. Whatever matching GetByFullName does decides whether a
            // group is found.
            var ret = ActiveDirectoryGroupManager.GetByFullName(name);

            // The message echoes the requested name inside quotes so the client can see exactly
            // what was looked up.
            if (ret == null)
                return Response_NotFound("404", "Not Found", "The specified name ('" + name
                    + "') for the Active Directory Group does not match with any of the existing Active Directory Groups.");

            return Response_Ok_WithEtag(CreateCollection_SingleOk(ret), null);
        }

        /// <summary>
        /// Check if the name of the specified Active Directory Group is available
        /// </summary>
        /// <param name="name">The name of the Active Directory Group</param>
        /// <param name="id">The unique identifier of the Active Directory Group (optional)</param>
        /// <returns><see cref="HttpResponseMessage">HttpResponseMessage</see> Collection+Json response.</returns>
        /// <remarks><para>A valid, active JWT token for a user that is a member of the Gallerel Administrators role has to be specified using the HTTP Authorization: Authorization: &lt;JWTTokenValue> request header.
        /// </para><para>The id is only needed to check if the id og the Active Directory Group is unchanged</para></remarks>
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(bool))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.BadRequest, Description = "The input data is invalid", Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
        [Route("IsNameAvailable")]
        [Route("{id:int}/IsNameAvailable")]
        [HttpGet]
        [ActionName("IsNameAvailable")]
        public HttpResponseMessage IsNameAvailable(string name, int? id = null)
        {
            try
            {
                // A null, empty or whitespace-only name is rejected with 400 before any lookup
                // happens.
                if (String.IsNullOrWhiteSpace(name)) return Response_BadRequest("400", "Bad Request", "The 'name' parameter must be specified");

                // This flag ends up holding the answer. It becomes true if the name matches the
                // group's current name, or if the manager reports the name as free.
                bool unchangedName = false;

                // An id is present only when the call comes through the {id:int}/IsNameAvailable
                // route. This lets an edit form keep a group's own name without it being reported
                // as taken.
                if (id.HasValue)
                {
                    ActiveDirectoryGroup ret = ActiveDirectoryGroupManager.GetById(id.Value);

                    // A supplied id that matches no group gives a 404 rather than a false result.
                    if (ret == null)
                        return Response_NotFound("404", "Not Found", String.Format(
                            "The specified ActiveDirectoryGroupId '{0}' does not match with any of the existing Active Directory Groups.", id));

                    // The comparison uses the current culture and ignores case. Example: stored
                    // "CORP\Sales" and name "corp\sales" compare equal, so the manager's
                    // availability check is skipped and the answer is true.
                    if (String.Compare(ret.DomainGroupName, name, StringComparison.CurrentCultureIgnoreCase) == 0) unchangedName = true;
                }

                // Runs when no id was given or the name differs from the group's current name. In
                // those cases the manager's answer is the result.
                if (!unchangedName)
                    unchangedName = ActiveDirectoryGroupManager.IsNameAvailable(name);

                // The boolean is wrapped as a single collection item. The response is sent without
                // an ETag, unlike the read actions.
                return Response_Ok(CreateCollection_SingleOk(unchangedName));
            }
            catch (Exception ex)
            {
                return Response_Exception(ex, "Failed to check if the name '" + name
                    + "' is available for the specified Active Directory Group, or not.");
            }
        }

        /// <summary>
        /// Deletes the Active Directory Group specified using the Id
        /// </summary>
        /// <param name="id">The unique identifier of the Active Directory Group</param>
        /// <param name="correlationId">If the caller supplies a correlation Id for the operation you can locate the task and all outcomes using the correlation Id after the operation have finished executing. Optional. Omit or set this to null if no correlation id is available</param>
        /// <returns><see cref="HttpResponseMessage">HttpResponseMessage</see> Collection+Json response.</returns>
        /// <remarks><para>A valid, active JWT token for a user that is a member of the Gallerel Administrators role has to be specified using the HTTP Authorization: Authorization: &lt;JWTTokenValue> request header.
        /// </para></remarks>
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(bool))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
        [Route("{id:int}")]
        [HttpDelete]
        public HttpResponseMessage Delete(int id, Guid? correlationId = null)
        {
            // There is no lookup before the delete, so this action itself never returns 404. Any
            // failure reported by the manager arrives as an exception and is handled by the catch
            // below.
            try
            {
                // Delete / Soft delete
                ActiveDirectoryGroupManager.Delete(new ActiveDirectoryGroup() { ActiveDirectoryGroupId = id },
                    correlationId ?? SequentialGuid.NewSequentialGuid());

                // The reply echoes the request URI and a single true item. True is returned
                // whenever Delete completes without throwing.
                var ret = new Collection()
                {
                    Href = Request.RequestUri,
                    Items = new List<Item>()
                    {
                      new Item { Data = true }
                    }
                };

                return Response_Ok(ret);
            }
            catch (Exception ex)
            {
                // The id is included in the message so the failing group can be found in the error
                // output.
                return Response_Exception(ex, String.Format("There is a problem deleting the Active Directory Group with Id: '{0}'", id));
            }
        }

        /// <summary>
        /// Restores a soft deleted Active Directory Group
        /// </summary>
        /// <param name="id">The unique identifier of the Active Directory Group</param>
        /// <param name="correlationId">If the caller supplies a correlation Id for the operation you can locate the task and all outcomes using the correlation Id after the operation have finished executing. Optional. Omit or set this to null if no correlation id is available</param>
        /// <returns><see cref="HttpResponseMessage">HttpResponseMessage</see> Collection+Json response.</returns>
        /// <remarks><para>A valid, active JWT token for a user that is a member of the Gallerel Administrators role has to be specified using the HTTP Authorization: Authorization: &lt;JWTTokenValue> request header.
        /// </para><para>The operation is only valid for an Active Directory Group that is marked as Soft deleted. Trying to call Restore for a non-Deleted Active Directory will not result in any errors, i.e. it's okay to call restore twice in a row, if you are unsure of the state for the Active Directory Group.
        /// </para></remarks>
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(bool))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
        [Route("{id:int}/Restore")]
        [HttpPut]
        public HttpResponseMessage Restore(int id, Guid? correlationId = null)
        {
            // The same pattern as Delete applies: no existence check, a correlation id that is
            // always set, and a true result whenever Restore does not throw.
            try
            {
                // Only the id is passed here, while Delete receives a group object that carries
                // just the id.
                ActiveDirectoryGroupManager.Restore(id,
                    correlationId ?? SequentialGuid.NewSequentialGuid());

                // The response has the same shape as Delete's, so clients can handle both the same
                // way.
                var ret = new Collection()
                {
                    Href = Request.RequestUri,
                    Items = new List<Item>()
                    {
                      new Item { Data = true }
                    }
                };

                return Response_Ok(ret);
            }
            catch (Exception ex)
            {
                // The error message names the id. The exception detail goes to Response_Exception
                // along with it.
                return Response_Exception(ex, String.Format("There is a problem to restore the Active Directory Group with Id: '{0}'", id));
            }
        }

        /// <summary>
        /// Modifies an existing Active Directory Group
        /// </summary>
        /// <param name="id">The unique identifier of the Active Directory Group</param>
        /// <param name="data">All Active Directory Group information necessary to update an Active Directory Group</param>
        /// <param name="correlationId">If the caller supplies a correlation Id for the operation you can locate the task and all outcomes using the correlation Id after the operation have finished executing. Optional. Omit or set this to null if no correlation id is available</param>
        /// <returns><see cref="HttpResponseMessage">HttpResponseMessage</see> Collection+Json response.</returns>
        /// <remarks><para>A valid, active JWT token for a user that is a member of the Gallerel Administrators role has to be specified using the HTTP Authorization: Authorization: &lt;JWTTokenValue> request header.
        /// </para></remarks>
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(ActiveDirectoryGroup))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.BadRequest, Description = "The input data is invalid", Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.NotFound, Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
        [Route("{id:int}")]
        [HttpPut]
        public HttpResponseMessage Edit(int id, [FromBody] ActiveDirectoryGroup data, Guid? correlationId = null)
        {
            // A missing request body leaves data null. Dereferencing it below throws, and that
            // exception lands in the catch rather than producing a 400.
            try
            {
                // The existing group is loaded first. It gives the 404 for an unknown id and the
                // stored name used in the rename check.
                var item = ActiveDirectoryGroupManager.GetById(id);

                if (item == null)
                    return Response_NotFound("404", "Not Found", String.Format("The specified id '{0}' does not match with any of the existing Active Directory Groups", id));

                bool unchangedName = false;

                // Keeping the same name, with case and current culture ignored, counts as allowed.
                // Without this, a group would always collide with its own name.
                if (String.Compare(item.DomainGroupName, data.DomainGroupName, StringComparison.CurrentCultureIgnoreCase) == 0) unchangedName = true;

                // The availability check runs only for a real rename. The flag then means either
                // unchanged or free.
                if (!unchangedName)
                    unchangedName = ActiveDirectoryGroupManager.IsNameAvailable(data.DomainGroupName);

                // The route id overwrites any id in the body, so the save always targets the group
                // named in the URL.
                data.ActiveDirectoryGroupId = id;
                // DomainName and GroupName are copied into Domain and Name before ValidateItem
                // runs. Validation and the save therefore see these copied values, whatever the
                // client sent in Domain and Name.
                data.Domain = data.DomainName;
                data.Name = data.GroupName;
                // The result is a list that the checks below add to. All problems are reported
                // together instead of stopping at the first.
                var errors = ValidateItem<ActiveDirectoryGroup>(data);

                // This error is added only when the new name differs from the current one and the
                // manager reports it as taken.
                if (!unchangedName)
                {
                    errors.Add(new Error()
                    {
                        Title = "Group name",
                        Message = "The Group name is already in use"
                    });
                }

                // The reserved-name check looks at GroupName, while the uniqueness checks above
                // use DomainGroupName.
                if (Strings.Compare(data.GroupName, "Administrators", true))
                {
                    errors.Add(new Error()
                    {
                        Title = "Group name",
                        Message = "The specified group name 'Administrators' is not allowed by a Gallerel internal policy"
                    });
                }

                // Any collected error stops the request with one 400 that lists every error,
                // before anything is saved.
                if (errors.Count > 0) return Response_BadRequest("400", "Bad Request", "Input error(s)", errors);

                // The response is built from the object Save returns, not from the request body.
                item = ActiveDirectoryGroupManager.Save(data, correlationId ?? SequentialGuid.NewSequentialGuid());

                // A successful edit answers 200 with the saved group, while Add answers 201.
                return Response_Ok(CreateCollection_SingleOk(item));
            }
            catch (Exception ex)
            {
                return Response_Exception(ex, String.Format("There is a problem to manage the Active Directory Group with Id: '{0}'", id));
            }
        }

        /// <summary>
        /// Add a new Active Directory Group
        /// </summary>
        /// <param name="data">All Active Directory Group information necessary to create an Active Directory Group</param>
        /// <param name="correlationId">If the caller supplies a correlation Id for the operation you can locate the task and all outcomes using the correlation Id after the operation have finished executing. Optional. Omit or set this to null if no correlation id is available</param>
        /// <returns><see cref="HttpResponseMessage">HttpResponseMessage</see> Collection+Json response.</returns>
        /// <remarks><para>A valid, active JWT token for a user that is a member of the Gallerel Administrators role has to be specified using the HTTP Authorization: Authorization: &lt;JWTTokenValue> request header.
        /// </para></remarks>
        [SwaggerResponse(HttpStatusCode.Created, Type = typeof(ActiveDirectoryGroup))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.BadRequest, Description = "The input data is invalid", Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
        [Route("")]
        [ActionName("Add")]
        [HttpPost]
        public HttpResponseMessage Add([FromBody] ActiveDirectoryGroup data, Guid? correlationId = null)
        {
            // As in Edit, a missing body throws on the first dereference, and the catch turns that
            // into an error response.
            try
            {
                // Domain and Name are filled from DomainName and GroupName before validation, the
                // same as in Edit.
                data.Domain = data.DomainName;
                data.Name = data.GroupName;
                var errors = ValidateItem<ActiveDirectoryGroup>(data);

                // No group exists yet to exclude, so any existing group with this DomainGroupName
                // makes the name unavailable.
                if (!ActiveDirectoryGroupManager.IsNameAvailable(data.DomainGroupName))
                {
                    errors.Add(new Error()
                    {
                        Title = "Group name",
                        Message = "The Group name '" + data.DomainGroupName + "' is already in use"
                    });
                }

                // The reserved Administrators name is refused even when the name is otherwise
                // free. Both errors can appear together.
                if (Strings.Compare(data.GroupName, "Administrators", true))
                {
                    errors.Add(new Error()
                    {
                        Title = "Group name",
                        Message = "The specified group name 'Administrators' is not allowed by a Gallerel internal policy"
                    });
                }

                // All errors are returned in one 400 before any save is attempted.
                if (errors.Count > 0) return Response_BadRequest("400", "Bad Request", "Input error(s)", errors);

                // A correlation id is created when the caller gave none. The saved group returned
                // by the manager is what goes back to the client.
                var item = ActiveDirectoryGroupManager.Save(data, correlationId ?? SequentialGuid.NewSequentialGuid());

                // A new group answers 201 Created with the saved item, unlike the 200 that Edit
                // returns.
                return Response_Created(CreateCollection_SingleOk(item));
            }
            catch (Exception ex)
            {
                // The message does not include the group name; the exception itself is passed to
                // Response_Exception.
                return Response_Exception(ex, "The Add operation failed. There is a problem to create the Active Directory Group");
            }
        }

        #endregion
    }
}
