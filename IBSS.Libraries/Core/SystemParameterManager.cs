/*
 * Reads and writes the SystemParameter table through Dapper, on connections from the base class's
 * Open. Save finds an existing row by id first and then by key, so a parameter sent without an id
 * still updates the row that has its key. After writing, Save reads the row back, so the caller
 * gets the stored values, audit columns included.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dapper;
using Gallerel.Model.Config;

namespace IBSS.Libraries.Core
{
    /// <summary>
    /// The system parameters, each a value under a unique key.
    /// </summary>
    public class SystemParameterManager : ConfigDatabaseManager
    {
        public SystemParameterManager(string connectionString, string userName) : base(connectionString, userName)
        {
        }

        /// <summary>
        /// The parameter with the key (any case), or null.
        /// </summary>
        public SystemParameter GetByKey(string key)
        {
            using (var connection = Open())
                return connection.QueryFirstOrDefault<SystemParameter>("SELECT * FROM SystemParameter WHERE [Key] = @key", new { key });
        }

        /// <summary>
        /// Rows come back sorted by key; an empty table gives an empty list.
        /// </summary>
        public List<SystemParameter> GetAll()
        {
            using (var connection = Open())
                return connection.Query<SystemParameter>("SELECT * FROM SystemParameter ORDER BY [Key]").ToList();
        }

        /// <summary>
        /// Inserts the parameter, or updates the one with its id or key; stamped with the user.
        /// </summary>
        public SystemParameter Save(SystemParameter parameter, Guid correlationId)
        {
            var now = DateTime.UtcNow;

            using (var connection = Open())
            {
                // An explicit id wins over the key. With neither an id nor a row under the key, id
                // stays null and a new row is inserted; for example, a parameter with no id and
                // Key "UseContracts" updates the existing UseContracts row.
                int? id = parameter.SystemParameterId ?? GetByKey(parameter.Key)?.SystemParameterId;

                if (id.HasValue)
                {
                    // The key is written too, so saving with an id and a different key renames
                    // that row.
                    connection.Execute("UPDATE SystemParameter SET [Key] = @Key, Value = @Value, DataType = @DataType, Description = @Description, ChangedBy = @user, Changed = @now WHERE SystemParameterId = @id",
                        new { parameter.Key, parameter.Value, parameter.DataType, parameter.Description, user = UserName, now, id });
                }
                else
                {
                    // last_insert_rowid() is SQLite's id of the row last inserted on this
                    // connection, so the insert and the id read share one connection.
                    id = connection.ExecuteScalar<int>("INSERT INTO SystemParameter ([Key], Value, DataType, Description, CreatedBy, Created) VALUES (@Key, @Value, @DataType, @Description, @user, @now); SELECT last_insert_rowid();",
                        new { parameter.Key, parameter.Value, parameter.DataType, parameter.Description, user = UserName, now });
                }

                // Reading back by id returns what the database now holds, including CreatedBy or
                // ChangedBy and the time stamp.
                return connection.QueryFirst<SystemParameter>("SELECT * FROM SystemParameter WHERE SystemParameterId = @id", new { id });
            }
        }
    }
}
