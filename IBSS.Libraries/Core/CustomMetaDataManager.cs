/*
 * Manages custom metadata definitions and the values repository items hold for them. Definitions
 * go through the shared item manager, with Fill and SaveLinks handling the values each definition
 * offers. A separate table, CustomMetaDataValue, keyed by repository type and item id, stores what
 * each item holds; ForItem reads it and SaveForItem replaces it. CountUses and GetUses page over a
 * UNION ALL built in Uses, with one SELECT per requested repository type. Instance methods open
 * and dispose their own connections, while the internal static ones use the caller's.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Dapper;
using Gallerel.Model.Config;
using Gallerel.Model.Config.Managers;

namespace IBSS.Libraries.Core
{
    /// <summary>
    /// The custom metadata: named properties of a data type that repository items of some types carry,
    /// with the values they offer (for selections) and the values each item holds.
    /// </summary>
    public class CustomMetaDataManager : ConfigItemManager<CustomMetaData>
    {
        /// <summary>
        /// The data types whose values are text that a search can look in.
        /// </summary>
        private static readonly int[] SearchableTypes =
        {
            (int)CustomMetaDataType.TextField, (int)CustomMetaDataType.TextArea, (int)CustomMetaDataType.Link, (int)CustomMetaDataType.Select,
            (int)CustomMetaDataType.MultiSelect, (int)CustomMetaDataType.CheckBox, (int)CustomMetaDataType.DateTime, (int)CustomMetaDataType.Date,
            (int)CustomMetaDataType.UrlLink, (int)CustomMetaDataType.Regex
        };

        /// <summary>
        /// The tables of the items each repository type stands for.
        /// </summary>
        private static readonly Dictionary<CustomMetaDataRepositoryTypes, string> ItemTables = new Dictionary<CustomMetaDataRepositoryTypes, string>
        {
            { CustomMetaDataRepositoryTypes.Integrations, "Integration" },
            { CustomMetaDataRepositoryTypes.Services, "Service" },
            { CustomMetaDataRepositoryTypes.MessageTypes, "MessageType" },
            { CustomMetaDataRepositoryTypes.EndPoints, "EndPoint" },
            { CustomMetaDataRepositoryTypes.Systems, "System" },
            { CustomMetaDataRepositoryTypes.Contracts, "Contract" },
            { CustomMetaDataRepositoryTypes.Resource, "Resource" }
        };

        public CustomMetaDataManager(string connectionString, string userName) : base(connectionString, userName)
        {
        }

        protected override string Table => "CustomMetaData";

        protected override string IdColumn => "CustomMetaDataId";

        /// <summary>
        /// Adds DataType and RepositoryTypes to the columns a caller may order by.
        /// </summary>
        protected override string[] OrderColumns => new[] { "Name", "Description", "DataType", "RepositoryTypes" };

        /// <summary>
        /// Where builds the optional data type, repository type and searchable conditions with
        /// their parameters; CountAll keeps deleted definitions and CountAllActive drops them.
        /// </summary>
        public int CountAll(string filter, CustomMetaDataType? dataType, CustomMetaDataRepositoryTypes? repositoryTypes, bool onlySearchable) =>
            CountItems(true, filter, Where(dataType, repositoryTypes, onlySearchable, out var parameters), parameters);

        public int CountAllActive(string filter, CustomMetaDataType? dataType, CustomMetaDataRepositoryTypes? repositoryTypes, bool onlySearchable) =>
            CountItems(false, filter, Where(dataType, repositoryTypes, onlySearchable, out var parameters), parameters);

        public IEnumerable<CustomMetaData> GetAll(int numberOfItems, int page, string filter, CustomMetaDataType? dataType, CustomMetaDataRepositoryTypes? repositoryTypes, bool onlySearchable, string orderBy) =>
            GetItems(true, numberOfItems, page, filter, orderBy, Where(dataType, repositoryTypes, onlySearchable, out var parameters), parameters);

        public IEnumerable<CustomMetaData> GetAllActive(int numberOfItems, int page, string filter, CustomMetaDataType? dataType, CustomMetaDataRepositoryTypes? repositoryTypes, bool onlySearchable, string orderBy) =>
            GetItems(false, numberOfItems, page, filter, orderBy, Where(dataType, repositoryTypes, onlySearchable, out var parameters), parameters);

        /// <summary>
        /// The custom metadata; the basic model has no values, and deleted values only when asked for.
        /// </summary>
        public CustomMetaData GetById(int id, bool basicModel, bool includeDeletedCustomValues)
        {
            // The base GetById already loaded the non-deleted offered values through Fill. They
            // are replaced here, on a second connection, by an empty list or by a read that
            // honours includeDeletedCustomValues.
            var customMetaData = GetById(id);
            if (customMetaData == null)
                return null;

            using (var connection = Open())
                customMetaData.CustomValues = basicModel ? new List<CustomValue>() : CustomValueManager.GetByOwner(connection, "CustomMetaDataId", id, includeDeletedCustomValues);

            return customMetaData;
        }

        /// <summary>
        /// The active custom metadata that items of any of the repository types may carry.
        /// </summary>
        public List<CustomMetaData> GetCustomMetaDatasForRepositoryTypes(CustomMetaDataRepositoryTypes repositoryTypes) =>
            GetItems(false, -1, -1, null, null, Where(null, repositoryTypes, false, out var parameters), parameters);

        /// <summary>
        /// Each of these lookups returns the definitions the item holds values for, carrying the
        /// held values rather than the offered ones.
        /// </summary>
        public List<CustomMetaData> GetCustomMetaDatasBySystemId(int systemId) => ForItem(CustomMetaDataRepositoryTypes.Systems, systemId);

        public List<CustomMetaData> GetCustomMetaDatasByServiceId(int serviceId) => ForItem(CustomMetaDataRepositoryTypes.Services, serviceId);

        public List<CustomMetaData> GetCustomMetaDatasByContractId(int contractId) => ForItem(CustomMetaDataRepositoryTypes.Contracts, contractId);

        public List<CustomMetaData> GetCustomMetaDatasByEndPointId(int endPointId) => ForItem(CustomMetaDataRepositoryTypes.EndPoints, endPointId);

        public List<CustomMetaData> GetCustomMetaDatasByIntegrationId(int integrationId) => ForItem(CustomMetaDataRepositoryTypes.Integrations, integrationId);

        public List<CustomMetaData> GetCustomMetaDatasByMessageTypeId(int messageTypeId) => ForItem(CustomMetaDataRepositoryTypes.MessageTypes, messageTypeId);

        public List<CustomMetaData> GetCustomMetaDatasByResourceId(int resourceId) => ForItem(CustomMetaDataRepositoryTypes.Resource, resourceId);

        /// <summary>
        /// The number of items of the repository types (matching the text filter and the custom
        /// metadata filters) that carry custom metadata.
        /// </summary>
        public int CountUses(List<CustomMetaDataFilter> customMetaDataFilters, CustomMetaDataRepositoryTypes repositoryTypes, bool includeDeleted, string filter, List<int> configItemIds) =>
            Uses(customMetaDataFilters, repositoryTypes, includeDeleted, filter, out var parameters) is string sql && sql.Length > 0
                ? WithConnection(c => c.ExecuteScalar<int>($"SELECT COUNT(*) FROM ({sql})", parameters))
                : 0;

        /// <summary>
        /// A page of those items, each with its custom metadata and values.
        /// </summary>
        public List<CustomMetaDataUses> GetUses(List<CustomMetaDataFilter> customMetaDataFilters, CustomMetaDataRepositoryTypes repositoryTypes, int numberOfItems, int page,
            bool includeDeleted, string filter, string orderBy, List<int> configItemIds)
        {
            // An empty SQL string means no table matched a flag in the mask, so no query is run.
            string sql = Uses(customMetaDataFilters, repositoryTypes, includeDeleted, filter, out var parameters);
            if (sql.Length == 0)
                return new List<CustomMetaDataUses>();

            // Only "Name desc", trimmed and in any letter case, sorts descending. Any other value,
            // null included, sorts by name, then repository type, then item id, so pages stay
            // stable across equal names.
            string order = string.Equals(orderBy?.Trim(), "Name desc", StringComparison.OrdinalIgnoreCase) ? "Name COLLATE NOCASE DESC" : "Name COLLATE NOCASE, RepositoryType, ItemId";
            sql = $"SELECT * FROM ({sql}) ORDER BY {order}";
            // Paging applies only when both values are positive. Example: 20 items on page 3 give
            // LIMIT 20 OFFSET 40; the offset is computed as a long so a large page cannot overflow
            // int.
            if (numberOfItems > 0 && page > 0)
            {
                sql += " LIMIT @pageSize OFFSET @pageOffset";
                parameters.Add("pageSize", numberOfItems);
                parameters.Add("pageOffset", (long)numberOfItems * (page - 1));
            }

            // ToList runs inside WithConnection so the rows are read before the connection is
            // disposed.
            var uses = WithConnection(c => c.Query<CustomMetaDataUses>(sql, parameters).ToList());
            // Each row then opens its own connection for its held metadata, one per item on the
            // page.
            uses.ForEach(u => u.CustomMetaDatas = ForItem(u.RepositoryType, u.ItemId));
            return uses;
        }

        /// <summary>
        /// One SELECT per repository type asked for, of the items that carry custom metadata.
        /// </summary>
        private static string Uses(List<CustomMetaDataFilter> customMetaDataFilters, CustomMetaDataRepositoryTypes repositoryTypes, bool includeDeleted, string filter, out DynamicParameters parameters)
        {
            // A null filter becomes an empty string, which the text condition treats as no filter.
            parameters = new DynamicParameters(new { includeDeleted, filter = filter ?? string.Empty });
            var selects = new List<string>();

            // Each table whose repository type flag is set in the mask gets one SELECT; a mask of
            // Systems and Services gives two SELECTs joined by UNION ALL.
            foreach (var type in ItemTables.Where(t => repositoryTypes.HasFlag(t.Key)))
            {
                // The id column is the table name plus Id, on the table aliased i.
                string item = $"i.{type.Value}Id";
                // An item qualifies only if it holds at least one custom metadata value, is not
                // deleted unless includeDeleted is set, and, when a filter is given, contains it
                // in its name or description.
                var conditions = new List<string>
                {
                    $"EXISTS (SELECT 1 FROM CustomMetaDataValue v WHERE v.RepositoryType = {(int)type.Key} AND v.ItemId = {item})",
                    "(i.IsDeleted = 0 OR @includeDeleted)",
                    "(@filter = '' OR i.Name LIKE '%' || @filter || '%' OR i.Description LIKE '%' || @filter || '%')"
                };

                // n restarts for each type, so the same @f0 and @f0v names are added again with
                // the same values. Every filter must match (AND): the item needs a value of that
                // metadata id containing the filter's value, or any value when that is null.
                int n = 0;
                foreach (var customMetaDataFilter in customMetaDataFilters ?? new List<CustomMetaDataFilter>())
                {
                    parameters.Add($"f{n}", customMetaDataFilter.Id);
                    parameters.Add($"f{n}v", customMetaDataFilter.Value ?? string.Empty);
                    conditions.Add($"EXISTS (SELECT 1 FROM CustomMetaDataValue v WHERE v.RepositoryType = {(int)type.Key} AND v.ItemId = {item} AND v.CustomMetaDataId = @f{n} AND v.Value LIKE '%' || @f{n}v || '%')");
                    n++;
                }

                // All SELECTs return the same columns (RepositoryType, ItemId, Name, Description),
                // as UNION ALL requires.
                selects.Add($"SELECT {(int)type.Key} AS RepositoryType, {item} AS ItemId, i.Name, i.Description FROM [{type.Value}] i WHERE " + string.Join(" AND ", conditions));
            }

            // Joining no SELECTs gives an empty string, which both callers test for.
            return string.Join(" UNION ALL ", selects);
        }

        /// <summary>
        /// The custom metadata the item holds values for, each with those values.
        /// </summary>
        private List<CustomMetaData> ForItem(CustomMetaDataRepositoryTypes repositoryType, int itemId) => WithConnection(connection => ForItem(connection, repositoryType, itemId));

        /// <summary>
        /// Runs one query per distinct custom metadata id on the caller's connection, and
        /// QueryFirst throws if a value points to a missing definition. The values carry only
        /// Value, one per stored row, and an item with no rows gives an empty list.
        /// </summary>
        internal static List<CustomMetaData> ForItem(IDbConnection connection, CustomMetaDataRepositoryTypes repositoryType, int itemId)
        {
            var values = connection.Query<(int CustomMetaDataId, string Value)>(
                "SELECT CustomMetaDataId, Value FROM CustomMetaDataValue WHERE RepositoryType = @type AND ItemId = @itemId", new { type = (int)repositoryType, itemId }).ToList();

            return values.GroupBy(v => v.CustomMetaDataId).Select(group =>
            {
                var customMetaData = connection.QueryFirst<CustomMetaData>("SELECT * FROM CustomMetaData WHERE CustomMetaDataId = @id", new { id = group.Key });
                customMetaData.CustomValues = group.Select(v => new CustomValue { Value = v.Value }).ToList();
                return customMetaData;
            }).ToList();
        }

        /// <summary>
        /// Replaces the custom metadata values the item holds with those of the list.
        /// </summary>
        internal static void SaveForItem(IDbConnection connection, CustomMetaDataRepositoryTypes repositoryType, int id, List<CustomMetaData> customMetaDatas)
        {
            // Deleting first makes the list the full new state: held values not in it are removed,
            // and an empty list removes them all. A null list throws from Where after the delete
            // has run.
            int type = (int)repositoryType;
            connection.Execute("DELETE FROM CustomMetaDataValue WHERE RepositoryType = @type AND ItemId = @id", new { type, id });
            // Dapper runs the INSERT once per element of the sequence; definitions without an id
            // or with null CustomValues add nothing.
            connection.Execute("INSERT INTO CustomMetaDataValue (RepositoryType, ItemId, CustomMetaDataId, Value) VALUES (@type, @id, @customMetaDataId, @value)",
                customMetaDatas.Where(m => m.CustomMetaDataId.HasValue && m.CustomValues != null)
                    .SelectMany(m => m.CustomValues.Select(v => new { type, id, customMetaDataId = m.CustomMetaDataId.Value, value = v.Value })));
        }

        /// <summary>
        /// The delegate must produce a finished result before it returns, since the connection is
        /// disposed right after.
        /// </summary>
        private T WithConnection<T>(Func<IDbConnection, T> query)
        {
            using (var connection = Open())
                return query(connection);
        }

        private static List<string> Where(CustomMetaDataType? dataType, CustomMetaDataRepositoryTypes? repositoryTypes, bool onlySearchable, out DynamicParameters parameters)
        {
            // All three parameters are always added, and Dapper expands the searchable array into
            // an IN list for the third condition.
            parameters = new DynamicParameters(new { dataType, repositoryTypes = (int?)repositoryTypes, searchable = SearchableTypes });
            var where = new List<string>();
            if (dataType.HasValue) where.Add("DataType = @dataType");
            // Matches definitions whose stored mask shares any flag with the asked mask, so asking
            // for two types also returns definitions valid for only one of them.
            if (repositoryTypes.HasValue) where.Add("(RepositoryTypes & @repositoryTypes) <> 0");
            if (onlySearchable) where.Add("DataType IN @searchable");
            return where;
        }

        /// <summary>
        /// Each custom metadata with the values it offers (not deleted).
        /// </summary>
        protected override void Fill(IDbConnection connection, List<CustomMetaData> items)
        {
            // Loads the non-deleted offered values for each definition; CustomMetaDataId.Value
            // throws on a definition without an id.
            foreach (var item in items)
                item.CustomValues = CustomValueManager.GetByOwner(connection, "CustomMetaDataId", item.CustomMetaDataId.Value, false);
        }

        protected override void SaveLinks(IDbConnection connection, CustomMetaData item, int id)
        {
            // Writes the offered values after the definition's row, using the id Save resolved,
            // with the user name.
            CustomValueManager.SaveForOwner(connection, "CustomMetaDataId", id, item.CustomValues, UserName);
        }
    }
}
