/*
 * Provides a generic base for Web API controllers over one repository of custom-metadata items.
 * The constructor maps the type argument to a repository-type value. Both the CustomMetaDatas
 * action and the WidgetPerMonth cache key use that value. WidgetPerMonth takes a caller-supplied
 * item source and turns creation and deletion timestamps into a running item count per month. It
 * caches the result for ten minutes.
 */
using Gallerel.Model.Config;
using Gallerel.Model.Config.Interfaces;
using IBSS.Libraries.Models.Generic.Api.Collection_Json;
using Swagger.Net.Annotations;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using _System = Gallerel.Model.Config.System;
using EndPoint = Gallerel.Model.Config.EndPoint;

namespace Gallerel.WebApi.ApiControllers
{
    public abstract class BaseRepositoryApiController<T> : BaseApiController where T : ICustomMetaDataItem
    {
        /// <summary>
        /// Stays 0 when T matches none of the types checked in the constructor.
        /// </summary>
        readonly CustomMetaDataRepositoryTypes customMetaDataRepositoryTypes = 0;
        internal BaseRepositoryApiController() : base()
        {
            // The checks compare exact types, so a type derived from one of these does not match
            // and leaves the value at 0.
            if (typeof(T) == typeof(Integration))
                customMetaDataRepositoryTypes = CustomMetaDataRepositoryTypes.Integrations;
            else if (typeof(T) == typeof(_System))
                customMetaDataRepositoryTypes = CustomMetaDataRepositoryTypes.Systems;
            else if (typeof(T) == typeof(Service))
                customMetaDataRepositoryTypes = CustomMetaDataRepositoryTypes.Services;
            else if (typeof(T) == typeof(Contract))
                customMetaDataRepositoryTypes = CustomMetaDataRepositoryTypes.Contracts;
            else if (typeof(T) == typeof(MessageType))
                customMetaDataRepositoryTypes = CustomMetaDataRepositoryTypes.MessageTypes;
            else if (typeof(T) == typeof(EndPoint))
                customMetaDataRepositoryTypes = CustomMetaDataRepositoryTypes.EndPoints;
            else if (typeof(T) == typeof(Resource))
                customMetaDataRepositoryTypes = CustomMetaDataRepositoryTypes.Resource;
            else if (typeof(T) == typeof(Article))
                customMetaDataRepositoryTypes = CustomMetaDataRepositoryTypes.Article;

        }

        #region CustomMetadata REST API Actions

        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(IEnumerable<CustomMetaData>))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Type = typeof(IBSS.Libraries.Models.Generic.Api.Collection_Json.Error), Description = "The requesting User must be authenticated and be a member of a role that permits the use of this function.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Type = typeof(IBSS.Libraries.Models.Generic.Api.Collection_Json.Error))]
        [HttpGet]
        [ActionName("CustomMetaDatas")]
        [Route("CustomMetaDatas")]
        public virtual HttpResponseMessage CustomMetaDatas()
        {
            try
            {
                // Fetches the metadata definitions that belong to this controller's repository
                // type.
                var results = CustomMetaDataManager.GetCustomMetaDatasForRepositoryTypes(this.customMetaDataRepositoryTypes);

                return this.Response_Ok_WithEtag(CreateCollection_MultiOk(results, results.Count, -1, -1), null);
            }
            catch (Exception ex)
            {
                // Any failure becomes an error response tagged with the action name.
                return this.Response_Exception(ex, "CustomMetaDatas");
            }
        }

        private IEnumerable<RepositoryItem> GetAllForWidget()
        {
            return new List<RepositoryItem>();
        }

        public HttpResponseMessage WidgetPerMonth(Func<IEnumerable<RepositoryItem>> getAll, DateTime fromDate, DateTime? toDate = null)
        {
            // A missing end date means the range runs up to the current UTC month.
            if (!toDate.HasValue)
                toDate = DateTime.UtcNow;

            Func<Collection> x = () =>
            {
                var firstOfStartMonth = new DateTime(fromDate.Year, fromDate.Month, 1);
                // Gives the last day of the end month at midnight; a toDate in March yields March
                // 31.
                var endOfEndMonth = new DateTime(((DateTime)toDate).Year, ((DateTime)toDate).Month, 1).AddMonths(1).AddDays(-1);

                var items = new List<IBSS.Libraries.Models.Generic.Api.Collection_Json.Item>();

                var results = getAll.Invoke();

                // Sets the starting count to the items created before the first month that are
                // either not deleted or were changed on or after it.
                int indexCount = results.Count(i => i.Created < firstOfStartMonth && (!i.IsDeleted || i.Changed >= firstOfStartMonth));

                // Each item created from the start month onward adds +1 under the first day of its
                // creation month.
                var createdByMonth = results
                    .Where(i => i.Created >= firstOfStartMonth)
                    .ToLookup(i => new DateTime(i.Created.Year, i.Created.Month, 1), i => 1);

                // A deleted item subtracts 1 under the month of its Changed time.
                var deletedByMonth = results
                    .Where(i => i.Changed >= firstOfStartMonth && i.IsDeleted)
                    .ToLookup(i => new DateTime(i.Changed.Year, i.Changed.Month, 1), i => -1);

                // Runs once per month from the start month through the end month. For example,
                // January to March yields three items. Entries after the end month are never read.
                while (firstOfStartMonth < endOfEndMonth)
                {
                    // A month with no entries gives an empty group, so its Sum is 0 and the count
                    // carries over unchanged.
                    indexCount = indexCount + createdByMonth[firstOfStartMonth].Sum() + deletedByMonth[firstOfStartMonth].Sum();

                    items.Add(new Item() { Data = indexCount });

                    firstOfStartMonth = firstOfStartMonth.AddMonths(1);
                }

                return new Collection()
                {
                    Href = this.Request.RequestUri,

                    Items = items
                };
            };

            // The key uses the raw fromDate and toDate strings. Two times in the same month
            // therefore produce separate ten-minute cache entries.
            var result = _cache.GetOrAdd<Collection>(string.Format("Widget{0}PerMonth_{1}_{2}", this.customMetaDataRepositoryTypes, fromDate.ToString(), toDate.ToString()), x, DateTimeOffset.UtcNow.AddMinutes(10));

            return Response_Ok_WithEtag(result, null);
        }

        #endregion
    }
}
