/*
 * Manages TimeInterval rows through ConfigItemManager, telling it which columns to use as name,
 * for searching and for sorting. GetByQuantityUnit looks a row up by its quantity and unit pair,
 * and IsAvailable builds on that lookup.
 */
using System.Collections.Generic;
using Gallerel.Model.Config;

namespace IBSS.Libraries.Core
{
    /// <summary>
    /// The time intervals (a quantity of a unit, e.g. 15 minutes) that searches offer.
    /// </summary>
    public class TimeIntervalManager : ConfigItemManager<TimeInterval>
    {
        public TimeIntervalManager(string connectionString, string userName) : base(connectionString, userName)
        {
        }

        protected override string Table => "TimeInterval";

        protected override string IdColumn => "TimeIntervalId";

        protected override string NameColumn => "Description";

        /// <summary>
        /// Filter text is matched against the description only.
        /// </summary>
        protected override string[] FilterColumns => new[] { "Description" };

        protected override string[] OrderColumns => new[] { "Quantity", "Unit", "Description" };

        /// <summary>
        /// Without a requested order, rows sort by unit first, so the intervals of one unit stay
        /// together, ordered by quantity.
        /// </summary>
        protected override string DefaultOrder => "Unit, Quantity";

        public int CountAll(string filter = null) => CountItems(true, filter);

        public int CountAllActive(string filter = null) => CountItems(false, filter);

        public IList<TimeInterval> GetAll(int numberOfItems, int page, string filter, string orderBy) => GetItems(true, numberOfItems, page, filter, orderBy);

        public IList<TimeInterval> GetAllActive(int numberOfItems, int page, string filter, string orderBy) => GetItems(false, numberOfItems, page, filter, orderBy);

        /// <summary>
        /// Both values must match. For example, quantity 15 with unit 1 finds only that pair;
        /// quantity 15 with unit 2 is a different interval.
        /// </summary>
        public TimeInterval GetByQuantityUnit(int quantity, int unit) => Get("Quantity = @quantity AND Unit = @unit", new { quantity, unit });

        /// <summary>
        /// True when no time interval, deleted or not, has the quantity and unit.
        /// </summary>
        public bool IsAvailable(int quantity, int unit) => GetByQuantityUnit(quantity, unit) == null;
    }
}
