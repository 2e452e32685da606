/*
 * Serves read-only HTTP endpoints for custom values: a single value by id, a paged and filtered
 * list of the values under one custom metadata item, that item's default table values, and the raw
 * file stored on a value. Each action looks its data up through CustomValueManager, first checking
 * the parent through CustomMetaDataManager where a metadata id is given. A missing record becomes
 * a 404 with its own message, and results are wrapped in collection responses from the base
 * controller. Any exception thrown inside an action is caught and handed to Response_Exception
 * with a short context message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web.Http;
using System.Web.SessionState;

using Gallerel.Model.Config;
using IBSS.Libraries.Models.Generic.Api.Collection_Json;
using log4net;

using Gallerel.WebApi.Attributes;
using Swagger.Net.Annotations;

namespace Gallerel.WebApi.ApiControllers
{
    /// <summary>
    /// Every action needs an Administrator or Repository user unless it carries its own
    /// GallerelAuthorization attribute; Get and GetFile below relax this to Authenticated.
    /// </summary>
    [RoutePrefix("api/CustomValues")]
    [GallerelAuthorization(ProtectionLevels.Administrator | ProtectionLevels.Repository)]
    public class CustomValuesController : BaseApiController
    {
        /// <summary>
        /// Holds the route segment after "api/" from the class's RoutePrefix attribute; the two
        /// strings are set separately, so a change to one needs the same change to the other.
        /// </summary>
        internal static string RoutePrefix = "CustomValues";
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(CustomValue))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "User have no access to this value", Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.NotFound, Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
        [Route("{id:int}")]
        [HttpGet]
        [GallerelAuthorization(ProtectionLevels.Authenticated)]
        public HttpResponseMessage Get(int id)
        {
            try
            {
                // A null result means no value has this id, and it becomes the 404 below.
                CustomValue customValue = CustomValueManager.GetCustomValueById(id);
                if (customValue == null)
                    return Response_NotFound("404", "Not Found", $"The provided Custom Value id '{id}' does not match with any of the existing Custom Values.");

                // The single value is wrapped as a one-item collection and returned through the OK
                // helper that adds an ETag.
                return Response_Ok_WithEtag(CreateCollection_SingleOk(customValue));
            }
            catch (Exception ex)
            {
                return Response_Exception(
                                ex,
                                "GetItem"
                                );
            }
        }

        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(IEnumerable<CustomValue>))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.NotFound, Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
        [Route("ForCustomMetaData/{id}")]
        [ActionName("ForCustomMetaData")]
        [HttpGet]
        public HttpResponseMessage GetCustomValuesForCustomMetaData(int id, int numberOfItems = 25, int page = 1, bool includeDeleted = false, string filter = "", bool basicModel = false, bool matchNameOnly = false)
        {
            try
            {
                // The parent metadata item is checked first, so an unknown id gives a 404 rather
                // than an empty list; the two false arguments are passed as they stand.
                if (CustomMetaDataManager.GetById(id, false, false) == null)
                    return Response_NotFound("404", "Not Found", $"The provided Custom Metadata id '{id}' does not match with any of the existing Custom Metadata.");

                int count = 0;
                List<CustomValue> customValue = new List<CustomValue>();
                // The total is counted with the same id, includeDeleted, filter and matchNameOnly
                // as the page query below, so the reported total and the returned items agree on
                // what they include.
                count = CustomValueManager.CountByCustomMetaDataId(id, includeDeleted, filter, matchNameOnly);

                // When the pagination check fails, the empty list made above is returned with the
                // real count instead of querying; for example, with count 60, numberOfItems 25 and
                // page 3, page 3 is fetched only if ValidPaginationGetAll accepts those numbers.
                if (ValidPaginationGetAll(count, numberOfItems, page))
                {
                    // basicModel reaches only this fetch, not the count above.
                    customValue = CustomValueManager.GetByCustomMetaDataId(id, numberOfItems, page, includeDeleted, filter, basicModel, matchNameOnly);
                }

                // The total count and the requested page and size are sent with the items whether
                // or not a page was fetched.
                return Response_Ok_WithEtag(CreateCollection_MultiOk_WithLinks(customValue, count, page, numberOfItems));
            }
            catch (Exception ex)
            {
                return Response_Exception(
                                ex,
                                "Could not get value for custom metadata"
                                );
            }
        }

        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(IEnumerable<CustomValue>))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.NotFound, Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
        [Route("DefaultTableValueForCustomMetaData/{id}")]
        [ActionName("DefaultTableValueForCustomMetaData")]
        [HttpGet]
        public HttpResponseMessage GetDefaultTableValueForCustomMetaData(int id)
        {
            try
            {
                if (CustomMetaDataManager.GetById(id, false, false) == null)
                    return Response_NotFound("404", "Not Found", $"The provided Custom Metadata id '{id}' does not match with any of the existing Custom Metadata.");

                // Unlike the paged list, this returns every default table value in one call, with
                // no filter, deletion or paging option.
                List<CustomValue> customValue = CustomValueManager.GetDefaultTableValueByCustomMetaDataId(id);

                // The list's own length is passed as the total, and -1 is given for page and page
                // size because this action takes no paging parameters.
                return Response_Ok_WithEtag(CreateCollection_MultiOk(customValue, customValue.Count, -1, -1));
            }
            catch (Exception ex)
            {
                return Response_Exception(
                                ex,
                                "Could not get default value for custom metadata table"
                                );
            }
        }

        [SwaggerResponse(HttpStatusCode.OK)]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "User have no access to this file", Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.NotFound, Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
        [Route("{id:int}/File")]
        [HttpGet]
        [GallerelAuthorization(ProtectionLevels.Authenticated)]
        public HttpResponseMessage GetFile(int id)
        {
            try
            {
                CustomValue customValue = CustomValueManager.GetCustomValueById(id);

                if (customValue == null)
                    return Response_NotFound("404", "Not Found", $"No Custom Value found for Custom Value Id: '{id}'");

                // A value can exist without a stored file, so this second 404 is worded
                // differently from the missing-value case above.
                if (customValue.File == null)
                    return Response_NotFound("404", "Not Found", $"Custom Value contains no file for Custom Value Id: '{id}'");

                // The stored bytes are wrapped in a new MemoryStream, and the value's ContentType,
                // its Value text and whether that content type counts as a web-safe image are
                // passed with it to the base file response.
                return Response_File(
                            new MemoryStream(customValue.File),
                            customValue.ContentType,
                            customValue.Value,
                            customValue.IsContentTypeWebSafeImage()
                            );
            }
            catch (Exception ex)
            {
                // The message carries the id so a failed file read can be traced to the value that
                // was requested.
                return Response_Exception(
                ex,
                $"Could not get Custom Value file with Custom Value Id: '{id}'"
                );
            }
        }
    }
}
