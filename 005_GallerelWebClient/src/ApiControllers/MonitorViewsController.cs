/*
 * Forwards the local monitor-view endpoints to a backend API and returns the results as ETag-aware
 * collection responses. Each action builds a backend query string from its route and query
 * parameters. It then fetches through the base-class helpers GetApiData or GetData and answers
 * through ETagCollectionResponse. Most actions reshape the data with
 * PrepareSimpleContractResolverResponse for one model type. The two MonitorEvents actions instead
 * rebuild every event into a fresh MonitorEvent graph and assemble their own Collection.
 */
using Gallerel.Model.Api.v4.LiveMonitor;
using Gallerel.Model.Config;
using Gallerel.Model.Log;
using IBSS.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.WebClient.Attributes;
using Gallerel.WebClient.ContractResolvers;
using Gallerel.WebClient.Extensions;
using System.Collections.Generic;
using System.Net.Http;
using System.Web.Http;

namespace Gallerel.WebClient.ApiControllers
{
    /// <summary>
    /// Every action here is reached under localapi/MonitorViews and is gated by
    /// GallerelAuthorization at the MonitorViews protection level, so adding an action inherits
    /// both.
    /// </summary>
    [RoutePrefix("localapi/MonitorViews")]
    [GallerelAuthorization(ProtectionLevels.MonitorViews)]
    public class MonitorViewsController : BaseApiController
    {
        /// <summary>
        /// Holds only the final route segment, without the localapi/ part used by the RoutePrefix
        /// attribute.
        /// </summary>
        internal static string RoutePrefix = "MonitorViews";

        #region "Methods"

        [HttpGet]
        [Route("")]
        [GallerelReformattingJson(typeof(MonitorViewSimpleContractResolver))]
        public HttpResponseMessage Get(int numberOfItems = 25, int page = 1, string filter = "", int? statusCode = null, int? integrationId = null, string tagIds = null, string orderBy = "")
        {
            // includeDeleted=false, byRole=true and includeIntegrations=true are always sent, and
            // filter is URL-encoded with Flurl so characters in it cannot split the query; for
            // example "a b&c" goes out as "a%20b%26c".
            string uri = $"api/MonitorViews?includeDeleted=false&numberOfItems={numberOfItems}&page={page}&filter={Flurl.Url.Encode(filter)}&byRole=true&includeIntegrations=true";

            uri = uri.addToUriIfNotNullOrEmpty("statusCode", statusCode);
            uri = uri.addToUriIfNotNullOrEmpty("integrationId", integrationId);
            uri = uri.addToUriIfNotNullOrEmpty("orderBy", orderBy);
            uri = uri.addToUriIfNotNullOrEmpty("tagIds", tagIds);

            // GetApiData returns the raw response text; of its out values only headers is used
            // further, while the status code and ETag are discarded.
            string result = GetApiData(uri, out var httpStatusCode, out var strEtag, out var headers);

            // The text must be parsed here because GetApiData, unlike GetData used by the other
            // actions, does not hand back a parsed object.
            ApiCollection apiObject = Newtonsoft.Json.JsonConvert.DeserializeObject<ApiCollection>(result);

            // Unlike GetItem, this call also forwards the backend headers gathered by GetApiData.
            return ETagCollectionResponse(Request, this.PrepareSimpleContractResolverResponse<MonitorView>(apiObject), headers);
        }

        [HttpGet]
        [Route("{id:int}")]
        [GallerelReformattingJson(typeof(MonitorViewSimpleContractResolver))]
        public HttpResponseMessage GetItem(int id)
        {
            // The {id:int} constraint means a non-numeric id never reaches this action.
            var uri = $"api/MonitorViews/{id}";
            var apiObject = GetData(uri);
            // A single view is still answered in collection form, wrapped by
            // PrepareSimpleContractResolverResponse for MonitorView.
            return ETagCollectionResponse(Request, this.PrepareSimpleContractResolverResponse<MonitorView>(apiObject));
        }

