using System.Collections.Generic;
using System.Linq;
using Dapper;
using Gallerel.Model.Config;

namespace IBSS.Libraries.Core
{
    /// <summary>
    /// The log views.
    /// </summary>
    public class LogViewManager : ConfigItemManager<LogView>
    {
        public LogViewManager(string connectionString, string userName) : base(connectionString, userName)
        {
        }

        protected override string Table => "LogView";

        protected override string IdColumn => "LogViewId";

        /// <summary>
        /// The active log views that one of the roles may use, with their id and name only.
        /// </summary>
        public List<LogView> GetLogViewsLightByRoles(List<Role> roles)
        {
            using (var connection = Open())
            {
                return connection.Query<LogView>(
                    "SELECT v.LogViewId, v.Name FROM LogView v WHERE v.IsActive = 1 AND v.IsDeleted = 0 AND EXISTS " +
                    "(SELECT 1 FROM LogViewInRole r WHERE r.LogViewId = v.LogViewId AND r.RoleId IN @roleIds) ORDER BY v.Name",
                    new { roleIds = roles.Select(r => r.RoleId) }).ToList();
            }
        }
    }
}
