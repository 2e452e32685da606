using System;
using Dapper;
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
                logAudit.LogAuditId = connection.ExecuteScalar<int>(
                    "INSERT INTO LogAudit (LogDateTime, UserName, Source, Action, Information, Message, Status, Level, CorrelationId, Duration) " +
                    "VALUES (@LogDateTime, @UserName, @Source, @Action, @Information, @Message, @Status, @Level, @CorrelationId, @Duration); SELECT last_insert_rowid()", logAudit);
            }
        }
    }
}
