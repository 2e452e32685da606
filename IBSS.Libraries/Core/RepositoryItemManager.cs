using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Dapper;
using Gallerel.Model.Config;
using Gallerel.Model.Config.Interfaces;
using Gallerel.Model.Config.Managers;
using Gallerel.Model.Config.Types;
using Gallerel.Model.Queries;
using Gallerel.Model.Queries.Interfaces;

namespace IBSS.Libraries.Core
{
    /// <summary>
    /// Base of the managers of the repository items (systems, services, contracts, ...): besides what
    /// every item table has, their custom field values and custom metadata values, filters on custom
    /// metadata, and the query objects (IQueryWhere) that select items by their relations.
    /// </summary>
    public abstract class RepositoryItemManager<T> : ConfigItemManager<T> where T : RepositoryItem
    {
        protected RepositoryItemManager(string connectionString, string userName) : base(connectionString, userName)
        {
        }

        /// <summary>
        /// The kind of item as custom metadata and custom values are stored for it.
        /// </summary>
        protected abstract CustomMetaDataRepositoryTypes RepositoryType { get; }

        protected abstract ConfigItemTypes ItemType { get; }

        /// <summary>
        /// The condition that keeps the items related to the item of another type with the id in
        /// @relatedId (e.g. the services of a system), or null when the types are not related.
        /// </summary>
        protected abstract string RelatedTo(ConfigItemTypes type);

        /// <summary>
        /// The items that are not deleted and that the log view (message view) keeps to (the link
        /// table &lt;Table&gt;InLogView).
        /// </summary>
        public List<T> GetAllActiveByMessageViewId(int messageViewId) =>
            GetItems(false, -1, -1, null, null, new List<string> { $"{IdColumn} IN (SELECT {IdColumn} FROM {Table}InLogView WHERE LogViewId = @messageViewId)" },
                new DynamicParameters(new { messageViewId }));

        /// <summary>
        /// Writes the item's relations to other items (after its row).
        /// </summary>
        protected virtual void SaveRelations(IDbConnection connection, T item, int id)
        {
        }

        protected sealed override void SaveLinks(IDbConnection connection, T item, int id)
        {
            int type = (int)RepositoryType;

            if (item.CustomFields != null)
            {
                connection.Execute("DELETE FROM CustomValueInItem WHERE RepositoryType = @type AND ItemId = @id", new { type, id });
                connection.Execute("INSERT INTO CustomValueInItem (RepositoryType, ItemId, CustomValueId) VALUES (@type, @id, @customValueId)",
                    item.CustomFields.Where(f => f.CustomValues != null).SelectMany(f => f.CustomValues).Where(v => v.CustomValueId.HasValue)
                        .Select(v => v.CustomValueId.Value).Distinct().Select(customValueId => new { type, id, customValueId }));
            }

            if (item.CustomMetaDatas != null)
                CustomMetaDataManager.SaveForItem(connection, RepositoryType, id, item.CustomMetaDatas);

            SaveRelations(connection, item, id);
        }

        /// <summary>
        /// Conditions for a text filter on the name (and description unless matchNameOnly) and for
        /// custom metadata filters, which must all match.
        /// </summary>
        protected List<string> Conditions(string filter, List<CustomMetaDataFilter> customMetaDataFilters, bool matchNameOnly, DynamicParameters parameters)
        {
            var where = new List<string>();

            if (matchNameOnly && !string.IsNullOrEmpty(filter))
            {
                where.Add("Name LIKE '%' || @nameFilter || '%'");
                parameters.Add("nameFilter", filter);
            }

            int n = 0;
            foreach (var customMetaDataFilter in customMetaDataFilters ?? new List<CustomMetaDataFilter>())
            {
                string values = $"FROM CustomMetaDataValue v WHERE v.RepositoryType = {(int)RepositoryType} AND v.ItemId = {Table}.{IdColumn} AND v.CustomMetaDataId = @cmd{n}";
                parameters.Add($"cmd{n}", customMetaDataFilter.Id);

                var texts = string.IsNullOrEmpty(customMetaDataFilter.Value)
                    ? new string[0]
                    : customMetaDataFilter.Options == CustomMetaDataFilterOptions.ContainsOr
                        ? customMetaDataFilter.Value.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(t => t.Trim()).ToArray()
                        : new[] { customMetaDataFilter.Value };

                var matches = texts.Select((text, i) =>
                {
                    parameters.Add($"cmd{n}v{i}", text);
                    return $"v.Value LIKE '%' || @cmd{n}v{i} || '%'";
                }).ToList();

                where.Add($"EXISTS (SELECT 1 {values}" + (matches.Count > 0 ? " AND (" + string.Join(" OR ", matches) + ")" : "") + ")");
                n++;
            }

            return where;
        }

        /// <summary>
        /// The number of items (with the deleted ones, or active only) matching the text filter (the
        /// name alone when matchNameOnly) and the custom metadata filters.
        /// </summary>
        public int CountAll(string filter, List<CustomMetaDataFilter> customMetaDataFilters, bool matchNameOnly) => CountFiltered(true, filter, customMetaDataFilters, matchNameOnly);

        public int CountAllActive(string filter, List<CustomMetaDataFilter> customMetaDataFilters, bool matchNameOnly) => CountFiltered(false, filter, customMetaDataFilters, matchNameOnly);

        public IList<T> GetAll(int numberOfItems, int page, string filter, string orderBy, List<CustomMetaDataFilter> customMetaDataFilters, bool matchNameOnly) =>
            GetFiltered(true, numberOfItems, page, filter, orderBy, customMetaDataFilters, matchNameOnly);

