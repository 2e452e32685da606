using Gallerel.Model.Config;

namespace IBSS.Libraries.Core
{
    /// <summary>
    /// The category items of the monitor agents (a category belongs to one agent).
    /// </summary>
    public class CategoryManager : MonitorAgentItemManager<Category>
    {
        public CategoryManager(string connectionString, string userName) : base(connectionString, userName)
        {
        }

        protected override string Table => "Category";

        protected override string IdColumn => "CategoryId";

        protected override int ItemIdOf(Category item) => item.CategoryId.Value;

        protected override void SetMonitorAgent(Category item, MonitorAgent monitorAgent) => item.MonitorAgent = monitorAgent;
    }
}
