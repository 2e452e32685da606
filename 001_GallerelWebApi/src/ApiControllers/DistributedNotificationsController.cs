/*
 * Serves an administrator-only GET endpoint that searches distributed notifications in a time
 * window and returns them as a paged collection. Search parses the JSON query, requires a start
 * time and defaults the end time, then selects the log databases for that window. It runs a count
 * pass first, then searches only the databases that reported matches, caching each result's alarm
 * on the way. GetAlarms and GetMonitorViews turn the request's data source ids into the alarm and
 * monitor view lists the search parameters carry. The filter converters map request filters and
 * nested groups into model filters, and the nested example class gives Swagger a sample request.
 */
using Gallerel.Model.Config;

namespace Gallerel.WebApi.ApiControllers
{
    using Helper;
    using IBSS.Libraries.Common.Generic;
    using Gallerel.Model.Api.v4.NotificationSearch;
    using Gallerel.Model.Api.v4.NotificationSearchResult;
    using Gallerel.Model.Log.NotificationSearch;
    using IBSS.Libraries.Models.Generic.Api.Collection_Json;
    using Gallerel.WebApi.Attributes;
    using Newtonsoft.Json;
    using Swagger.Net.Examples;
    using Swagger.Net.Annotations;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Net.Http;
    using System.Web.Http;

    [RoutePrefix("api/DistributedNotifications")]
    [GallerelAuthorization(ProtectionLevels.Administrator)]
    public class DistributedNotificationsController : BaseApiController
    {
        [HttpGet]
        [ActionName("Search")]
        [SwaggerRequestExample(typeof(NotificationSearchJson), typeof(NotificationSearchJsonExample))]
        [SwaggerResponse(System.Net.HttpStatusCode.OK, Type = typeof(IEnumerable<Gallerel.Model.Log.MonitorEvent>))]
        [SwaggerResponse(System.Net.HttpStatusCode.InternalServerError, Type = typeof(Error))]
        [SwaggerResponse(System.Net.HttpStatusCode.Unauthorized, Description = "The requesting User must be a member of the Gallerel Administrators role to use this function.", Type = typeof(Error))]
        [Route("Search")]
        [GallerelReformattingJson(typeof(ContractResolvers.DistributedNotificationContractResolver))]
        public HttpResponseMessage Search(string searchJson)
        {
            Dictionary<string, string> _verifiedDbs = null;
            // Stays 0 unless the count pass reports at least one database, and becomes the
            // pagination total.
            long filteredCount = 0;
            // Written at the start of each log line and passed into the search parameters, so the
            // start and end entries of one request can be matched.
            Guid correlationId = SequentialGuid.NewSequentialGuid();
            Stopwatch _timer = new Stopwatch();
            _timer.Start();

            log.Info(string.Format("{0} Start searching for Distributed Notifications", correlationId));

            var notificationSearchJson = JsonConvert.DeserializeObject<NotificationSearchJson>(searchJson);

            // A window without a start is rejected with 400 before any database is queried.
            if (!notificationSearchJson.From.HasValue)
                return Response_BadRequest("400", "Bad Request", "The search must give the start of the window (From).");

            // A missing end means the window runs until the current UTC time.
            if (!notificationSearchJson.To.HasValue)
                notificationSearchJson.To = DateTimeOffset.UtcNow;

            Collection collection = new Collection
                                        {
                                            Items = new List<Item>()
                                        };

            // Both bounds are turned into UTC DateTime values first; the result is materialised as
            // a list because it is filtered again after the count pass.
            var logDatabases = LogDatabasesManager.SelectLogDatabasesInInterval(notificationSearchJson.From.Value.UtcDateTime, notificationSearchJson.To.Value.UtcDateTime, true).ToList();

            // Alarms and MonitorViews are null when the request names no data source ids.
            SearchParameters searchParameters = new SearchParameters
            {
                From = notificationSearchJson.From.Value.UtcDateTime,
                To = notificationSearchJson.To.Value.UtcDateTime,
                CorrelationId = correlationId,
                Page = notificationSearchJson.Page,
                NumberOfItems = notificationSearchJson.NumberOfItems,
                LogDatabases = logDatabases,
                Alarms = GetAlarms(notificationSearchJson),
                MonitorViews = GetMonitorViews(notificationSearchJson)
            };

            // The count runs before the search, so the total and the per-database counts are known
            // before any items are read.
            NotificationSearchCount notificationSearchCount = DistributedNotificationManager.NotificationSearchCount(searchParameters);

            // With no per-database counts the collection stays empty and the reported total stays
            // 0.
            if (notificationSearchCount.SearchCountInLogDatabases.Count > 0)
            {
                filteredCount = notificationSearchCount.TotalNumberOfItemsAvailable;

                // Link LogDatabases to results
                searchParameters.LogDatabases = logDatabases.Where(db => notificationSearchCount.SearchCountInLogDatabases.Any(c => c.TotalNumberOfItemsAvailable > 0 && (c.LogDatabaseId == db.LogDatabaseId.Value))).ToList();

                foreach (var distributedNotification in DistributedNotificationManager.NotificationSearch(searchParameters))
                {
                    if (distributedNotification.AlarmId.HasValue)
                    {
                        // Each notification that has an alarm gets that alarm cached for two
                        // minutes under a key built from the alarm id.
                        _cache.Add($"NotificationSearchResultDistributedNotification_AlarmPlugin_{distributedNotification.AlarmId}", AlarmManager.GetById(distributedNotification.AlarmId.Value), TimeSpan.FromMinutes(2));
                    }

                    // Every notification becomes one item, with the notification itself as the
                    // item's data.
                    collection.Items.Add(new Item
                    {
                        Data = distributedNotification
                    });
                }
            }

            _timer.Stop();

            log.Info(string.Format("{0} Ended history search [Total time used: {1} ms]", correlationId, _timer.ElapsedMilliseconds));

            _timer.Reset();

            collection.Href = Request.RequestUri;

            // Page and size echo the request, while the total comes from the count pass rather
            // than from the number of items returned.
            collection.Pagination = new Pagination
            {
                Page = notificationSearchJson.Page,
                NumberOfItems = notificationSearchJson.NumberOfItems,
                TotalNumberOfItemsAvailable = filteredCount,
            };

            return Response_Ok_WithEtag(collection, _verifiedDbs);
        }