        [HttpGet]
        [Route("{id:int}/Resources")]
        [GallerelReformattingJson(typeof(MonitorViewSimpleContractResolver))]
        [ActionName("Resources")]
        public HttpResponseMessage Resources(int id, int numberOfItems = 25, int page = 1, string filter = "", int? monitorAgentId = null, int? categoryId = null, int? applicationId = null, string logText = "", int? statusCode = null, string orderBy = "", string autoHealingStates = null, string customMetaDataFiltersJson = null)
        {
            // numberOfItems and page are always sent; the nine parameters that follow are optional
            // and each goes through addToUriIfNotNullOrEmpty.
            string uri = $"api/MonitorViews/{id}/Resources?numberOfItems={numberOfItems}&page={page}";
            uri = uri.addToUriIfNotNullOrEmpty("filter", filter);
            uri = uri.addToUriIfNotNullOrEmpty("monitorAgentId", monitorAgentId);
            uri = uri.addToUriIfNotNullOrEmpty("categoryId", categoryId);
            uri = uri.addToUriIfNotNullOrEmpty("applicationId", applicationId);
            uri = uri.addToUriIfNotNullOrEmpty("logText", logText);
            uri = uri.addToUriIfNotNullOrEmpty("statusCode", statusCode);
            uri = uri.addToUriIfNotNullOrEmpty("orderBy", orderBy);
            uri = uri.addToUriIfNotNullOrEmpty("autoHealingStates", autoHealingStates);
            // The metadata filter is forwarded as the caller's JSON string and is not parsed or
            // checked here.
            uri = uri.addToUriIfNotNullOrEmpty("customMetaDataFiltersJson", customMetaDataFiltersJson);

            // Same raw-text path as Get, so the backend headers can be forwarded in the response
            // below.
            string result = GetApiData(uri, out var httpStatusCode, out var strEtag, out var headers);
            ApiCollection apiObject = Newtonsoft.Json.JsonConvert.DeserializeObject<ApiCollection>(result);

            // Items are shaped as LiveResource rather than MonitorView.
            return ETagCollectionResponse(Request, this.PrepareSimpleContractResolverResponse<LiveResource>(apiObject), headers);
        }

        [HttpGet]
        [Route("{id:int}/MonitorAgents")]
        [GallerelReformattingJson(typeof(MonitorViewSimpleContractResolver))]
        [ActionName("MonitorAgents")]
        public HttpResponseMessage MonitorAgents(int id, int numberOfItems = 25, int page = 1,
            string filter = "")
        {
            // Only paging and a text filter are supported for agents.
            string uri = $"api/MonitorViews/{id}/MonitorAgents?numberOfItems={numberOfItems}&page={page}";
            uri = uri.addToUriIfNotNullOrEmpty("filter", filter);

            // GetData already yields a parsed object, so no JsonConvert step is needed, and no
            // backend headers are forwarded.
            var apiObject = GetData(uri);
            return ETagCollectionResponse(Request, this.PrepareSimpleContractResolverResponse<MonitorAgent>(apiObject));
        }

        [HttpGet]
        [Route("{id:int}/Categories")]
        [GallerelReformattingJson(typeof(MonitorViewSimpleContractResolver))]
        [ActionName("Categories")]
        public HttpResponseMessage Categories(int id, int numberOfItems = 25, int page = 1,
            string filter = "", [FromUri] int[] monitorAgents = null)
        {
            string uri = $"api/MonitorViews/{id}/Categories?numberOfItems={numberOfItems}&page={page}";
            uri = uri.addToUriIfNotNullOrEmpty("filter", filter);

            // [FromUri] binds a repeated query key into the array, and the same repeated-key form
            // is rebuilt for the backend; for example [3, 7] appends
            // "&monitorAgents=3&monitorAgents=7". The length check keeps an empty array from
            // adding a bare "&monitorAgents=".
            if (monitorAgents != null && monitorAgents.Length > 0)
            {
                uri += "&monitorAgents=" + string.Join("&monitorAgents=", monitorAgents);
            }

            var apiObject = GetData(uri);
            return ETagCollectionResponse(Request, this.PrepareSimpleContractResolverResponse<Category>(apiObject));
        }

        [HttpGet]
        [Route("{id:int}/Applications")]
        [GallerelReformattingJson(typeof(MonitorViewSimpleContractResolver))]
        [ActionName("Applications")]
        public HttpResponseMessage Applications(int id, int numberOfItems = 25, int page = 1,
            string filter = "", [FromUri] int[] monitorAgents = null)
        {
            string uri = $"api/MonitorViews/{id}/Applications?numberOfItems={numberOfItems}&page={page}";
            uri = uri.addToUriIfNotNullOrEmpty("filter", filter);

            // Uses the same repeated-key encoding of monitorAgents as Categories.
            if (monitorAgents != null && monitorAgents.Length > 0)
            {
                uri += "&monitorAgents=" + string.Join("&monitorAgents=", monitorAgents);
            }

            var apiObject = GetData(uri);
            return ETagCollectionResponse(Request, this.PrepareSimpleContractResolverResponse<Application>(apiObject));
        }

