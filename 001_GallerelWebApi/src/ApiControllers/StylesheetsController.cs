/*
 * Serves the stylesheet endpoints by handing each request to StylesheetManager and wrapping the
 * result in collection responses built by the base controller's helpers. The class requires the
 * Administrator protection level, and the template, transform and message-type reads carry the
 * Authenticated level on the method as well. Every action runs inside a try/catch, so any
 * exception, from the manager or from a null request body, becomes a Response_Exception with a
 * message naming the stylesheet. Write actions take an optional correlation id and generate a
 * sequential Guid when none is sent. Name uniqueness is checked through IsNameAvailable, but a
 * stylesheet may keep its own current name, compared ignoring case, without that lookup.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Web.Http;
using Gallerel.Model.Api.v1_0;
using Gallerel.Model.Config;
using IBSS.Libraries.Models.Generic.Api.Collection_Json;
using log4net;
using Swagger.Net.Annotations;


namespace Gallerel.WebApi.ApiControllers
{
    #region

    using Gallerel.WebApi.Attributes;

    #endregion

    /// <summary>
    ///     Exposes Endpoints related to Stylesheets.
    /// </summary>
    /// <seealso cref="BaseApiController" />
    [RoutePrefix("api/Stylesheets")]
    [GallerelAuthorization(ProtectionLevels.Administrator)]
    public class StylesheetsController : BaseApiController
    {
        /// <summary>
        ///     The route prefix of this controller.
        /// </summary>
        internal static string RoutePrefix = "Stylesheets";

        #region Public Methods

        /// <summary>
        ///     Lists all stylesheets.
        /// </summary>
        /// <param name="includeDeleted">if set to <c>true</c> [include deleted].</param>
        /// <param name="numberOfItems">The number of items.</param>
        /// <param name="page">The page.</param>
        /// <param name="filter">The filter.</param>
        /// <param name="orderBy">The order by.</param>
        /// <returns>Returns a list of all stylesheets.</returns>
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(IEnumerable<Stylesheet>))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
        [Route("")]
        [HttpGet]
        public System.Net.Http.HttpResponseMessage List(bool? includeDeleted = null, int numberOfItems = 25, int page = 1, string filter = "", string orderBy = null)
        {
            try
            {
                // Starts empty so that when the pagination check fails the response still carries
                // an empty item list together with the real total, rather than null.
                IList<Stylesheet> data = new List<Stylesheet>();

                // Holds the count that matches the filter, which is used both for the pagination
                // check and as the collection total.
                var totalNumberOfItems = 0;

                // A null includeDeleted is treated the same as false, so only a literal true takes
                // the branch that includes deleted stylesheets.
                if (includeDeleted.HasValue && includeDeleted.Value)
                {
                    // The count is taken before the fetch because ValidPaginationGetAll needs the
                    // total, the page size and the page number to decide whether the page should
                    // be loaded at all; when it returns false, data stays empty.
                    totalNumberOfItems = StylesheetManager.CountAll(filter);
                    if (ValidPaginationGetAll(totalNumberOfItems, numberOfItems, page))
                        data = StylesheetManager.GetAll(numberOfItems, page, filter, orderBy);
                }
                else
                {
                    // This is the same count-then-fetch order as above, limited to active
                    // stylesheets.
                    totalNumberOfItems = StylesheetManager.CountAllActive(filter);
                    if (ValidPaginationGetAll(totalNumberOfItems, numberOfItems, page))
                        data = StylesheetManager.GetAllActive(numberOfItems, page, filter, orderBy);
                }

                // The same includeDeleted test is repeated so that the unfiltered count covers the
                // same set of records (all or active only) as the filtered list.
                var unfilteredCount = UnfilteredCount(includeDeleted.HasValue && includeDeleted.Value, filter, totalNumberOfItems);

                // The collection gets paging links from the filtered total, page and page size,
                // while the unfiltered count travels in a separate header so a caller can show
                // both figures.
                return Response_Ok_WithEtag(CreateCollection_MultiOk_WithLinks(data, totalNumberOfItems, page, numberOfItems), CreateHeaderUnfilteredNumberOfItems(unfilteredCount));
            }
            catch (Exception e)
            {
                // Any failure in counting, validating the page or fetching ends here as an
                // exception response; no partial list is returned.
                return Response_Exception(e, "Failed to List Stylesheets with specified query parameters");
            }
        }

        /// <summary>
        /// Gets the unfiltered, or pre-filtered by <c>includeDeleted</c>, number of items.
        /// This would be the situation where a search has been made using <c>filter</c>,
        /// which reduces the number of found items. The caller want to know the original number of database records,
        /// to dispay this to the user.
        /// </summary>
        /// <param name="includeDeleted">If <c>true</c> deleted items are included in the count</param>
        /// <param name="filter">The filter which have been used, typically to call <see cref="List"/></param>
        /// <param name="totalNumberOfItems">The number of items matching the filter, returned when no filter is set</param>
        /// <returns></returns>
        private int UnfilteredCount(bool includeDeleted, string filter, int totalNumberOfItems)
        {
            // With no filter the filtered total already equals the unfiltered one, so no second
            // query is made; otherwise the count is repeated with a null filter. Example: the
            // filter "abc" matches 3 of 40 active stylesheets, so the list reports 3 and this
            // returns 40. A whitespace-only filter is not empty, so it triggers the recount.
            return string.IsNullOrEmpty(filter) ? totalNumberOfItems : includeDeleted ? StylesheetManager.CountAll(null) : StylesheetManager.CountAllActive(null);
        }

        /// <summary>
        ///     Gets the stylesheet by Id.
        /// </summary>
        /// <param name="id">The Stylesheet id.</param>
        /// <returns>
        ///     Returns the Stylesheet.
        /// </returns>
        [HttpGet]
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(Stylesheet))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.NotFound, Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
        [Route("{id:int}")]
        public System.Net.Http.HttpResponseMessage Get(int id)
        {
            try
            {
                // A null result from the manager is the only not-found signal; no exception is
                // expected for a missing id.
                var stylesheet = StylesheetManager.GetById(id);

                if (stylesheet == null)
                    return Response_NotFound("404", "Not Found", $"The provided Stylesheet id '{id}' does not match with any of the existing Stylesheets.");

                // The whole stylesheet is returned as the single item, and the response carries an
                // ETag.
                return Response_Ok_WithEtag(CreateCollection_SingleOk(stylesheet));
            }
            catch (Exception e)
            {
                return Response_Exception(e, $"Failed to get Stylesheet with id '{id}'");
            }
        }

        /// <summary>
        ///     Gets the templare of a specific stylesheet.
        /// </summary>
        /// <param name="id">The Stylesheet id.</param>
        /// <returns>
        ///     Returns the Stylesheet.
        /// </returns>
        [HttpGet]
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(string))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.NotFound, Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
        [Route("{id:int}/template")]
        [GallerelAuthorization(ProtectionLevels.Authenticated)]
        public System.Net.Http.HttpResponseMessage Template(int id)
        {
            try
            {
                // The full stylesheet is loaded to check that it exists before its template is
                // returned.
                var stylesheet = StylesheetManager.GetById(id);

                if (stylesheet == null)
                    return Response_NotFound("404", "Not Found", $"The provided Stylesheet id '{id}' does not match with any of the existing Stylesheets.");

                // Only the Template property becomes the item, so the caller receives the template
                // text and not the stylesheet object.
                return Response_Ok_WithEtag(CreateCollection_SingleOk(stylesheet.Template));
            }
            catch (Exception e)
            {
                return Response_Exception(e, $"Failed to get Stylesheet Template with id '{id}'");
            }
        }

        /// <summary>
        ///     Gets a Stylesheet which can be used to Transform a XML Message.
        /// </summary>
        /// <param name="id">Specified Stylesheet Id.</param>
        /// <returns>
        ///     Returns the Stylesheet.
        /// </returns>
        [HttpGet]
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(Stylesheet))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.NotFound, Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
        [Route("{id:int}/ToTransform")]
        [GallerelAuthorization(ProtectionLevels.Authenticated)]
        public System.Net.Http.HttpResponseMessage ToTransform(int id)
        {
            try
            {
                // This uses the same lookup and 404 path as Get; the action differs only in its
                // route, its Authenticated protection level and its error message.
                var stylesheet = StylesheetManager.GetById(id);

                if (stylesheet == null)
                    return Response_NotFound("404", "Not Found", $"The provided Stylesheet id '{id}' does not match with any of the existing Stylesheets.");

                // The complete stylesheet is returned, not just its template.
                return Response_Ok_WithEtag(CreateCollection_SingleOk(stylesheet));
            }
            catch (Exception e)
            {
                return Response_Exception(e, $"Failed to fetch Template for Stylesheet with id '{id}'");
            }
        }


        /// <summary>
        ///     Gets a list of Stylesheets by Message Type Id.
        /// </summary>
        /// <param name="messageTypeId">The message type identifier.</param>
        /// <returns>Returns a list of Stylesheets connected to the specified Message Type.</returns>
        [HttpGet]
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(IEnumerable<Stylesheet>))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "The requesting User must be authenticated and be a member of a role that permits the use of this function.", Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
        [Route("ByMessageType")]
        [GallerelAuthorization(ProtectionLevels.Authenticated)]
        public System.Net.Http.HttpResponseMessage GetStylesheetByMessageTypeId(int messageTypeId)
        {
            try
            {
                // There is no existence check on the message type, so an unknown id does not
                // produce a 404; whatever list the manager returns is sent back.
                var data = StylesheetManager.GetLightByMessageType(messageTypeId);

                // The list is not paged, so the collection total is the list's own Count and -1 is
                // passed for page and page size instead of request values.
                return Response_Ok_WithEtag(CreateCollection_MultiOk(data, data.Count, -1, -1));
            }
            catch (Exception e)
            {
                return Response_Exception(e, $"Failed to get the list of Stylesheets for Message Type with id '{messageTypeId}'");
            }
        }

        /// <summary>
        ///     Gets the stylesheet by name.
        /// </summary>
        /// <param name="name">The stylesheet name.</param>
        /// <returns>
        ///     Returns the Stylesheet.
        /// </returns>
        [HttpGet]
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(Stylesheet))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.NotFound, Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
        [Route("GetByName")]
        public System.Net.Http.HttpResponseMessage GetByName(string name)
        {
            try
            {
                // The name is passed to the manager unchanged, with no trimming or empty check
                // here, unlike IsNameAvailable.
                var stylesheet = StylesheetManager.GetByName(name);

                if (stylesheet == null)
                    return Response_NotFound("404", "Not Found", $"The provided Stylesheet name '{name}' does not match with any of the existing Stylesheets.");

                return Response_Ok_WithEtag(CreateCollection_SingleOk(stylesheet));
            }
            catch (Exception e)
            {
                // The name is echoed into the failure message exactly as received.
                return Response_Exception(e, "Failed to load Stylesheet by name: '" + name + "'");
            }
        }

        /// <summary>
        ///     Creates the specified stylesheet.
        /// </summary>
        /// <param name="data">The HTTP request.</param>
        /// <param name="correlationId">The correlation identifier.</param>
        /// <returns>
        ///     Returns the newly created Stylesheets.
        /// </returns>
        [SwaggerResponse(HttpStatusCode.Created, Type = typeof(Stylesheet))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.BadRequest, Description = "The input data is invalid", Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
        [Route("")]
        [ActionName("Add")]
        [HttpPost]
        public System.Net.Http.HttpResponseMessage Add(Stylesheet data, Guid? correlationId = null)
        {
            try
            {
                // ValidateItem returns a list that later checks append to, so every input problem
                // is reported in one response instead of one at a time.
                var errors = ValidateItem(data);

                // The availability check runs even when validation has already failed, so a
                // duplicate name is reported alongside any other errors. If the body is null,
                // dereferencing data.Name throws and the catch block handles it.
                if (!StylesheetManager.IsNameAvailable(data.Name))
                    errors.Add(new Error { Title = @"Error", Message = $"The Stylesheet name is already in use" });

                // One 400 response carries the whole collected error list; nothing is saved while
                // any error exists.
                if (errors.Count > 0)
                    return Response_BadRequest("400", "Bad Request", message: "Input error(s)", errors);

                // Each save gets a correlation id: the caller's when supplied, otherwise a freshly
                // generated sequential Guid.
                var createdStylesheet = StylesheetManager.Save(data, correlationId ?? IBSS.Libraries.Common.Generic.SequentialGuid.NewSequentialGuid());

                // The object returned by Save is sent back, not the request body, so the response
                // reflects what the manager stored.
                return Response_Created(CreateCollection_SingleOk(createdStylesheet));
            }
            catch (Exception e)
            {
                // The null-conditional keeps this message from throwing again when the failure
                // came from a null body.
                return Response_Exception(e, $"There is a problem to create the Stylesheet: '{data?.Name}'");
            }
        }

        /// <summary>
        ///     Updates the specified Stylesheet defined by id with the new values.
        /// </summary>
        /// <param name="data">The HTTP request.</param>
        /// <param name="id">The Stylesheet Id.</param>
        /// <param name="correlationId">The correlation identifier.</param>
        /// <returns>
        ///     Returns an operation result containing ToCode.Ok when updated.
        /// </returns>
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(Stylesheet))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.BadRequest, Description = "The input data is invalid", Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.NotFound, Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
        [Route("{id:int}")]
        [HttpPut]
        public System.Net.Http.HttpResponseMessage Edit(int id, Stylesheet data, Guid? correlationId = null)
        {
            try
            {
                // Existence is checked first, so an unknown id always yields a 404 before any
                // validation or name check runs.
                var current = StylesheetManager.GetById(id);

                if (current == null)
                    return Response_NotFound("404", "Not Found", $"The provided Stylesheet id '{id}' does not match with any of the existing Stylesheets.");

                // The route id overwrites any id in the body, so the URL alone decides which
                // record is saved.
                data.StylesheetId = id;

                var errors = ValidateItem(data);

                // Keeping the current name is always allowed, even with different casing: if the
                // current name is "Invoice" and the new one is "INVOICE", the comparison is 0 and
                // the manager lookup is skipped. Any other name must pass IsNameAvailable.
                var nameAvailable = string.Compare(current.Name, data.Name, StringComparison.CurrentCultureIgnoreCase) == 0 || StylesheetManager.IsNameAvailable(data.Name);

                // A taken name is added to the validation errors instead of returning at once, so
                // all problems are reported together.
                if (!nameAvailable)
                    errors.Add(new Error { Title = "Erorr", Message = $"Stylesheet name is already in use" });

                // Nothing is saved while any error exists, mirroring Add.
                if (errors.Count > 0)
                    return Response_BadRequest("400", "Bad Request", message: "Input error(s)", errors);


                // The return value of Save is discarded; the response reports only a status, not
                // the updated stylesheet.
                StylesheetManager.Save(data, correlationId ?? IBSS.Libraries.Common.Generic.SequentialGuid.NewSequentialGuid());

                // The collection points back at the request URI and holds a single item whose data
                // is the text of ActionStatus.Ok.
                var collection = new Collection
                {
                    Href = Request.RequestUri,
                    Items = new List<Item> { new Item { Data = ActionStatus.Ok.ToString() } }
                };


                return Response_Ok_WithEtag(collection);
            }
            catch (Exception e)
            {
                return Response_Exception(e, $"There is a problem to update Stylesheet with Id: {id}");
            }
        }

        /// <summary>
        ///     Undelete the Stylesheet defined by id.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <param name="correlationId">The correlation identifier.</param>
        /// <returns>
        ///     Returns an operation result containing ToCode.Ok when updated.
        /// </returns>
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(bool))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
        [Route("{id:int}/Restore")]
        [HttpPut]
        public System.Net.Http.HttpResponseMessage Restore(int id, Guid? correlationId = null)
        {
            try
            {
                // Restore has no existence check and no 404 path; an id the manager cannot handle
                // can only surface as an exception response.
                StylesheetManager.Restore(id, correlationId ?? IBSS.Libraries.Common.Generic.SequentialGuid.NewSequentialGuid());

                // On success the response has the same status-only shape as Edit.
                var collection = new Collection
                {
                    Href = Request.RequestUri,
                    Items = new List<Item> { new Item { Data = ActionStatus.Ok.ToString() } }
                };


                return Response_Ok_WithEtag(collection);
            }
            catch (Exception e)
            {
                return Response_Exception(e, $"There is a problem to restore Stylesheet with Id: {id}");
            }
        }

        /// <summary>
        ///     Deletes the Stylesheet defined by id.
        /// </summary>
        /// <param name="id">The Stylesheet Id.</param>
        /// <param name="correlationId">The correlation identifier.</param>
        /// <returns>
        ///     Returns an operation result containing ToCode.Ok when deleted.
        /// </returns>
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(bool))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
        [Route("{id:int}")]
        [HttpDelete]
        public System.Net.Http.HttpResponseMessage Delete(int id, Guid? correlationId = null)
        {
            try
            {
                // The manager receives a new Stylesheet carrying only the id; no lookup is made
                // first, so an unknown id does not produce a 404 here.
                StylesheetManager.Delete(new Stylesheet { StylesheetId = id }, correlationId ?? IBSS.Libraries.Common.Generic.SequentialGuid.NewSequentialGuid());

                // The status item is ActionStatus.Deleted rather than Ok, which lets callers tell
                // a delete apart from an update.
                var collection = new Collection
                {
                    Href = Request.RequestUri,
                    Items = new List<Item> { new Item { Data = ActionStatus.Deleted.ToString() } }
                };


                return Response_Ok_WithEtag(collection);
            }
            catch (Exception e)
            {
                return Response_Exception(e, $"There is a problem to delete Stylesheet with Id: {id}");
            }
        }

        /// <summary>
        ///     Determines whether the specified name is available.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="id">The id of a stylesheet to update.</param>
        /// <returns>
        ///     Returns a bool indicating if name is available.
        /// </returns>
        [HttpGet]
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(bool))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.BadRequest, Description = "The input data is invalid", Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
        [Route("IsNameAvailable")]
        [Route("{id:int}/IsNameAvailable")]
        [ActionName("IsNameAvailable")]
        public System.Net.Http.HttpResponseMessage IsNameAvailable(string name, int? id = null)
        {
            try
            {
                // Null, empty and whitespace-only names are rejected before any lookup is made.
                if (string.IsNullOrWhiteSpace(name))
                {
                    return Response_BadRequest("400", "Bad Request", message: $"name must be set");
                }

                // This starts as false so the manager lookup runs unless the id branch proves the
                // name belongs to the stylesheet being edited.
                var nameAvailable = false;

                // An id is bound only through the "{id:int}/IsNameAvailable" route; the plain
                // route leaves it null and skips to the general lookup.
                if (id.HasValue)
                {
                    var current = StylesheetManager.GetById(id.Value);

                    // An id that matches no stylesheet returns 404 rather than false, so callers
                    // can tell a bad id apart from a taken name.
                    if (current == null)
                    {
                        return Response_NotFound("404", "Not Found", $"The provided Stylesheet id '{id}' does not match with any of the existing Stylesheets");
                    }

                    // This follows the same rule as Edit: a stylesheet's own name, matched
                    // ignoring case, counts as available for it.
                    if (string.Compare(current.Name, name, comparisonType: StringComparison.CurrentCultureIgnoreCase) == 0)
                    {
                        nameAvailable = true;
                    }
                }

                // This is reached when no id was given, or when the name differs from the
                // stylesheet's current name.
                if (!nameAvailable)
                {
                    nameAvailable = StylesheetManager.IsNameAvailable(name);
                }

                // The boolean is returned as the single collection item, using Response_Ok rather
                // than the ETag variant that the other reads use.
                return Response_Ok(CreateCollection_SingleOk(nameAvailable));
            }
            catch (Exception e)
            {
                // Any failure, including in the id lookup, is reported with the requested name in
                // the message.
                return Response_Exception(e, "Failed to check if name '" + name + "' for the Stylesheet is available");
            }
        }

        #endregion
    }
}