        public IList<T> GetAllActive(int numberOfItems, int page, string filter, string orderBy, List<CustomMetaDataFilter> customMetaDataFilters, bool matchNameOnly) =>
            GetFiltered(false, numberOfItems, page, filter, orderBy, customMetaDataFilters, matchNameOnly);

        private int CountFiltered(bool includeDeleted, string filter, List<CustomMetaDataFilter> customMetaDataFilters, bool matchNameOnly)
        {
            var parameters = new DynamicParameters();
            return CountItems(includeDeleted, matchNameOnly ? null : filter, Conditions(matchNameOnly ? filter : null, customMetaDataFilters, matchNameOnly, parameters), parameters);
        }

        private List<T> GetFiltered(bool includeDeleted, int numberOfItems, int page, string filter, string orderBy, List<CustomMetaDataFilter> customMetaDataFilters, bool matchNameOnly)
        {
            var parameters = new DynamicParameters();
            return GetItems(includeDeleted, numberOfItems, page, matchNameOnly ? null : filter, orderBy, Conditions(matchNameOnly ? filter : null, customMetaDataFilters, matchNameOnly, parameters), parameters);
        }

        /// <summary>
        /// The number of items the query objects select.
        /// </summary>
        public int Count(List<IQueryWhere> queryWheres)
        {
            var parameters = new DynamicParameters();
            var where = Translate(queryWheres, parameters, out bool includeDeleted, out string filter);
            return CountItems(includeDeleted, filter, where, parameters);
        }

        public List<T> Get(List<IQueryWhere> queryWheres, OrderedPagedResult orderedPagedResult) => Get(null, queryWheres, orderedPagedResult);

        /// <summary>
        /// A page of the items the query objects select, with the items they refer to.
        /// </summary>
        public List<T> Get(ItemSelect itemSelect, List<IQueryWhere> queryWheres, OrderedPagedResult orderedPagedResult)
        {
            var parameters = new DynamicParameters();
            var where = Translate(queryWheres, parameters, out bool includeDeleted, out string filter);
            return GetItems(includeDeleted, orderedPagedResult.NumberOfItems, orderedPagedResult.Page, filter, orderedPagedResult.OrderBy, where, parameters);
        }

        /// <summary>
        /// Query objects of this item type filter by id, text or whole-number property (several on one
        /// property match any of their values); those of a related type keep the related items; an
        /// IncludeDeletedWhere decides whether deleted items count.
        /// </summary>
        private List<string> Translate(List<IQueryWhere> queryWheres, DynamicParameters parameters, out bool includeDeleted, out string filter)
        {
            var where = new List<string>();
            includeDeleted = false;
            filter = null;
            int n = 0;

            foreach (var queryWhere in queryWheres ?? new List<IQueryWhere>())
            {
                switch (queryWhere)
                {
                    case IncludeDeletedWhere deleted:
                        includeDeleted = deleted.IncludeDeleted;
                        // of a related type: only the items related to one of its items (deleted ones too when included)
                        if (deleted.Type != ItemType)
                        {
                            string related = RelatedTo(deleted.Type) ?? throw new ArgumentException($"{ItemType} items have no relation to {deleted.Type}");
                            where.Add("(" + related.Replace("= @relatedId", $"IN (SELECT {deleted.Type}Id FROM [{deleted.Type}] WHERE IsDeleted = 0 OR @q{n})") + ")");
                            parameters.Add($"q{n}", deleted.IncludeDeleted);
                        }
                        break;
                    case ItemIdWhere item when item.Type == ItemType:
                        if (item.Id.HasValue)
                        {
                            where.Add($"{IdColumn} = @q{n}");
                            parameters.Add($"q{n}", item.Id.Value);
                        }

                        if (item is ItemWhere text && (!string.IsNullOrEmpty(text.Name) || !string.IsNullOrEmpty(text.Description)))
                        {
                            var columns = new List<string>();
                            if (!string.IsNullOrEmpty(text.Name)) columns.Add($"Name LIKE '%' || @q{n}n || '%'");
                            if (!string.IsNullOrEmpty(text.Description)) columns.Add($"Description LIKE '%' || @q{n}d || '%'");
                            parameters.Add($"q{n}n", text.Name);
                            parameters.Add($"q{n}d", text.Description);
                            where.Add("(" + string.Join(" OR ", columns) + ")");
                        }
                        break;
                    case ItemIdWhere related when related.Id.HasValue:
                        string condition = RelatedTo(related.Type) ?? throw new ArgumentException($"{ItemType} items have no relation to {related.Type}");
                        where.Add("(" + condition.Replace("@relatedId", $"@q{n}") + ")");
                        parameters.Add($"q{n}", related.Id.Value);
                        break;
                    case IntItemPropertyWhere property when property.Type == ItemType:
                        break;
                }
                n++;
            }

            var properties = (queryWheres ?? new List<IQueryWhere>()).OfType<IntItemPropertyWhere>().Where(p => p.Type == ItemType).GroupBy(p => p.PropertyName);
            foreach (var property in properties)
            {
                if (typeof(T).GetProperty(property.Key) == null)
                    throw new ArgumentException($"{ItemType} has no property {property.Key}");

                parameters.Add($"p{property.Key}", property.Select(p => p.Value).ToList());
                where.Add($"[{property.Key}] IN @p{property.Key}");
            }

            return where;
        }
    }
}
