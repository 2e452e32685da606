/*
 * Exposes administrator-only endpoints for search field expression types: a paged, filterable list
 * read from SearchFieldManager, and POST actions that test or resolve an expression. Test and
 * Resolve first check that the expression type id exists, then forward the body to the logging
 * service found through the artifact JSON in the ProductArtifactsPath system parameter. An IsAlive
 * ping gates each forward, and a dead service yields 503. Service errors are unpacked from its
 * collection JSON and re-sent as this API's own errors. Resolve handles expression type 1 locally
 * without the service.
 */
using IBSS.Libraries.Api;
using IBSS.Libraries.Core;
using Gallerel.Model;
using Gallerel.Model.Api.v4.SearchFieldExpressions;
using Gallerel.Model.Config;
using Gallerel.Model.Core;
using IBSS.Libraries.Models.Generic;
using IBSS.Libraries.Models.Generic.Artifacts.Extensions;
using IBSS.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.WebApi.Attributes;
using Newtonsoft.Json;
using Swagger.Net.Annotations;
using System;
using System.Collections.Generic;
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
    [RoutePrefix("api/SearchFieldExpressionTypes")]
    public class SearchFieldExpressionTypesController : BaseApiController
    {
        /// <summary>
        /// Search field expression types API
        /// </summary>
        internal static string RoutePrefix = "SearchFieldExpressionTypes";

        /// <summary>
        /// Search field expression types HTTP method GET
        /// </summary>
        /// <param name="includeDeleted">NOT USED in v4 of API</param>
        /// <param name="numberOfItems">How many items to return in result.</param>
        /// <param name="page">Which page of data to fetch.</param>
        /// <param name="filter">Filter data.</param>
        [HttpGet]
        [Route("")]
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(IEnumerable<SearchFieldExpressionType>))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, description: "The requesting User must be a member of the Gallerel Administrators role to use this function.", type: typeof(Error))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
        public HttpResponseMessage List(bool? includeDeleted = null, int numberOfItems = 25, int page = 1, string filter = "")
        {
            try
            {
                // Starts empty so that, when pagination is rejected, the response is still a
                // collection: empty, but carrying the real count.
                var listSearchFieldExpressionTypes = new List<SearchFieldExpressionType>();

                int count = 0;
                // The flag is read despite its doc text. Only an explicit true counts and fetches
                // all types, including deleted ones; null or false takes the active-only branch.
                if (includeDeleted.HasValue && includeDeleted.Value)
                {
                    count = IBSS.Libraries.Core.SearchFieldManager.CountAllSearchFieldExpressionTypes(filter);

                    // The fetch runs only if ValidPaginationGetAll accepts this count, page size
                    // and page. Otherwise the list stays empty.
                    if (this.ValidPaginationGetAll(count, numberOfItems, page))
                    {
                        listSearchFieldExpressionTypes = IBSS.Libraries.Core.SearchFieldManager.GetAllSearchFieldExpressionTypes(true, numberOfItems, page, filter);
                    }
                }
                else
                {
                    // Counts with the same filter as the fetch below, so the total reported in the
                    // collection matches the filtered set.
                    count = IBSS.Libraries.Core.SearchFieldManager.CountAllActiveSearchFieldExpressionTypes(filter);

                    if (this.ValidPaginationGetAll(count, numberOfItems, page))
                    {
                        listSearchFieldExpressionTypes = IBSS.Libraries.Core.SearchFieldManager.GetAllSearchFieldExpressionTypes(false, numberOfItems, page, filter);
                    }
                }

                // Unlike the data types controller, this passes the real page and page size, so
                // the collection links reflect the requested page.
                return this.Response_Ok_WithEtag(this.CreateCollection_MultiOk_WithLinks(listSearchFieldExpressionTypes, count, page, numberOfItems));
            }
            catch (Exception ex)
            {
                return this.Response_Exception(ex, "Could not get Search field expression types");
            }
        }

        /// <summary>
        /// Test Search Field Expression
        /// </summary>
        /// <param name="expressionTest"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("Test")]
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(ExpressionTestResult))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, description: "The requesting User must be a member of the Gallerel Administrators role to use this function.", type: typeof(Error))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
        public HttpResponseMessage Test(ExpressionTest expressionTest)
        {
            try
            {
                // Returns 404 before any call to the logging service when the expression type id
                // is unknown.
                if (SearchFieldManager.GetSearchFieldExpressionTypeByKey(expressionTest.SearchFieldExpressionTypeId) == null)
                    return this.Response_NotFound("404", "Not Found", $"The Search Field Expression with id '{expressionTest.SearchFieldExpressionTypeId}' was not found");

                // test expression using LOG API
                var manager = new ApiConnectionManager(SystemParameterManager.GetByKey(IBSS.Libraries.Core.SystemParameterKeys.ProductArtifactsPath).Value.GetArtifactFromJsonString(ArtifactTypes.LoggingService)) { Timeout = 2 };

                // Ping to se if service is alive
                if (manager.IsAlive())
                {
                    // Raised after a successful ping to give the real test call more time than the
                    // ping had.
                    manager.Timeout = 10;

                    var response = manager.PostAction("SearchFieldExpressionTest", expressionTest);

                    if (response.Exception != null)
                    {
                        // Tries to parse an error collection only when there is a body and the
                        // status is not 413. A 413, or no body at all, falls through to
                        // Response_Exception.
                        if (response.Body != null && response.StatusCode != HttpStatusCode.RequestEntityTooLarge)
                        {
                            try
                            {
                                var ex = JsonConvert.DeserializeObject<ApiCollection>(response.Body);

                                // Only a 501 from the service is passed on as 501. Every other
                                // parsed error is reported as 500 with the service's code, title
                                // and message.
                                if (response.StatusCode == HttpStatusCode.NotImplemented)
                                {
                                    return this.Response_NotImplemented(ex.Collection.Error.Code, ex.Collection.Error.Title, ex.Collection.Error.Message);
                                }

                                return this.Response_InternalServerError(ex.Collection.Error.Code, ex.Collection.Error.Title, ex.Collection.Error.Message);
                            }
                            catch
                            {
                                return this.Response_InternalServerError("500", "Internal Server Error", response.Body);
                            }
                        }

                        // Passes the whole response object, whereas Resolve passes only
                        // response.Exception.
                        return this.Response_Exception(response, "Failed to test search field expression");
                    }

                    // Deserialize the Response Body to a Collection Resource
                    ApiCollection collection = JsonConvert.DeserializeObject<ApiCollection>(response.Body);
                    // Replaces the Href from the logging service with this request's URI, so the
                    // returned collection names this endpoint.
                    collection.Collection.Href = base.Request.RequestUri;
                    return this.Response_Ok_WithEtag(collection.Collection);
                }

                return this.Response_ServiceUnavailable("503", "Service Unavailable", "Logging Service must be online to allow testing of Search Field Expressions");
            }
            catch (Exception ex)
            {
                return this.Response_Exception(ex, "Could not test the Search field expression");
            }
        }

        /// <summary>
        /// Resolve Search Field Expression
        /// </summary>
        /// <param name="resolveExpressions"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("Resolve")]
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(IEnumerable<ResolveExpressionsResult>))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, description: "The requesting User must be a member of the Gallerel Administrators role to use this function.", type: typeof(Error))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
        public HttpResponseMessage Resolve(ResolveExpressions resolveExpressions)
        {
            try
            {
                if (SearchFieldManager.GetSearchFieldExpressionTypeByKey(resolveExpressions.SearchFieldExpressionTypeId) == null)
                    return this.Response_NotFound("404", "Not Found", $"The Search Field Expression with id '{resolveExpressions.SearchFieldExpressionTypeId}' was not found");

                // Expression type 1 is resolved here from the caller's Context dictionary, with no
                // logging service call.
                if (resolveExpressions.SearchFieldExpressionTypeId == 1)
                {
                    List<ResolveExpressionsResult> resolved = new List<ResolveExpressionsResult>();

                    // If ContextKeySelected is blank, no result is added, and an empty collection
                    // is returned.
                    if (resolveExpressions != null && !String.IsNullOrWhiteSpace(resolveExpressions.ContextKeySelected))
                    {
                        int count = 0;

                        var found = new HashSet<string>();
                        
                        object value;

                        // String.Format renders a null value as an empty string, so null and
                        // whitespace values both count as not found. Example: Context {"user":
                        // "bob"} with key "user" gives count 1 and Values {"bob"}; a missing key
                        // or a value of "  " gives count 0 and an empty set.
                        if (resolveExpressions.Context != null && resolveExpressions.Context.TryGetValue(resolveExpressions.ContextKeySelected, out value) && String.IsNullOrWhiteSpace(String.Format("{0}", value)) == false)
                        {
                            count = 1;
                            found.Add($"{value}");
                        }

                        // Exactly one result is added per request, named after the selected key,
                        // even when no value was found.
                        resolved.Add(new ResolveExpressionsResult() { Expression = resolveExpressions.ContextKeySelected, NumberOfValues = count, Values = found});
                    }

                    return this.Response_Ok_WithEtag(CreateCollection_MultiOk(resolved, 1, 1, 1));
                }

                // Execute expression using LOG API
                var manager = new ApiConnectionManager(SystemParameterManager.GetByKey(IBSS.Libraries.Core.SystemParameterKeys.ProductArtifactsPath).Value.GetArtifactFromJsonString(ArtifactTypes.LoggingService));

                // Ping to se if service is alive
                if (manager.IsAlive())
                {
                    // Call Resolve action
                    var response = manager.PostAction("SearchFieldResolveExpressions", resolveExpressions);

                    if (response.Exception != null)
                    {
                        // Unlike Test, there is no 413 check and no 501 mapping: every parseable
                        // service error is returned as 500.
                        if (response.Body != null)
                        {
                            try
                            {
                                var ex = JsonConvert.DeserializeObject<ApiCollection>(response.Body);

                                return this.Response_InternalServerError(ex.Collection.Error.Code, ex.Collection.Error.Title, ex.Collection.Error.Message);
                            }
                            catch
                            {
                                return this.Response_InternalServerError("500", "Internal Server Error", response.Body);
                            }
                        }

                        // Only when the service gave no body is the transport exception itself
                        // reported.
                        return this.Response_Exception(response.Exception, "Failed to resolve search field expression");
                    }

                    // Deserialize the Response Body to a Collection Resource
                    ApiCollection collection = JsonConvert.DeserializeObject<ApiCollection>(response.Body);
                    // As in Test, the Href is rewritten to this request's URI before the service's
                    // collection is returned unchanged otherwise.
                    collection.Collection.Href = base.Request.RequestUri;
                    return this.Response_Ok_WithEtag(collection.Collection);
                }

                // Reached when the ping fails, whichever expression type other than 1 was
                // requested.
                return this.Response_ServiceUnavailable("503", "Service Unavailable", "Logging Service must be online to allow resolving of Search Field Expressions");
            }
            catch (Exception ex)
            {
                return this.Response_Exception(ex, "Could not resolve the Search field expression");
            }
        }
    }
}
