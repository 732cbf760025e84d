/*
 * Builds a CREATE TABLE statement piece by piece and runs it through a context. Each Add call
 * appends one column definition with its SQL type and nullability, and key columns are also listed
 * for the primary key clause. BuildTable joins these in the order they were added.
 */
using System.Collections;
using Salary.Common.Field;

namespace Salary.Common.DataSqlHelper
{
    /// <summary>
    /// Creates a table of the given columns in the database; the key columns form its primary key.
    /// </summary>
    public class TableBuilder
    {
        private string _Name;
        private ArrayList _Columns = new ArrayList();
        private ArrayList _Keys = new ArrayList();

        public TableBuilder(string name)
        {
            _Name = name;
        }

        /// <summary>
        /// Key columns are always not null; the caption argument is not used here or in AddColumn.
        /// </summary>
        public void AddKeyColumn(string name, SupportedType type, string caption)
        {
            _Columns.Add(name + " " + SqlType(type) + " not null");
            _Keys.Add(name);
        }

        public void AddColumn(string name, SupportedType type, string caption, bool allowNull)
        {
            _Columns.Add(name + " " + SqlType(type) + (allowNull ? " null" : " not null"));
        }

        /// <summary>
        /// Int, Decimal and DateTime map to integer, numeric and timestamp; every other type falls
        /// back to varchar, with no length.
        /// </summary>
        private static string SqlType(SupportedType type)
        {
            if (type == SupportedType.Int) return "integer";
            if (type == SupportedType.Decimal) return "numeric";
            if (type == SupportedType.DateTime) return "timestamp";
            return "varchar";
        }

        public void BuildTable(Salary.Common.Context.Context context)
        {
            // Example: table t with key id (Int) and nullable v (Decimal) gives "create table t
            // (id integer not null,v numeric null, primary key (id))".
            string sql = "create table " + _Name + " (" + string.Join(",", (string[])_Columns.ToArray(typeof(string)));
            if (_Keys.Count > 0)
            {
                sql += ", primary key (" + string.Join(",", (string[])_Keys.ToArray(typeof(string))) + ")";
            }
            context.ExecuteNonQuery(sql + ")");
        }
    }
}
