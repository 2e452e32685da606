/*
 * Gives administrators two read routes over the audit log, both served by LogAuditManager: the
 * newest entries up to a count, and a paged search described by a JSON string in the query. Search
 * checks its input in two steps, parsing and then range, and answers 400 for either before the
 * manager is called. Only failures after that become the exception response.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using Swagger.Net.Annotations;
using Gallerel.Model.Api.v4.LogAuditSearch;
using Gallerel.Model.Log;
using Gallerel.WebApi.Attributes;
using Newtonsoft.Json;
using Error = IBSS.Libraries.Models.Generic.Api.Collection_Json.Error;

namespace Gallerel.WebApi.ApiControllers
{
    /// <summary>
    /// The audit log of what users did (MessageController writes it); administrators only.
    /// </summary>
    [RoutePrefix("api/LogAudits")]
    [GallerelAuthorization(ProtectionLevels.Administrator)]
    public class LogAuditsController : BaseApiController
    {
        /// <summary>
        /// The latest entries, of one level when given.
        /// </summary>
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(IEnumerable<LogAudit>))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof(Error))]
        [Route("")]
        [HttpGet]
        public HttpResponseMessage List(int top = 25, LogAuditLevel? level = null)
        {
            try
            {
                return Response_Ok_WithEtag(CreateCollection_MultiOk(LogAuditManager.GetTop(top, level)));
            }
            catch (Exception ex)
            {
                return Response_Exception(ex, "Could not get Log Audits");
            }
        }

        /// <summary>
        /// A page of the entries the search (a LogAuditSearchJson) matches, newest first.
        /// </summary>
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(IEnumerable<LogAudit>))]
        [SwaggerResponse(HttpStatusCode.BadRequest, Description = "The search is not a valid LogAuditSearchJson", Type = typeof(Error))]
        [Route("Search")]
        [HttpGet]
        public HttpResponseMessage Search(string searchJson)
        {
            LogAuditSearchJson search;

            try
            {
                // An absent searchJson is parsed as an empty string, which yields null and is
                // refused by the check below.
                search = JsonConvert.DeserializeObject<LogAuditSearchJson>(searchJson ?? string.Empty);
            }
            catch (JsonException ex)
            {
                // Only JSON errors are caught here, so malformed input gives 400 with the parser's
                // message rather than the exception response.
                return Response_BadRequest("400", "Bad Request", "searchJson is not a valid search: " + ex.Message);
            }

            // Page and NumberOfItems start at 1, so a search with Page 0 or NumberOfItems 0 is
            // refused.
            if (search == null || search.Page < 1 || search.NumberOfItems < 1)
                return Response_BadRequest("400", "Bad Request", "searchJson must hold a Page and a NumberOfItems of 1 or more");

            try
            {
                // The manager returns one page and sets total to the count of all matches, which
                // the collection uses with Page and NumberOfItems for its paging.
                var items = LogAuditManager.Search(search, out int total);
                return Response_Ok_WithEtag(CreateCollection_MultiOk(items, total, search.Page, search.NumberOfItems));
            }
            catch (Exception ex)
            {
                return Response_Exception(ex, "Could not search Log Audits");
            }
        }
    }
}
