/*
 * Turns lists of ints into values for the SQL Server table type dbo.IdArrayTableType, whose rows
 * carry one int column named Id. The AddIdTable extensions add such a table as the parameter "@" +
 * name to either a Dapper DynamicParameters or an ADO.NET parameter list. A null or empty list
 * gets an empty table with the same column, so the parameter is always present. CreateRaw instead
 * writes T-SQL that declares and fills a table variable of that type.
 */
using Dapper;

using System.Data;
using System.Data.SqlClient;

namespace Gallerel.DAL.TableTypes
{
    public static class IdArrayTableType
    {
        internal static DataTable CreateEmpty()
        {
            return new DataTable
            {
                Columns =
                {
                    new DataColumn("Id", typeof(int))
                }
            };
        }

        internal static System.Text.StringBuilder CreateRaw(List<int> ids, string parameterName)
        {
            var sb = new System.Text.StringBuilder();

            // parameterName is written as-is, so it must include the @. For ids [3, 7] and "@ids"
            // the text is "DECLARE @ids [dbo].[IdArrayTableType]", then "insert into @ids
            // values(3)" and "insert into @ids values(7)", followed by a blank line.
            sb.AppendLine($"DECLARE {parameterName} [dbo].[IdArrayTableType]");

            foreach (var id in ids)
            {
                sb.AppendLine($"insert into {parameterName} values({id})");
            }

            sb.AppendLine();

            return sb;
        }

        internal static DataTable Create(List<int> values)
        {
            var dataTable = CreateEmpty();

            foreach (var value in values)
            {
                var row = dataTable.NewRow();
                // This column name must match the one created in CreateEmpty, or the assignment
                // throws.
                row["Id"] = value;
                dataTable.Rows.Add(row);
            }

            return dataTable;
        }

        public static void AddIdTable(this DynamicParameters p, IEnumerable<int> idList, string name)
        {
            if (!(idList is null) && idList.Count() > 0)
            {
                // Dapper sends a DataTable value as a table-valued parameter.
                p.Add("@" + name, IdArrayTableType.Create(idList.ToList()));
            }
            else
            {
                p.Add("@" + name, IdArrayTableType.CreateEmpty());
            }
        }

        public static void AddIdTable(this List<SqlParameter> p, IEnumerable<int> idList, string name)
        {
            if (!(idList is null) && idList.Count() > 0)
            {
                // SqlDbType.Structured marks the DataTable as a table-valued parameter.
                p.Add(new SqlParameter("@" + name, SqlDbType.Structured) { Value = IdArrayTableType.Create(idList.ToList()) });
            }
            else
            {
                p.Add(new SqlParameter("@" + name, SqlDbType.Structured) { Value = IdArrayTableType.CreateEmpty() });
            }
        }


    }
}
