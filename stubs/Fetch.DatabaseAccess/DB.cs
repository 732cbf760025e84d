// Stand-in for the maker's Fetch framework (Fetch.DatabaseAccess), which is not available: written
// from how this project calls it. It hands on to PostgreSQL through Npgsql.
using System;
using System.Data;
using System.Globalization;
using System.Text.RegularExpressions;
using Npgsql;

namespace Fetch.DatabaseAccess
{
    /// <summary>
    /// Fills and updates data sets on one database, and writes values as SQL literals.
    /// </summary>
    public class DB
    {
        private static readonly Regex Top = new Regex(@"\bselect\s+top\s+(\d+)\s", RegexOptions.IgnoreCase);

        private string _ConnectString;

        public DB(string connectString)
        {
            _ConnectString = connectString;
        }

        public string DbConnectString
        {
            get { return _ConnectString; }
        }

        public IDbConnection CreateConnection()
        {
            return new NpgsqlConnection(_ConnectString);
        }

        /// <summary>
        /// The text as PostgreSQL runs it: a T-SQL "select top N ..." becomes "select ... limit N".
        /// </summary>
        public string ToDialect(string sql)
        {
            Match m = Top.Match(sql);
            if (!m.Success)
            {
                return sql;
            }
            return sql.Substring(0, m.Index) + "select " + sql.Substring(m.Index + m.Length) + " limit " + m.Groups[1].Value;
        }

        /// <summary>
        /// The command's rows into the table of that name; an empty command reads the whole table.
        /// </summary>
        public int Fill(IDbCommand cmd, DataSet ds, string table)
        {
            return Adapter(cmd, table).Fill(ds, table);
        }

        public int Fill(IDbCommand cmd, DataSet ds)
        {
            return Fill(cmd, ds, "Table");
        }

        public void FillSchema(IDbCommand cmd, SchemaType type, DataSet ds, string table)
        {
            Adapter(cmd, table).FillSchema(ds, type, table);
        }

        private NpgsqlDataAdapter Adapter(IDbCommand cmd, string table)
        {
            if (string.IsNullOrEmpty(cmd.CommandText))
            {
                cmd.CommandText = "select * from " + table;
            }
            cmd.CommandText = ToDialect(cmd.CommandText);
            return new NpgsqlDataAdapter((NpgsqlCommand)cmd);
        }

        /// <summary>
        /// Writes the table's added, changed and deleted rows back to the database table of the
        /// same name.
        /// </summary>
        public int Update(IDbConnection conn, System.Data.DataTable table, IDbTransaction tx)
        {
            NpgsqlCommand select = new NpgsqlCommand("select * from " + table.TableName, (NpgsqlConnection)conn, (NpgsqlTransaction)tx);
            NpgsqlDataAdapter adapter = new NpgsqlDataAdapter(select);
            NpgsqlCommandBuilder builder = new NpgsqlCommandBuilder(adapter);
            // Inserts are written here: the builder reads the table's schema on a connection of its
            // own, which does not see a table created in this transaction (MatrixCommand's).
            string[] names = new string[table.Columns.Count];
            string[] values = new string[names.Length];
            NpgsqlCommand insert = new NpgsqlCommand("", (NpgsqlConnection)conn, (NpgsqlTransaction)tx);
            for (int i = 0; i < names.Length; i++)
            {
                names[i] = table.Columns[i].ColumnName;
                values[i] = "@p" + i;
                insert.Parameters.Add(new NpgsqlParameter("p" + i, DBNull.Value) { SourceColumn = names[i] });
            }
            insert.CommandText = "insert into " + table.TableName + " (" + string.Join(",", names) + ") values (" + string.Join(",", values) + ")";
            adapter.InsertCommand = insert;
            return adapter.Update(table);
        }

        public int Update(IDbConnection conn, DataSet ds, IDbTransaction tx)
        {
            int n = 0;
            foreach (System.Data.DataTable table in ds.Tables)
            {
                n += Update(conn, table, tx);
            }
            return n;
        }

        public string DBString(object o)
        {
            return Literal(o);
        }

        internal static string Literal(object o)
        {
            if (o == null || o is DBNull)
            {
                return "null";
            }
            if (o is string)
            {
                return "'" + ((string)o).Replace("'", "''") + "'";
            }
            if (o is DateTime)
            {
                return "'" + ((DateTime)o).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + "'";
            }
            if (o is bool)
            {
                return (bool)o ? "true" : "false";
            }
            return Convert.ToString(o, CultureInfo.InvariantCulture);
        }
    }
}
