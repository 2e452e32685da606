using IBSS.Libraries.DAL.Config;
using Gallerel.Model.Config;
using IBSS.Libraries.Models.Generic;
using Gallerel.WebApi.Attributes;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using Swagger.Net.Annotations;


namespace Gallerel.WebApi.ApiControllers
{
    /// <summary>
    /// Repository related Web API.
    /// </summary>
    [RoutePrefix("api/Repository")]
    [GallerelAuthorization(ProtectionLevels.Administrator)]
    public class RepositoryController : BaseApiController
    {
        /// <summary>
        /// Fetch Descending Repository Tree object.
        /// </summary>
        /// <param name="itemIds">The parent object Id</param>
        /// <param name="repositoryType">The type of RepositoryObject</param>
        /// <param name="recursions">Defines how many times we should search down the tree.</param>
        /// <param name="includeDeleted">Should the result include deleted objects.</param>
        /// <returns>Ok FilterObject Response with a TreeItemList</returns>
        [HttpGet]
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(List<IBSS.Libraries.DAL.Config.RepositoryContext.TreeItem>))]
        [Route("TreeDescending")]
        [ActionName("TreeDescending")]
        public HttpResponseMessage TreeDescending(string itemIds = null, RepositoryTypes repositoryType = RepositoryTypes.Folder, int recursions = 2, bool includeDeleted = false)
        {
            // Any exception, including from id parsing, is caught below.
            try
            {
                // Missing or unparsable ids are turned into an empty list, so the manager always
                // receives a collection rather than null.
                var itemIdCollection = this.GetIntListFromString(itemIds);
                if (itemIdCollection == null)
                    itemIdCollection = new List<int>();

                var result = RepositoryManager.GetTreeDescending(itemIdCollection, repositoryType, recursions, includeDeleted);

                // The whole result is returned as one page: the total and page size both equal
                // result.Count, with page number 1.
                return base.Response_Ok_WithEtag(base.CreateCollection_MultiOk_WithLinks(result, result.Count, 1, result.Count), null);
            }
            catch (Exception ex)
            {
                // Failures are returned with an OK status and the exception wrapped as a single
                // item, so callers must inspect the body, not the status code, to detect an error.
                return base.Response_Ok_WithEtag(base.CreateCollection_SingleOk(ex), null);
            }
        }
    }
}
