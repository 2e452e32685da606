/*
 * Same scheme as IdArrayTableType, except that the single int column is named Value and the
 * builders are public. It builds DataTables of ints and adds them as table-valued parameters named
 * "@" + name to Dapper or ADO.NET parameter lists. When the list is null or empty, it adds an
 * empty table instead.
 */
using Dapper;

using System.Data;
using System.Data.SqlClient;

namespace Gallerel.DAL.TableTypes
{
    public static class IntArrayTableType
    {
        public static DataTable CreateEmpty()
        {
            return new DataTable
            {
                Columns =
                {
                    new DataColumn("Value", typeof(int))
                }
            };
        }

        public static DataTable Create(List<int> values)
        {
            var dataTable = CreateEmpty();

            foreach (var value in values)
            {
                var row = dataTable.NewRow();
                // Must match the column name set in CreateEmpty, or the assignment throws.
                row["Value"] = value;
                dataTable.Rows.Add(row);
            }

            return dataTable;
        }

        public static void AddIntTable(this DynamicParameters p, IEnumerable<int> intList, string name)
        {
            if (!(intList is null) && intList.Count() > 0)
            {
                // Select(value => value).ToList() only copies the sequence into the List that
                // Create takes.
                p.Add("@" + name, IntArrayTableType.Create(intList.Select(value => value).ToList()));
            }
            else
            {
                p.Add("@" + name, IntArrayTableType.CreateEmpty());
            }

        }

        public static void AddIntTable(this List<SqlParameter> p, IEnumerable<int> intList, string name)
        {
            if (!(intList is null) && intList.Count() > 0)
            {
                // SqlDbType.Structured sends the DataTable as a table-valued parameter, in the
                // same shape as the Dapper overload.
                p.Add(new SqlParameter("@" + name, SqlDbType.Structured) { Value = IntArrayTableType.Create(intList.Select(value => value).ToList()) });
            }
            else
            {
                p.Add(new SqlParameter("@" + name, SqlDbType.Structured) { Value = IntArrayTableType.CreateEmpty() });
            }
        }
    }
}