        /// <summary>
        /// Carries no GallerelReformattingJson attribute; the response shape comes from the
        /// Collection assembled by hand below.
        /// </summary>
        [HttpGet]
        [Route("{id:int}/MonitorEvents")]
        [ActionName("MonitorEvents")]
        public HttpResponseMessage GetMonitorEventsByMonitorViewId(int id, string fromDate, string toDate = "", int numberOfItems = 25, int page = 1,
            string orderBy = "")
        {
            // fromDate has no default value, unlike the other optional parameters, yet it is still
            // added through addToUriIfNotNullOrEmpty like the rest.
            string uri = $"api/MonitorViews/{id}/MonitorEvents?numberOfItems={numberOfItems}&page={page}";
            uri = uri.addToUriIfNotNullOrEmpty("fromDate", fromDate);
            uri = uri.addToUriIfNotNullOrEmpty("toDate", toDate);
            uri = uri.addToUriIfNotNullOrEmpty("orderBy", orderBy);

            var apiObject = GetData(uri);

            // ToObject yields the events as MonitorEvent models, which are then copied field by
            // field.
            var models = apiObject.ToObject<List<MonitorEvent>>();

            // Error, Version and Pagination come from the backend collection, but Href is set to
            // this request's URI so clients see the local address rather than the backend one.
            var collection = new Collection
            {
                Error = apiObject.Collection.Error,
                Version = apiObject.Collection.Version,
                Pagination = apiObject.Collection.Pagination,
                Href = Request.RequestUri,
                Items = new List<Item>()
            };

            // Only the fields listed below survive the copy; for example the nested agent,
            // application and category receive no id.
            foreach (var model in models)
            {
                var item = new MonitorEvent
                {
                    MonitorEventId = model.MonitorEventId,
                    LogDateTime = model.LogDateTime,
                    StatusCode = model.StatusCode,
                    LogText = model.LogText,
                    ErrorCode = model.ErrorCode,
                    ExpectedStatusCode = model.ExpectedStatusCode,
                    Resource = new Resource()
                };

                // model.Resource and model.Resource.MonitorAgent are dereferenced without a check,
                // so every event is expected to carry both.
                item.Resource.ResourceId = model.Resource.ResourceId;
                item.Resource.Name = model.Resource.Name;
                item.Resource.Description = model.Resource.Description;
                item.Resource.WebSite = model.Resource.WebSite;
                item.Resource.ArtifactRenaming = model.Resource.ArtifactRenaming;

                item.Resource.MonitorAgent = new MonitorAgent
                {
                    Name = model.Resource.MonitorAgent.Name,
                    Description = model.Resource.MonitorAgent.Description,
                    WebSite = model.Resource.MonitorAgent.WebSite,
                    ArtifactRenaming = model.Resource.MonitorAgent.ArtifactRenaming,
                    Environment = model.Resource.MonitorAgent.Environment,
                    AgentType = model.Resource.MonitorAgent.AgentType,
                    Server = model.Resource.MonitorAgent.Server,
                    Version = model.Resource.MonitorAgent.Version
                };

                // Application and Category are optional on a resource and stay null on the copy
                // when absent.
                if (model.Resource.Application != null)
                {
                    item.Resource.Application = new Application
                    {
                        Name = model.Resource.Application.Name,
                        Description = model.Resource.Application.Description,
                        WebSite = model.Resource.Application.WebSite,
                        ArtifactRenaming = model.Resource.Application.ArtifactRenaming
                    };
                }

                if (model.Resource.Category != null)
                {
                    item.Resource.Category = new Category
                    {
                        Name = model.Resource.Category.Name,
                        Description = model.Resource.Category.Description,
                        WebSite = model.Resource.Category.WebSite,
                        ArtifactRenaming = model.Resource.Category.ArtifactRenaming
                    };
                }

                // Each rebuilt event becomes the Data of a new collection Item.
                collection.Items.Add(new Item()
                {
                    Data = item
                });
            }

            // No backend headers are passed, so only the hand-built collection is sent.
            return ETagCollectionResponse(Request, collection);
        }

