/*
 * Loads log views together with their linked data, and writes that data back when a view is saved.
 * Fill reads each view's extra LogView columns, roles, display fields, filter-group trees and
 * linked repository items; it uses the shared connection for some of these and builds other
 * managers from the connection string and user name for the rest. SaveLinks writes the extra
 * columns every time. Each linked set is replaced by delete-then-insert only when the view's list
 * for it is non-null, so a null list leaves the stored rows alone and an empty list clears them.
 * Filter groups form a tree through ParentFilterGroupId and are read and written recursively. The
 * two usage enums and the RepositoryLinks order are shared by the read and write paths, so both
 * paths must agree on them.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Dapper;
using Gallerel.Model.Config;
using Gallerel.Model.Config.Permissions;

namespace IBSS.Libraries.Core
{
    /// <summary>
    /// The log views with what they hold besides their own row: their roles, time interval
    /// configuration, display fields (offered, group by, customized columns, search fields), filter
    /// groups (restrictions, search fields, post-group filters), group count filter and the
    /// repository items they keep to.
    /// </summary>
    public class LogViewManager : ConfigItemManager<LogView>
    {
        /// <summary>
        /// The numbers are stored in DisplayFieldInLogView.Usage and read back by the same numbers,
        /// so changing a value would move existing rows into a different list.
        /// </summary>
        private enum FieldUsage { Available = 1, GroupBy = 2, CustomizedColumns = 3, SearchFields = 4 }

        /// <summary>
        /// Stored in FilterGroup.Usage; each usage keeps its own independent tree of groups for a
        /// view.
        /// </summary>
        private enum FilterUsage { Restrictions = 1, SearchFields = 2, PostGroupFilterGroups = 3 }

        /// <summary>
        /// Each name builds the table {name}InLogView and the column {name}Id, so index 0 gives
        /// MessageTypeInLogView with MessageTypeId. SaveLinks pairs index i with entry i of its
        /// itemIds list, so the two orders must match.
        /// </summary>
        private static readonly string[] RepositoryLinks = { "MessageType", "EndPoint", "Service", "System", "Integration", "LogAgent" };

        public LogViewManager(string connectionString, string userName) : base(connectionString, userName)
        {
        }

        protected override string Table => "LogView";

        protected override string IdColumn => "LogViewId";

        private const string OfRoles = "LogViewId IN (SELECT LogViewId FROM LogViewInRole WHERE RoleId IN @roleIds) AND IsActive = 1";

        /// <summary>
        /// Nothing to drop: the manager keeps no copies, each read comes from the database.
        /// </summary>
        public void InvalidateCache()
        {
        }

        public int CountAll(bool includeDeleted, string filter) => CountItems(includeDeleted, filter);

        public List<LogView> GetAll(bool includeDeleted, int numberOfItems, int page, string filter, string orderBy) => GetItems(includeDeleted, numberOfItems, page, filter, orderBy);

        /// <summary>
        /// The active log views of any of the roles.
        /// </summary>
        public int CountByRoles(IEnumerable<Role> roles, bool includeDeleted, string filter) =>
            CountItems(includeDeleted, filter, new List<string> { OfRoles }, new DynamicParameters(new { roleIds = roles.Select(r => r.RoleId) }));

        /// <summary>
        /// Uses the same condition and parameters as CountByRoles, so the count and the pages
        /// describe the same set.
        /// </summary>
        public List<LogView> GetByRoles(IEnumerable<Role> roles, bool includeDeleted, int numberOfItems, int page, string filter, string orderBy) =>
            GetItems(includeDeleted, numberOfItems, page, filter, orderBy, new List<string> { OfRoles }, new DynamicParameters(new { roleIds = roles.Select(r => r.RoleId) }));

        /// <summary>
        /// The active log views that one of the roles may use, with their id and name only.
        /// </summary>
        public List<LogView> GetLogViewsLightByRoles(List<Role> roles)
        {
            // EXISTS is used instead of a join, so a view linked to several of the roles appears
            // once; only LogViewId and Name are set on the results.
            using (var connection = Open())
            {
                return connection.Query<LogView>(
                    "SELECT v.LogViewId, v.Name FROM LogView v WHERE v.IsActive = 1 AND v.IsDeleted = 0 AND EXISTS " +
                    "(SELECT 1 FROM LogViewInRole r WHERE r.LogViewId = v.LogViewId AND r.RoleId IN @roleIds) ORDER BY v.Name",
                    new { roleIds = roles.Select(r => r.RoleId) }).ToList();
            }
        }

        /// <summary>
        /// Issues several queries per view, one per linked part, so cost grows with the number of
        /// views times the number of parts.
        /// </summary>
        protected override void Fill(IDbConnection connection, List<LogView> items)
        {
            // One manager is reused for all four field usages of every view.
            var displayFields = new DisplayFieldManager(ConnectionString, UserName);

            foreach (var view in items)
            {
                // Items are expected to carry an id; a null LogViewId throws here.
                int id = view.LogViewId.Value;
                // QuerySingle throws unless exactly one row matches; Dapper maps the tuple members
                // by column position, so the SELECT order must match the tuple order.
                var row = connection.QuerySingle<(int? TimeIntervalConfigId, int? DisplayFieldConfigurationId, int GroupCountFrom, int GroupCountTo)>(
                    "SELECT TimeIntervalConfigId, DisplayFieldConfigurationId, GroupCountFrom, GroupCountTo FROM LogView WHERE LogViewId = @id", new { id });

                view.Roles = RoleManager.GetViewRoles(connection, "LogViewInRole", "LogViewId", id, PermissionObjectTypes.LogView);
                // A null id leaves the configuration null without a lookup; the next line treats
                // its id the same way.
                view.TimeIntervalConfig = row.TimeIntervalConfigId.HasValue ? new TimeIntervalConfigurationManager(ConnectionString, UserName).GetById(row.TimeIntervalConfigId.Value) : null;
                view.CustomizedColumnsDisplayFieldConfiguration = row.DisplayFieldConfigurationId.HasValue
                    ? new DisplayFieldConfigurationManager(ConnectionString, UserName).GetById(row.DisplayFieldConfigurationId.Value) : null;
                // Always built, even when both bounds are 0.
                view.GroupCountFilter = new GroupCountFilter { From = row.GroupCountFrom, To = row.GroupCountTo };

                view.AvailableDisplayFields = displayFields.GetByLogViewId(id, (int)FieldUsage.Available);
                view.GroupByFields = displayFields.GetByLogViewId(id, (int)FieldUsage.GroupBy);
                view.CustomizedColumns = displayFields.GetByLogViewId(id, (int)FieldUsage.CustomizedColumns);
                view.AvailableSearchFields = displayFields.GetByLogViewId(id, (int)FieldUsage.SearchFields);

                // A null parent selects the top-level groups; FilterGroups then descends into the
                // children.
                view.Restrictions = FilterGroups(connection, id, FilterUsage.Restrictions, null);
                view.SearchFields = FilterGroups(connection, id, FilterUsage.SearchFields, null);
                view.PostGroupFilterGroups = FilterGroups(connection, id, FilterUsage.PostGroupFilterGroups, null);

                view.MessageTypes = new MessageTypeManager(ConnectionString, UserName).GetAllActiveByMessageViewId(id);
                view.EndPoints = new EndPointManager(ConnectionString, UserName).GetAllActiveByMessageViewId(id);
                view.Services = new ServiceManager(ConnectionString, UserName).GetAllActiveByMessageViewId(id);
                view.Systems = new SystemManager(ConnectionString, UserName).GetAllActiveByMessageViewId(id);
                view.Integrations = new IntegrationManager(ConnectionString, UserName).GetAllActiveByMessageViewId(id);
                view.LogAgents = new LogAgentManager(ConnectionString, UserName).GetAllActiveByLogViewId(id);
            }
        }

        private static List<FilterGroup> FilterGroups(IDbConnection connection, int logViewId, FilterUsage usage, int? parentId)
        {
            var groups = connection.Query<FilterGroup>(
                "SELECT * FROM FilterGroup WHERE MessageViewId = @logViewId AND Usage = @usage AND ParentFilterGroupId IS @parentId ORDER BY DisplayOrder, FilterGroupId",
                new { logViewId, usage = (int)usage, parentId }).ToList();

            foreach (var group in groups)
            {
                // One query per group, so a deep or wide tree means many round trips.
                group.Filters = connection.Query<Filter>("SELECT * FROM Filter WHERE FilterGroupId = @id ORDER BY DisplayOrder, FilterId", new { id = group.FilterGroupId }).ToList();
                group.FilterGroups = FilterGroups(connection, logViewId, usage, group.FilterGroupId);
            }

            return groups;
        }

        /// <summary>
        /// Writes each part the view holds (a part left null stays as it was).
        /// </summary>
        protected override void SaveLinks(IDbConnection connection, LogView item, int id)
        {
            // These four columns are written on every save: a null configuration stores NULL, and
            // a null group count filter stores 0 to 0.
            connection.Execute("UPDATE LogView SET TimeIntervalConfigId = @timeIntervalConfigId, DisplayFieldConfigurationId = @displayFieldConfigurationId, " +
                "GroupCountFrom = @from, GroupCountTo = @to WHERE LogViewId = @id",
                new
                {
                    id, timeIntervalConfigId = item.TimeIntervalConfig?.TimeIntervalConfigId,
                    displayFieldConfigurationId = item.CustomizedColumnsDisplayFieldConfiguration?.DisplayFieldConfigurationId,
                    from = item.GroupCountFilter?.From ?? 0, to = item.GroupCountFilter?.To ?? 0
                });

            // A null Roles list leaves role links as they are; an empty list deletes them all.
            if (item.Roles != null)
            {
                connection.Execute("DELETE FROM LogViewInRole WHERE LogViewId = @id", new { id });
                // Dapper runs the insert once per element; roles without an id are skipped and
                // Distinct keeps one row per role.
                connection.Execute("INSERT INTO LogViewInRole (LogViewId, RoleId) VALUES (@id, @roleId)",
                    item.Roles.Where(r => r.RoleId.HasValue).Select(r => r.RoleId.Value).Distinct().Select(roleId => new { id, roleId }));
                // Permissions are saved after the links, from the same Roles list.
                RoleManager.SaveViewPermissions(connection, item.Roles, PermissionObjectTypes.LogView, id, UserName);
            }

            // Each call replaces only the rows of its own usage, so the four lists stay
            // independent.
            SaveFields(connection, id, FieldUsage.Available, item.AvailableDisplayFields);
            SaveFields(connection, id, FieldUsage.GroupBy, item.GroupByFields);
            SaveFields(connection, id, FieldUsage.CustomizedColumns, item.CustomizedColumns);
            SaveFields(connection, id, FieldUsage.SearchFields, item.AvailableSearchFields);

            SaveFilterGroups(connection, id, FilterUsage.Restrictions, item.Restrictions);
            SaveFilterGroups(connection, id, FilterUsage.SearchFields, item.SearchFields);
            SaveFilterGroups(connection, id, FilterUsage.PostGroupFilterGroups, item.PostGroupFilterGroups);

            // Must follow the RepositoryLinks order; a null entry is skipped below and leaves
            // those links untouched.
            var itemIds = new List<IEnumerable<int?>>
            {
                item.MessageTypes?.Select(i => i.MessageTypeId), item.EndPoints?.Select(i => i.EndPointId), item.Services?.Select(i => i.ServiceId),
                item.Systems?.Select(i => i.SystemId), item.Integrations?.Select(i => i.IntegrationId), item.LogAgents?.Select(i => i.LogAgentId)
            };

            for (int i = 0; i < RepositoryLinks.Length; i++)
            {
                if (itemIds[i] == null)
                    continue;

                string link = RepositoryLinks[i];
                // The table name comes only from the fixed RepositoryLinks array; the ids are
                // passed as parameters.
                connection.Execute($"DELETE FROM {link}InLogView WHERE LogViewId = @id", new { id });
                // Null ids are dropped and duplicates removed before the insert.
                connection.Execute($"INSERT INTO {link}InLogView (LogViewId, {link}Id) VALUES (@id, @itemId)",
                    itemIds[i].Where(itemId => itemId.HasValue).Distinct().Select(itemId => new { id, itemId }));
            }
        }

        /// <summary>
        /// The stored order is the index after fields without an id are filtered out. For fields A
        /// (id 5), B (no id) and C (id 7), id 5 gets order 0 and id 7 gets order 1. With INSERT OR
        /// IGNORE, a row that breaks a table constraint is skipped instead of failing the save.
        /// </summary>
        private static void SaveFields(IDbConnection connection, int id, FieldUsage usage, List<DisplayField> fields)
        {
            if (fields == null)
                return;

            connection.Execute("DELETE FROM DisplayFieldInLogView WHERE LogViewId = @id AND Usage = @usage", new { id, usage = (int)usage });
            connection.Execute("INSERT OR IGNORE INTO DisplayFieldInLogView (LogViewId, DisplayFieldId, Usage, [Order]) VALUES (@id, @displayFieldId, @usage, @order)",
                fields.Where(f => f.DisplayFieldId.HasValue).Select((f, i) => new { id, displayFieldId = f.DisplayFieldId, usage = (int)usage, order = i }));
        }

        private static void SaveFilterGroups(IDbConnection connection, int id, FilterUsage usage, List<FilterGroup> groups)
        {
            if (groups == null)
                return;

            // Filters are deleted before their groups because they point at them by FilterGroupId.
            // Nested groups share MessageViewId and Usage, so the whole tree of this usage goes,
            // and the groups are recreated with new ids.
            connection.Execute("DELETE FROM Filter WHERE FilterGroupId IN (SELECT FilterGroupId FROM FilterGroup WHERE MessageViewId = @id AND Usage = @usage)", new { id, usage = (int)usage });
            connection.Execute("DELETE FROM FilterGroup WHERE MessageViewId = @id AND Usage = @usage", new { id, usage = (int)usage });
            InsertFilterGroups(connection, id, usage, groups, null);
        }

        /// <summary>
        /// Depth-first: each group is inserted first, and its new rowid becomes the FilterGroupId
        /// of its filters and the parent of its children. A LogicalOperatorId of 0, on a group or a
        /// filter, is stored as 1.
        /// </summary>
        private static void InsertFilterGroups(IDbConnection connection, int id, FilterUsage usage, List<FilterGroup> groups, int? parentId)
        {
            foreach (var group in groups ?? new List<FilterGroup>())
            {
                // The trailing SELECT returns the rowid SQLite just assigned on this connection,
                // and that value is what ExecuteScalar returns.
                int groupId = connection.ExecuteScalar<int>("INSERT INTO FilterGroup (MessageViewId, ParentFilterGroupId, Usage, LogicalOperatorId, DisplayOrder, RestrictionType) " +
                    "VALUES (@id, @parentId, @usage, @LogicalOperatorId, @DisplayOrder, @RestrictionType); SELECT last_insert_rowid();",
                    new { id, parentId, usage = (int)usage, LogicalOperatorId = group.LogicalOperatorId == 0 ? 1 : group.LogicalOperatorId, group.DisplayOrder, RestrictionType = (int)group.RestrictionType });

                // All filters of the group go in one Execute over the sequence; a null Filters
                // list inserts none.
                connection.Execute("INSERT INTO Filter (FilterGroupId, SearchFieldId, EventDetailId, EventCommentId, ResourceDetailId, FilterType, LogicalOperatorId, " +
                    "MathematicalOperatorId, PostGroupOperatorId, DisplayOrder, Value, Placeholder) VALUES (@groupId, @SearchFieldId, @EventDetailId, @EventCommentId, " +
                    "@ResourceDetailId, @FilterType, @LogicalOperatorId, @MathematicalOperatorId, @PostGroupOperatorId, @DisplayOrder, @Value, @Placeholder)",
                    (group.Filters ?? new List<Filter>()).Select(f => new
                    {
                        groupId, f.SearchFieldId, f.EventDetailId, f.EventCommentId, f.ResourceDetailId, FilterType = (int)f.FilterType,
                        LogicalOperatorId = f.LogicalOperatorId == 0 ? 1 : f.LogicalOperatorId, f.MathematicalOperatorId, f.PostGroupOperatorId, f.DisplayOrder, f.Value, f.Placeholder
                    }));

                // Children are linked to the id just created, so the stored tree mirrors the
                // object tree.
                InsertFilterGroups(connection, id, usage, group.FilterGroups, groupId);
            }
        }
    }
}
