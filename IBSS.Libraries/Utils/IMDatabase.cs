using System;
using System.Collections.Generic;
using System.IO;
using Dapper;
using IBSS.Libraries.Models.Generic.Artifacts;
using Mono.Data.Sqlite;

namespace IBSS.Libraries.Utils
{
    /// <summary>
    /// What a database reports about itself (SQLite here: its engine version, file and size).
    /// </summary>
    public static class IMDatabase
    {
        /// <summary>
        /// The database file databaseName (under the data directory), or the one the connection
        /// string names when databaseName is empty.
        /// </summary>
        public static Information Information(string connectionString, string serverName, string databaseName)
        {
            if (!string.IsNullOrEmpty(databaseName))
                connectionString = "Data Source=" + Path.Combine(AppDomain.CurrentDomain.GetData("DataDirectory") as string ?? AppDomain.CurrentDomain.BaseDirectory, databaseName) + ";FailIfMissing=True";

            using (var connection = new SqliteConnection(connectionString))
            {
                connection.Open();

                long pages = connection.ExecuteScalar<long>("PRAGMA page_count");
                long pageSize = connection.ExecuteScalar<long>("PRAGMA page_size");

                return new Information
                {
                    Type = ArtifactType.SqlServer,
                    Version = connection.ExecuteScalar<string>("SELECT sqlite_version()"),
                    Properties = new Dictionary<string, string>
                    {
                        { "Server", serverName },
                        { "Database", new SqliteConnectionStringBuilder(connectionString).DataSource },
                        { "Size (KB)", (pages * pageSize / 1024).ToString() }
                    },
                    Errors = new Dictionary<string, string>()
                };
            }
        }

        /// <summary>
        /// The machine the databases are on: this one.
        /// </summary>
        public static string GetServerName(string connectionString)
        {
            return Environment.MachineName;
        }
    }
}
