/*
 * Reads the fixed rows of the LogicalOperator table from the config database, sorted by their
 * display order, for joining search conditions.
 */
using System.Collections.Generic;
using System.Linq;
using Dapper;
using Gallerel.Model.Config;

namespace IBSS.Libraries.Core
{
    /// <summary>
    /// The logical operators that join search conditions (fixed rows).
    /// </summary>
    public class LogicalOperatorsManager : ConfigDatabaseManager
    {
        public LogicalOperatorsManager(string connectionString, string userName) : base(connectionString, userName)
        {
        }

        public List<LogicalOperator> GetAll()
        {
            // Opens a new connection for each call and disposes it once the rows are read.
            using (var connection = Open())
                return connection.Query<LogicalOperator>("SELECT * FROM LogicalOperator ORDER BY DisplayOrder").ToList();
        }
    }
}
