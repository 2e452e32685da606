/*
 * Fetches mathematical operators through Dapper stored procedures, either all of them or only
 * those for one search field data type, opening and disposing one base-class connection per call.
 */
#region Using Directives

using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Gallerel.Authorization.DAL.Abstractions;
using Gallerel.DAL;
using Gallerel.DAL.Dapper;
using Gallerel.Model.Config;
using System.Data.SqlClient;

#endregion

namespace Gallerel.Authorization.DAL
{
	public class MathematicalOperatorsRepository : DataAccess, IMathematicalOperatorsRepository
	{
		public MathematicalOperatorsRepository(IConfiguration configuration, IHttpContextAccessor httpContextAccessor)
			: base(configuration, httpContextAccessor)
		{
		}

		public MathematicalOperatorsRepository(string connectionString, string currentUser)
			: base(connectionString, currentUser)
		{
		}

		public List<MathematicalOperator> SelectAll()
		{
			// Passing null sends the procedure no parameters.
			return Query(null, "cnfg_MathematicalOperators_SelectAll");
		}

		public List<MathematicalOperator> SelectAll(SearchFieldDataType searchFieldDataType)
		{
			var p = new DynamicParameters();
			
			// Only the id is sent; a null argument throws here before any query.
			p.Add("@searchFieldDataTypeId", searchFieldDataType.SearchFieldDataTypeId);

			return Query(p, "cnfg_MathematicalOperators_SelectByDataTypeKey");
		}

		protected List<MathematicalOperator> Query(DynamicParameters p, string procedureName)
		{
			using (var sqlConnection = GetSqlConnection())
			{
				// Buffering reads all rows before the connection is disposed.
				return sqlConnection.Query<MathematicalOperator>(procedureName, p, commandType: System.Data.CommandType.StoredProcedure, buffered: true).ToList();
			}
		}
	}
}
