using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using Dapper;
using Gallerel.Model.Config.Interfaces;

namespace IBSS.Libraries.Core
{
    /// <summary>
    /// Base of the managers of one table of items: read by id or name, name availability (any case),
    /// a page of the items (with or without the deleted ones), save (insert or update, stamped with
    /// the user), soft delete and restore. A column named as a property is written from it; a column
    /// &lt;Entity&gt;Id is written from the id of the item in the property &lt;Entity&gt;.
    /// </summary>
    public abstract class ConfigItemManager<T> : ConfigDatabaseManager where T : class
    {
        private static readonly string[] Stamps = { "Created", "CreatedBy", "Changed", "ChangedBy", "IsDeleted" };

        protected ConfigItemManager(string connectionString, string userName) : base(connectionString, userName)
        {
        }

        protected abstract string Table { get; }

        protected abstract string IdColumn { get; }

        protected virtual string NameColumn => "Name";

        protected virtual string[] FilterColumns => new[] { "Name", "Description" };

        protected virtual string[] OrderColumns => new[] { "Name", "Description" };

        protected virtual string DefaultOrder => NameColumn + " COLLATE NOCASE";

        /// <summary>
        /// Reads what the items hold besides their own row (e.g. linked roles).
        /// </summary>
        protected virtual void Fill(IDbConnection connection, List<T> items)
        {
        }

        /// <summary>
        /// Writes what the item holds besides its own row (e.g. linked roles), after the row.
        /// </summary>
        protected virtual void SaveLinks(IDbConnection connection, T item, int id)
        {
        }

        public T GetById(int id)
        {
            return Get($"{IdColumn} = @id", new { id });
        }

        public T GetByName(string name)
        {
            return Get($"{NameColumn} = @name COLLATE NOCASE", new { name });
        }

        /// <summary>
        /// True when no item, deleted or not, has the name in any letter case.
        /// </summary>
        public bool IsNameAvailable(string name)
        {
            using (var connection = Open())
                return connection.ExecuteScalar<int>($"SELECT COUNT(*) FROM {Table} WHERE {NameColumn} = @name COLLATE NOCASE", new { name }) == 0;
        }

        public T Save(T item, Guid correlationId)
        {
            int? id = ItemId(item);

            using (var connection = Open())
            using (var transaction = connection.BeginTransaction())
            {
                var columns = connection.Query<string>($"SELECT name FROM pragma_table_info('{Table}')").ToList();
                var values = new DynamicParameters();
                var written = new List<string>();

                foreach (string column in columns.Where(c => c != IdColumn && !Stamps.Contains(c)))
                {
                    if (TryRead(item, column, out object value))
                    {
                        values.Add(column, value);
                        written.Add(column);
                    }
                }

                values.Add("user", UserName);
                values.Add("now", DateTime.UtcNow);

                if (id.HasValue)
                {
                    // an update of an id that doesn't exist creates nothing (and gives null)
                    if (connection.ExecuteScalar<int>($"SELECT COUNT(*) FROM {Table} WHERE {IdColumn} = @id", new { id }) == 0)
                        return null;

                    values.Add("id", id);
                    connection.Execute($"UPDATE {Table} SET " + string.Concat(written.Select(c => $"[{c}] = @{c}, ")) +
                        $"ChangedBy = @user, Changed = @now WHERE {IdColumn} = @id", values, transaction);
                }
                else
                {
                    id = connection.ExecuteScalar<int>($"INSERT INTO {Table} (" + string.Concat(written.Select(c => $"[{c}], ")) + "CreatedBy, Created) VALUES (" +
                        string.Concat(written.Select(c => $"@{c}, ")) + "@user, @now); SELECT last_insert_rowid();", values, transaction);
                }

                SaveLinks(connection, item, id.Value);
                transaction.Commit();
            }

            return GetById(id.Value);
        }

        public void Delete(T item, Guid correlationId) => SetDeleted(ItemId(item).Value, true);

        public void Delete(int id, Guid correlationId) => SetDeleted(id, true);

        public void Restore(int id, Guid correlationId) => SetDeleted(id, false);

        public void Restore(T item, Guid correlationId) => SetDeleted(ItemId(item).Value, false);

        /// <summary>
        /// The number of items (matching the filter), without the deleted ones unless includeDeleted.
        /// </summary>
        protected int CountItems(bool includeDeleted, string filter, List<string> where = null, DynamicParameters parameters = null)
        {
            using (var connection = Open())
                return Count(connection, Table, Conditions(includeDeleted, where), parameters ?? new DynamicParameters(), filter, FilterColumns);
        }

        /// <summary>
        /// A page of the items (matching the filter) in the order asked for.
        /// </summary>
        protected List<T> GetItems(bool includeDeleted, int numberOfItems, int page, string filter, string orderBy, List<string> where = null, DynamicParameters parameters = null)
        {
            using (var connection = Open())
            {
                var items = SelectPage<T>(connection, Table, Conditions(includeDeleted, where), parameters ?? new DynamicParameters(), filter, FilterColumns, orderBy, OrderColumns, DefaultOrder, numberOfItems, page);
                Fill(connection, items);
                return items;
            }
        }

        protected T Get(string condition, object parameters)
        {
            using (var connection = Open())
            {
                var items = connection.Query<T>($"SELECT * FROM {Table} WHERE {condition}", parameters).Take(1).ToList();
                Fill(connection, items);
                return items.FirstOrDefault();
            }
        }

        private static List<string> Conditions(bool includeDeleted, List<string> where)
        {
            var conditions = new List<string>(where ?? new List<string>());
            if (!includeDeleted)
                conditions.Add("IsDeleted = 0");
            return conditions;
        }

        private void SetDeleted(int id, bool deleted)
        {
            using (var connection = Open())
                connection.Execute($"UPDATE {Table} SET IsDeleted = @deleted, ChangedBy = @user, Changed = @now WHERE {IdColumn} = @id",
                    new { deleted, user = UserName, now = DateTime.UtcNow, id });
        }

        private int? ItemId(T item) => (int?)typeof(T).GetProperty(IdColumn)?.GetValue(item);

        /// <summary>
        /// The value for a column: the property of that name, or for &lt;Entity&gt;Id the id of the
        /// item in the property &lt;Entity&gt;; false when the item has neither.
        /// </summary>
        private static bool TryRead(T item, string column, out object value)
        {
            value = null;
            PropertyInfo property = typeof(T).GetProperty(column);

            if (property != null && property.CanRead && IsColumnType(property.PropertyType))
            {
                value = property.GetValue(item);
                return true;
            }

            if (column.EndsWith("Id") && typeof(T).GetProperty(column.Substring(0, column.Length - 2)) is PropertyInfo reference
                && typeof(IConfigItem).IsAssignableFrom(reference.PropertyType))
            {
                value = (reference.GetValue(item) as IConfigItem)?.GetItemId();
                return true;
            }

            return false;
        }

        private static bool IsColumnType(Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(DateTime) || type == typeof(Guid) || type == typeof(decimal);
        }
    }
}
