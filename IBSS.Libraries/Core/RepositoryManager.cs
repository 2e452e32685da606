/*
 * Builds a tree of repository items: it loads the start items, then fills in their children level
 * by level using the fixed queries in Children. GetTreeDescending opens one connection, and every
 * query in the walk runs on it. Descend recurses into each item and calls ChildrenOf while levels
 * remain; below that, items get empty child lists. Types without an entry in Children, such as
 * contracts, message types and end points, never get children. Deleted items are dropped in memory
 * after each query rather than in the SQL.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Dapper;
using Gallerel.Model.Config;
using IBSS.Libraries.DAL.Config;
using static IBSS.Libraries.DAL.Config.RepositoryContext;

namespace IBSS.Libraries.Core
{
    /// <summary>
    /// The repository as a tree: integrations and systems at the top (the folder); an integration
    /// holds services and contracts, a system its services, a service its contracts, message types
    /// and end points.
    /// </summary>
    public class RepositoryManager : ConfigDatabaseManager
    {
        private static readonly Dictionary<RepositoryTypes, (RepositoryTypes Type, string Sql)[]> Children = new Dictionary<RepositoryTypes, (RepositoryTypes, string)[]>
        {
            { RepositoryTypes.Folder, new[] { (RepositoryTypes.Integration, "SELECT IntegrationId AS Id, Name, IsDeleted FROM Integration"), (RepositoryTypes.System, "SELECT SystemId AS Id, Name, IsDeleted FROM System") } },
            { RepositoryTypes.Integration, new[]
                {
                    (RepositoryTypes.Service, "SELECT s.ServiceId AS Id, s.Name, s.IsDeleted FROM Service s JOIN ServiceInIntegration l ON l.ServiceId = s.ServiceId WHERE l.IntegrationId = @parentId"),
                    (RepositoryTypes.Contract, "SELECT c.ContractId AS Id, c.Name, c.IsDeleted FROM Contract c JOIN ContractInIntegration l ON l.ContractId = c.ContractId WHERE l.IntegrationId = @parentId")
                } },
            { RepositoryTypes.System, new[] { (RepositoryTypes.Service, "SELECT ServiceId AS Id, Name, IsDeleted FROM Service WHERE SystemId = @parentId") } },
            { RepositoryTypes.Service, new[]
                {
                    (RepositoryTypes.Contract, "SELECT ContractId AS Id, Name, IsDeleted FROM Contract WHERE ServiceId = @parentId"),
                    (RepositoryTypes.MessageType, "SELECT m.MessageTypeId AS Id, m.Name, m.IsDeleted FROM MessageType m JOIN MessageTypeInService l ON l.MessageTypeId = m.MessageTypeId WHERE l.ServiceId = @parentId"),
                    (RepositoryTypes.EndPoint, "SELECT e.EndPointId AS Id, e.Name, e.IsDeleted FROM EndPoint e JOIN EndPointInService l ON l.EndPointId = e.EndPointId WHERE l.ServiceId = @parentId")
                } }
        };

        /// <summary>
        /// The id column is this table name plus "Id". The folder has no entry, so it must never be
        /// looked up here; the conditional below takes care of that.
        /// </summary>
        private static readonly Dictionary<RepositoryTypes, string> Tables = new Dictionary<RepositoryTypes, string>
        {
            { RepositoryTypes.Integration, "Integration" }, { RepositoryTypes.Service, "Service" }, { RepositoryTypes.MessageType, "MessageType" },
            { RepositoryTypes.EndPoint, "EndPoint" }, { RepositoryTypes.System, "System" }, { RepositoryTypes.Contract, "Contract" }
        };

        public RepositoryManager(string connectionString, string userName) : base(connectionString, userName)
        {
        }

        /// <summary>
        /// The items with the ids (for the folder: its top items) with the items below them, down to
        /// the number of levels; deleted items only when asked for.
        /// </summary>
        public List<TreeItem> GetTreeDescending(List<int> itemIds, RepositoryTypes repositoryType, int recursions, bool includeDeleted)
        {
            using (var connection = Open())
            {
                // For the folder, the roots are its top items (integrations, then systems), and
                // itemIds is ignored. For any other type, the roots are the rows with the given
                // ids, sorted by name; Dapper expands the list for IN.
                List<TreeItem> roots = repositoryType == RepositoryTypes.Folder
                    ? ChildrenOf(connection, RepositoryTypes.Folder, 0, includeDeleted)
                    : connection.Query<TreeItem>($"SELECT {Tables[repositoryType]}Id AS Id, Name, IsDeleted FROM [{Tables[repositoryType]}] WHERE {Tables[repositoryType]}Id IN @itemIds ORDER BY Name", new { itemIds })
                        .Where(i => includeDeleted || !i.IsDeleted).ToList();

                // Rows from the direct query carry no type, and Descend needs one to pick the
                // child queries. ChildrenOf already sets the type on the folder's items.
                if (repositoryType != RepositoryTypes.Folder)
                    roots.ForEach(r => r.RepositoryType = repositoryType);

                // For the folder, the top items already use up one level. With recursions 2, the
                // folder gives top items plus their children, while a service id gives the
                // service, its children and their children. With recursions 0 on a non-folder
                // type, the roots come back with empty child lists.
                Descend(connection, roots, repositoryType == RepositoryTypes.Folder ? recursions - 1 : recursions, includeDeleted);
                return roots;
            }
        }

        private void Descend(IDbConnection connection, List<TreeItem> items, int levels, bool includeDeleted)
        {
            foreach (var item in items)
            {
                // When no levels remain, Children is set to an empty list rather than null, so
                // callers can walk the tree without null checks.
                item.Children = levels > 0 ? ChildrenOf(connection, item.RepositoryType, item.Id, includeDeleted) : new List<TreeItem>();
                Descend(connection, item.Children, levels - 1, includeDeleted);
            }
        }

        private static List<TreeItem> ChildrenOf(IDbConnection connection, RepositoryTypes type, int parentId, bool includeDeleted)
        {
            // Types without child queries return an empty list.
            if (!Children.TryGetValue(type, out var children))
                return new List<TreeItem>();

            // Runs one query per child type, each sorted by name, and concatenates the results in
            // the order of the Children entry; each row is tagged with its child type so the next
            // level can find its own queries.
            return children.SelectMany(child => connection.Query<TreeItem>(child.Sql + " ORDER BY Name", new { parentId })
                    .Where(i => includeDeleted || !i.IsDeleted)
                    .Select(i => { i.RepositoryType = child.Type; return i; }))
                .ToList();
        }
    }
}
