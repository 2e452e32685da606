using Gallerel.Model.Config;

namespace IBSS.Libraries.Core
{
    /// <summary>
    /// The application items of the monitor agents (a application belongs to one agent).
    /// </summary>
    public class ApplicationManager : MonitorAgentItemManager<Application>
    {
        public ApplicationManager(string connectionString, string userName) : base(connectionString, userName)
        {
        }

        protected override string Table => "Application";

        protected override string IdColumn => "ApplicationId";

        protected override int ItemIdOf(Application item) => item.ApplicationId.Value;

        protected override void SetMonitorAgent(Application item, MonitorAgent monitorAgent) => item.MonitorAgent = monitorAgent;
    }
}