        /// <summary>
        /// Two routes reach this action: "Resources/12/MonitorEvents" leaves monitorViewId null,
        /// while "5/Resources/12/MonitorEvents" sets it to 5, and it is then passed to the backend
        /// as a query parameter.
        /// </summary>
        [HttpGet]
        [Route("Resources/{resourceId:int}/MonitorEvents")]
        [Route("{monitorViewId:int}/Resources/{resourceId:int}/MonitorEvents")]
        [ActionName("ResourcesMonitorEvents")]
        public HttpResponseMessage GetMonitorEventsByResourceId(int resourceId, int? monitorViewId = null, string fromDate = "", string toDate = "", int numberOfItems = 25, int page = 1,
            string orderBy = "")
        {
            // The backend path is resource-based, not view-based, and starts with no query string,
            // so every parameter, including page and numberOfItems, is added through
            // addToUriIfNotNullOrEmpty.
            string uri = $"api/Resources/{resourceId}/MonitorEvents";
            uri = uri.addToUriIfNotNullOrEmpty("monitorViewId", monitorViewId);
            uri = uri.addToUriIfNotNullOrEmpty("fromDate", fromDate);
            uri = uri.addToUriIfNotNullOrEmpty("toDate", toDate);
            uri = uri.addToUriIfNotNullOrEmpty("page", page);
            uri = uri.addToUriIfNotNullOrEmpty("numberOfItems", numberOfItems);
            uri = uri.addToUriIfNotNullOrEmpty("orderBy", orderBy);

            var apiObject = GetData(uri);

            List<MonitorEvent> models = new List<MonitorEvent>();

            // When the backend returns no Items, models stays empty, so the loop adds nothing and
            // an empty collection with the backend pagination is returned.
            if (apiObject.Collection.Items != null)
            {
                models = apiObject.ToObject<List<MonitorEvent>>();
            }

            var collection = new Collection
            {
                Error = apiObject.Collection.Error,
                Version = apiObject.Collection.Version,
                Pagination = apiObject.Collection.Pagination,
                Href = Request.RequestUri,
                Items = new List<Item>()
            };

            // The same projection as in GetMonitorEventsByMonitorViewId; a change to the copied
            // fields in one should be made in the other to keep both responses alike.
            foreach (var model in models)
            {
                var item = new MonitorEvent
                {
                    MonitorEventId = model.MonitorEventId,
                    LogDateTime = model.LogDateTime,
                    StatusCode = model.StatusCode,
                    LogText = model.LogText,
                    ErrorCode = model.ErrorCode,
                    ExpectedStatusCode = model.ExpectedStatusCode,
                    Resource = new Resource()
                };

                item.Resource.ResourceId = model.Resource.ResourceId;
                item.Resource.Name = model.Resource.Name;
                item.Resource.Description = model.Resource.Description;
                item.Resource.WebSite = model.Resource.WebSite;
                item.Resource.ArtifactRenaming = model.Resource.ArtifactRenaming;

                item.Resource.MonitorAgent = new MonitorAgent
                {
                    Name = model.Resource.MonitorAgent.Name,
                    Description = model.Resource.MonitorAgent.Description,
                    WebSite = model.Resource.MonitorAgent.WebSite,
                    ArtifactRenaming = model.Resource.MonitorAgent.ArtifactRenaming,
                    Environment = model.Resource.MonitorAgent.Environment,
                    AgentType = model.Resource.MonitorAgent.AgentType,
                    Server = model.Resource.MonitorAgent.Server,
                    Version = model.Resource.MonitorAgent.Version
                };

                if (model.Resource.Application != null)
                {
                    item.Resource.Application = new Application
                    {
                        Name = model.Resource.Application.Name,
                        Description = model.Resource.Application.Description,
                        WebSite = model.Resource.Application.WebSite,
                        ArtifactRenaming = model.Resource.Application.ArtifactRenaming
                    };
                }

                if (model.Resource.Category != null)
                {
                    item.Resource.Category = new Category
                    {
                        Name = model.Resource.Category.Name,
                        Description = model.Resource.Category.Description,
                        WebSite = model.Resource.Category.WebSite,
                        ArtifactRenaming = model.Resource.Category.ArtifactRenaming
                    };
                }

                collection.Items.Add(new Item()
                {
                    Data = item
                });
            }

            return ETagCollectionResponse(Request, collection);
        }

        #endregion
    }
}
