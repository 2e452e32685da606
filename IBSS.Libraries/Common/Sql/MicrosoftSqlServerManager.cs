using IBSS.Libraries.Models.Generic.Base.SQL;

namespace IBSS.Libraries.Common.Sql
{
    /// <summary>
    /// What the database server tells about itself. The configuration database is a SQLite file,
    /// which has no availability group.
    /// </summary>
    public class MicrosoftSqlServerManager
    {
        public MicrosoftSqlServerManager(string connectionString)
        {
            ConnectionString = connectionString;
        }

        public string ConnectionString { get; }

        /// <summary>
        /// The availability group the configuration database is in; null when it is in none.
        /// </summary>
        public AvailabilityGroup GetAvailabilityGroup()
        {
            return null;
        }
    }
}
