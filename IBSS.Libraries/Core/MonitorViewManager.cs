/*
 * Reads and saves monitor views through the generic config item manager, adding conditions on
 * role, status, integration and tag. It also lists the agents, categories and applications of the
 * resources that a view shows. Fill loads each view's links: roles with their permissions, agents,
 * categories, applications, picked and excluded resources, integrations and tags. It runs one
 * query per kind of link for each view. SaveLinks writes the links back by deleting and then
 * reinserting each link table that the item carries a list for. A null list leaves that kind of
 * link untouched, while an empty list clears it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Dapper;
using Gallerel.Model.Config;
using Gallerel.Model.Config.Permissions;

namespace IBSS.Libraries.Core
{
    /// <summary>
    /// The monitor views: the roles that may use each, what it shows (resources picked one by one and
    /// those of its monitor agents, categories and applications, less the excluded ones), its
    /// integrations and tags.
    /// </summary>
    public class MonitorViewManager : ConfigItemManager<MonitorView>
    {
        /// <summary>
        /// Format template where {0} is the id column to select from Resource; e.g. "CategoryId"
        /// gives the categories of the view's non-deleted resources. Queries using it must bind
        /// monitorViewId.
        /// </summary>
        private const string OfView = "IN (SELECT r.{0} FROM Resource r JOIN MonitorViewResource m ON m.ResourceId = r.ResourceId WHERE m.MonitorViewId = @monitorViewId AND r.IsDeleted = 0)";

        public MonitorViewManager(string connectionString, string userName) : base(connectionString, userName)
        {
        }

        protected override string Table => "MonitorView";

        protected override string IdColumn => "MonitorViewId";

        protected override string[] OrderColumns => new[] { "Name", "Description", "StatusCode" };

        /// <summary>
        /// The active monitor views that one of the roles may use, with their current status.
        /// </summary>
        public List<MonitorView> GetAllStatusByRoles(List<Role> roles)
        {
            // A view must be active, not deleted and linked to at least one of the roles; with an
            // empty role list, Dapper's IN expansion matches no view.
            using (var connection = Open())
            {
                return connection.Query<MonitorView>(
                    "SELECT v.MonitorViewId, v.Name, v.StatusCode FROM MonitorView v WHERE v.IsActive = 1 AND v.IsDeleted = 0 AND EXISTS " +
                    "(SELECT 1 FROM MonitorViewInRole r WHERE r.MonitorViewId = v.MonitorViewId AND r.RoleId IN @roleIds) ORDER BY v.Name",
                    new { roleIds = roles.Select(r => r.RoleId) }).ToList();
            }
        }

        /// <summary>
        /// The number of views (matching the filter) that one of the roles may use (all views when
        /// roleIds is null), of the status, with the integration and with one of the tags when given.
        /// </summary>
        public int CountAll(bool includeDeleted, string filter, List<int> roleIds, MonitorStatusCode? statusCode, int? integrationId, List<int> tagIds) =>
            CountItems(includeDeleted, filter, Where(roleIds, statusCode, integrationId, tagIds, out var parameters), parameters);

        /// <summary>
        /// Uses the same Where as CountAll, so a count and its pages agree.
        /// </summary>
        public List<MonitorView> GetAll(bool includeDeleted, int numberOfItems, int page, string filter, string orderBy, List<int> roleIds, MonitorStatusCode? statusCode,
            int? integrationId, List<int> tagIds) =>
            GetItems(includeDeleted, numberOfItems, page, filter, orderBy, Where(roleIds, statusCode, integrationId, tagIds, out var parameters), parameters);

        /// <summary>
        /// The views (not deleted) that show the resource.
        /// </summary>
        public List<MonitorView> GetAllByResourceId(int resourceId) =>
            GetItems(false, -1, -1, null, null, new List<string> { "MonitorViewId IN (SELECT MonitorViewId FROM MonitorViewResource WHERE ResourceId = @resourceId)" },
                new DynamicParameters(new { resourceId }));

        /// <summary>
        /// The monitor agents (not deleted) of the resources the view shows, without their connection.
        /// </summary>
        public List<MonitorAgent> GetMonitorAgents(int monitorViewId, int numberOfItems, int page, string filter, out int total) =>
            OfResources<MonitorAgent>("MonitorAgent", monitorViewId, null, numberOfItems, page, filter, out total)
                .Select(a => new MonitorAgent
                {
                    MonitorAgentId = a.MonitorAgentId, Name = a.Name, Description = a.Description, WebSite = a.WebSite, ArtifactRenaming = a.ArtifactRenaming,
                    IsAlive = a.IsAlive, Server = a.Server, Environment = a.Environment, Version = a.Version, AgentType = a.AgentType
                }).ToList();

        /// <summary>
        /// The categories (not deleted) of the resources the view shows, of the monitor agents when given.
        /// </summary>
        public List<Category> GetCategories(int monitorViewId, List<int> monitorAgentIds, int numberOfItems, int page, string filter, out int total) =>
            OfResources<Category>("Category", monitorViewId, monitorAgentIds, numberOfItems, page, filter, out total);

        /// <summary>
        /// The applications (not deleted) of the resources that the view shows, of the given
        /// monitor agents when there are any.
        /// </summary>
        public List<Application> GetApplications(int monitorViewId, List<int> monitorAgentIds, int numberOfItems, int page, string filter, out int total) =>
            OfResources<Application>("Application", monitorViewId, monitorAgentIds, numberOfItems, page, filter, out total);

        /// <summary>
        /// Counts and pages one table's rows that belong to the view's resources, on one
        /// connection; total is the count before paging.
        /// </summary>
        private List<T> OfResources<T>(string table, int monitorViewId, List<int> monitorAgentIds, int numberOfItems, int page, string filter, out int total)
        {
            // Both values are bound even when they are unused; monitorAgentIds is null for the
            // agent listing itself.
            var parameters = new DynamicParameters(new { monitorViewId, monitorAgentIds });
            // Expects the table's id column to be the table name plus Id, as with MonitorAgentId,
            // CategoryId and ApplicationId.
            var where = new List<string> { "IsDeleted = 0", $"{table}Id " + string.Format(OfView, table + "Id") };
            // An empty agent list counts as none, so no agent condition is added.
            if (monitorAgentIds != null && monitorAgentIds.Count > 0)
                where.Add("MonitorAgentId IN @monitorAgentIds");

            // Passes the same where list, parameters, filter and columns to both the count and the
            // page, so total covers exactly the rows that paging runs over.
            var columns = new[] { "Name", "Description" };
            using (var connection = Open())
            {
                total = Count(connection, table, where, parameters, filter, columns);
                // Sorts by Name without regard to case.
                return SelectPage<T>(connection, table, where, parameters, filter, columns, null, columns, "Name COLLATE NOCASE", numberOfItems, page);
            }
        }

        /// <summary>
        /// Builds the conditions on the view; every parameter is bound even when its condition is
        /// left out.
        /// </summary>
        private static List<string> Where(List<int> roleIds, MonitorStatusCode? statusCode, int? integrationId, List<int> tagIds, out DynamicParameters parameters)
        {
            parameters = new DynamicParameters(new { roleIds, statusCode, integrationId, tagIds });
            var where = new List<string>();
            // A null role list means no limit on role, but an empty list keeps the condition and
            // matches no view.
            if (roleIds != null)
                where.Add("MonitorViewId IN (SELECT MonitorViewId FROM MonitorViewInRole WHERE RoleId IN @roleIds)");
            if (statusCode.HasValue)
                where.Add("StatusCode = @statusCode");
            if (integrationId.HasValue)
                where.Add("MonitorViewId IN (SELECT MonitorViewId FROM IntegrationInMonitorView WHERE IntegrationId = @integrationId)");
            // Unlike roles, an empty tag list means no limit on tag.
            if (tagIds != null && tagIds.Count > 0)
                where.Add("MonitorViewId IN (SELECT MonitorViewId FROM ArticleTagInMonitorView WHERE ArticleTagId IN @tagIds)");
            return where;
        }

        /// <summary>
        /// Each view with its roles (and their permissions on it), what it shows, its integrations and tags.
        /// </summary>
        protected override void Fill(IDbConnection connection, List<MonitorView> items)
        {
            // Runs one set of queries per view, so the cost grows with the number of views loaded.
            foreach (var view in items)
            {
                // One parameter object per view, shared by every link query below.
                var id = new { id = view.MonitorViewId };
                // Reads the rows of a table that are linked to the view through the matching
                // tableInMonitorView table, sorted by Name; it relies on the id column being the
                // table name plus Id.
                List<T> Linked<T>(string table) => connection.Query<T>(
                    $"SELECT i.* FROM [{table}] i JOIN {table}InMonitorView l ON l.{table}Id = i.{table}Id WHERE l.MonitorViewId = @id ORDER BY i.Name", id).ToList();

                // Roles come with their permissions on this view, read through the
                // MonitorViewInRole link table.
                view.Roles = RoleManager.GetViewRoles(connection, "MonitorViewInRole", "MonitorViewId", view.MonitorViewId.Value, PermissionObjectTypes.MonitorView);
                // Agents are read with the listed columns only, not the whole row.
                view.MonitorAgents = connection.Query<MonitorAgent>("SELECT a.MonitorAgentId, a.Name, a.Description, a.WebSite, a.Server, a.Environment, a.Version, a.AgentType " +
                    "FROM MonitorAgent a JOIN MonitorAgentInMonitorView l ON l.MonitorAgentId = a.MonitorAgentId WHERE l.MonitorViewId = @id ORDER BY a.Name", id).ToList();
                view.Categories = Linked<Category>("Category");
                view.Applications = Linked<Application>("Application");
                // Reads only the id, name, description and status of the picked resources.
                view.Resources = connection.Query<Resource>("SELECT r.ResourceId, r.Name, r.Description, r.StatusCode FROM Resource r JOIN ResourceInMonitorView l ON l.ResourceId = r.ResourceId " +
                    "WHERE l.MonitorViewId = @id ORDER BY r.Name", id).ToList();
                // Each excluded resource carries the note and end time stored on its exclusion
                // row.
                view.ExcludedResources = connection.Query<ResourceExcluded>("SELECT r.ResourceId, r.Name, e.ExcludeNote, e.ExcludeUntilDateTime FROM Resource r " +
                    "JOIN ResourceExcludedInMonitorView e ON e.ResourceId = r.ResourceId WHERE e.MonitorViewId = @id ORDER BY r.Name", id).ToList();
                view.Integrations = Linked<Integration>("Integration");
                view.Tags = Linked<ArticleTag>("ArticleTag");
            }
        }

        /// <summary>
        /// Replaces each of the view's links that the item carries (a null list keeps the stored one).
        /// </summary>
        protected override void SaveLinks(IDbConnection connection, MonitorView item, int id)
        {
            // Replaces the link rows of one kind; linkTable defaults to table plus InMonitorView,
            // and the related id column is always table plus Id.
            void Link<T>(string table, IEnumerable<T> items, Func<T, int?> itemId, string linkTable = null)
            {
                // A null list means this kind of link was not sent, so the stored links stay as
                // they are.
                if (items == null)
                    return;
                linkTable = linkTable ?? table + "InMonitorView";
                // Deletes before inserting, so the stored links end up equal to the item's list;
                // Dapper runs the insert once per element, so an empty list just clears the links.
                connection.Execute($"DELETE FROM {linkTable} WHERE MonitorViewId = @id", new { id });
                // Null ids are skipped and duplicates collapse; e.g. the ids 4, null, 4 and 9
                // insert 4 and 9.
                connection.Execute($"INSERT INTO {linkTable} (MonitorViewId, {table}Id) VALUES (@id, @itemId)",
                    items.Select(itemId).Where(i => i.HasValue).Distinct().Select(i => new { id, itemId = i.Value }));
            }

            // Roles use the MonitorViewInRole table, not one named by the default pattern.
            Link("Role", item.Roles, r => r.RoleId, "MonitorViewInRole");
            // Permissions are saved only when roles were sent, after their links are replaced,
            // under the current user's name.
            if (item.Roles != null)
                RoleManager.SaveViewPermissions(connection, item.Roles, PermissionObjectTypes.MonitorView, id, UserName);
            Link("MonitorAgent", item.MonitorAgents, a => a.MonitorAgentId);
            Link("Category", item.Categories, c => c.CategoryId);
            Link("Application", item.Applications, a => a.ApplicationId);
            Link("Resource", item.Resources, r => r.ResourceId);
            Link("Integration", item.Integrations, i => i.IntegrationId);
            Link("ArticleTag", item.Tags, t => t.ArticleTagId);

            // Handled separately because each exclusion row also stores a note and an end time.
            if (item.ExcludedResources != null)
            {
                connection.Execute("DELETE FROM ResourceExcludedInMonitorView WHERE MonitorViewId = @id", new { id });
                // Keeps only the first entry for each resource id, with its note and end time, and
                // drops entries that have no id.
                connection.Execute("INSERT INTO ResourceExcludedInMonitorView (MonitorViewId, ResourceId, ExcludeNote, ExcludeUntilDateTime) VALUES (@id, @ResourceId, @ExcludeNote, @ExcludeUntilDateTime)",
                    item.ExcludedResources.Where(r => r.ResourceId.HasValue).GroupBy(r => r.ResourceId).Select(g => g.First())
                        .Select(r => new { id, r.ResourceId, r.ExcludeNote, r.ExcludeUntilDateTime }));
            }
        }
    }
}
