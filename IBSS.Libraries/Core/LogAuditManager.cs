/*
 * Writes and reads user audit entries in the LogAudit table of the configuration database. Save
 * stamps the entry with the manager's user and the local time and stores the new row id back on
 * it. GetTop and Search read newest first, breaking ties on time by id, and Search also returns
 * the total match count for paging.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dapper;
using Gallerel.Model.Api.v4.LogAuditSearch;
using Gallerel.Model.Log;

namespace IBSS.Libraries.Core
{
    /// <summary>
    /// The audit log of what users do, in the configuration database.
    /// </summary>
    public class LogAuditManager : ConfigDatabaseManager
    {
        public LogAuditManager(string connectionString, string userName) : base(connectionString, userName)
        {
        }

        public void Save(LogAudit logAudit)
        {
            logAudit.UserName = UserName;
            logAudit.LogDateTime = DateTime.Now;

            using (var connection = Open())
            {
                // last_insert_rowid() is SQLite's id of the row this connection just inserted, so
                // insert and select run on one connection in one command.
                logAudit.LogAuditId = connection.ExecuteScalar<int>(
                    "INSERT INTO LogAudit (LogDateTime, UserName, Source, Action, Information, Message, Status, Level, CorrelationId, Duration) " +
                    "VALUES (@LogDateTime, @UserName, @Source, @Action, @Information, @Message, @Status, @Level, @CorrelationId, @Duration); SELECT last_insert_rowid()", logAudit);
            }
        }

        /// <summary>
        /// The latest entries, of one level when given.
        /// </summary>
        public List<LogAudit> GetTop(int top, LogAuditLevel? level)
        {
            using (var connection = Open())
            {
                // A null level matches every level; top goes to LIMIT, where SQLite treats a
                // negative value as no limit.
                return connection.Query<LogAudit>("SELECT * FROM LogAudit WHERE (@level IS NULL OR Level = @level) ORDER BY LogDateTime DESC, LogAuditId DESC LIMIT @top",
                    new { top, level }).ToList();
            }
        }

        /// <summary>
        /// The page of the search, newest first, and the number of entries it matches in all.
        /// </summary>
        public List<LogAudit> Search(LogAuditSearchJson search, out int totalNumberOfItems)
        {
            // Page is 1-based: 20 items on page 3 gives offset 20 × 2 = 40, and the long cast
            // keeps the product out of int overflow. From and To are taken as local times, as Save
            // stores them.
            var parameters = new
            {
                from = search.From?.LocalDateTime,
                to = search.To?.LocalDateTime,
                search.Level,
                pageSize = search.NumberOfItems,
                pageOffset = (long)search.NumberOfItems * (search.Page - 1)
            };
            const string where = " FROM LogAudit WHERE (@from IS NULL OR LogDateTime >= @from) AND (@to IS NULL OR LogDateTime <= @to) AND (@Level IS NULL OR Level = @Level)";

            using (var connection = Open())
            {
                totalNumberOfItems = connection.ExecuteScalar<int>("SELECT COUNT(*)" + where, parameters);
                return connection.Query<LogAudit>("SELECT *" + where + " ORDER BY LogDateTime DESC, LogAuditId DESC LIMIT @pageSize OFFSET @pageOffset", parameters).ToList();
            }
        }
    }
}
