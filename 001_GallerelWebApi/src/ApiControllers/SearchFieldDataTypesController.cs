/*
 * Serves the administrator-only GET api/SearchFieldDataTypes endpoint. It reads every search field
 * data type from SearchFieldManager and returns them as one collection with an ETag, or an error
 * response if the lookup throws.
 */
using Gallerel.Model.Config;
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
    /// Gallerel RESTfull API Version 1
    /// </summary>
    /// <remarks>For later use</remarks>
    [GallerelAuthorizationAttribute(ProtectionLevels.Administrator)]
    [RoutePrefix("api/SearchFieldDataTypes")]
    public class SearchFieldDataTypesController : BaseApiController
    {
        /// <summary>
        /// Holds the route segment without the "api/" part that the RoutePrefix attribute carries,
        /// so the two must be kept in step if the route changes.
        /// </summary>
        internal static string RoutePrefix = "SearchFieldDataTypes";

        /// <summary>
        /// Get all SearchFieldDataTypes
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [Route("")]
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(IEnumerable<SearchFieldDataType>))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, description: "The requesting User must be a member of the Gallerel Administrators role to use this function.", type: typeof(Error))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
        public HttpResponseMessage List()
        {
            try
            {
                var listSearchFieldDataTypes = IBSS.Libraries.Core.SearchFieldManager.GetAllSearchFieldDataTypes();

                // The list's own length is passed as the total, and -1 goes where the other
                // controller passes page and page size, because this action takes no paging
                // parameters and returns the whole list.
                return this.Response_Ok_WithEtag(this.CreateCollection_MultiOk_WithLinks(listSearchFieldDataTypes, listSearchFieldDataTypes.Count, -1, -1));
            }
            catch (Exception ex)
            {
                return this.Response_Exception(ex, "Could not get Search Field Data Types");
            }
        }
    }
}
