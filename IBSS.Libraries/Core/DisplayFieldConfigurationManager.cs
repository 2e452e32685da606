/*
 * Manages DisplayFieldConfiguration rows through ConfigItemManager, supplying the table, the id
 * column and a view-type bit condition for counts and lists. Fill loads each configuration's
 * ordered display fields, and SaveLinks rewrites its rows in DisplayFieldInConfiguration.
 * GetByMessageViewId finds the configuration that a LogView row points at.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Dapper;
using Gallerel.Model.Config;

namespace IBSS.Libraries.Core
{
    /// <summary>
    /// The display field configurations: named, ordered sets of display fields for log or monitor views.
    /// </summary>
    public class DisplayFieldConfigurationManager : ConfigItemManager<DisplayFieldConfiguration>
    {
        public DisplayFieldConfigurationManager(string connectionString, string userName) : base(connectionString, userName)
        {
        }

        protected override string Table => "DisplayFieldConfiguration";

        protected override string IdColumn => "DisplayFieldConfigurationId";

        /// <summary>
        /// CountAll passes true so deleted configurations are counted; CountAllActive passes false.
        /// </summary>
        public int CountAll(string filter, DisplayFieldViewType viewType) => CountItems(true, filter, ViewTypeCondition(viewType, out var parameters), parameters);

        public int CountAllActive(string filter, DisplayFieldViewType viewType) => CountItems(false, filter, ViewTypeCondition(viewType, out var parameters), parameters);

        public IList<DisplayFieldConfiguration> GetAll(int numberOfItems, int page, string filter, DisplayFieldViewType viewType, string orderBy) =>
            GetItems(true, numberOfItems, page, filter, orderBy, ViewTypeCondition(viewType, out var parameters), parameters);

        public IList<DisplayFieldConfiguration> GetAllActive(int numberOfItems, int page, string filter, DisplayFieldViewType viewType, string orderBy) =>
            GetItems(false, numberOfItems, page, filter, orderBy, ViewTypeCondition(viewType, out var parameters), parameters);

        public void Delete(DisplayFieldConfiguration item) => Delete(item, Guid.Empty);

        /// <summary>
        /// The configuration of a log view's customized columns (null when it has none).
        /// </summary>
        public DisplayFieldConfiguration GetByMessageViewId(int messageViewId) =>
            Get("DisplayFieldConfigurationId = (SELECT DisplayFieldConfigurationId FROM LogView WHERE LogViewId = @messageViewId)", new { messageViewId });

        /// <summary>
        /// The configurations for any of the view types asked for.
        /// </summary>
        private static List<string> ViewTypeCondition(DisplayFieldViewType viewType, out DynamicParameters parameters)
        {
            // The view type is treated as bit flags. A request of 3 matches rows whose ViewType is
            // 1, 2 or 3 but not 4, and a request of 0 matches no row.
            parameters = new DynamicParameters(new { viewType = (int)viewType });
            return new List<string> { "(ViewType & @viewType) <> 0" };
        }

        protected override void Fill(IDbConnection connection, List<DisplayFieldConfiguration> items)
        {
            foreach (var item in items)
            {
                // Runs one query per configuration and keeps the link table's [Order]. A field
                // linked twice appears twice.
                item.DisplayFields = connection.Query<DisplayField>(
                    "SELECT f.* FROM DisplayField f JOIN DisplayFieldInConfiguration l ON l.DisplayFieldId = f.DisplayFieldId WHERE l.DisplayFieldConfigurationId = @id ORDER BY l.[Order]",
                    new { id = item.DisplayFieldConfigurationId }).ToList();
            }
        }

        protected override void SaveLinks(IDbConnection connection, DisplayFieldConfiguration item, int id)
        {
            // Null DisplayFields leaves the stored links untouched, while an empty list deletes
            // them all.
            if (item.DisplayFields == null)
                return;

            connection.Execute("DELETE FROM DisplayFieldInConfiguration WHERE DisplayFieldConfigurationId = @id", new { id });
            // Dapper runs the insert once per element. Orders count from 0 after fields without an
            // id are dropped, so fields with ids 5, none and 7 become (5, 0) and (7, 1).
            connection.Execute("INSERT INTO DisplayFieldInConfiguration (DisplayFieldConfigurationId, DisplayFieldId, [Order]) VALUES (@id, @displayFieldId, @order)",
                item.DisplayFields.Where(f => f.DisplayFieldId.HasValue).Select((f, order) => new { id, displayFieldId = f.DisplayFieldId.Value, order }));
        }
    }
}
