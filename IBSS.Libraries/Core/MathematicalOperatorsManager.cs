using System.Collections.Generic;
using System.Linq;
using Dapper;
using Gallerel.Model.Config;

namespace IBSS.Libraries.Core
{
    /// <summary>
    /// The operators that compare a search field with a value, per search field data type (fixed rows).
    /// </summary>
    public class MathematicalOperatorsManager : ConfigDatabaseManager
    {
        public MathematicalOperatorsManager(string connectionString, string userName) : base(connectionString, userName)
        {
        }

        public List<MathematicalOperator> GetAll()
        {
            using (var connection = Open())
                return connection.Query<MathematicalOperator>("SELECT * FROM MathematicalOperator ORDER BY SearchFieldDataTypeId, DisplayOrder").ToList();
        }
    }
}
