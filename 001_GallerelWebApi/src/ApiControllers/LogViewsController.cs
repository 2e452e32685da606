/*
 * Serves log views over HTTP, using LogViewManager for storage and DisplayFieldManager for the
 * fields a view can show. The class attribute admits any authenticated user, and Add, Edit, Delete
 * and Restore narrow that to administrators with their own attribute. Get, Fields and SearchFields
 * first call GetLogViewIfUserHaveAccess. It either returns a finished refusal response or hands
 * the view back through its out parameter. Reads go out as collection documents with an ETag. In
 * the methods that have a try/catch, any exception becomes a Response_Exception answer with a
 * context message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using Gallerel.Model.Api.v1_0;
using Gallerel.Model.Config;
using Gallerel.WebApi.Attributes;
using Gallerel.WebApi.ContractResolvers;
using Gallerel.WebApi.Models.JsonConverterOutput;
using IBSS.Libraries.Common.Generic;
using IBSS.Libraries.Models.Generic.Api.Collection_Json;
using Swagger.Net.Annotations;

namespace Gallerel.WebApi.ApiControllers
{
    /// <summary>
    /// The log views: those of the user's roles (or all, for an administrator), one view with the
    /// user's permissions on it, its display fields and search fields; administrators add, edit,
    /// delete and restore them.
    /// </summary>
    [RoutePrefix("api/LogViews")]
    [GallerelAuthorization(ProtectionLevels.Authenticated)]
    public class LogViewsController : BaseApiController
    {
        /// <summary>
        /// Resource name without the "api/" part that the RoutePrefix attribute carries.
        /// </summary>
        internal static string RoutePrefix = "LogViews";

        /// <summary>
        /// The kinds of display fields a log view shows.
        /// </summary>
        private static readonly List<DisplayFieldType> LogViewFieldTypes = new List<DisplayFieldType>
        {
            DisplayFieldType.EventDetail, DisplayFieldType.Repository, DisplayFieldType.SearchField, DisplayFieldType.EventComment
        };

        /// <summary>
        /// A page of the log views: with byRole those of the current user's roles, else all of them
        /// (administrators only).
        /// </summary>
        [Route("")]
        [HttpGet]
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(IEnumerable<LogView>))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Type = typeof(Error))]
        public HttpResponseMessage List(bool includeDeleted = false, int numberOfItems = 25, int page = 1, string filter = "", bool byRole = false, string orderBy = null)
        {
            try
            {
                // byRole=false asks for every log view, so a non-administrator gets 401 here. With
                // byRole=true, any authenticated user passes.
                if (!byRole && !CurrentUserIsAdministrator)
                    return Response_Unauthorized("401", "Unauthorized", "Only administrators may list every Log View; ask for those of your roles (byRole=true)");

                // The count uses the same roles, includeDeleted and filter as the page query
                // below, so the total in the links matches the items that can be paged through.
                int total = byRole ? LogViewManager.CountByRoles(currentUser.Roles, includeDeleted, filter) : LogViewManager.CountAll(includeDeleted, filter);

                // If ValidPaginationGetAll rejects the total, page size and page, no page query
                // runs and an empty list goes out, still with the real total.
                var logViews = !ValidPaginationGetAll(total, numberOfItems, page) ? new List<LogView>()
                    : byRole ? LogViewManager.GetByRoles(currentUser.Roles, includeDeleted, numberOfItems, page, filter, orderBy)
                    : LogViewManager.GetAll(includeDeleted, numberOfItems, page, filter, orderBy);

                return Response_Ok_WithEtag(CreateCollection_MultiOk_WithLinks(logViews, total, page, numberOfItems));
            }
            catch (Exception e)
            {
                return Response_Exception(e, "Could not get Log Views");
            }
        }

        /// <summary>
        /// The log view with the user's permissions; with allDisplayFields it offers every display
        /// field a log view can show.
        /// </summary>
        [Route("{id:int}")]
        [HttpGet]
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(LogView))]
        [SwaggerResponse(HttpStatusCode.NotFound, Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Type = typeof(Error))]
        public HttpResponseMessage Get(int id, bool allDisplayFields = false)
        {
            try
            {
                // A non-null result is a finished refusal to pass straight back. Only when it is
                // null has logView been filled.
                var refused = GetLogViewIfUserHaveAccess(id, out LogView logView);
                if (refused != null)
                    return refused;

                // Replaces the view's own AvailableDisplayFields on the returned object with every
                // active field of the LogViewFieldTypes kinds.
                if (allDisplayFields)
                    logView.AvailableDisplayFields = AllDisplayFields();

                return Response_Ok_WithEtag(CreateCollection_SingleOk(logView));
            }
            catch (Exception e)
            {
                return Response_Exception(e, $"Could not get the Log View with id {id}");
            }
        }

        /// <summary>
        /// The display fields the log view offers (with includeAll every one a log view can show),
        /// each with its search field data type and mathematical operators.
        /// </summary>
        [Route("{id:int}/Fields")]
        [HttpGet]
        [GallerelReformattingJson(typeof(LogViewContractResolver))]
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(IEnumerable<DisplayField>))]
        public HttpResponseMessage Fields(int id, bool includeAll = false)
        {
            try
            {
                var refused = GetLogViewIfUserHaveAccess(id, out LogView logView);
                if (refused != null)
                    return refused;

                // includeAll lists every field of the LogViewFieldTypes kinds; otherwise only the
                // fields the fetched view offers are listed.
                var fields = includeAll ? AllDisplayFields() : logView.AvailableDisplayFields;

                // Each DisplayField is wrapped in Api_DisplayField, and the
                // GallerelReformattingJson attribute with LogViewContractResolver shapes how they
                // are written.
                return Response_Ok_WithEtag(CreateCollection_MultiOk(fields.Select(f => new Api_DisplayField(f))));
            }
            catch (Exception e)
            {
                return Response_Exception(e, $"Could not get the fields of the Log View with id {id}");
            }
        }

        /// <summary>
        /// The search fields of the log view: the filter groups its users fill in.
        /// </summary>
        [Route("{id:int}/SearchFields")]
        [HttpGet]
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(IEnumerable<FilterGroup>))]
        public HttpResponseMessage SearchFields(int id)
        {
            try
            {
                var refused = GetLogViewIfUserHaveAccess(id, out LogView logView);
                // Returns the refusal when there is one, else the view's SearchFields.
                return refused ?? Response_Ok_WithEtag(CreateCollection_MultiOk(logView.SearchFields));
            }
            catch (Exception e)
            {
                return Response_Exception(e, $"Could not get the search fields of the Log View with id {id}");
            }
        }

        /// <summary>
        /// Creates a log view whose name must be free, answering 201 with the view that Save
        /// returns.
        /// </summary>
        [Route("")]
        [HttpPost]
        [GallerelAuthorization(ProtectionLevels.Administrator)]
        [SwaggerResponse(HttpStatusCode.Created, Type = typeof(LogView))]
        [SwaggerResponse(HttpStatusCode.BadRequest, Type = typeof(Error))]
        public HttpResponseMessage Add(LogView data, Guid? correlationId = null)
        {
            try
            {
                var errors = ValidateItem(data);
                // A taken name joins the validation errors, so all input problems come back in one
                // 400. A null body or null name skips the lookup.
                if (data != null && data.Name != null && !LogViewManager.IsNameAvailable(data.Name))
                    errors.Add(new Error { Title = "Name", Message = "The name of the Log View is already in use." });

                if (errors.Count > 0)
                    return Response_BadRequest("400", "Bad Request", "Input error(s)", errors);

                // The body's id is dropped, so the id Save receives is null here (and the route id
                // in Edit), never one the client chose.
                data.LogViewId = null;
                // Without a correlationId from the caller, a new sequential GUID is made so each
                // save still carries one.
                return Response_Created(CreateCollection_SingleOk(LogViewManager.Save(data, correlationId ?? SequentialGuid.NewSequentialGuid())));
            }
            catch (Exception e)
            {
                return Response_Exception(e, "There is a problem to Add the Log View");
            }
        }

        /// <summary>
        /// Replaces a log view by id, with the same name rule as Add except that keeping the view's
        /// own name is allowed.
        /// </summary>
        [Route("{id:int}")]
        [HttpPut]
        [GallerelAuthorization(ProtectionLevels.Administrator)]
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(LogView))]
        [SwaggerResponse(HttpStatusCode.BadRequest, Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.NotFound, Type = typeof(Error))]
        public HttpResponseMessage Edit(int id, LogView data, Guid? correlationId = null)
        {
            try
            {
                var existing = LogViewManager.GetById(id);
                // A missing id gives 404 before the body is validated.
                if (existing == null)
                    return Response_NotFound("404", "Not Found", $"No Log View with id {id}");

                var errors = ValidateItem(data);
                // The availability lookup runs only when Strings.Compare finds the new name
                // differs from the stored one, so saving a view under its current name doesn't
                // clash with itself.
                if (data != null && data.Name != null && !Strings.Compare(existing.Name, data.Name, true) && !LogViewManager.IsNameAvailable(data.Name))
                    errors.Add(new Error { Title = "Name", Message = "The name of the Log View is already in use." });

                if (errors.Count > 0)
                    return Response_BadRequest("400", "Bad Request", "Input error(s)", errors);

                // The route id overrides any LogViewId in the body.
                data.LogViewId = id;
                return Response_Ok(CreateCollection_SingleOk(LogViewManager.Save(data, correlationId ?? SequentialGuid.NewSequentialGuid())));
            }
            catch (Exception e)
            {
                return Response_Exception(e, "There is a problem to Edit the Log View");
            }
        }

        /// <summary>
        /// Deletes a log view by id. An unknown id gives 404, and the answer body is the text of
        /// ActionStatus.Deleted.
        /// </summary>
        [Route("{id:int}")]
        [HttpDelete]
        [GallerelAuthorization(ProtectionLevels.Administrator)]
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(string))]
        public HttpResponseMessage Delete(int id, Guid? correlationId = null)
        {
            if (LogViewManager.GetById(id) == null)
                return Response_NotFound("404", "Not Found", $"No Log View with id {id}");

            LogViewManager.Delete(id, correlationId ?? SequentialGuid.NewSequentialGuid());
            return Response_Ok(CreateCollection_SingleOk(ActionStatus.Deleted.ToString()));
        }

        /// <summary>
        /// Restores a log view by id. An unknown id gives 404, and the answer body is the text of
        /// ActionStatus.OK.
        /// </summary>
        [Route("{id:int}/Restore")]
        [HttpPut]
        [GallerelAuthorization(ProtectionLevels.Administrator)]
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(string))]
        public HttpResponseMessage Restore(int id, Guid? correlationId = null)
        {
            if (LogViewManager.GetById(id) == null)
                return Response_NotFound("404", "Not Found", $"No Log View with id {id}");

            LogViewManager.Restore(id, correlationId ?? SequentialGuid.NewSequentialGuid());
            return Response_Ok(CreateCollection_SingleOk(ActionStatus.OK.ToString()));
        }

        /// <summary>
        /// Returns the active display fields of the four LogViewFieldTypes kinds; used by Get with
        /// allDisplayFields and by Fields with includeAll.
        /// </summary>
        private List<DisplayField> AllDisplayFields() => DisplayFieldManager.GetAllActive(-1, -1, null, LogViewFieldTypes, null);
    }
}
