using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using Gallerel.Model.Api.v1_0;
using Gallerel.Model.Config;
using Gallerel.Model.Config.Permissions;
using Gallerel.WebApi.Attributes;
using IBSS.Libraries.Common.Generic;
using IBSS.Libraries.Models.Generic.Api.Collection_Json;
using Swagger.Net.Annotations;

namespace Gallerel.WebApi.ApiControllers
{
    /// <summary>
    /// The articles: knowledge about resources, or about all the resources of categories or
    /// applications. Administrators manage them; a user reads those of a resource through a monitor
    /// view that shows it.
    /// </summary>
    [RoutePrefix("api/Articles")]
    [GallerelAuthorization(ProtectionLevels.Administrator)]
    public class ArticlesController : BaseRepositoryApiController<Article>
    {
        internal static string RoutePrefix = "Articles";

        /// <summary>
        /// A page of the articles (with the deleted ones when includeDeleted) whose title or content
        /// holds the filter.
        /// </summary>
        [Route("")]
        [HttpGet]
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(IEnumerable<Article>))]
        public HttpResponseMessage List(bool includeDeleted = false, int numberOfItems = 25, int page = 1, string filter = "", string orderBy = null)
        {
            try
            {
                int total = ArticleManager.CountAll(includeDeleted, filter);
                int unfiltered = string.IsNullOrEmpty(filter) ? total : ArticleManager.CountAll(includeDeleted, null);
                var items = ValidPaginationGetAll(total, numberOfItems, page) ? ArticleManager.GetAll(includeDeleted, numberOfItems, page, filter, orderBy) : new List<Article>();

                return Response_Ok_WithEtag(CreateCollection_MultiOk_WithLinks(items, total, page, numberOfItems), CreateHeaderUnfilteredNumberOfItems(unfiltered));
            }
            catch (Exception ex)
            {
                return Response_Exception(ex, "Could not list the Articles");
            }
        }

        /// <summary>
        /// The articles about the resource, its category or its application. Through a monitor
        /// view that shows the resource (monitorViewId) for a user permitted to view its articles (401
        /// when the user may not see the view); without a view for administrators only.
        /// </summary>
        [Route("ListByResource")]
        [HttpGet]
        [GallerelAuthorization(ProtectionLevels.Authenticated)]
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(IEnumerable<Article>))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Type = typeof(Error))]
        public HttpResponseMessage ListByResource(int resourceId, int? monitorViewId = null)
        {
            try
            {
                var denied = GetResourceIfUserHaveAccess(resourceId, monitorViewId, PermissionObjectTypes.MonitorView_ViewArticles, out _);
                if (denied != null)
                    return denied;

                var articles = ArticleManager.GetAllByResourceId(resourceId);
                return Response_Ok_WithEtag(CreateCollection_MultiOk(articles, articles.Count, -1, -1));
            }
            catch (Exception ex)
            {
                return Response_Exception(ex, $"Could not list the Articles of the Resource with id {resourceId}");
            }
        }

        /// <summary>
        /// The article. A user who is not an administrator reads it through a resource it is about and
        /// a monitor view that shows the resource, as ListByResource.
        /// </summary>
        [Route("{id:int}")]
        [HttpGet]
        [GallerelAuthorization(ProtectionLevels.Authenticated)]
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(Article))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.NotFound, Type = typeof(Error))]
        public HttpResponseMessage Get(int id, int? resourceId = null, int? monitorViewId = null)
        {
            try
            {
                var article = ArticleManager.GetById(id);

                if (article == null || (resourceId.HasValue && !ArticleManager.IsAboutResource(id, resourceId.Value)))
                    return Response_NotFound("404", "Not Found", $"The provided Article id '{id}' does not match with any of the existing Articles" + (resourceId.HasValue ? $" of the Resource with id {resourceId}." : "."));

                if (!CurrentUserIsAdministrator)
                {
                    var denied = resourceId.HasValue
                        ? GetResourceIfUserHaveAccess(resourceId.Value, monitorViewId, PermissionObjectTypes.MonitorView_ViewArticles, out _)
                        : Response_Unauthorized("401", "Unauthorized", "The Resource (resourceId) the Article is about and a Monitor View (monitorViewId) that shows it must be given");
                    if (denied != null)
                        return denied;
                }

                return Response_Ok_WithEtag(CreateCollection_SingleOk(article));
            }
            catch (Exception ex)
            {
                return Response_Exception(ex, $"Could not get the Article with id {id}");
            }
        }

        /// <summary>
        /// Adds an article with its tags, what it is about and its custom metadata.
        /// </summary>
        [Route("")]
        [HttpPost]
        [SwaggerResponse(HttpStatusCode.Created, Type = typeof(Article))]
        [SwaggerResponse(HttpStatusCode.BadRequest, Type = typeof(Error))]
        public HttpResponseMessage Add(Article data)
        {
            try
            {
                var errors = ValidateItem(data);
                if (errors.Count > 0)
                    return Response_BadRequest("400", "Bad Request", "Input error(s)", errors);

                data.ArticleId = null;
                return Response_Created(CreateCollection_SingleOk(ArticleManager.Save(data, SequentialGuid.NewSequentialGuid())));
            }
            catch (Exception ex)
            {
                return Response_Exception(ex, "Could not add the Article");
            }
        }

        /// <summary>
        /// Changes an article; the lists it carries replace the stored ones, a list left out keeps them.
        /// </summary>
        [Route("{id:int}")]
        [HttpPut]
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(Article))]
        [SwaggerResponse(HttpStatusCode.BadRequest, Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.NotFound, Type = typeof(Error))]
        public HttpResponseMessage Edit(int id, Article data)
        {
            try
            {
                if (ArticleManager.GetById(id) == null)
                    return Response_NotFound("404", "Not Found", $"The provided Article id '{id}' does not match with any of the existing Articles.");

                var errors = ValidateItem(data);
                if (errors.Count > 0)
                    return Response_BadRequest("400", "Bad Request", "Input error(s)", errors);

                data.ArticleId = id;
                return Response_Ok_WithEtag(CreateCollection_SingleOk(ArticleManager.Save(data, SequentialGuid.NewSequentialGuid())));
            }
            catch (Exception ex)
            {
                return Response_Exception(ex, $"Could not edit the Article with id {id}");
            }
        }

        [Route("{id:int}")]
        [HttpDelete]
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(string))]
        public HttpResponseMessage Delete(int id)
        {
            ArticleManager.Delete(id, SequentialGuid.NewSequentialGuid());
            return Response_Ok(CreateCollection_SingleOk(ActionStatus.OK.ToString()));
        }

        [Route("{id:int}/Restore")]
        [HttpPut]
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(string))]
        public HttpResponseMessage Restore(int id)
        {
            ArticleManager.Restore(id, SequentialGuid.NewSequentialGuid());
            return Response_Ok(CreateCollection_SingleOk(ActionStatus.OK.ToString()));
        }
    }
}
