using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Dapper;
using Gallerel.Model.Config;

namespace IBSS.Libraries.Core
{
    /// <summary>
    /// The log databases: SQLite files under the data directory, each named by its Database.
    /// </summary>
    public class LogDatabasesManager : ConfigDatabaseManager
    {
        public LogDatabasesManager(string connectionString, string userName) : base(connectionString, userName)
        {
        }

        /// <summary>
        /// The log databases that are not deleted, oldest first.
        /// </summary>
        public List<LogDatabase> GetAll()
        {
            using (var connection = Open())
                return connection.Query<LogDatabase>("SELECT * FROM LogDatabase WHERE IsDeleted = 0 ORDER BY StartDate").ToList();
        }

        /// <summary>
        /// True when the log database's file is there.
        /// </summary>
        public bool IsAvailable(LogDatabase logDatabase)
        {
            return File.Exists(Path.Combine(AppDomain.CurrentDomain.GetData("DataDirectory") as string ?? AppDomain.CurrentDomain.BaseDirectory, logDatabase.Database));
        }
    }
}
