using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Dapper;
using Gallerel.Model.Api.v4.LogDatabaseReport;
using Gallerel.Model.Config;
using Mono.Data.Sqlite;

namespace IBSS.Libraries.Core
{
    /// <summary>
    /// The log databases: SQLite files under the data directory, each named by its Database, with
    /// the tables of the embedded schema Sql/GallerelLog.sql.
    /// </summary>
    public class LogDatabasesManager : ConfigItemManager<LogDatabase>
    {
        public LogDatabasesManager(string connectionString, string userName) : base(connectionString, userName)
        {
        }

        protected override string Table => "LogDatabase";

        protected override string IdColumn => "LogDatabaseId";

        protected override string NameColumn => "Database";

        protected override string[] FilterColumns => new[] { "Server", "Database", "Description" };

        protected override string[] OrderColumns => new[] { "Server", "Database", "Description", "StartDate", "EndDate" };

        protected override string DefaultOrder => "StartDate";

        /// <summary>
        /// The tables every log database holds, as the schema creates them.
        /// </summary>
        public static IEnumerable<string> SchemaTables =>
            Regex.Matches(LogSchema(), @"CREATE TABLE IF NOT EXISTS (\w+)").Cast<Match>().Select(m => m.Groups[1].Value);

        /// <summary>
        /// The log databases that are not deleted, oldest first.
        /// </summary>
        public List<LogDatabase> GetAll() => GetItems(false, -1, -1, null, null);

        public int CountAll(string filter) => CountItems(false, filter);

        public IList<LogDatabase> GetAll(int numberOfItems, int page, string filter, string orderBy) => GetItems(false, numberOfItems, page, filter, orderBy);

        /// <summary>
        /// The newest log database that is written to now: not read-only, started, and with no end
        /// date or one still to come; null when there is none.
        /// </summary>
        public LogDatabase SelectActiveLogDatabase()
        {
            return GetAll().Where(ld => !ld.IsReadOnly && ld.StartDate <= DateTime.UtcNow && (ld.EndDate == DateTime.MinValue || ld.EndDate > DateTime.UtcNow))
                .OrderByDescending(ld => ld.StartDate).FirstOrDefault();
        }

        /// <summary>
        /// The log databases whose span overlaps from..to (those without an end date run on), and
        /// only those whose file is there when onlyAvailable.
        /// </summary>
        public IEnumerable<LogDatabase> SelectLogDatabasesInInterval(DateTime from, DateTime to, bool onlyAvailable)
        {
            return GetAll().Where(ld => ld.StartDate <= to && (ld.EndDate == DateTime.MinValue || ld.EndDate >= from) && (!onlyAvailable || IsAvailable(ld)));
        }

        /// <summary>
        /// True when no other log database that is not deleted uses the database on the server.
        /// </summary>
        public bool IsServerAndDatabaseNameAvailable(string server, string database)
        {
            using (var connection = Open())
                return connection.ExecuteScalar<int>("SELECT COUNT(*) FROM LogDatabase WHERE IsDeleted = 0 AND Server = @server COLLATE NOCASE AND Database = @database COLLATE NOCASE",
                    new { server, database }) == 0;
        }

        /// <summary>
        /// True when the log database's file is there.
        /// </summary>
        public bool IsAvailable(LogDatabase logDatabase)
        {
            return File.Exists(FilePath(logDatabase));
        }

        /// <summary>
        /// True when the log database holds every table of the log schema.
        /// </summary>
        public bool IsConsistent(LogDatabase logDatabase)
        {
            using (var connection = OpenLog(logDatabase))
            {
                var tables = connection.Query<string>("SELECT name FROM sqlite_master WHERE type = 'table'").ToList();
                return SchemaTables.All(table => tables.Contains(table, StringComparer.OrdinalIgnoreCase));
            }
        }

