using System;
using System.Collections.Concurrent;
using System.Data;
using System.IO;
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
