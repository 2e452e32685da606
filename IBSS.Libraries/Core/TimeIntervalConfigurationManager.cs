/*
 * Manages named sets of time intervals on top of ConfigItemManager. This class gives the base the
 * table and id column, plus two hooks: Fill loads each set's intervals through the
 * TimeIntervalInConfig join table, and SaveLinks rewrites those join rows for a saved set. Each
 * public Count/Get pair differs only in the flag it passes to the base.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Dapper;
using Gallerel.Model.Config;

namespace IBSS.Libraries.Core
{
    /// <summary>
    /// The time interval configurations: named sets of time intervals that log views offer.
    /// </summary>
    public class TimeIntervalConfigurationManager : ConfigItemManager<TimeIntervalConfig>
    {
        public TimeIntervalConfigurationManager(string connectionString, string userName) : base(connectionString, userName)
        {
        }

        protected override string Table => "TimeIntervalConfig";

        protected override string IdColumn => "TimeIntervalConfigId";

        /// <summary>
        /// CountAll passes true and CountAllActive passes false as the first argument to
        /// CountItems; GetAll and GetAllActive split the same way.
        /// </summary>
        public int CountAll(string filter) => CountItems(true, filter);

        public int CountAllActive(string filter) => CountItems(false, filter);

        public IList<TimeIntervalConfig> GetAll(int numberOfItems, int page, string filter, string orderBy) => GetItems(true, numberOfItems, page, filter, orderBy);

        public IList<TimeIntervalConfig> GetAllActive(int numberOfItems, int page, string filter, string orderBy) => GetItems(false, numberOfItems, page, filter, orderBy);

        /// <summary>
        /// The configuration the log view (message view) uses, or null.
        /// </summary>
        public TimeIntervalConfig GetByMessageView(int messageViewId) =>
            Get("TimeIntervalConfigId = (SELECT TimeIntervalConfigId FROM LogView WHERE LogViewId = @messageViewId)", new { messageViewId });

        protected override void Fill(IDbConnection connection, List<TimeIntervalConfig> items)
        {
            foreach (var item in items)
            {
                // This runs one query per set. Deleted intervals are left out, and the rest are
                // ordered by unit, then by quantity.
                item.TimeIntervals = connection.Query<TimeInterval>(
                    "SELECT t.* FROM TimeInterval t JOIN TimeIntervalInConfig l ON l.TimeIntervalId = t.TimeIntervalId WHERE l.TimeIntervalConfigId = @id AND t.IsDeleted = 0 ORDER BY t.Unit, t.Quantity",
                    new { id = item.TimeIntervalConfigId }).ToList();
            }
        }

        protected override void SaveLinks(IDbConnection connection, TimeIntervalConfig item, int id)
        {
            // A null list leaves the existing links as they are; an empty list still goes on and
            // removes them all.
            if (item.TimeIntervals == null)
                return;

            // Links are replaced as a whole: every old link of the set is deleted before the
            // current ones are inserted.
            connection.Execute("DELETE FROM TimeIntervalInConfig WHERE TimeIntervalConfigId = @id", new { id });
            // Dapper runs the insert once per element. Intervals without an id are skipped, and
            // Distinct drops repeated ids because anonymous objects compare by value; for example,
            // ids 3, 3 and 7 give two rows.
            connection.Execute("INSERT INTO TimeIntervalInConfig (TimeIntervalConfigId, TimeIntervalId) VALUES (@id, @timeIntervalId)",
                item.TimeIntervals.Where(t => t.TimeIntervalId.HasValue).Select(t => new { id, timeIntervalId = t.TimeIntervalId }).Distinct());
        }
    }
}