        /// <summary>
        /// Get alarms.
        /// </summary>
        /// <param name="notificationSearchJson"></param>
        /// <returns></returns>
        private List<Alarm> GetAlarms(NotificationSearchJson notificationSearchJson)
        {
            // Returns null, not an empty list, when the data source or its alarm ids are missing;
            // an empty id list gives an empty list. Each id is looked up on its own, and the order
            // of the ids is kept.
            if (notificationSearchJson.DataSource != null && notificationSearchJson.DataSource.AlarmIds != null)
            {
                List<Alarm> alarms = new List<Alarm>();

                foreach (var id in notificationSearchJson.DataSource.AlarmIds)
                {
                    alarms.Add(AlarmManager.GetById(id));
                }

                return alarms;
            }

            return null;
        }

        private List<MonitorView> GetMonitorViews(NotificationSearchJson notificationSearchJson)
        {
            // Follows the same rules as GetAlarms: null without ids, one lookup per id, and the
            // order of the ids is kept.
            if (notificationSearchJson.DataSource != null && notificationSearchJson.DataSource.MonitorViewIds != null)
            {
                List<MonitorView> monitorViews = new List<MonitorView>();

                foreach (var id in notificationSearchJson.DataSource.MonitorViewIds)
                {
                    monitorViews.Add(MonitorViewManager.GetById(id));
                }

                return monitorViews;
            }
            return null;
        }
        /// <summary>
        /// Convert filter groups.
        /// </summary>
        /// <param name="filterGroups"></param>
        /// <returns></returns>
        private List<FilterGroup> ConvertToFilterGroups(List<NotificationSearchFilterGroup> filterGroups)
        {
            // A null input gives null. Otherwise each group keeps its order and has its operator
            // cast to the int id. Its filters are converted, and its child groups are converted by
            // recursion, so a null at any depth stays null.
            if (filterGroups != null)
            {
                List<FilterGroup> filterGroupCollection = new List<FilterGroup>();

                foreach (var filterGroup in filterGroups)
                {
                    filterGroupCollection.Add(new FilterGroup
                    {
                        DisplayOrder = filterGroup.Order,
                        LogicalOperatorId = (int)filterGroup.Operator,
                        Filters = ConvertToFilters(filterGroup.Filters),
                        FilterGroups = ConvertToFilterGroups(filterGroup.FilterGroups)
                    });
                }

                return filterGroupCollection;
            }

            return null;
        }
        /// <summary>
        /// Convert filters.
        /// </summary>
        /// <param name="filters"></param>
        /// <returns></returns>
        private List<Filter> ConvertToFilters(List<NotificationSearchFilter> filters)
        {
            // A null input gives null; each filter keeps its order, type, value and mathematical
            // operator id, and its logical operator is cast to an int id.
            if (filters != null)
            {
                List<Filter> filterCollection = new List<Filter>();

                foreach (var filter in filters)
                {
                    Filter _filter = new Filter
                    {
                        DisplayOrder = filter.Order,
                        FilterType = filter.Type,                        
                        LogicalOperatorId = (int)filter.Operator,
                        MathematicalOperatorId = filter.MathematicalOperatorId,
                        Value = filter.Value
                    };

                    // Only custom property key filters carry their Id over as ResourceDetailId;
                    // every other type leaves that field at its default.
                    if (filter.Type == FilterType.CustomProperty_Key)
                    {
                        _filter.ResourceDetailId = filter.Id;
                    }

                    filterCollection.Add(_filter);
                }

                return filterCollection;
            }

            return null;
        }

        /// <summary>
        /// Example json for the search request.
        /// </summary>
        internal class NotificationSearchJsonExample : IExamplesProvider
        {
            public object GetExamples()
            {
                // The sample sets only From, to the start of the current day on the local clock,
                // which shows that it is the one required field.
                return new NotificationSearchJson
                {
                    From = IBSS.Libraries.Common.Generic.DateTimes.StartOf(DateTime.Now, IBSS.Libraries.Common.Generic.DateTimes.Unit.Day)
                };
            }
        }
    }
}
