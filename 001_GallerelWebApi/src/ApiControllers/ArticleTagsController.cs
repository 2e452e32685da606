/*
 * Serves HTTP endpoints under api/ArticleTags for searching, reading, checking name availability,
 * adding, editing, deleting, permanently deleting, clearing and restoring article tags. Each
 * action hands the data work to the static ArticleTagManager and wraps the result in a Collection
 * that is returned through the base controller's response helpers. Write actions take an optional
 * correlation id and create a new sequential GUID when the caller sends none. Add and Edit check
 * that the name is free before saving, and Edit lets a tag keep its own name under a
 * case-insensitive comparison. Search can also attach per-tag usage lists through the nested
 * ArticleTagWithUsage type.
 */
namespace Gallerel.WebApi.ApiControllers
{
    using Attributes;
    using IBSS.Libraries.Common.Generic;
    using IBSS.Libraries.Core;
    using IBSS.Libraries.DAL;
    using IBSS.Libraries.DAL.Config.ArticleTags;
    using Gallerel.Model.Config;
    using Gallerel.Model.Config.Permissions;
    using IBSS.Libraries.Models.Generic.Api.Collection_Json;
    using Swagger.Net.Annotations;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Net.Http;
    using System.Web.Http;

    /// <summary>
    /// Controller for Article Tags.
    /// </summary>
    /// <seealso cref="BaseApiController"/>
    [RoutePrefix("api/ArticleTags")]
    [GallerelAuthorization(ProtectionLevels.Administrator | ProtectionLevels.Access | ProtectionLevels.Repository, (PermissionObjectTypes)470, "id")]
    public class ArticleTagsController : BaseApiController
    {
        /// <summary>
        /// Holds only the route segment, without the api/ part that the RoutePrefix attribute on
        /// the class carries.
        /// </summary>
        internal static string RoutePrefix = "ArticleTags";

        /// <summary>
        /// Search for Article Tags.
        /// </summary>
        /// <param name="numberOfItems">
        /// The number of items. The default value is 25.
        /// </param>
        /// <param name="page">
        /// The page. The default value is page 1.
        /// </param>
        /// <param name="filter">
        /// option filter.
        /// </param>
        /// <param name="orderBy">
        /// The order by.
        /// </param>
        /// <param name="includeDeleted">
        /// Include Deleted articles.
        /// </param>
        /// <param name="includeUses">
        /// Include uses, i.e. how the tag is used.
        /// </param>
        /// <returns>
        /// A pagination with list of HAL ArticleTags.
        /// </returns>
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(IEnumerable<ArticleTag>))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
        [Route("Search")]
        [ActionName("Search")]
        [HttpGet]
        [GallerelAuthorization(ProtectionLevels.Administrator | ProtectionLevels.Access | ProtectionLevels.LogViews | ProtectionLevels.MonitorViews | ProtectionLevels.Repository, (PermissionObjectTypes)470, "id")]
        public HttpResponseMessage Search(int numberOfItems = 25, int page = 1, string filter = "", string orderBy = null, bool includeDeleted = false, bool includeUses = false)
        {
            // Any exception from counting, searching or building the collection is turned into an
            // error response by the catch below.
            try
            {
                // The list starts empty, so when the pagination check fails the response still has
                // a valid, empty item list next to the real total count.
                List<ArticleTag> list = new List<ArticleTag>();
                // Zero is only a starting value, because CountSearch overwrites it before it is
                // used.
                int totalNumberOfArticleTags = 0;
                // Stays null unless usage was requested and the pagination check passed, since
                // only the out overload of Search assigns it.
                Dictionary<int, List<ArticleTagUsage>> tagUsage = null;

                // The total is counted over the whole filtered set, not just one page, and the
                // same filter, includeDeleted and includeUses flags are passed so the count
                // matches what Search can return.
                totalNumberOfArticleTags = ArticleTagManager.CountSearch(filter, includeDeleted, includeUses);

                // Rows are loaded only when ValidPaginationGetAll accepts the total, page size and
                // page number; otherwise no search query runs at all.
                if (ValidPaginationGetAll(totalNumberOfArticleTags, numberOfItems, page))
                {
                    if (includeUses)
                    {
                        // The out overload also fills tagUsage, a map from tag id to that tag's
                        // usage records, which the projection below reads.
                        list = ArticleTagManager.Search(out tagUsage, numberOfItems, page, filter, orderBy, includeDeleted);
                    }
                    else
                    {
                        // Without usage the plain overload is enough and tagUsage stays null.
                        list = ArticleTagManager.Search(numberOfItems, page, filter, orderBy, includeDeleted);
                    }
                }

                // If usage was requested but the pagination check failed, the list is empty, so
                // the Select below never runs and the null tagUsage is never read.
                if (includeUses)
                {
                    // Each tag is copied into an ArticleTagWithUsage so that its usage list is
                    // serialized next to the tag's own fields in the paged collection.
                    return Response_Ok_WithEtag(
                        CreateCollection_MultiOk_WithLinks(list.Select(at => new ArticleTagWithUsage(at, tagUsage)).ToList(), totalNumberOfArticleTags, page, numberOfItems));
                }
                else
                {
                    // Returns plain ArticleTag items with the same total, page and page size used
                    // for the paging links.
                    return Response_Ok_WithEtag(
                        CreateCollection_MultiOk_WithLinks(list, totalNumberOfArticleTags, page, numberOfItems));
                }
            }
            catch (Exception exc)
            {
                // The message names the operation only, not the filter values, for all search
                // failures.
                return Response_Exception(exc, "Failed to search for Article Tags with specified query parameters");
            }
        }

