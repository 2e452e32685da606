/*
 * Base class for SQL Server data access that runs stored procedures and raw SQL either through
 * plain ADO.NET with a List<SqlParameter> or through Dapper with DynamicParameters. Derived
 * classes get a connection string from a constructor argument or from the "GallerelConfigDatabase"
 * configuration entry. When that string is null or empty, GetSqlConnection falls back to
 * DatabaseServerName and DatabaseName, which must then be set before any call. Each helper gets an
 * already opened connection from GetSqlConnection and disposes it before returning, except
 * ExecuteReader, which hands the connection's lifetime to the returned reader.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;

using Dapper;

using System.Data.SqlClient;

namespace Gallerel.DAL
{
    public abstract class DataAccess
    {
        protected SqlDataReader SqlDataReader;
        /// <summary>
        /// Used only when connectionString is null or empty; GetSqlConnection builds a connection
        /// string from this and DatabaseName.
        /// </summary>
        protected string DatabaseServerName;
        protected string DatabaseName;

        protected readonly string connectionString;

        /// <summary>
        /// Set by the constructors that take a user; stays null with the connection-string-only
        /// constructor.
        /// </summary>
        protected readonly string currentUser;

        protected DataAccess(string connectionString)
        {
            this.connectionString = connectionString;
        }

        protected DataAccess(string connectionString, string currentUser)
        {
            this.connectionString = connectionString;
            this.currentUser = currentUser;
        }

        public DataAccess(IConfiguration configuration, IHttpContextAccessor httpContextAccessor)
        {
            // Takes the user name from the current request's identity, so this constructor needs
            // an active HttpContext when it runs.
            currentUser = httpContextAccessor.HttpContext.User.Identity.Name;

            // A missing entry yields null, which sends GetSqlConnection to the server and database
            // fallback.
            connectionString = configuration.GetConnectionString("GallerelConfigDatabase");
        }

        /// <summary>
        /// Runs a stored procedure through ADO.NET and discards any result. The command built by
        /// GetSqlCommand has no time limit, and both the command and the connection are disposed
        /// when it finishes.
        /// </summary>
        protected virtual void ExecuteNonQuery(string storedProcedureName, List<SqlParameter> sqlParameters)
        {
            using (var sqlConnection = GetSqlConnection())
            {
                using (var sqlCommand = GetSqlCommand(sqlConnection, storedProcedureName, sqlParameters))
                {
                    sqlCommand.ExecuteNonQuery();
                }
            }
        }

        protected void ExecuteWithLongTimeout(DynamicParameters dynamicParameters, string procedureName)
        {
            using (var sqlConnection = GetSqlConnection())
            {
                // commandTimeout is in seconds, so 10800 s is three hours, against 300 s (five
                // minutes) in Execute.
                sqlConnection.Execute(procedureName, dynamicParameters, commandType: System.Data.CommandType.StoredProcedure, commandTimeout: 10800);
            }
        }

        protected int CountWithLongTimeout(DynamicParameters dynamicParameters, string procedureName)
        {
            var result = 0;

            using (var sqlConnection = GetSqlConnection())
            {
                // Reads the first column of the first row as an int; First() throws
                // InvalidOperationException if the procedure returns no rows.
                result = sqlConnection.Query<int>(
                    procedureName,
                    dynamicParameters,
                    commandType: System.Data.CommandType.StoredProcedure,
                    commandTimeout: 10800
                    ).First();
            }

            return result;
        }

        protected int Count(DynamicParameters dynamicParameters, string procedureName)
        {
            var result = 0;

            using (var sqlConnection = GetSqlConnection())
            {
                // Same as CountWithLongTimeout, but no timeout is passed, so the provider's
                // default command timeout applies.
                result = sqlConnection.Query<int>(
                    procedureName,
                    dynamicParameters,
                    commandType: System.Data.CommandType.StoredProcedure
                    ).First();
            }

            return result;
        }

        protected int CountRawQuery(string sql, DynamicParameters dynamicParameters)
        {
            using (var sqlConnection = GetSqlConnection())
            {
                // Runs sql as plain text with the given parameters, buffered, with a 300-second
                // timeout. It returns the first column of the first row and throws if there is
                // none.
                return sqlConnection.Query<int>(
                    sql: sql,
                    param: dynamicParameters,
                    transaction: null,
                    buffered: true,
                    commandTimeout: 300,
                    commandType: System.Data.CommandType.Text
                    ).First();
            }
        }

        protected void Execute(DynamicParameters dynamicParameters, string procedureName)
        {
            using (var sqlConnection = GetSqlConnection())
            {
                sqlConnection.Execute(procedureName, dynamicParameters, commandTimeout: 300, commandType: System.Data.CommandType.StoredProcedure);
            }
        }

        protected int ExecuteAndCount(DynamicParameters dynamicParameters, string procedureName)
        {
            using (var sqlConnection = GetSqlConnection())
            {
                // Returns the affected-row count Dapper gets back from the execution; SQL Server
                // reports -1 when the procedure sets NOCOUNT ON. No timeout is given, so the
                // default applies.
                return sqlConnection.Execute(procedureName, dynamicParameters, commandType: System.Data.CommandType.StoredProcedure);
            }
        }

        protected int ExecuteRawAndCount(string command, DynamicParameters dynamicParameters)
        {
            using (var sqlConnection = GetSqlConnection())
            {
                // Text-command counterpart of ExecuteAndCount, with a 300-second timeout.
                return sqlConnection.Execute(command, dynamicParameters, commandTimeout: 300, commandType: System.Data.CommandType.Text);
            }
        }

        /// <summary>
        /// The caller owns the returned reader and must dispose it. CommandBehavior.CloseConnection
        /// closes the connection when the reader closes, which is why the connection is not in a
        /// using block.
        /// </summary>
        protected virtual SqlDataReader ExecuteReader(string storedProcedureName, List<SqlParameter> sqlParameters)
        {
            var sqlConnection = GetSqlConnection();

            using (var sqlCommand = new SqlCommand())
            {
                sqlCommand.CommandText = storedProcedureName;
                sqlCommand.CommandType = System.Data.CommandType.StoredProcedure;

                foreach (var param in sqlParameters)
                {
                    sqlCommand.Parameters.Add(param);
                }

                sqlCommand.Connection = sqlConnection;

                try
                {
                    return sqlCommand.ExecuteReader(System.Data.CommandBehavior.CloseConnection);
                }
                catch
                {
                    // If the reader cannot be created, nothing else holds the connection, so it is
                    // released here before the exception is rethrown.
                    sqlConnection.Dispose();
                    throw;
                }
            }
        }

        /// <summary>
        /// Builds on the private overload and appends each parameter in list order. The connection
        /// is not opened here, so callers pass one from GetSqlConnection.
        /// </summary>
        protected virtual SqlCommand GetSqlCommand(SqlConnection sqlConnection, string storedProcedureName, List<SqlParameter> sqlParameters)
        {
            var sqlCommand = GetSqlCommand(sqlConnection, storedProcedureName);

            foreach (var p in sqlParameters)
            {
                sqlCommand.Parameters.Add(p);
            }

            return sqlCommand;
        }

        protected virtual SqlCommand GetSqlCommand(SqlConnection sqlConnection, string storedProcedureName, SqlParameter sqlParameter)
        {
            var sqlCommand = GetSqlCommand(sqlConnection, storedProcedureName);

            // A null parameter is skipped, so the procedure is called with no arguments.
            if (!(sqlParameter is null))
            {
                sqlCommand.Parameters.Add(sqlParameter);
            }

            return sqlCommand;
        }

        private SqlCommand GetSqlCommand(SqlConnection sqlConnection, string storedProcedureName)
        {
            // CommandTimeout 0 makes ADO.NET wait without limit.
            var sqlCommand = new SqlCommand
            {
                CommandText = storedProcedureName,
                CommandType = System.Data.CommandType.StoredProcedure,
                Connection = sqlConnection,
                CommandTimeout = 0
            };

            return sqlCommand;
        }

        protected virtual SqlConnection GetSqlConnection()
        {
            SqlConnection sqlConnection;

            // Fallback example: DatabaseServerName "srv" and DatabaseName "gal" give "Data
            // Source=srv;Initial Catalog=gal;Integrated Security=SSPI", which logs in with the
            // Windows identity of the process.
            if (string.IsNullOrEmpty(connectionString))
            {
                var connectionStr = $"Data Source={DatabaseServerName};Initial Catalog={DatabaseName};Integrated Security=SSPI";
                sqlConnection = new SqlConnection(connectionStr);
            }
            else
            {
                sqlConnection = new SqlConnection(connectionString);
            }

            // The connection is returned already open; the caller owns it and must dispose it.
            sqlConnection.Open();

            return sqlConnection;
        }

        protected virtual void SetDBNullableValue(object value, SqlParameter sqlParameter)
        {
            sqlParameter.IsNullable = true;

            // A SqlParameter whose Value is null is treated as not supplied, so null is mapped to
            // DBNull.Value to send SQL NULL instead.
            if (value is null)
            {
                sqlParameter.Value = System.DBNull.Value;
            }
            else
            {
                sqlParameter.Value = value;
            }
        }

        protected virtual object GetDBNullableValue(object value)
        {
            // Same null-to-DBNull mapping, for values assigned to parameters directly.
            return value is null ? System.DBNull.Value : value;
        }
    }
}
