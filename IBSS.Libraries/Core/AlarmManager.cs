/*
 * Keeps alarm rows through the shared config item base and adds the plugin identity held in the
 * PluginGUID and PluginVersion columns of the same Alarm row. Loading reads these into an
 * AlarmAssembly for each alarm, and saving writes them back.
 */
using System.Collections.Generic;
using System.Data;
using Dapper;
using Gallerel.Model.Config;

namespace IBSS.Libraries.Core
{
    /// <summary>
    /// The alarms: plugins of the Monitoring Service that tell someone when monitor views change status.
    /// </summary>
    public class AlarmManager : ConfigItemManager<Alarm>
    {
        public AlarmManager(string connectionString, string userName) : base(connectionString, userName)
        {
        }

        protected override string Table => "Alarm";

        protected override string IdColumn => "AlarmId";

        public int CountAll(string filter) => CountItems(true, filter);

        public int CountAllActive(string filter) => CountItems(false, filter);

        public IList<Alarm> GetAll(int numberOfItems, int page, string filter, string orderBy) => GetItems(true, numberOfItems, page, filter, orderBy);

        public IList<Alarm> GetAllActive(int numberOfItems, int page, string filter, string orderBy) => GetItems(false, numberOfItems, page, filter, orderBy);

        /// <summary>
        /// Each alarm with its plugin (GUID and version).
        /// </summary>
        protected override void Fill(IDbConnection connection, List<Alarm> items)
        {
            // Runs one extra query per alarm on its own row. PluginVersion is aliased to Version
            // to match the AlarmAssembly property, and a row that is not found gives a null
            // Assembly.
            foreach (var item in items)
                item.Assembly = connection.QueryFirstOrDefault<AlarmAssembly>("SELECT PluginGUID, PluginVersion AS Version FROM Alarm WHERE AlarmId = @id", new { id = item.AlarmId });
        }

        protected override void SaveLinks(IDbConnection connection, Alarm item, int id)
        {
            // With a null Assembly the plugin columns keep their stored values.
            if (item.Assembly != null)
                connection.Execute("UPDATE Alarm SET PluginGUID = @PluginGUID, PluginVersion = @Version WHERE AlarmId = @id", new { item.Assembly.PluginGUID, item.Assembly.Version, id });
        }
    }
}
