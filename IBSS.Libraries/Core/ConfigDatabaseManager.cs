using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Dapper;
using Mono.Data.Sqlite;

namespace IBSS.Libraries.Core
{
    /// <summary>
    /// Base of the managers: the configuration database (SQLite) opened with the caller's user name;
    /// its schema is applied the first time a manager opens it.
    /// </summary>
    public abstract class ConfigDatabaseManager
    {
        private static readonly ConcurrentDictionary<string, bool> SchemaApplied = new ConcurrentDictionary<string, bool>();

        protected ConfigDatabaseManager(string connectionString, string userName)
        {
            ConnectionString = connectionString;
            UserName = userName;
        }

        protected string ConnectionString { get; }

        protected string UserName { get; }

        protected IDbConnection Open()
        {
            var connection = new SqliteConnection(ConnectionString);
            connection.Open();

            // |DataDirectory| in the connection string names another file when the data directory changes
            string database = ConnectionString + "|" + AppDomain.CurrentDomain.GetData("DataDirectory");

            if (!SchemaApplied.ContainsKey(database))
            {
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = Schema();
                    command.ExecuteNonQuery();
                }

                SchemaApplied[database] = true;
            }

            return connection;
        }

        /// <summary>
        /// One page of the rows of a table: `where` holds the fixed conditions (parameters in
        /// `parameters`), `filter` matches any of the filter columns as a substring (any case),
        /// `orderBy` ("Column [asc|desc]") must name a column of `orderColumns`, else `defaultOrder`
        /// is used. A page size or page of -1 (or 0) gives every row.
        /// </summary>
        protected static List<T> SelectPage<T>(IDbConnection connection, string table, List<string> where, DynamicParameters parameters,
            string filter, string[] filterColumns, string orderBy, string[] orderColumns, string defaultOrder, int numberOfItems, int page)
        {
            string sql = $"SELECT * FROM {table}" + Where(where, parameters, filter, filterColumns) + " ORDER BY " + OrderBy(orderBy, orderColumns, defaultOrder);

            if (numberOfItems > 0 && page > 0)
            {
                sql += " LIMIT @pageSize OFFSET @pageOffset";
                parameters.Add("pageSize", numberOfItems);
                parameters.Add("pageOffset", (long)numberOfItems * (page - 1));
            }

            return connection.Query<T>(sql, parameters).ToList();
        }

        /// <summary>
        /// The number of rows SelectPage would give on all pages.
        /// </summary>
        protected static int Count(IDbConnection connection, string table, List<string> where, DynamicParameters parameters, string filter, string[] filterColumns)
        {
            return connection.ExecuteScalar<int>($"SELECT COUNT(*) FROM {table}" + Where(where, parameters, filter, filterColumns), parameters);
        }

        private static string Where(List<string> where, DynamicParameters parameters, string filter, string[] filterColumns)
        {
            var conditions = new List<string>(where);

            if (!string.IsNullOrEmpty(filter))
            {
                conditions.Add("(" + string.Join(" OR ", filterColumns.Select(c => $"{c} LIKE '%' || @filter || '%'")) + ")");
                parameters.Add("filter", filter);
            }

            return conditions.Count == 0 ? string.Empty : " WHERE " + string.Join(" AND ", conditions);
        }

        private static string OrderBy(string orderBy, string[] orderColumns, string defaultOrder)
        {
            var parts = (orderBy ?? string.Empty).Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            string column = parts.Length > 0 ? orderColumns.FirstOrDefault(c => string.Equals(c, parts[0], StringComparison.OrdinalIgnoreCase)) : null;

            if (column == null || parts.Length > 2 || (parts.Length == 2 && !new[] { "asc", "desc" }.Contains(parts[1].ToLowerInvariant())))
                return defaultOrder;

            return column + " COLLATE NOCASE" + (parts.Length == 2 ? " " + parts[1].ToUpperInvariant() : string.Empty);
        }

        private static string Schema()
        {
            using (var stream = typeof(ConfigDatabaseManager).Assembly.GetManifestResourceStream("IBSS.Libraries.Sql.GallerelConfig.sql"))
            using (var reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
