using System.Collections.Generic;
using System.Linq;
using Dapper;
using Gallerel.Model.Config;

namespace IBSS.Libraries.Core
{
    /// <summary>
    /// The monitor views.
    /// </summary>
    public class MonitorViewManager : ConfigItemManager<MonitorView>
    {
        public MonitorViewManager(string connectionString, string userName) : base(connectionString, userName)
        {
        }

        protected override string Table => "MonitorView";

        protected override string IdColumn => "MonitorViewId";

        /// <summary>
        /// The active monitor views that one of the roles may use, with their current status.
        /// </summary>
        public List<MonitorView> GetAllStatusByRoles(List<Role> roles)
        {
            using (var connection = Open())
            {
                return connection.Query<MonitorView>(
                    "SELECT v.MonitorViewId, v.Name, v.StatusCode FROM MonitorView v WHERE v.IsActive = 1 AND v.IsDeleted = 0 AND EXISTS " +
                    "(SELECT 1 FROM MonitorViewInRole r WHERE r.MonitorViewId = v.MonitorViewId AND r.RoleId IN @roleIds) ORDER BY v.Name",
                    new { roleIds = roles.Select(r => r.RoleId) }).ToList();
            }
        }
    }
}