        /// <summary>
        /// The span of the events the log database holds (DateTime.MinValue for both when it holds none).
        /// </summary>
        public LogDatabase GetArchiveTime(LogDatabase logDatabase)
        {
            using (var connection = OpenLog(logDatabase))
            {
                string first = connection.ExecuteScalar<string>("SELECT MIN(LogDateTime) FROM Event WHERE IsDeleted = 0");
                string last = connection.ExecuteScalar<string>("SELECT MAX(LogDateTime) FROM Event WHERE IsDeleted = 0");
                return new LogDatabase
                {
                    LogDatabaseId = logDatabase.LogDatabaseId,
                    StartDate = first == null ? DateTime.MinValue : DateTime.Parse(first, CultureInfo.InvariantCulture),
                    EndDate = last == null ? DateTime.MinValue : DateTime.Parse(last, CultureInfo.InvariantCulture)
                };
            }
        }

        /// <summary>
        /// The storage settings of the log database's file.
        /// </summary>
        public List<KeyValuePair<string, string>> GetPropertiesForLogDatabase(LogDatabase logDatabase)
        {
            var properties = new List<KeyValuePair<string, string>>();

            using (var connection = OpenLog(logDatabase))
            {
                foreach (string pragma in new[] { "encoding", "page_size", "page_count", "freelist_count", "journal_mode", "auto_vacuum", "user_version" })
                {
                    properties.Add(new KeyValuePair<string, string>(pragma, Convert.ToString(connection.ExecuteScalar($"PRAGMA {pragma}"))));
                }
            }

            return properties;
        }

        public LogDatabaseReport LogDatabaseReport(LogDatabase logDatabase)
        {
            var time = GetArchiveTime(logDatabase);
            var report = new LogDatabaseReport
            {
                LogDatabaseId = logDatabase.LogDatabaseId.GetValueOrDefault(),
                Database = logDatabase.Database,
                FirstEvent = time.StartDate == DateTime.MinValue ? (DateTime?)null : time.StartDate,
                LastEvent = time.EndDate == DateTime.MinValue ? (DateTime?)null : time.EndDate
            };

            using (var connection = OpenLog(logDatabase))
            {
                foreach (string table in SchemaTables)
                {
                    report.RowsPerTable[table] = connection.ExecuteScalar<long>($"SELECT COUNT(*) FROM [{table}]");
                }
            }

            return report;
        }

        public LogDatabaseReportServer LogDatabaseReport_Server(LogDatabase logDatabase)
        {
            string path = FilePath(logDatabase);

            using (var connection = OpenLog(logDatabase))
            {
                return new LogDatabaseReportServer
                {
                    LogDatabaseId = logDatabase.LogDatabaseId.GetValueOrDefault(),
                    Server = Environment.MachineName,
                    Database = logDatabase.Database,
                    Version = "SQLite " + connection.ExecuteScalar<string>("SELECT sqlite_version()"),
                    SizeInBytes = new FileInfo(path).Length,
                    FreeSpaceInBytes = new DriveInfo(Path.GetPathRoot(Path.GetFullPath(path))).AvailableFreeSpace
                };
            }
        }

        /// <summary>
        /// The log database opened; it must be there.
        /// </summary>
        public static SqliteConnection OpenLog(LogDatabase logDatabase)
        {
            if (!File.Exists(FilePath(logDatabase)))
                throw new FileNotFoundException($"The log {logDatabase.DatabaseOnServerToString()} does not exist", logDatabase.Database);

            var connection = new SqliteConnection($"Data Source={FilePath(logDatabase)}");
            connection.Open();
            return connection;
        }

        public static string LogSchema()
        {
            using (var stream = typeof(LogDatabasesManager).Assembly.GetManifestResourceStream("IBSS.Libraries.Sql.GallerelLog.sql"))
            using (var reader = new StreamReader(stream))
                return reader.ReadToEnd();
        }

        private static string FilePath(LogDatabase logDatabase)
        {
            return Path.Combine(AppDomain.CurrentDomain.GetData("DataDirectory") as string ?? AppDomain.CurrentDomain.BaseDirectory, logDatabase.Database);
        }
    }
}