        /// <summary>
        /// Get an Article Tag by id.
        /// </summary>
        /// <param name="id">
        /// The id.
        /// </param>
        /// <returns>
        /// A HAL ArticleTag.
        /// </returns>
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(ArticleTag))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.NotFound, Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
        [Route("{id:int}")]
        [HttpGet]
        public HttpResponseMessage Get(int id)
        {
            // Get has no try/catch, so an exception from GetById is not turned into a response by
            // Response_Exception here.
            ArticleTag tag = ArticleTagManager.GetById(id);
            
            // A missing tag gives 404 with the requested id echoed back in the message.
            if (tag == null)
            {
                return Response_NotFound("404", "Not Found", $"The provided Article Tag id '{id}' does not match with any of the existing ArticleTags.");
            }

            return Response_Ok_WithEtag(CreateCollection_SingleOk(tag)); 
        }

        /// <summary>
        /// Get an Article Tag by name.
        /// </summary>
        /// <param name="name">
        /// The name.
        /// </param>
        /// <returns>
        /// A HAL ArticleTag.
        /// </returns>
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(ArticleTag))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.NotFound, Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
        [Route("GetByName")]
        [ActionName("GetByName")]
        [HttpGet]
        public HttpResponseMessage GetByName(string name)
        {
            // The name is passed through as received, with no empty or whitespace check before the
            // lookup.
            ArticleTag tag = ArticleTagManager.GetByName(name);

            if (tag == null)
            {
                return Response_NotFound("404", "Not Found", $"The provided Article Tag name '{name}' does not match with any of the existing Article Tags.");
            }

            // A found tag is wrapped as a single-item collection with an ETag, in the same shape
            // as Get by id.
            return Response_Ok_WithEtag(CreateCollection_SingleOk(tag));
        }

        /// <summary>
        /// Check if name is Available
        /// </summary>
        /// <param name="name">
        /// The name.
        /// </param>
        /// <param name="id">
        /// The id of the Article Tag to check it's name
        /// </param>
        /// <returns>
        /// A HAL Boolean.
        /// </returns>
        [HttpGet]
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(bool))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.BadRequest, Description = "The input data is invalid", Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
        [Route("IsNameAvailable")]
        [Route("{id:int}/IsNameAvailable")]
        [ActionName("IsNameAvailable")]
        public HttpResponseMessage IsNameAvailable(string name, int? id = null)
        {
            // Errors from either lookup below are reported through Response_Exception with the
            // checked name.
            try
            {
                // Empty or whitespace-only names are rejected with 400 before any lookup is done.
                if (string.IsNullOrWhiteSpace(name))
                {
                    return Response_BadRequest("400", "Bad Request", "A value for parameter: 'name' must be specified");
                }

                // Starts as false so that the manager check below runs unless the tag's own-name
                // case sets it to true.
                bool isNameAvailable = false;

                // When an id is given, the tag's current name counts as free for that tag: for tag
                // 5 named "News", checking "news" with id 5 returns true without asking the
                // manager.
                if (id.HasValue)
                {
                    ArticleTag tag = ArticleTagManager.GetById(id.Value);

                    // An unknown id gives 404 instead of a false result, so callers can tell a
                    // missing tag from a taken name.
                    if (tag == null)
                    { 
                        return Response_NotFound("404", "Not Found", $"The provided Article Tag id '{id}' does not match with any of the existing ArticleTags."); 
                    }

                    // The third argument true makes the comparison ignore case, so a change in
                    // case alone still counts as the tag's own name.
                    if (String.Compare(tag.Name, name, true) == 0)
                    {
                        isNameAvailable = true;
                    }                    
                }

                // Runs when no id was given or the name differs from the tag's current name, and
                // leaves the answer to the manager's global check.
                if (!isNameAvailable)
                {
                    isNameAvailable = ArticleTagManager.IsNameAvailable(name);
                }

                // Unlike the other read actions, this one answers through Response_Ok without an
                // ETag.
                return Response_Ok(CreateCollection_SingleOk(isNameAvailable));
            }
            catch (Exception exc)
            {
                return Response_Exception(exc, $"Failed to check if name is available for Article Tag: '{name}'");
            }
        }

        /// <summary>
        /// Delete Article Tag.
        /// </summary>
        /// <param name="id">
        /// The id.
        /// </param>
        /// <param name="correlationId">
        /// Correlationsid.
        /// </param>
        /// <returns>
        /// A true if ok.
        /// </returns>
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(bool))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
        [Route("{id:int}")]
        [HttpDelete]
        public HttpResponseMessage Delete(int id, Guid? correlationId = null)
        {
            // Exceptions from the manager are turned into an error response that names the id.
            try
            {
                // The manager gets a stub ArticleTag that carries only the id. The correlation id
                // falls back to a new sequential GUID when the caller sends none.
                ArticleTagManager.Delete(new ArticleTag { ArticleTagId = id }, correlationId ?? SequentialGuid.NewSequentialGuid());

                // The response holds only the value true rather than the tag, and Href echoes the
                // request URI.
                Collection collection = new Collection
                {
                    Href = Request.RequestUri,
                    Items = new List<Item>
                            {
                                new Item
                                {
                                    Data = true
                                }
                            }
                };

                // The same true-only collection shape is used by HardDelete, Clear and Restore.
                return Response_Ok_WithEtag(collection);
            }
            catch (Exception exc)
            {
                return Response_Exception(exc, $"Failed to delete Article Tag: {id}");
            }
        }

        /// <summary>
        /// Permanently delete Article Tag.
        /// </summary>
        /// <param name="id">
        /// The id.
        /// </param>
        /// <param name="correlationId">
        /// Correlationsid.
        /// </param>
        /// <returns>
        /// A true if ok.
        /// </returns>
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(bool))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
        [Route("{id:int}/HardDelete")]
        [HttpDelete]
        public HttpResponseMessage HardDelete(int id, Guid? correlationId = null)
        {
            try
            {
                // Unlike Delete, the manager takes the raw id here instead of a stub tag.
                ArticleTagManager.HardDelete(id, correlationId ?? SequentialGuid.NewSequentialGuid());

                Collection collection = new Collection
                {
                    Href = Request.RequestUri,
                    Items = new List<Item>
                            {
                                new Item
                                {
                                    Data = true
                                }
                            }
                };

                return Response_Ok_WithEtag(collection);
            }
            catch (Exception exc)
            {
                // The failure message uses the same wording as the plain delete, so logs tell the
                // two apart only by route.
                return Response_Exception(exc, $"Failed to delete Article Tag: {id}");
            }
        }

        /// <summary>
        /// Clear usage of an Article Tag.
        /// </summary>
        /// <param name="id">
        /// The id.
        /// </param>
        /// <param name="correlationId">
        /// Correlationsid.
        /// </param>
        /// <returns>
        /// A true if ok.
        /// </returns>
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(bool))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
        [Route("{id:int}/Clear")]
        [HttpDelete]
        public HttpResponseMessage Clear(int id, Guid? correlationId = null)
        {
            try
            {
                // Clears the tag's usage through the manager under the given or newly created
                // correlation id.
                ArticleTagManager.Clear(id, correlationId ?? SequentialGuid.NewSequentialGuid());

                // Success is reported as a single true item, in the same shape as the delete
                // actions.
                Collection collection = new Collection
                {
                    Href = Request.RequestUri,
                    Items = new List<Item>
                            {
                                new Item
                                {
                                    Data = true
                                }
                            }
                };

                return Response_Ok_WithEtag(collection);
            }
            catch (Exception exc)
            {
                return Response_Exception(exc, $"Failed to clear Article Tag: {id}");
            }
        }

        /// <summary>
        /// Restore Article Tag.
        /// </summary>
        /// <param name="id">
        /// The id.
        /// </param>
        /// <param name="correlationId">
        /// Correlationsid.
        /// </param>
        /// <returns>
        /// A true if ok.
        /// </returns>
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(bool))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
        [Route("{id:int}/Restore")]
        [HttpPut]
        public HttpResponseMessage Restore(int id, Guid? correlationId = null)
        {
            try
            {
                // Restore is mapped to PUT on the Restore sub-route rather than to DELETE like the
                // other state changes.
                ArticleTagManager.Restore(id, correlationId ?? SequentialGuid.NewSequentialGuid());

                Collection collection = new Collection
                {
                    Href = Request.RequestUri,
                    Items = new List<Item>
                            {
                                new Item
                                {
                                    Data = true
                                }
                            }
                };

                // A successful restore returns the same single true item as the other
                // state-changing actions.
                return Response_Ok_WithEtag(collection);
            }
            catch (Exception exc)
            {
                return Response_Exception(exc, $"There is a problem to restore Article Tag with Id: {id}");
            }
        }

        /// <summary>
        /// Edit Article Tag.
        /// </summary>
        /// <param name="id">
        /// The id.
        /// </param>
        /// <param name="data">
        /// The POST data wit name.
        /// </param>
        /// <param name="correlationId">
        /// Correlationsid.
        /// </param>
        /// <returns>
        /// A HAL ArticleTag.
        /// </returns>
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(ArticleTag))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.BadRequest, Description = "The input data is invalid", Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.NotFound, Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
        [Route("{id:int}")]
        [HttpPut]
        public HttpResponseMessage Edit(int id, ArticleTag data, Guid? correlationId = null)
        {
            // A null body makes data.Name throw below, and that exception ends up in the catch,
            // not in a 400.
            try
            {
                // The tag is loaded first, so an unknown id returns 404 before any validation
                // work.
                ArticleTag tag = ArticleTagManager.GetById(id);
                
                if (tag == null)
                {
                    return Response_NotFound("404", "Not Found", $"The provided Article Tag id '{id}' does not match with any of the existing ArticleTags.");
                }

                // Assigned on both branches below, so false is only a starting value.
                bool isNameAvailable = false;

                // A name that differs from the stored one only in case is kept without a
                // uniqueness check, matching the rule in IsNameAvailable.
                if (String.Compare(tag.Name, data.Name, true) == 0)
                {
                    isNameAvailable = true;
                }
                else
                {
                    isNameAvailable = ArticleTagManager.IsNameAvailable(data.Name);
                }

                // The route id overwrites any id in the body before validation and saving, so the
                // save is tied to the tag named in the URL.
                data.ArticleTagId = id;

                // Validate input
                List<Error> errors = this.ValidateItem(data);

                // A name conflict is added to the validation errors rather than returned on its
                // own, so the client gets every problem in one 400 response.
                if (!isNameAvailable)
                {
                    errors.Add(new Error() { Title = "Article Tag Name", Message = $"Article Tag Name '{data.Name}'is already in use" });
                }

                // Nothing is saved while any error is present.
                if (errors.Count > 0)
                {
                    return Response_BadRequest("400", "Bad Request", "Input error(s)", errors);
                }

                // The value returned by Save replaces the loaded tag and is what the response
                // sends back.
                tag = ArticleTagManager.Save(data, correlationId ?? SequentialGuid.NewSequentialGuid());

                // Create a Collection with data
                Collection collection = new Collection
                {
                    Href = Request.RequestUri,
                    Items = new List<Item>
                {
                    new Item
                    {
                        // The response carries the saved tag, not the posted data.
                        Data = tag
                    }
                }
                };

                return Response_Ok_WithEtag(collection);
            }
            catch (Exception exc)
            {
                return Response_Exception(exc, $"An error occurred while updating Article Tag with Id: {id}");
            }
        }

        /// <summary>
        /// Add Article Tag.
        /// </summary>
        /// <param name="data">
        /// The POST data with name.
        /// </param>
        /// <param name="correlationId">
        /// Correlationsid.
        /// </param>
        /// <returns>
        /// A HAL ArticleTag.
        /// </returns>
        [SwaggerResponse(HttpStatusCode.Created, Type = typeof(ArticleTag))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.BadRequest, Description = "The input data is invalid", Type = typeof(Error))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(Error))]
        [Route("")]
        [ActionName("Add")]
        [HttpPost]
        public HttpResponseMessage Add(ArticleTag data, Guid? correlationId = null)
        {
            // The catch message uses data?.Name so that building the error message does not throw
            // again when the body is null.
            try
            {
                // Validate input
                List<Error> errors = this.ValidateItem(data);

                // Adding has no own-name exemption, so any existing tag with a matching name
                // blocks the add.
                if (!ArticleTagManager.IsNameAvailable(data.Name))
                {
                    errors.Add(new Error() { Title = "Article Tag Name", Message = "The name for the Article Tag is already in use" });
                }

                // Field errors and the name conflict are reported together in one 400.
                if (errors.Count > 0)
                {
                    return Response_BadRequest("400", "Bad Request", "Input error(s)", errors);
                }

                // The correlation id falls back to a new sequential GUID, as in the other write
                // actions.
                ArticleTag tag = ArticleTagManager.Save(data, correlationId ?? SequentialGuid.NewSequentialGuid());

                // A successful add answers 201 Created and returns the saved tag as a single-item
                // collection.
                return Response_Created(CreateCollection_SingleOk(tag));
            }
            catch (Exception exc)
            {
                return Response_Exception(exc, $"There is a problem to add the Article Tag: {data?.Name}");
            }
        }

        /// <summary>
        /// A private type used only by Search; it adds a Usage list to a copy of a tag so that
        /// usage appears in the serialized result.
        /// </summary>
        private class ArticleTagWithUsage : ArticleTag
        {
            /// <summary>
            /// Copies each base field one by one from the source tag, so a field later added to
            /// ArticleTag is not carried over unless it is added here too.
            /// </summary>
            public ArticleTagWithUsage(ArticleTag tag, Dictionary<int, List<ArticleTagUsage>> tagUsage)
            {
                ArticleTagId = tag.ArticleTagId;
                Name = tag.Name;
                IsActive = tag.IsActive;
                IsDeleted = tag.IsDeleted;
                CreatedBy = tag.CreatedBy;
                Created = tag.Created;
                ChangedBy = tag.ChangedBy;
                Changed = tag.Changed;

                // Reading ArticleTagId.Value requires the tag to have an id. A tag with no entry
                // in the map keeps Usage as null rather than an empty list.
                if (tagUsage.ContainsKey(ArticleTagId.Value))
                {
                    Usage = tagUsage[ArticleTagId.Value];
                }
            }

            /// <summary>
            /// Filled only from the usage map given to the constructor; a tag without usage leaves
            /// it null.
            /// </summary>
            public List<ArticleTagUsage> Usage { get; set; }
        }
    }
}
