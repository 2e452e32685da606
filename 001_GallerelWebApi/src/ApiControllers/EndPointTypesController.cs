/*
 * Lists and fetches end point types over HTTP for Administrator or Repository users. List counts
 * the matches for a filter and fetches one page through EndPointTypeManager only when the base
 * controller's pagination check accepts the count, page and size. It then returns the items
 * together with the total. Get returns a single type by id or a 404. Both actions catch any
 * exception and pass it to Response_Exception with a message naming the failed operation.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using Gallerel.Model.Config;
using IBSS.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.WebApi.Attributes;
using Swagger.Net.Annotations;

namespace Gallerel.WebApi.ApiControllers
{
    [RoutePrefix("api/EndPointTypes")]
    [GallerelAuthorization(ProtectionLevels.Administrator | ProtectionLevels.Repository)]
    public class EndPointTypesController : BaseApiController
    {
        /// <summary>
        /// Mirrors the part after "api/" in the RoutePrefix attribute above; the two are kept as
        /// separate literals, so renaming the route means changing both.
        /// </summary>
        internal static string RoutePrefix = "EndPointTypes";

        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(IEnumerable<EndPointType>))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
        [Route("")]
        [HttpGet]
        public HttpResponseMessage List(int numberOfItems = 25, int page = 1, string filter = "")
        {
            try
            {
                IList<EndPointType> endpointTypes = new List<EndPointType>();
                // The same filter is used for the count and the page fetch, so the total matches
                // the set being paged; an empty filter is passed on as it stands.
                int length = EndPointTypeManager.CountAll(filter);

                // If the check fails, the empty list from above is returned with the real total,
                // still as an OK response.
                if (ValidPaginationGetAll(length, numberOfItems, page))
                {
                    endpointTypes = EndPointTypeManager.GetAll(numberOfItems, page, filter);
                }

                return Response_Ok_WithEtag(CreateCollection_MultiOk_WithLinks(
                                                                                            endpointTypes,
                                                                                            length,
                                                                                            page,
                                                                                            numberOfItems)
                                                                                            );
            }
            catch (Exception ex)
            {
                return Response_Exception(ex, "Failed to Get the End Point Types");
            }
        }

        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(EndPointType))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.NotFound, Description = "End Point Type with Id was not found", Type = typeof(Error))]
        [Route("{id:int}")]
        [HttpGet]
        public HttpResponseMessage Get(int id)
        {
            try
            {
                EndPointType endPointType = EndPointTypeManager.GetById(id);
                // A null lookup result is the only not-found case, and it gets its own 404 message
                // naming the id.
                if (endPointType == null)
                    return Response_NotFound("404", "Not Found", $"The specified EndPointTypeId '{id}' does not match with any of the existing End Point Types.");

                return Response_Ok_WithEtag(CreateCollection_SingleOk(endPointType));

            }
            catch (Exception ex)
            {
                // The id is part of the message passed along with the exception, so the failed
                // lookup can be traced to the id that was requested.
                return Response_Exception(ex, $"Failed to Get the End Point Type with Id: {id}");
            }
        }
    }
}
